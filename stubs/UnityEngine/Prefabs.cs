// Stands in for the Unity engine: the project's prefabs. Prefab files are not written, so the host hands
// Resources an object built as the prefab holds it; it leaves the scene and serves only as a template.
using System.Linq;

namespace UnityEngine
{
	public static partial class EngineHost
	{
		public static void SetPrefab(string path, GameObject prefab)
		{
			foreach (var go in prefab.Tree().ToList())
			{
				s_objects.Remove(go);
				foreach (var c in go.m_components) if (c is MonoBehaviour b) s_behaviours.Remove(b);
			}
			prefab.m_active = true;
			Resources.s_cache[typeof(Object).FullName + ":" + path] = prefab;
			Resources.s_cache[typeof(GameObject).FullName + ":" + path] = prefab;
			Resources.s_cache[typeof(Transform).FullName + ":" + path] = prefab.transform;
		}
	}
}
