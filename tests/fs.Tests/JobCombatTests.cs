using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace fs.Tests
{
	public class JobCombatTests : GameTest
	{
		private readonly List<string> m_log = new List<string>();
		private readonly Application.LogCallback m_onLog;

		public JobCombatTests()
		{
			m_onLog = (c, s, t) => { if (t == LogType.Exception || t == LogType.Error) m_log.Add(c + "\n" + s); };
			Application.logMessageReceived += m_onLog;
		}

		public override void Dispose()
		{
			Application.logMessageReceived -= m_onLog;
			base.Dispose();
		}

		#region the engine's part: scene objects and prefabs

		static void Frames(int n)
		{
			for (int i = 0; i < n; i++)
				EngineHost.RunFrame();
		}

		static GameObject Child(GameObject parent, string name)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			return go;
		}

		static GameObject Prefab(string path, string name)
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			EngineHost.SetPrefab(path, go);
			return go;
		}

		/// <summary>The pools' prefabs (bullets, impact, muzzle) and the scene's pool manager, which pools them at its start.</summary>
		static void Pools()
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
			new GameObject("_Pool").AddComponent<PoolManager>();
		}

		/// <summary>A weapon prefab: the item and its barrel.</summary>
		static void WeaponPrefab(string name, float reach)
		{
			GameObject go = Prefab("items/" + name, name);
			WeaponItem w = go.AddComponent<WeaponItem>();
			w.m_barrel = Child(go, "barrel").transform;
			w.m_barrel.localPosition = new Vector3(0f, 1.4f, reach);
		}

		/// <summary>A character prefab of the AI: controller, body, animator, hands, barrel and bounds.</summary>
		static GameObject AIPrefab<T>(string name) where T : AI
		{
			GameObject go = Prefab("chrs/" + name, name);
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
			ai.m_boundsCollider = bounds;
			ai.m_handsPivots.Add(Child(go, "hand_l").transform);
			ai.m_handsPivots.Add(Child(go, "hand_r").transform);
			ai.m_barrel = Child(go, "barrel").transform;
			ai.m_barrel.localPosition = new Vector3(0f, 1.5f, 0.3f);
			return go;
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

		/// <summary>The world scene with the player, whose prefab lies on the player's layer.</summary>
		Player World()
		{
			Player player = PlayerWorld.Create();
			player.gameObject.layer = Consts.L_PLAYER;
			m_log.Clear();
			return player;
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
	}
}
