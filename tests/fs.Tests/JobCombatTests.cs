using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace fs.Tests
{
	public class JobCombatTests : GameTest
	{
		#region the engine's part: scene objects and prefabs

		static void Frames(int n)
		{
			for (int i = 0; i < n; i++)
				EngineHost.RunFrame();
		}

		/// <summary>A prefab being built (inactive, so that its scripts do not wake); Assets hands the built ones to the engine.</summary>
		readonly Dictionary<string, GameObject> m_prefabs = new Dictionary<string, GameObject>();

		GameObject Prefab(string path, string name)
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			m_prefabs[path] = go;
			return go;
		}

		void Assets()
		{
			foreach (KeyValuePair<string, GameObject> p in m_prefabs)
				EngineHost.SetPrefab(p.Key, p.Value);
			m_prefabs.Clear();
		}

		/// <summary>The pools' prefabs (bullets, impact, muzzle) and the scene's pool manager, which pools them at its start.</summary>
		void Pools()
		{
			foreach (string b in new[] { "bullet", "clot" })
			{
				GameObject go = Prefab("bullets/" + b, b);
				if (b == "bullet") go.AddComponent<BulletGunPowder>(); else go.AddComponent<BulletClot>();
			}
			Prefab("effects/impact", "impact").AddComponent<Impact>();
			GameObject muzzle = Prefab("effects/muzzle", "muzzle");
			Light flash = Child(muzzle, "flash").AddComponent<Light>();
			muzzle.AddComponent<Muzzle>().m_flashSource = flash;
			Assets();
			new GameObject("_Pool").AddComponent<PoolManager>();
		}

		/// <summary>A weapon prefab: the item and its barrel.</summary>
		void WeaponPrefab(string name, float reach)
		{
			GameObject go = Prefab("items/" + name, name);
			WeaponItem w = go.AddComponent<WeaponItem>();
			w.m_barrel = Child(go, "barrel").transform;
			w.m_barrel.localPosition = new Vector3(0f, 1.4f, reach);
		}

		/// <summary>A character prefab of the AI: controller, body, animator, hands, barrel and bounds.</summary>
		void AIPrefab<T>(string name) where T : AI
		{
			GameObject go = Prefab("chrs/" + name, name);
			// The layers are named as the core starts, which in the game comes first.
			Consts.Init();
			go.layer = Consts.L_AI;
			CharacterController cc = go.AddComponent<CharacterController>();
			cc.height = 2f;
			cc.radius = 0.4f;
			cc.center = Vector3.up;
			go.AddComponent<Rigidbody>();
			CapsuleCollider capsule = go.AddComponent<CapsuleCollider>();
			capsule.height = 2f;
			capsule.center = Vector3.up;
			go.AddComponent<Animator>();
			go.AddComponent<AudioSource>();
			go.AddComponent<Highlightable>();
			go.AddComponent<AIPathController>();
			Child(go, "body").AddComponent<MeshRenderer>().material = new Material(Shader.Find("Bumped Diffuse"));
			T ai = go.AddComponent<T>();
			BoxCollider bounds = Child(go, "bounds").AddComponent<BoxCollider>();
			bounds.size = new Vector3(0.8f, 2f, 0.8f);
			bounds.center = Vector3.up;
			bounds.gameObject.layer = Consts.L_AI;
			ai.m_boundsCollider = bounds;
			foreach (float x in new[] { -0.3f, 0.3f })
			{
				Transform hand = Child(go, "hand").transform;
				hand.localPosition = new Vector3(x, 1.3f, 0.4f);
				ai.m_handsPivots.Add(hand);
			}
			ai.m_barrel = Child(go, "barrel").transform;
			ai.m_barrel.localPosition = new Vector3(0f, 1.5f, 0.3f);
		}

		static InventoryItem Give(Player player, int id, int quantity = 1)
		{
			ItemData item = ObjectTools.CreateBaseEntityData(id) as ItemData;
			item.quantity = quantity;
			return player.inventory.AddImmediately(item);
		}

		static void Press(KeyCode key)
		{
			EngineHost.SetKey(key, true);
			EngineHost.RunFrame();
			EngineHost.SetKey(key, false);
		}

		/// <summary>The world scene with the player; its prefab's body and bounds lie on the player's layer.</summary>
		Player World()
		{
			Assets();
			Player player = PlayerWorld.Create();
			player.gameObject.layer = Consts.L_PLAYER;
			foreach (BoxCollider b in new[] { player.m_boundsCollider, player.m_boundsCrouchCollider })
			{
				b.gameObject.layer = Consts.L_PLAYER;
				b.center = new Vector3(0f, 0.9f, 0f);
				b.size = new Vector3(0.6f, 1.8f, 0.6f);
			}
			return player;
		}

		/// <summary>
		/// The scene's A* object and its walk graph: a grid of nodes one unit apart over x -3..3,
		/// z 0..length, linked to their neighbours at A*'s cost of 1000 per unit.
		/// </summary>
		static void Graph(int length)
		{
			new GameObject("astar").AddComponent<AstarPath>();
			WorldGraph graph = new WorldGraph();
			WorldGraphNode[,] nodes = new WorldGraphNode[7, length + 1];
			for (int x = 0; x < 7; x++)
				for (int z = 0; z <= length; z++)
				{
					nodes[x, z] = graph.AddNode(new Vector3(x - 3, 0, z));
					if (x > 0) WorldGraph.AddConnection(nodes[x - 1, z], nodes[x, z], 1000);
					if (z > 0) WorldGraph.AddConnection(nodes[x, z - 1], nodes[x, z], 1000);
				}
		}

		#endregion

		[Fact]
		public void ShootsReloadsAndSwitchesWeapons()
		{
			LoadGameData();
			Pools();
			WeaponPrefab("pistol", 0.5f);
			WeaponPrefab("axe", 1f);
			AIPrefab<Gaunt>("gaunt");
			Player player = World();
			Gaunt gaunt = ObjectTools.SpawnBaseEntity(ObjectTools.CreateBaseEntityData(303001), new Vector3(0f, 0f, 3f), Quaternion.Euler(0f, 180f, 0f)) as Gaunt;
			// The cursor on the gaunt: the player turns to face it.
			EngineHost.mousePosition = PlayerCamera.instance.camera.WorldToScreenPoint(gaunt.center);
			Frames(30);

			// Key 1 arms the pistol in the first slot; the equip clip's events change the layer and end the change.
			Assert.True(player.EquipSlot(player.playerData.weapon1Slot, Give(player, 601001)));
			Give(player, 604001, 10);
			Press(KeyCode.Alpha1);
			player.SendMessage("OnChangeLayer");
			player.SendMessage("OnChangeLayerEnd");
			Assert.Same(player.playerData.weapon1Slot, player.activeWeapon);
			WeaponItemData pistol = player.activeWeapon.weaponData;
			Assert.Equal(8, pistol.ammoCounter);

			// A shot: the bullet flies from the barrel and hits the gaunt (25 damage, +10% for the skill).
			Press(KeyCode.Mouse0);
			Assert.Equal(7, pistol.ammoCounter);
			Frames(5);
			Assert.Equal(80f - 27.5f, gaunt.chrData.health, 3);

			// R reloads from the rounds in the inventory once the reload time (2 s) has passed.
			Frames(25);
			Press(KeyCode.R);
			Assert.True(player.isReloading);
			Frames(98);
			Assert.Equal(7, pistol.ammoCounter);
			Frames(2);
			Assert.False(player.isReloading);
			Assert.Equal(8, pistol.ammoCounter);
			Assert.Equal(9, player.inventory.Find(InfoManager.GetItemInfo(604001)).quantity);

			// Key 2 arms the axe; the swing's hit event strikes the gaunt, which has come to attack.
			Assert.True(player.EquipSlot(player.playerData.weapon2Slot, Give(player, 601002)));
			Press(KeyCode.Alpha2);
			player.SendMessage("OnChangeLayer");
			player.SendMessage("OnChangeLayerEnd");
			Assert.Same(player.playerData.weapon2Slot, player.activeWeapon);
			Assert.Equal(FSMStateType.MeleeAttack, gaunt.activeState);
			float health = gaunt.chrData.health;
			Press(KeyCode.Mouse0);
			player.SendMessage("OnAttack", 1);
			Assert.True(gaunt.chrData.health < health);
			Assert.Equal(99, player.activeWeapon.inventoryItem.resource);
			Assert.Empty(m_log);
		}
	
		[Fact]
		public void AnEnemySeesThePlayerFollowsAlongThePathAndStrikes()
		{
			LoadGameData();
			Pools();
			AIPrefab<Gaunt>("gaunt");
			Player player = World();
			Graph(8);
			// A stretch of the way between the two cannot be walked: the path goes round it.
			PathManager path = new GameObject("path").AddComponent<PathManager>();
			Assert.True(path.UpdatePathArea(new UpdatePathData(new Bounds(new Vector3(0f, 0f, 4f), new Vector3(4.5f, 1f, 0.5f)), false)));
			Gaunt gaunt = ObjectTools.SpawnBaseEntity(ObjectTools.CreateBaseEntityData(303001), new Vector3(0f, 0f, 8f), Quaternion.Euler(0f, 180f, 0f)) as Gaunt;
			AIPathController pathController = gaunt.GetComponent<AIPathController>();

			// Idle, it sees the player and follows along the path until in reach, then attacks.
			Frames(2);
			Assert.Equal(FSMStateType.Follow, gaunt.activeState);
			float aside = 0f;
			for (int i = 0; i < 400 && gaunt.activeState == FSMStateType.Follow; i++)
			{
				Frames(1);
				aside = Mathf.Max(aside, Mathf.Abs(gaunt.position.x));
				Assert.True(pathController.isValid || i < 10);
			}
			Assert.True(aside > 2f);
			Assert.Equal(FSMStateType.MeleeAttack, gaunt.activeState);

			// The strike: the clip's hit event hurts the player (5 damage); at the clip's end the
			// attack layer is back in idle, the action is over and the next strike waits 3 s.
			Frames(30);
			Assert.True(gaunt.m_animator.GetCurrentAnimatorStateInfo(1).IsName("melee_1"));
			gaunt.SendMessage("OnAttack", 0);
			Assert.Equal(95f, player.playerData.health);
			gaunt.m_animator.Play("idle", 1);
			Frames(100);
			Assert.True(gaunt.m_animator.GetCurrentAnimatorStateInfo(1).IsName("idle"));
			Frames(60);
			Assert.True(gaunt.m_animator.GetCurrentAnimatorStateInfo(1).IsName("melee_1"));
			Assert.Empty(m_log);
		}
	
		[Fact]
		public void AShotIsHeardAndTheEnemyComesToSeeWhatItWas()
		{
			LoadGameData();
			Pools();
			WeaponPrefab("pistol", 0.5f);
			AIPrefab<Gaunt>("gaunt");
			Player player = World();
			// The gaunt looks away, too far to feel the player near; the player aims away from it.
			Gaunt gaunt = ObjectTools.SpawnBaseEntity(ObjectTools.CreateBaseEntityData(303001), new Vector3(0f, 0f, 12f), Quaternion.identity) as Gaunt;
			EngineHost.mousePosition = PlayerCamera.instance.camera.WorldToScreenPoint(new Vector3(0f, 1f, -5f));
			Assert.True(player.EquipSlot(player.playerData.weapon1Slot, Give(player, 601001)));
			Give(player, 604001, 8);
			Press(KeyCode.Alpha1);
			player.SendMessage("OnChangeLayer");
			player.SendMessage("OnChangeLayerEnd");
			Frames(30);
			Assert.NotEqual(FSMStateType.SeekNoise, gaunt.activeState);
			Assert.NotEqual(FSMStateType.Follow, gaunt.activeState);

			// The shot is heard 30 m round: the gaunt goes to seek the noise, and on the way it
			// sees the player and follows.
			Press(KeyCode.Mouse0);
			Assert.Equal(FSMStateType.SeekNoise, gaunt.activeState);
			float distance = Vector3.Distance(gaunt.position, player.position);
			Frames(150);
			Assert.Equal(FSMStateType.Follow, gaunt.activeState);
			Assert.True(Vector3.Distance(gaunt.position, player.position) < distance - 2f);
			Assert.Empty(m_log);
		}
	
		[Fact]
		public void TheScenesSpawnerPutsAnEnemyAtItsPoint()
		{
			LoadGameData();
			AIPrefab<Gaunt>("gaunt");
			World();
			// The scene's spawner: one spawn point and the gaunt it holds (its health set by the
			// spawner), spawned at every load of the scene.
			GameObject go = new GameObject("spawner");
			go.SetActive(false);
			Spawn point = Child(go, "point").AddComponent<Spawn>();
			point.transform.position = new Vector3(5f, 0f, 6f);
			ObjectSpawner spawner = go.AddComponent<ObjectSpawner>();
			spawner.m_spawnPoints.Add(new Spawner.SpawnItem(point));
			spawner.m_items.Add(new ObjectSpawner.ObjectItem { id = 303001, randomInventory = false, overrideHealth = true, health = 50f });
			spawner.m_spawnerType = Spawner.SpawnerType.Constantly;
			go.SetActive(true);
			Frames(1);

			// The scene's load ends with the spawners' update.
			SceneManager.instance.UpdatePeriodicallySpawners();
			Frames(1);
			Gaunt gaunt = Object.FindObjectOfType<Gaunt>();
			Assert.NotNull(gaunt);
			Assert.True(Vector3.Distance(new Vector3(5f, 0f, 6f), gaunt.position) < 0.1f);
			Assert.Equal(50f, gaunt.chrData.health);
			Assert.True(gaunt.IsEnemy(Player.instance));
			Assert.False(gaunt.isSaveable);
			Assert.Same(gaunt, SceneManager.instance.GetEntitiesBySpawner(spawner.uid, true)[0]);
			// A spawner that removes itself is gone once it has spawned.
			Assert.True(spawner == null);
			Assert.Empty(m_log);
		}
	
		[Fact]
		public void AStrikeMissesAPlayerWhoHasSteppedOutOfReach()
		{
			LoadGameData();
			Pools();
			AIPrefab<Gaunt>("gaunt");
			Player player = World();
			Gaunt gaunt = ObjectTools.SpawnBaseEntity(ObjectTools.CreateBaseEntityData(303001), new Vector3(0f, 0f, 2.5f), Quaternion.Euler(0f, 180f, 0f)) as Gaunt;
			for (int i = 0; i < 100 && !gaunt.m_animator.GetCurrentAnimatorStateInfo(1).IsName("melee_1"); i++)
				Frames(1);
			Assert.Equal(FSMStateType.MeleeAttack, gaunt.activeState);

			// While the clip swings, the player steps 45 degrees to the side of the gaunt's
			// facing, outside the 60 degree swing though near; the hit event finds nothing.
			player.transform.position = gaunt.position + Quaternion.Euler(0f, 45f, 0f) * gaunt.faceDirectionForward * 1.8f;
			gaunt.SendMessage("OnAttack", 0);
			Assert.Equal(100f, player.playerData.health);

			// Or the player's root motion carries it 3 m back; the hit event then finds nothing
			// in reach.
			player.transform.position = new Vector3(0f, 0f, -3f);
			gaunt.SendMessage("OnAttack", 0);
			Assert.Equal(100f, player.playerData.health);
			Assert.Empty(m_log);
		}
	
		[Fact]
		public void AHunterSpawnedHostileToThePlayerShootsHim()
		{
			LoadGameData();
			Pools();
			WeaponPrefab("pistol", 0.5f);
			AIPrefab<HumanNPC>("hunter");
			Player player = World();
			// The scene's spawner holds a hunter armed with a pistol, made the player's enemy.
			GameObject go = new GameObject("spawner");
			go.SetActive(false);
			Spawn point = Child(go, "point").AddComponent<Spawn>();
			point.transform.position = new Vector3(0f, 0f, 8f);
			point.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
			ObjectSpawner spawner = go.AddComponent<ObjectSpawner>();
			spawner.m_spawnPoints.Add(new Spawner.SpawnItem(point));
			spawner.m_items.Add(new ObjectSpawner.ObjectItem { id = 203001, weaponId = 601001, playerIsEnemy = true, randomInventory = false });
			spawner.m_spawnerType = Spawner.SpawnerType.Constantly;
			go.SetActive(true);
			Frames(1);
			SceneManager.instance.UpdatePeriodicallySpawners();
			HumanNPC hunter = Object.FindObjectOfType<HumanNPC>();
			Assert.True(hunter.IsEnemy(player));

			// He sees the player within his pistol's range and fires: the bullet hits for 25.
			Frames(30);
			Assert.Equal(FSMStateType.RangedAttack, hunter.activeState);
			Assert.Equal(75f, player.playerData.health);
			Assert.Empty(m_log);
		}
	
		[Fact]
		public void ARabbitFleesFromThePlayerUntilFarEnough()
		{
			LoadGameData();
			AIPrefab<Animal>("rabbit");
			Player player = World();
			Graph(20);
			Animal rabbit = ObjectTools.SpawnBaseEntity(ObjectTools.CreateBaseEntityData(1006001), new Vector3(0f, 0f, 4f), Quaternion.Euler(0f, 180f, 0f)) as Animal;
			AIPathController pathController = rabbit.GetComponent<AIPathController>();

			// The coward sees the player within its flee distance (10) and runs along flee paths
			// away from him, until it is far enough to calm down.
			Frames(5);
			Assert.Equal(FSMStateType.Flee, rabbit.activeState);
			Assert.True(pathController.isValid);
			for (int i = 0; i < 600 && rabbit.activeState == FSMStateType.Flee; i++)
				Frames(1);
			Assert.Equal(FSMStateType.Idle, rabbit.activeState);
			Assert.True(Vector3.Distance(rabbit.position, player.position) > 10f);
			Assert.Empty(m_log);
		}
	}
}
