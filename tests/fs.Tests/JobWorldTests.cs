using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace fs.Tests
{
	public class JobWorldTests : GameTest
	{
		private readonly List<string> m_log = new List<string>();
		private readonly Application.LogCallback m_onLog;

		public JobWorldTests()
		{
			m_onLog = (c, s, t) => { if (t == LogType.Exception) m_log.Add(c + "\n" + s); };
			Application.logMessageReceived += m_onLog;
		}

		public override void Dispose()
		{
			Application.logMessageReceived -= m_onLog;
			base.Dispose();
		}

		#region the engine's part: scene and prefab objects

		private static T Set<T>(T obj, string field, object value)
		{
			for (System.Type t = obj.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (f != null) { f.SetValue(obj, value); return obj; }
			}
			throw new System.MissingFieldException(obj.GetType().Name, field);
		}

		private static T Add<T>(Transform parent, string name) where T : Component
		{
			GameObject go = new GameObject(name);
			go.transform.parent = parent;
			return go.AddComponent<T>();
		}

		/// <summary>The player as its prefab holds it, given the chosen character's data.</summary>
		private static Player SpawnPlayer()
		{
			GameObject go = new GameObject("player");
			go.SetActive(false);
			go.AddComponent<Animator>();
			Player player = go.AddComponent<Player>();
			go.SetActive(true);
			player.Spawn(ObjectTools.CreateBaseEntityData(101000));
			return player;
		}

		/// <summary>A world object as its prefab holds it, spawned from its data.</summary>
		private static T Spawn<T>(int id) where T : Entity
		{
			T e = new GameObject(id.ToString()).AddComponent<T>();
			e.Spawn(ObjectTools.CreateBaseEntityData(id));
			return e;
		}

		/// <summary>A door of the scene: its prefab's collider, spawned from the scene file's entry.</summary>
		private static T SpawnDoor<T>(int lockType, int keyType, int lockId) where T : Door
		{
			GameObject go = new GameObject("door");
			go.SetActive(false);
			go.transform.position = new Vector3(0f, 0f, 1.5f);
			go.AddComponent<BoxCollider>();
			go.AddComponent<Rigidbody>();
			T door = go.AddComponent<T>();
			go.SetActive(true);
			ValueDictionary entry = ObjectTools.CreateBaseEntityData(901001).Serialize().ToDictionary();
			ValueDictionary d = entry["door"].ToDictionary();
			d["range"] = 90f;
			d["lock_type"] = lockType;
			d["key_type"] = keyType;
			d["locked_type"] = lockType == 0 ? 0 : 1;
			d["lock_id"] = lockId;
			door.Spawn(ObjectTools.CreateBaseEntityData(901001, entry));
			return door;
		}

		/// <summary>Runs frames (InfoManager's licence check has asked to quit; a test runs on behind it).</summary>
		private static void Frames(int n)
		{
			for (int i = 0; i < n; i++)
				EngineHost.RunFrame();
		}

		private static InventoryItem Give(Player player, int id, int quantity)
		{
			ItemData data = ObjectTools.CreateBaseEntityData(id) as ItemData;
			data.quantity = quantity;
			return player.inventory.Add(data);
		}

		private static int Count(Inventory inventory, int id)
		{
			InventoryItem item = inventory.Find(InfoManager.GetItemInfo(id));
			return item == null ? 0 : item.quantity;
		}

		#endregion

		[Fact]
		public void GathersByHandAndDigsSnowWithASpade()
		{
			LoadGameData();
			SceneUIHandler handler = new GameObject("ui_handler").AddComponent<SceneUIHandler>();
			Player player = SpawnPlayer();

			// Brushwood is gathered by hand on the held use: three in stock, each unit with one more
			// for Ingvar's gathering skill.
			ResourceSource brushwood = Spawn<ResourceSource>(807004);
			for (int i = 0; i < 4; i++)
				handler.ProcessUseEntity(brushwood, true);
			Assert.Equal(6, Count(player.inventory, 610004));
			Assert.False(brushwood.canUse);

			// The snowdrift needs a spade in the inventory.
			ResourceSource snow = Spawn<ResourceSource>(807003);
			handler.ProcessUseEntity(snow, true);
			Assert.Equal(0, Count(player.inventory, 603239));
			Give(player, 610003, 1);
			handler.ProcessUseEntity(snow, true);
			Assert.Equal(2, Count(player.inventory, 603239));
			Assert.True(m_log.Count == 0, string.Join("\n", m_log));
		}
	
		[Fact]
		public void OpensClosesAndBreaksADoor()
		{
			LoadGameData();
			SceneUIHandler handler = new GameObject("ui_handler").AddComponent<SceneUIHandler>();
			SpawnPlayer();
			HingedDoor door = SpawnDoor<HingedDoor>(0, 0, -1);

			handler.ProcessUseEntity(door, false);
			Assert.Equal(DoorStatus.Opening, door.status);
			Frames(60);
			Assert.Equal(DoorStatus.Opened, door.status);
			Assert.Equal(90f, door.rotation.eulerAngles.y, 1);

			handler.ProcessUseEntity(door, false);
			Frames(60);
			Assert.Equal(DoorStatus.Closed, door.status);
			Assert.Equal(0f, door.rotation.eulerAngles.y, 1);

			// Two blows of 60 break the door of 100 health; a broken door no longer opens.
			for (int i = 0; i < 2; i++)
			{
				HitData hit = new HitData();
				hit.type = HitType.Direct;
				hit.damageData.damage = 60f;
				door.OnHit(hit);
			}
			Assert.True(door.isBroken);
			Assert.False(door.canUse);
			Assert.False(door.Toggle(Player.instance));
			Assert.True(m_log.Count == 0, string.Join("\n", m_log));
		}
	}
}
