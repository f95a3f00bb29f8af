// Stands in for the PathologicalGames PoolManager asset (PoolManager, SpawnPool, PrefabPool):
// a pool spawns by instantiating its prefab or reusing a despawned instance, and despawns by
// deactivating the instance.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
	public static class PoolManager
	{
		public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
	}

	public class SpawnPoolsDict : Dictionary<string, SpawnPool>
	{
		/// <summary>Adds a pool to the owner object and registers it under the name.</summary>
		public SpawnPool Create(string poolName, GameObject owner)
		{
			var pool = owner.AddComponent<SpawnPool>();
			pool.poolName = poolName;
			this[poolName] = pool;
			return pool;
		}
	}

	public class PrefabPool
	{
		public Transform prefab;
		public int preloadAmount = 1;
		/// <summary>The asset spreads preloading over frames; here all instances are made at once.</summary>
		public bool preloadTime;
		public int preloadFrames = 2;
		internal readonly List<Transform> m_despawned = new List<Transform>();

		public PrefabPool(Transform prefab) { this.prefab = prefab; }
	}

	public class SpawnPool : MonoBehaviour
	{
		public string poolName = "";
		/// <summary>The pool's prefabs by name.</summary>
		public readonly Dictionary<string, Transform> prefabs = new Dictionary<string, Transform>();
		readonly Dictionary<Transform, PrefabPool> m_pools = new Dictionary<Transform, PrefabPool>();
		readonly Dictionary<Transform, PrefabPool> m_spawned = new Dictionary<Transform, PrefabPool>();

		void OnDestroy()
		{
			if (PoolManager.Pools.TryGetValue(poolName, out var pool) && ReferenceEquals(pool, this))
				PoolManager.Pools.Remove(poolName);
		}

		/// <summary>A missing prefab (null, as a missing asset is) gives nothing to pool or spawn.</summary>
		public void CreatePrefabPool(PrefabPool prefabPool)
		{
			if (prefabPool.prefab == null)
				return;
			prefabs[prefabPool.prefab.name] = prefabPool.prefab;
			m_pools[prefabPool.prefab] = prefabPool;
			for (int i = 0; i < prefabPool.preloadAmount; i++)
			{
				var inst = Make(prefabPool.prefab, Vector3.zero, Quaternion.identity);
				inst.gameObject.SetActive(false);
				prefabPool.m_despawned.Add(inst);
			}
		}

		Transform Make(Transform prefab, Vector3 pos, Quaternion rot)
		{
			var inst = Instantiate(prefab, pos, rot);
			inst.name = prefab.name;
			inst.parent = transform;
			return inst;
		}

		public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot)
		{
			if (prefab == null)
				return null;
			if (!m_pools.TryGetValue(prefab, out var pp))
				CreatePrefabPool(pp = new PrefabPool(prefab) { preloadAmount = 0 });
			Transform inst;
			if (pp.m_despawned.Count > 0)
			{
				inst = pp.m_despawned[pp.m_despawned.Count - 1];
				pp.m_despawned.RemoveAt(pp.m_despawned.Count - 1);
				inst.position = pos;
				inst.rotation = rot;
			}
			else
				inst = Make(prefab, pos, rot);
			m_spawned[inst] = pp;
			inst.gameObject.SetActive(true);
			return inst;
		}

		public void Despawn(Transform instance)
		{
			if (!m_spawned.Remove(instance, out var pp))
				return;
			instance.gameObject.SetActive(false);
			pp.m_despawned.Add(instance);
		}
	}
}
