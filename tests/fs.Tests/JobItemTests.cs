using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Xunit;
using Xunit.Abstractions;

namespace fs.Tests
{
	/// <summary>
	/// The item jobs (16, 17, 19-22), run on a player and items built as their prefabs hold them.
	/// </summary>
	public class JobItemTests : GameTest
	{
		readonly ITestOutputHelper m_out;
		readonly System.IO.StringWriter m_log = new System.IO.StringWriter();
		readonly List<string> m_faults = new List<string>();
		readonly Application.LogCallback m_onLog;

		public JobItemTests(ITestOutputHelper o)
		{
			m_out = o;
			Console.SetOut(m_log);
			m_onLog = (c, st, t) => { if (t == LogType.Exception) m_faults.Add(c + "\n" + st); };
			Application.logMessageReceived += m_onLog;
		}

		public override void Dispose()
		{
			Application.logMessageReceived -= m_onLog;
			m_out.WriteLine(m_log.ToString());
			base.Dispose();
		}

		// Prefabs are assets, not scene objects: they sit under an inactive holder, so they never wake,
		// and Resources.Load hands them out by path as the engine would.
		GameObject m_assets;

		static void Set(object target, string field, object value)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (f != null) { f.SetValue(target, value); return; }
			}
			throw new MissingFieldException(target.GetType().Name, field);
		}

		// InfoManager.Awake asked to quit at the licence check, so RunFrames would stop at once.
		static void Frames(int n)
		{
			for (int i = 0; i < n; i++) EngineHost.RunFrame();
		}

		static GameObject Child(GameObject parent, string name)
		{
			GameObject go = new GameObject(name);
			go.transform.parent = parent.transform;
			return go;
		}

		GameObject Asset(string path, params Type[] components)
		{
			if (m_assets == null) { m_assets = new GameObject("assets"); m_assets.SetActive(false); }
			GameObject go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
			go.transform.parent = m_assets.transform;
			foreach (Type t in components) go.AddComponent(t);
			var cache = (Dictionary<string, UnityEngine.Object>)typeof(Resources).GetField("s_cache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			cache["UnityEngine.Object:" + path] = go;
			cache["UnityEngine.GameObject:" + path] = go;
			cache["UnityEngine.Transform:" + path] = go.transform;
			return go;
		}

		/// <summary>
		/// The world scene's managers and the player, as the scene and the player's prefab hold them.
		/// </summary>
		Player World()
		{
			LoadGameData();
			Asset("core/minimap");
			foreach (string item in new[] { "firewood", "canned_meat", "batteries", "backpack", "jacket", "campfire_kit" })
				Asset("items/" + item, typeof(MiscItem), typeof(BoxCollider), typeof(Rigidbody));
			Asset("items/axe", typeof(WeaponItem), typeof(BoxCollider), typeof(Rigidbody));
			Asset("items/bottle", typeof(WeaponItem), typeof(BoxCollider), typeof(Rigidbody));
			Child(Asset("items/flashlight", typeof(FlashlightItem), typeof(BoxCollider), typeof(Rigidbody)), "light").AddComponent<Light>();
			Asset("props/campfire", typeof(Campfire), typeof(BoxCollider));
			// The pools' prefabs: bullets, effects and the base sound.
			Asset("bullets/bullet", typeof(BulletGunPowder));
			Asset("bullets/clot", typeof(BulletClot));
			Asset("effects/impact", typeof(Impact));
			GameObject muzzle = Asset("effects/muzzle", typeof(Muzzle));
			muzzle.GetComponent<Muzzle>().m_flashSource = Child(muzzle, "flash").AddComponent<Light>();
			Asset("audio/base_sound_prefab", typeof(AudioSource), typeof(AudioObject));

			// The managers of the pre_load scene that stay for the game.
			new GameObject("input").AddComponent<InputManager>();
			new GameObject("video").AddComponent<VideoManager>();
			new GameObject("audio", typeof(AudioReverbFilter), typeof(AudioManager));
			new GameObject("core").AddComponent<CoreManager>();
			new GameObject("scene").AddComponent<SceneManager>();
			new GameObject("noise").AddComponent<NoiseManager>();
			GameObject pools = new GameObject("pools");
			pools.SetActive(false);
			pools.AddComponent<PoolManager>().m_tempStorage = Child(pools, "temp").transform;
			pools.SetActive(true);
			new GameObject("ui").AddComponent<SceneUIHandler>();
			GameObject w = new GameObject("weather");
			w.SetActive(false);
			w.AddComponent<WeatherManager>().m_sun = new GameObject("sun").AddComponent<Light>();
			w.SetActive(true);
			GameObject cam = new GameObject("camera");
			cam.SetActive(false);
			cam.AddComponent<Camera>();
			cam.AddComponent<Antialiasing>();
			cam.AddComponent<HeightDepthOfField>();
			cam.AddComponent<ScreenSpaceAmbientObscurance>();
			cam.AddComponent<VignetteAndChromaticAberration>();
			cam.AddComponent<FrostEffect>();
			cam.AddComponent<BloodVignetteEffect>();
			cam.AddComponent<HearingEffect>();
			PlayerCamera pc = cam.AddComponent<PlayerCamera>();
			pc.m_frostEffectCurve = new AnimationCurve();
			pc.m_hearingCamera = new GameObject("hearing").AddComponent<Camera>();
			cam.SetActive(true);
			EngineHost.RunFrame();

			GameObject go = new GameObject("player");
			go.SetActive(false);
			Player player = go.AddComponent<Player>();
			var hands = new List<Transform>();
			for (int i = 0; i < 4; i++) { hands.Add(new GameObject("hand" + i).transform); hands[i].parent = go.transform; }
			player.m_handsPivots = hands;
			player.m_flashligthPivot = Child(go, "flashlight_pivot").transform;
			go.AddComponent<Animator>();
			go.AddComponent<LineRenderer>();
			go.AddComponent<Highlightable>();
			FallDetector fall = Child(go, "fall").AddComponent<FallDetector>();
			go.SetActive(true);
			player.Spawn(ObjectTools.CreateBaseEntityData(101000));

			// The ground the player stands on; the engine tells the fall detector it touches it.
			BoxCollider ground = new GameObject("ground").AddComponent<BoxCollider>();
			ground.size = new Vector3(100f, 1f, 100f);
			ground.transform.position = new Vector3(0f, -0.5f, 0f);
			fall.gameObject.SendMessage("OnTriggerEnter", ground);
			EngineHost.RunFrame();
			return player;
		}

		/// <summary>
		/// The amount dialog of the scene's UI: a slider and OK / Cancel buttons set in its inspector.
		/// </summary>
		static AmountSelector AmountDialog(out UISlider slider, out UIButton ok)
		{
			GameObject go = new GameObject("amount");
			go.SetActive(false);
			slider = Child(go, "slider").AddComponent<UISlider>();
			UIIntSlider intSlider = slider.gameObject.AddComponent<UIIntSlider>();
			Set(intSlider, "m_pSlider", slider);
			ok = Child(go, "ok").AddComponent<UIButton>();
			AmountSelector selector = go.AddComponent<AmountSelector>();
			Set(selector, "m_pSlider", intSlider);
			Set(selector, "m_pBtnOk", ok);
			Set(selector, "m_pBtnCancel", Child(go, "cancel").AddComponent<UIButton>());
			go.SetActive(true);
			return selector;
		}

		InventoryItem Give(Player player, int id, int quantity = 1)
		{
			ItemData data = ItemTools.CreateItemData(InfoManager.GetItemInfo(id));
			data.quantity = quantity;
			return player.inventory.AddImmediately(data);
		}

		Item Lay(int id, int quantity, Vector3 at)
		{
			ItemData data = ItemTools.CreateItemData(InfoManager.GetItemInfo(id));
			data.quantity = quantity;
			return Item.Spawn(data, at);
		}

		[Fact]
		public void PicksUpAWholeStackOrTheAmountChosen()
		{
			Player player = World();
			Item wood = Lay(610004, 3, new Vector3(1f, 0f, 0f));
			Assert.True(SceneUIHandler.instance.ProcessUseEntity(wood, false));
			EngineHost.RunFrame();
			Assert.Equal(3, player.inventory.Find(InfoManager.GetItemInfo(610004)).quantity);
			Assert.True(wood == null);

			// 30 firewood weigh more than the player may carry (25): the amount dialog asks how many.
			AmountSelector selector = AmountDialog(out UISlider slider, out UIButton ok);
			wood = Lay(610004, 30, new Vector3(1f, 0f, 0f));
			Assert.True(SceneUIHandler.instance.ProcessUseEntity(wood, false));
			Assert.True(selector.isOpened);
			Assert.False(ok.isEnabled);
			slider.value = 10f / 29f;
			Assert.Equal(11, selector.selectedAmount);
			Assert.True(ok.isEnabled);
			UICamera.Notify(ok.gameObject, "OnClick", null);
			EngineHost.RunFrame();
			Assert.False(selector.isOpened);
			Assert.Equal(14, player.inventory.Find(InfoManager.GetItemInfo(610004)).quantity);
			Assert.Equal(19, wood.inventoryItem.quantity);
			Assert.Empty(m_faults);
		}
	
		[Fact]
		public void DropsBreaksDownRechargesAndFoodRots()
		{
			Player player = World();
			InventoryItem wood = Give(player, 610004, 5);
			Assert.True(player.DropItem(Inventory.Subtract(wood, 2)));
			Assert.Equal(3, wood.quantity);
			Item dropped = null;
			foreach (Item i in UnityEngine.Object.FindObjectsOfType<Item>())
				if (i.inventoryItem != null && i.inventoryItem.id == 610004) dropped = i;
			Assert.NotNull(dropped);
			Assert.Equal(2, dropped.inventoryItem.quantity);
			Assert.Equal(0f, dropped.position.y, 3);
			Assert.True((dropped.position - player.position).magnitude <= 1.25f);

			InventoryItem backpack = Give(player, 607001);
			Assert.True(ItemTools.BreakItem(backpack, 1, out List<InventoryItem> parts));
			Assert.Null(player.inventory.Find(InfoManager.GetItemInfo(607001)));
			Assert.Equal(2, player.inventory.Find(InfoManager.GetItemInfo(610005)).quantity);

			InventoryItem flashlight = Give(player, 602001);
			flashlight.data.Recharge(-1f);
			Give(player, 610001, 2);
			Assert.True(Inventory.Recharge(flashlight, 1).success);
			Assert.Equal(1f, flashlight.data.energyResource, 3);
			Assert.Equal(1, player.inventory.Find(InfoManager.GetItemInfo(610001)).quantity);

			// Canned meat keeps 240 hours of game time; the player's update checks for rot.
			InventoryItem meat = Give(player, 603101, 2);
			Frames(8);
			Assert.False(meat.data.isRotten);
			ValueDictionary time = new ValueDictionary();
			time["game_time"] = 241f;
			WeatherManager.instance.Deserialize(time);
			Frames(8);
			Assert.True(meat.data.isRotten);
			Assert.Empty(m_faults);
		}
	
		[Fact]
		public void FlashlightTogglesOnAPressAndRechargesOnAHold()
		{
			Player player = World();
			InventoryItem flashlight = Give(player, 602001);
			Give(player, 610001, 1);
			Assert.True(player.EquipSlot(player.gadget1Slot, flashlight));
			FlashlightItem held = player.flashlight.item as FlashlightItem;
			Assert.NotNull(held);

			// A short press of the flashlight key switches it on; the charge then runs down.
			EngineHost.SetKey(KeyCode.F, true);
			Frames(2);
			EngineHost.SetKey(KeyCode.F, false);
			Frames(2);
			Assert.True(held.isActivated);
			Assert.True(held.m_light.enabled);
			Frames(10);
			Assert.True(flashlight.data.energyResource < 1f);

			// Held for a second, the key recharges it from a battery.
			EngineHost.SetKey(KeyCode.F, true);
			Frames(60);
			EngineHost.SetKey(KeyCode.F, false);
			Frames(2);
			Assert.Equal(1f, flashlight.data.energyResource, 3);
			Assert.Null(player.inventory.Find(InfoManager.GetItemInfo(610001)));
			Assert.True(held.isActivated);

			EngineHost.SetKey(KeyCode.F, true);
			Frames(2);
			EngineHost.SetKey(KeyCode.F, false);
			Frames(2);
			Assert.False(held.isActivated);
			Assert.False(held.m_light.enabled);
			Assert.Empty(m_faults);
		}
	
		[Fact]
		public void ThrowsABottleThatBreaksOnImpact()
		{
			Player player = World();
			InventoryItem bottles = Give(player, 601004, 3);
			Assert.True(player.EquipSlot(player.weapon1Slot, bottles));

			// Key 1 takes the bottle in hand; the equip clip calls its events.
			EngineHost.SetKey(KeyCode.Alpha1, true);
			Frames(2);
			EngineHost.SetKey(KeyCode.Alpha1, false);
			player.gameObject.SendMessage("OnChangeLayer");
			player.gameObject.SendMessage("OnChangeLayerEnd");
			Frames(2);
			Assert.Same(player.weapon1Slot, player.activeWeapon);

			// Fire pressed aims, released throws at the cursor; the throw clip calls OnAttack.
			EngineHost.mousePosition = new Vector3(Screen.width * 0.7f, Screen.height * 0.5f, 0f);
			EngineHost.SetMouseButton(0, true);
			Frames(5);
			EngineHost.SetMouseButton(0, false);
			Frames(2);
			player.gameObject.SendMessage("OnAttack", 1);
			Assert.Equal(2, bottles.quantity);
			Item thrown = null;
			foreach (Item i in UnityEngine.Object.FindObjectsOfType<Item>())
				if (i.isThrown) thrown = i;
			Assert.NotNull(thrown);

			// The engine reports the hit; hard enough, the bottle breaks.
			thrown.gameObject.SendMessage("OnCollisionEnter", new Collision { relativeVelocity = new Vector3(0f, -1f, 0f) });
			Frames(1);
			Assert.False(thrown == null);
			thrown.gameObject.SendMessage("OnCollisionEnter", new Collision { relativeVelocity = new Vector3(0f, -5f, 0f) });
			Frames(1);
			Assert.True(thrown == null);
			Assert.Empty(m_faults);
		}
	}
}
