// Stands in for the Unity engine: terrains and their data (size, texture mix, tree prototypes), held as values.
namespace UnityEngine
{
	public partial class TreePrototype
	{
		public GameObject prefab;
		public float bendFactor;
	}

	public partial class TerrainData : Object
	{
		float[,,] m_alpha = new float[512, 512, 0];
		TreePrototype[] m_trees = new TreePrototype[0];
		public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);
		public int alphamapWidth => m_alpha.GetLength(1);
		public int alphamapHeight => m_alpha.GetLength(0);
		public int alphamapLayers => m_alpha.GetLength(2);
		// Copied on read and on write, as in the engine.
		public TreePrototype[] treePrototypes { get => (TreePrototype[])m_trees.Clone(); set => m_trees = (TreePrototype[])value.Clone(); }

		// The [y, x, layer] weights of a width by height block.
		public float[,,] GetAlphamaps(int x, int y, int width, int height)
		{
			float[,,] r = new float[height, width, alphamapLayers];
			for (int j = 0; j < height; j++)
				for (int i = 0; i < width; i++)
					for (int l = 0; l < alphamapLayers; l++) r[j, i, l] = m_alpha[y + j, x + i, l];
			return r;
		}

		// Sets the whole map; the host supplies what a terrain asset would hold.
		public void SetAlphamaps(float[,,] map) => m_alpha = map;
	}

	public partial class Terrain : Behaviour
	{
		public TerrainData terrainData { get; set; }
	}
}
