/*
 * Wraps the pool library's named SpawnPools behind four fixed pool types and creates each pool on
 * first request as a child of this manager's object. Start preloads prefab pools for bullets, the
 * base sound, impacts and muzzles from InfoManager data. The static Spawn and Despawn helpers
 * resolve the pool from the type. Despawn moves each instance under m_tempStorage before handing
 * it back to its pool. Every pool lookup returns null while no manager instance exists.
 */
using PathologicalGames;
using UnityEngine;

namespace fs
{
	[AddComponentMenu("Bluefin Works/Managers/Pool Manager")]
	public sealed class PoolManager : Manager
	{
		private const string C_BULLET_POOL = "pool_bullet";
		private const string C_MUZZLE_POOL = "pool_muzzle";
		private const string C_IMPACT_POOL = "pool_impact";
		private const string C_BASE_SOUND_POOL = "pool_base_sound";
		
		
		/// <summary>
		/// Parent that despawned instances and MoveToTemp targets are moved under.
		/// </summary>
		public Transform m_tempStorage;
		
		public override int type
		{
			get
			{
				return Types.MANAGER_POOL;
			}
		}
		
		private static PoolManager s_instance = null;
		public static PoolManager instance
		{
			get
			{
				return s_instance;
			}
		}
		
		protected override void Awake()
		{
			if (s_instance != null)
			{
				// A duplicate destroys only this component. OnDestroy leaves s_instance to the
				// surviving manager.
				Destroy(this); return;
			}
			
			base.Awake();
			s_instance = this;
		}
		
		protected override void Start()
		{
			{
				// Each block resolves its pool, creating it if needed, and registers one prefab
				// pool per info entry. Bullets preload 2 instances over 4 frames, the base sound
				// 16 over 8, and impacts and muzzles the amount given in their info.
				var pool = GetPool(PoolType.Bullet);
				
				foreach (var info in InfoManager.bulletsInfo.Values)
				{
					var prefab = InfoManager.GetPrefab(info);
					var prefabPool = new PrefabPool(prefab)
					{
						preloadAmount = 2,
						preloadTime = true,
						preloadFrames = 4,
					};
					
					pool.CreatePrefabPool(prefabPool);
				}
			}
			
			{
				var pool = GetPool(PoolType.BaseSound);
				
				var prefab = InfoManager.GetPrefab("audio/base_sound_prefab");
				var prefabPool = new PrefabPool(prefab)
				{
					preloadAmount = 16,
					preloadTime = true,
					preloadFrames = 8,
				};
					
				pool.CreatePrefabPool(prefabPool);
			}
			
			{
				var pool = GetPool(PoolType.Impact);
				
				foreach (var info in InfoManager.impactsInfo.Values)
				{
					var prefab = InfoManager.GetPrefab(info);
					var prefabPool = new PrefabPool(prefab)
					{
						preloadAmount = info.preloadAmount,
						preloadTime = true,
						preloadFrames = 4,
					};
					
					pool.CreatePrefabPool(prefabPool);
				}
			}
			
			{
				var pool = GetPool(PoolType.Muzzle);
				
				foreach (var info in InfoManager.muzzlessInfo.Values)
				{
					var prefab = InfoManager.GetPrefab(info);
					var prefabPool = new PrefabPool(prefab)
					{
						preloadAmount = info.preloadAmount,
						preloadTime = true,
						preloadFrames = 4,
					};
					
					pool.CreatePrefabPool(prefabPool);
				}
			}
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			if (s_instance == this)
				s_instance = null;
		}
		
		public static void MoveToTemp(Transform obj)
		{
			obj.parent = s_instance.m_tempStorage;
		}
		
		public static void MoveToTemp(Transform[] objs)
		{
			for (int i = 0; i < objs.Length; i++)
				objs[i].parent = s_instance.m_tempStorage;
		}
		
		/// <summary>
		/// Looks the prefab up by name in the pool's prefabs collection; a missing pool gives null.
		/// </summary>
		public static Transform GetPrefab(PoolType type, string name)
		{
			return GetPrefab(GetPool(type), name);
		}
		
