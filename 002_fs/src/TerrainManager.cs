/*
 * Holds the scene's active terrain as a static singleton and answers queries about a world
 * position: which splat textures blend there, whether footprints may appear, which texture
 * dominates, and what material type that texture maps to. Awake takes the first Terrain among its
 * children and moves both it and itself to the origin, so world x and z match terrain coordinates
 * from zero to size. While no instance or terrain exists, the static queries return null, false,
 * -1, Default or a zero size.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
	[AddComponentMenu("CyroZo/Managers/Terrain Manager")]
	public sealed class TerrainManager : Manager
	{
		/// <summary>
		/// These three arrays are indexed by splat layer, and only the first eight layers are ever
		/// read.
		/// </summary>
		public bool[] m_allowedFootPrintTextures = new bool[8] { true, true, true, true, true, true, true, true };
		public float[] m_allowedFootPrintTexturesThreshold = new float[8] { 0.25f, 0.25f, 0.25f, 0.25f, 0.25f, 0.25f, 0.25f, 0.25f };
		public MaterialType[] m_materialTypes = new MaterialType[8] { MaterialType.Default, MaterialType.Default, MaterialType.Default, MaterialType.Default, MaterialType.Default, MaterialType.Default, MaterialType.Default, MaterialType.Default };
		private static TerrainManager s_instance = null;

		private Terrain m_pActiveTerrain = null;


		#region Public



		// Life Cycle
		protected override void Awake()
		{
			base.Awake();

			m_pActiveTerrain = this.transform.GetComponentInChildren<Terrain>();
			s_instance = this;

			Terrain pTerrain = TerrainManager.terrain;
			if (pTerrain != null)
			{
				pTerrain.transform.position = Vector3.zero;
			}

			m_pTransform.position = Vector3.zero;
		}

		protected override void Start()
		{
			base.Start();
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			s_instance = null;
		}

		public static bool CanFootPrint(Vector3 pos)
		{
			float[] values = TerrainManager.GetTextureMix(pos);
			if( values != null && values.Length > 0 )
			{
				// A non-null values array implies s_instance exists, so the arrays can be read
				// here. Layers past the eighth are ignored.
				int n = Mathf.Clamp(values.Length, 0, 8 );
				for( int i = 0; i < n; ++i )
				{
					// Returns true at the first layer that is enabled and weighs at least its
					// threshold. With the default 0.25, weights 0.1 and 0.3 allow footprints
					// through the second layer.
					if( s_instance.m_allowedFootPrintTextures[i] == true && values[i] >= s_instance.m_allowedFootPrintTexturesThreshold[i] )
					{
						return true;
					}
				}
			}

			return false;
		}

		public static float[] GetTextureMix(Vector3 pos)
		{
			if (s_instance == null || terrain == null)
			{
				return null;
			}

			Vector3 tPos = terrain.transform.position;
			// Maps a world position to an alphamap cell. On a 1000-unit-wide terrain with a
			// 512-wide alphamap, x = 250 maps to 0.25 * 512 = 128. Points off the terrain clamp to
			// the edge cell.
			int x = (int)(((pos.x - tPos.x) / terrainData.size.x) * terrainData.alphamapWidth);
			int y = (int)(((pos.z - tPos.z) / terrainData.size.z) * terrainData.alphamapHeight);
			x = Mathf.Clamp(x, 0, terrainData.alphamapWidth - 1);
			y = Mathf.Clamp(y, 0, terrainData.alphamapHeight - 1);

			float[,,] values = terrainData.GetAlphamaps(x, y, 1, 1);
			
			// A 1 by 1 query returns an array shaped [1, 1, layers], so the length of the third
			// dimension is the splat layer count.
			int layers = values.GetUpperBound(2) + 1;		
			List<float> results = new List<float>(layers);

			for( int i = 0; i < layers; ++i )
			{
				results.Add(values[0,0,i]);
			}

			return results.ToArray();
		}

		public static int GetMainTexture(Vector3 pos)
		{
			if (s_instance == null || terrain == null)
			{
				return -1;
			}

			float[] values = TerrainManager.GetTextureMix(pos);
		
			float maxWeight = 0;
			int n = 0;
			
			// The strict > keeps the lowest index on ties and returns 0 when every weight is 0.
			// Weights 0.2, 0.5, 0.3 give 1.
			for( int i = 0; i < values.Length; ++i )
			{
				if( values[i] > maxWeight )
				{
					n = i;
					maxWeight = values[i];
				}
			}

			return n;
		}

		public static TerrainTreeData GetTreeData(Transform prefab)
		{
			Terrain t = TerrainManager.terrain;
			if (t == null)
			{
				return null;
			}

			int n = 0;
			TreePrototype tData = null;
			TreePrototype[] datas = t.terrainData.treePrototypes;

			for( int i = 0; i < datas.Length; ++i )
			{
				if( datas[i].prefab == prefab.gameObject )
				{
					tData = datas[i];
					n = i;
					break;
				}
			}

			// When no prototype uses this prefab, one is appended and the extended array is
			// assigned back to the terrain data. The returned index is then the last slot.
			if( tData == null )
			{
				List<TreePrototype> treePrototypes = new List<TreePrototype>(datas);
				tData = new TreePrototype();

				tData.bendFactor = Consts.C_TREE_BEND_FACTOR;
				tData.prefab = prefab.gameObject;

				treePrototypes.Add(tData);
				datas = treePrototypes.ToArray();
				
				n = datas.Length - 1;

				t.terrainData.treePrototypes = datas;
			}

			return new TerrainTreeData(tData, n);
		}

		public static MaterialType GetMaterialType(int tex)
		{
			// Takes the index from GetMainTexture, where -1 and any index of 8 or more map to
			// Default.
			if (s_instance == null || tex < 0 || tex >= 8)
			{
				return MaterialType.Default;
			}

			return s_instance.m_materialTypes[tex];
		}
		
		#endregion

		
		#region Properties

		/// <summary>
		/// Terrain大小
		/// </summary>
		public static Vector3 size
		{
			get
			{
				TerrainData t = TerrainManager.terrainData;
				if (t == null)
				{
					return Vector3.zero;
				}

				return t.size;
			}
		}

		/// <summary>
		/// 地形管理器单例
		/// </summary>
		public static TerrainManager instance
		{
			get
			{
				return s_instance;
			}
		}

		/// <summary>
		/// 激活地形实例实例
		/// </summary>
		public static Terrain terrain
		{
			get
			{
				if (s_instance == null)
				{
					return null;
				}

				return s_instance.m_pActiveTerrain;
			}
		}

		/// <summary>
		/// 激活地形数据实例
		/// </summary>
		public static TerrainData terrainData
		{
			get
			{
				if (TerrainManager.terrain == null)
				{
					return null;
				}

				return TerrainManager.terrain.terrainData;
			}
		}

		/// <summary>
		/// 管理器类型
		/// </summary>
		public override int type
		{
			get
			{
				return Types.MANAGER_TERRAIN;
			}
		}

		#endregion
	}
}