		public static Transform Spawn(PoolType type, string name)
		{
			return Spawn(GetPool(type), name, Vector3.zero, Quaternion.identity);
		}
		
		
		public static Transform Spawn(PoolType type, string name, Vector3 pos, Quaternion rot)
		{
			var pool = GetPool(type);
			
			return Spawn(pool, name, pos, rot);
		}
		
		/// <summary>
		/// With no name, the first prefab the pool's prefabs enumerate is spawned; SpawnBaseSound
		/// relies on this for the pool that holds only the base sound prefab.
		/// </summary>
		public static Transform Spawn(PoolType type, Vector3 pos, Quaternion rot)
		{
			var pool = GetPool(type);
			if (pool == null)
				return null;
			
			var enumerator = pool.prefabs.Values.GetEnumerator();
			enumerator.MoveNext();
			return pool.Spawn(enumerator.Current, pos, rot);
		}
		
		/// <summary>
		/// Returns null when the pool yields no instance or the instance has no AudioObject;
		/// otherwise it initialises the AudioObject with the base sound pool data before returning
		/// it.
		/// </summary>
		public static AudioObject SpawnBaseSound()
		{
			var poolData = PoolData.baseSound;
			
			var obj = Spawn(poolData.type, Vector3.zero, Quaternion.identity);
			if (obj == null)
				return null;
			
			var audioObject = obj.GetComponent<AudioObject>();
			if (audioObject == null)
				return null;
			
			audioObject.Spawn(poolData);
			
			return audioObject;
		}

		public static void Despawn(AudioObject audioObject)
		{
			audioObject.Despawn();
		}
		
		public static void Despawn(PoolType type, Transform instance)
		{
			Despawn(GetPool(type), instance);
		}
		
		private static Transform GetPrefab(SpawnPool prefabPool, string name)
		{
			if (prefabPool == null)
				return null;
			
			return prefabPool.prefabs[name];
		}
		
		private static Transform Spawn(SpawnPool prefabPool, Transform prefab, Vector3 pos, Quaternion rot)
		{
			return prefabPool.Spawn(prefab, pos, rot);
		}
		
		private static Transform Spawn(SpawnPool prefabPool, Transform prefab)
		{
			return prefabPool.Spawn(prefab, Vector3.zero, Quaternion.identity);
		}

		private static Transform Spawn(SpawnPool prefabPool, string name, Vector3 pos, Quaternion rot)
		{
			return prefabPool.Spawn(GetPrefab(prefabPool, name), pos, rot);
		}
		
		/// <summary>
		/// The instance is reparented to the temp storage before the pool takes it back.
		/// </summary>
		private static void Despawn(SpawnPool prefabPool, Transform instance)
		{
			MoveToTemp(instance);
			prefabPool.Despawn(instance);
		}
		
		/// <summary>
		/// Pool types without a case here give null.
		/// </summary>
		private static SpawnPool GetPool(PoolType type)
		{
			switch (type)
			{
				case PoolType.Bullet:
					return GetPool(C_BULLET_POOL);
				case PoolType.Muzzle:
					return GetPool(C_MUZZLE_POOL);
				case PoolType.Impact:
					return GetPool(C_IMPACT_POOL);
				case PoolType.BaseSound:
					return GetPool(C_BASE_SOUND_POOL);
			}
			
			return null;
		}
		
		private static SpawnPool GetPool(string name)
		{
			// Without the library's pool registry or a live manager, no pool is looked up or
			// created.
			if (PathologicalGames.PoolManager.Pools == null || s_instance == null)
				return null;
			
			SpawnPool pool = null;
			
			if (!PathologicalGames.PoolManager.Pools.TryGetValue(name, out pool))
			{
				// A missing pool is created under this manager's game object and given the same
				// name, so later lookups by that name find it.
				pool = PathologicalGames.PoolManager.Pools.Create(name, s_instance.gameObject);
				pool.poolName = name;
			}
			
			return pool;
		}
	}
}
