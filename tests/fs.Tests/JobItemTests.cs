/*
 * Builds a small world scene by hand and drives the player's item handling through it: picking up,
 * dropping, breaking down, recharging, rotting, equipping, throwing and placing items. World
 * registers every prefab the game loads by path, creates the managers and the camera, spawns the
 * player and gives it a ground, then returns the player for each test. InventoryScreen,
 * AmountDialog, EquipmentSlot and InventoryList build the UI objects that the world's scene UI
 * would hold, and a test passes them in through World's callback so that they exist before the
 * player spawns. The tests then press keys, move the mouse, send the engine's messages by hand and
 * check the inventory and the world objects.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Xunit;

namespace fs.Tests
{
	/// <summary>
	/// The item jobs (16, 17, 19-22), run on a player and items built as their prefabs hold them.
	/// </summary>
	public class JobItemTests : GameTest
	{
		/// <summary>
		/// Runs before the base class tears down the world, so the game is unpaused while the
		/// managers still exist.
		/// </summary>
		public override void Dispose()
		{
			// The LUCH screen pauses the game; the pause is static and outlives the test's world.
			CoreManager.Resume();
			base.Dispose();
		}

		// Frames run on behind the licence check's request to quit, as the test begins behind it.
		static void Frames(int n)
		{
			for (int i = 0; i < n; i++) EngineHost.RunFrame();
		}

		/// <summary>
		/// A prefab at its resource path: kept inactive by the engine, so it never wakes itself.
		/// </summary>
		static GameObject Asset(string path, params Type[] components)
		{
			// The object is named after the last part of the path, so "items/axe" gives "axe", and
			// a path with no slash keeps its whole name.
			GameObject go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
			EngineHost.SetPrefab(path, go);
			// The components go on after the object is registered; each type must be a Component
			// type, or AddComponent fails.
			foreach (Type t in components) go.AddComponent(t);
			return go;
		}

		/// <summary>
		/// The world scene's managers and the player, as the scene and the player's prefab hold them.
		/// </summary>
		Player World(Action sceneUI = null)
		{
			// The item and entity info must be loaded before any prefab path or item id below is
			// looked up.
			LoadGameData();
			Asset(Consts.P_MINIMAP);
			// Each of these item prefabs gets the same three components, so any item the tests
			// spawn has a collider and a body to drop and pick up.
			foreach (string item in new[] { "firewood", "sleeping_bag", "raw_fish", "canned_meat", "batteries", "backpack", "jacket", "campfire_kit" })
				Asset("items/" + item, typeof(MiscItem), typeof(BoxCollider), typeof(Rigidbody));
			Asset("items/axe", typeof(WeaponItem), typeof(BoxCollider), typeof(Rigidbody));
			Asset("items/bottle", typeof(WeaponItem), typeof(BoxCollider), typeof(Rigidbody));
			Asset("items/bandage", typeof(MedItem), typeof(BoxCollider), typeof(Rigidbody));
			// The flashlight's light sits on a child, as Child creates one under the prefab's
			// root.
			Child(Asset("items/flashlight", typeof(FlashlightItem), typeof(BoxCollider), typeof(Rigidbody)), "light").AddComponent<Light>();
			GameObject fire = Asset("props/campfire", typeof(AudioSource), typeof(Campfire), typeof(BoxCollider));
			Campfire campfire = fire.GetComponent<Campfire>();
			campfire.m_phantomMaterial = new Material(Shader.Find("Standard"));
			campfire.m_light = Child(fire, "light").AddComponent<Light>();
			campfire.m_fireSystem = Child(fire, "fire").AddComponent<ParticleSystem>();
			campfire.m_smokeSystem = Child(fire, "smoke").AddComponent<ParticleSystem>();
			campfire.m_fireSystem.gameObject.AddComponent<MeshRenderer>();
			campfire.m_smokeSystem.gameObject.AddComponent<MeshRenderer>();
			// One empty curve object is shared by all four light curves. Empty curves and
			// gradients are enough for the campfire's fields to be non-null.
			campfire.m_lightYPosition = campfire.m_lightRange = campfire.m_lightIntensity = campfire.m_lightShadowStrength = new AnimationCurve();
			campfire.m_lightColor = new Gradient();
			Asset("props/radio", typeof(Radio), typeof(BoxCollider)).GetComponent<Radio>().m_phantomMaterial = new Material(Shader.Find("Standard"));
			GameObject bag = Asset("props/sleeping_bag", typeof(PortableRestingPlace), typeof(BoxCollider));
			bag.GetComponent<PortableRestingPlace>().m_phantomMaterial = new Material(Shader.Find("Standard"));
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
			// The object stays inactive while m_tempStorage is set because Unity calls Awake only
			// when an object becomes active. The pool manager therefore wakes with its storage
			// already assigned.
			GameObject pools = new GameObject("pools");
			pools.SetActive(false);
			pools.AddComponent<PoolManager>().m_tempStorage = Child(pools, "temp").transform;
			pools.SetActive(true);
			// A test that needs its own scene UI builds it here. Otherwise a bare SceneUIHandler
			// serves, and its instance is what ProcessUseEntity is called on below.
			if (sceneUI != null) sceneUI();
			else new GameObject("ui").AddComponent<SceneUIHandler>();
			GameObject w = new GameObject("weather");
			// The weather object, like the pools and the camera, is filled while inactive so that
			// its Awake sees the sun and the wind sources.
			w.SetActive(false);
			WeatherManager weather = w.AddComponent<WeatherManager>();
			weather.m_sun = new GameObject("sun").AddComponent<Light>();
			weather.m_windLightSource = Add<AudioSource>(w, "wind_light");
			weather.m_windMediumSource = Add<AudioSource>(w, "wind_medium");
			weather.m_windHighSource = Add<AudioSource>(w, "wind_high");
			w.SetActive(true);
			GameObject cam = new GameObject("camera");
			cam.SetActive(false);
			// The image effects and PlayerCamera are added together on one camera object before it
			// wakes, so PlayerCamera can find the effects when it starts.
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
			// One frame lets the managers wake and start before the player is spawned against
			// them.
			EngineHost.RunFrame();

			// The player's prefab at its info's path, spawned by the game.
			PlayerData data = ObjectTools.CreateBaseEntityData(101000) as PlayerData;
			GameObject go = Asset(data.baseEntityInfo.prefab, typeof(Player), typeof(Animator), typeof(LineRenderer), typeof(Highlightable));
			Player prefab = go.GetComponent<Player>();
			// The prefab holds four hand pivots and a flashlight pivot; the player's code uses
			// them when items are held.
			for (int i = 0; i < 4; i++)
				prefab.m_handsPivots.Add(Child(go, "hand" + i).transform);
			prefab.m_flashligthPivot = Child(go, "flashlight_pivot").transform;
			Child(go, "fall").AddComponent<FallDetector>();
			PlayerWorld.SnowSourcePrefab();
			// Spawn runs at the origin, on top of the ground made below.
			Player player = Player.Spawn(data, Vector3.zero, Quaternion.identity);

			// The ground the player stands on; the engine tells the fall detector it touches it.
			BoxCollider ground = new GameObject("ground").AddComponent<BoxCollider>();
			// A 100 by 1 by 100 box centred at y = -0.5 has its top face at y = 0. This is why
			// dropped and placed objects are checked for a height of 0.
			ground.size = new Vector3(100f, 1f, 100f);
			ground.transform.position = new Vector3(0f, -0.5f, 0f);
			// The trigger message is sent by hand because this world runs no physics step that
			// would raise it.
			player.GetComponentInChildren<FallDetector>().SendMessage("OnTriggerEnter", ground);
			EngineHost.RunFrame();
			return player;
		}

		/// <summary>
		/// The amount dialog of the scene's UI: a slider and OK / Cancel buttons set in its inspector.
		/// </summary>
		static AmountSelector AmountDialog(out UISlider slider, out UIButton ok)
		{
			GameObject go = new GameObject("amount");
			// The dialog's fields are set while it is inactive, so AmountSelector wakes with its
			// slider and buttons in place.
			go.SetActive(false);
			slider = Child(go, "slider").AddComponent<UISlider>();
			// The integer slider wraps the plain slider. Tests move slider.value, a fraction from
			// 0 to 1, and read the whole count back from the selector.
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

		/// <summary>
		/// Creates fresh item data from the info for the id, sets its count and adds it at once. It
		/// returns the inventory entry, whose quantity the tests then follow.
		/// </summary>
		InventoryItem Give(Player player, int id, int quantity = 1)
		{
			ItemData data = ItemTools.CreateItemData(InfoManager.GetItemInfo(id));
			data.quantity = quantity;
			return player.inventory.AddImmediately(data);
		}

		static UISlotItem EquipmentSlot(UIEntityWindow window, int supportedType)
		{
			UISlotItem slot = Add<UISlotItem>(window.gameObject, "slot" + supportedType);
			slot.gameObject.AddComponent<BoxCollider>();
			UIDragableItem shown = Add<UIDragableItem>(slot.gameObject, "item");
			Set(shown, "m_pLabel", shown.gameObject.AddComponent<UILabel>());
			Set(slot, "m_pItem", shown);
			Set(slot, "m_pParentWindow", window);
			// Fourteen flags, one per item type, with only supportedType set, so the slot accepts
			// one type. A supportedType outside 0 to 13 throws IndexOutOfRangeException.
			bool[] types = new bool[14];
			types[supportedType] = true;
			Set(slot, "m_pSupportedItemTypes", types);
			return slot;
		}

		static UISlotInventory InventoryList(UIEntityWindow window)
		{
			UISlotInventory list = Add<UISlotInventory>(window.gameObject, "list");
			list.gameObject.AddComponent<BoxCollider>();
			Set(list, "m_pParentWindow", window);
			Set(list, "m_pScrollView", list.gameObject.AddComponent<UIScrollView>());
			Set(list, "m_pItemsGrid", Add<UIGrid>(list.gameObject, "grid"));
			// The row prefab is registered at its resource path, and the list clones it for each
			// item it shows.
			UIDragableItem row = Asset("ui/inventory_row", typeof(UIDragableItem), typeof(BoxCollider)).GetComponent<UIDragableItem>();
			Set(row, "m_pLabel", row.gameObject.AddComponent<UILabel>());
			Set(list, "m_pPrefabItem", row);
			return list;
		}

		/// <summary>
		/// The scene's UI with the LUCH screen: the inventory list on the left, the equipment on the
		/// right, as the scene's inspector sets them.
		/// </summary>
		UIPanelInfo InventoryScreen(out UIPanelInventory inventory)
		{
			GameObject ui = new GameObject("ui");
			ui.SetActive(false);
			UIRoot root = ui.AddComponent<UIRoot>();
			ui.AddComponent<UIPanel>();
			UIObjectManager objManager = ui.AddComponent<UIObjectManager>();
			Set(objManager, "m_pUIRoot", root);
			// The LUCH object holds both panels, and its on/off button is a sprite with a UIButton
			// beside it.
			UILUCH luch = Add<UILUCH>(ui, "luch");
			UISprite onOff = Add<UISprite>(luch.gameObject, "on_off");
			onOff.gameObject.AddComponent<UIButton>();
			Set(luch, "m_pBtnOnOff", onOff);

			inventory = Add<UIPanelInventory>(luch.gameObject, "inventory");
			Set(inventory, "m_pItemsSlot", InventoryList(inventory));
			Set(inventory, "m_pSelectedItemInfo", Add<UIItemFullInfo>(inventory.gameObject, "selected"));

			UIPanelInfo info = Add<UIPanelInfo>(luch.gameObject, "info");
			Set(info, "m_pSlotWeaponPrimary", EquipmentSlot(info, 1));
			Set(info, "m_pSlotBody", EquipmentSlot(info, 5));
			// Each panel gets its own tab, and the LUCH screen is given the same two panels to set
			// up when it opens.
			foreach (UILUCHPanel panel in new UILUCHPanel[] { inventory, info })
			{
				UIPanelTab tab = Add<UIPanelTab>(panel.gameObject, "tab");
				Set(tab, "m_pButton", tab.GetComponent<UIButton>());
				Set(panel, "m_pTab", tab);
			}
			Set(luch, "m_pInitPanels", new UILUCHPanel[] { inventory, info });

			SceneUIManager manager = ui.AddComponent<SceneUIManager>();
			Set(manager, "m_pUIObjManager", objManager);
			Set(manager, "m_pLUCH", luch);
			Set(manager, "m_pDragIcon", Add<UITexture>(ui, "drag_icon"));
			Set(manager, "m_pWindowDetector", Add<WindowDetector>(ui, "window_detector"));
			Set(manager, "m_pHintWindow", Add<WindowHint>(ui, "hint"));
			ui.SetActive(true);
			// The equipment panel is returned and the inventory panel comes back through the out
			// parameter. Both belong to the one UI object made active just above.
			return info;
		}

		Item Lay(int id, int quantity, Vector3 at)
		{
			ItemData data = ItemTools.CreateItemData(InfoManager.GetItemInfo(id));
			data.quantity = quantity;
			// Unlike Give, this places the item in the world at the given spot instead of in an
			// inventory.
			return Item.Spawn(data, at);
		}

		[Fact]
		public void PicksUpAWholeStackOrTheAmountChosen()
		{
			Player player = World();
			Item wood = Lay(610004, 3, new Vector3(1f, 0f, 0f));
			// false asks for a short use, not a held one. A stack light enough to carry is taken
			// whole, so all 3 go into the inventory.
			Assert.True(SceneUIHandler.instance.ProcessUseEntity(wood, false));
			EngineHost.RunFrame();
			Assert.Equal(3, player.inventory.Find(InfoManager.GetItemInfo(610004)).quantity);
			// `== null` is used instead of Assert.Null because Unity's equality reports a
			// destroyed object as null while the C# reference still exists.
			Assert.True(wood == null);

			// 30 firewood weigh more than the player may carry (31): the amount dialog asks how many.
			AmountSelector selector = AmountDialog(out UISlider slider, out UIButton ok);
			// The player already carries 3, so taking all 30 would go over the limit given in the
			// comment above, and the dialog opens instead of a direct pickup.
			wood = Lay(610004, 30, new Vector3(1f, 0f, 0f));
			Assert.True(SceneUIHandler.instance.ProcessUseEntity(wood, false));
			Assert.True(selector.isOpened);
			// OK stays disabled until the slider is moved.
			Assert.False(ok.isEnabled);
			// The test expects 11 from a slider at 10/29. After OK the inventory holds 3 + 11 =
			// 14, and 30 - 11 = 19 stay in the item on the ground.
			slider.value = 10f / 29f;
			Assert.Equal(11, selector.selectedAmount);
			Assert.True(ok.isEnabled);
			// The click goes through UICamera.Notify, as the engine would send it to the button.
			UICamera.Notify(ok.gameObject, "OnClick", null);
			EngineHost.RunFrame();
			Assert.False(selector.isOpened);
			Assert.Equal(14, player.inventory.Find(InfoManager.GetItemInfo(610004)).quantity);
			Assert.Equal(19, wood.inventoryItem.quantity);
			Assert.Empty(m_log);
		}

		[Fact]
		public void DropsBreaksDownRechargesAndFoodRots()
		{
			Player player = World();
			InventoryItem wood = Give(player, 610004, 5);
			// Subtract splits 2 off the stack of 5, leaving 3 in the inventory. The 2 are dropped
			// as a new world item.
			Assert.True(player.DropItem(Inventory.Subtract(wood, 2)));
			Assert.Equal(3, wood.quantity);
			Item dropped = Find<Item>(i => i.inventoryItem != null && i.inventoryItem.id == 610004);
			Assert.NotNull(dropped);
			Assert.Equal(2, dropped.inventoryItem.quantity);
			Assert.Equal(0f, dropped.position.y, 3);
			// The drop lands on the ground's top face at y = 0 and within 1.25 units of the
			// player.
			Assert.True((dropped.position - player.position).magnitude <= 1.25f);

			InventoryItem backpack = Give(player, 607001);
			// Breaking the single entry removes it from the inventory and adds its parts; 2 of one
			// part are expected here.
			Assert.True(ItemTools.BreakItem(backpack, 1, out List<InventoryItem> parts));
			Assert.Null(player.inventory.Find(InfoManager.GetItemInfo(607001)));
			Assert.Equal(2, player.inventory.Find(InfoManager.GetItemInfo(610005)).quantity);

			InventoryItem flashlight = Give(player, 602001);
			// A charge of -1 drains the flashlight before it is recharged.
			flashlight.data.Recharge(-1f);
			Give(player, 610001, 2);
			// One recharge fills it to 1 and uses 1 of the 2 entries given, leaving 1.
			Assert.True(Inventory.Recharge(flashlight, 1).success);
			Assert.Equal(1f, flashlight.data.energyResource, 3);
			Assert.Equal(1, player.inventory.Find(InfoManager.GetItemInfo(610001)).quantity);

			// Canned meat keeps 240 hours of game time; the player's update checks for rot.
			InventoryItem meat = Give(player, 603101, 2);
			Frames(8);
			Assert.False(meat.data.isRotten);
			ValueDictionary time = new ValueDictionary();
			// Setting the weather's game time to 241 hours, one past the 240 the meat keeps, makes
			// it rotten on the next update.
			time["game_time"] = 241f;
			WeatherManager.instance.Deserialize(time);
			Frames(8);
			Assert.True(meat.data.isRotten);
			Assert.Empty(m_log);
		}

		[Fact]
		public void RechargingWithoutBatteriesNamesThemInEitherLanguage()
		{
			Player player = World();
			InventoryItem flashlight = Give(player, 602001);
			// The flashlight is drained, and no batteries are given in this test, so both calls
			// fail and return their message.
			flashlight.data.Recharge(-1f);
			Game.language = "de";
			// Tr.Load reloads the texts after Game.language changes. The message names the missing
			// item in the newly loaded language.
			Tr.Load();
			Assert.Equal("Zum Aufladen brauchst du 'Batterien'", Inventory.Recharge(flashlight, 1).message);
			Game.language = "en";
			Tr.Load();
			Assert.Equal("You need 'Batteries' to recharge", Inventory.Recharge(flashlight, 1).message);
		}

		[Fact]
		public void FlashlightTogglesOnAPressAndRechargesOnAHold()
		{
			Player player = World();
			InventoryItem flashlight = Give(player, 602001);
			// The flashlight goes into the first gadget slot, and player.flashlight holds the
			// world item made for it.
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
			// The light is on for ten frames, so its charge falls below full.
			Frames(10);
			Assert.True(flashlight.data.energyResource < 1f);

			// Held for a second, the key recharges it from a battery: none, nothing happens; then one.
			float left = flashlight.data.energyResource;
			EngineHost.SetKey(KeyCode.F, true);
			// Sixty frames of holding count as a hold. With no batteries the charge only keeps
			// running down while the light stays on.
			Frames(60);
			EngineHost.SetKey(KeyCode.F, false);
			Frames(1);
			Assert.True(flashlight.data.energyResource < left);
			InventoryItem batteries = Give(player, 610001, 2);
			EngineHost.SetKey(KeyCode.F, true);
			Frames(60);
			EngineHost.SetKey(KeyCode.F, false);
			Frames(2);
			// With two batteries given, the hold fills the charge to 1 and uses one of them, and
			// the light stays on.
			Assert.Equal(1f, flashlight.data.energyResource, 3);
			Assert.Equal(1, batteries.quantity);
			Assert.True(held.isActivated);

			// A second short press switches it off.
			EngineHost.SetKey(KeyCode.F, true);
			Frames(2);
			EngineHost.SetKey(KeyCode.F, false);
			Frames(2);
			Assert.False(held.isActivated);
			Assert.False(held.m_light.enabled);
			Assert.Empty(m_log);
		}

		[Fact]
		public void ThrowsABottleThatBreaksOnImpact()
		{
			Player player = World();
			InventoryItem bottles = Give(player, 601004, 3);
			// Three bottles are equipped as one stack in the first weapon slot.
			Assert.True(player.EquipSlot(player.weapon1Slot, bottles));

			// Key 1 takes the bottle in hand; the equip clip calls its events.
			EngineHost.SetKey(KeyCode.Alpha1, true);
			Frames(2);
			EngineHost.SetKey(KeyCode.Alpha1, false);
			// These two messages are sent by hand because no animation runs in this world.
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
			// The stack drops from 3 to 2 only when OnAttack arrives, and the thrown bottle is
			// then marked isThrown.
			player.gameObject.SendMessage("OnAttack", 1);
			Assert.Equal(2, bottles.quantity);
			Item thrown = Find<Item>(i => i.isThrown);
			Assert.NotNull(thrown);

			// The engine reports the hit; hard enough, the bottle breaks.
			thrown.gameObject.SendMessage("OnCollisionEnter", new Collision { relativeVelocity = new Vector3(0f, -1f, 0f) });
			Frames(1);
			Assert.False(thrown == null);
			thrown.gameObject.SendMessage("OnCollisionEnter", new Collision { relativeVelocity = new Vector3(0f, -5f, 0f) });
			Frames(1);
			Assert.True(thrown == null);
			Assert.Empty(m_log);
		}

		[Fact]
		public void PlacesACampfireFromItsKit()
		{
			Player player = World();
			InventoryItem kit = Give(player, 603301, 2);
			InventoryItem wood = Give(player, 610004, 2);

			// Setting the kit up shows the campfire as a phantom that follows the cursor.
			Assert.True(player.UseItem(kit));
			EngineHost.mousePosition = new Vector3(Screen.width * 0.6f, Screen.height * 0.5f, 0f);
			Frames(3);
			// The phantom is the only campfire in the scene at this point, so the first one found
			// is the phantom.
			Campfire phantom = Find<Campfire>(c => true);
			Assert.NotNull(phantom);
			Assert.True(phantom.isPhantom);

			// A spot is judged with the phantom standing on it: a stone beside it, off the way
			// from the player, bars the fire.
			Vector3 spot = player.position + (phantom.position.x > player.position.x ? Vector3.left : Vector3.right) * 2f;
			Assert.True(ChrTools.CanPlace(player, phantom, spot, Consts.LM_FLOOR, Consts.LM_PLAYER_USE_OBSTACLES, out Vector3 at, 3f));
			GameObject stone = new GameObject("stone") { layer = Consts.L_OBSTACLE };
			stone.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
			// A 0.2 unit stone 0.3 up and 0.4 to the side of the spot, on the obstacle layer,
			// makes the same check fail.
			stone.transform.position = spot + new Vector3(0f, 0.3f, 0.4f);
			Assert.False(ChrTools.CanPlace(player, phantom, spot, Consts.LM_FLOOR, Consts.LM_PLAYER_USE_OBSTACLES, out at, 3f));
			// DestroyImmediate removes the stone at once, so the placement below does not meet it.
			UnityEngine.Object.DestroyImmediate(stone);

			// The confirm button places it on the ground, lit, and takes one kit.
			EngineHost.SetMouseButton(0, true);
			Frames(1);
			EngineHost.SetMouseButton(0, false);
			Frames(1);
			Campfire placed = Find<Campfire>(c => !c.isPhantom);
			Assert.NotNull(placed);
			Assert.True(placed.isActivated);
			Assert.Equal(0f, placed.position.y, 3);
			// 3.01 allows for rounding over the 3 unit reach passed to CanPlace above.
			Assert.True((placed.position - player.position).magnitude <= 3.01f);
			// Placing uses one of the 2 kits and one of the 2 firewood.
			Assert.Equal(1, kit.quantity);
			Assert.Equal(1, wood.quantity);
			Assert.True(phantom == null);

			// A radio set is placed the same way and stands in the world as a radio.
			InventoryItem set = Give(player, 603401);
			Assert.True(player.UseItem(set));
			Frames(3);
			// With the mouse left where the campfire test put it, one click places the radio set,
			// and the whole entry leaves the inventory.
			Click();
			Radio radio = Find<Radio>(r => !r.isPhantom);
			Assert.NotNull(radio);
			Assert.Null(player.inventory.Find(InfoManager.GetItemInfo(603401)));
			Assert.Empty(m_log);
		}

		[Fact]
		public void EquipsByDragAndDropAndFromTheContextMenu()
		{
			UIPanelInfo equipment = null;
			UIPanelInventory inventory = null;
			// The callback builds the inventory screen in place of the default scene UI and
			// captures both panels for the test.
			Player player = World(() => equipment = InventoryScreen(out inventory));
			InventoryItem axe = Give(player, 601002);
			InventoryItem jacket = Give(player, 605001);
			// The LUCH opens on its inventory and info panels, and the frame after it fills their
			// rows and slots.
			SceneUIManager.instance.OpenLuch("Inventory", "Info");
			Frames(1);

			// The axe is dragged from the inventory list onto the primary weapon slot.
			UIDragableItem dragged = Find<UIDragableItem>(d => d.item == axe);
			UISlotItem weaponSlot = (UISlotItem)typeof(UIPanelInfo).GetField("m_pSlotWeaponPrimary", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(equipment);
			// A press followed by a drag end while the slot is hovered acts as a drop onto the
			// slot.
			dragged.gameObject.SendMessage("OnPress", true);
			UICamera.hoveredObject = weaponSlot.gameObject;
			dragged.gameObject.SendMessage("OnDragEnd");
			Assert.Same(axe, player.weapon1Slot.inventoryItem);
			Assert.Same(axe, weaponSlot.item);

			// The jacket is put on from its context menu, then taken off from the slot's menu.
			Invoke(new UIContextDragable(Find<UIDragableItem>(d => d.item == jacket && !d.item.isEquiped)), Tr.T("ui.action.equip"));
			Assert.Same(jacket, player.armorBodySlot.inventoryItem);
			UISlotItem bodySlot = (UISlotItem)typeof(UIPanelInfo).GetField("m_pSlotBody", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(equipment);
			Assert.Same(jacket, bodySlot.item);
			Invoke(new UIContextDragable(bodySlot.GetComponentInChildren<UIDragableItem>()), Tr.T("ui.action.unequip"));
			Assert.Null(player.armorBodySlot.inventoryItem);
			Assert.False(jacket.isEquiped);
			// Unequipping puts the jacket back in the player's inventory instead of dropping it.
			Assert.Same(player.inventory, jacket.inventory);

			// A bandage goes from its context menu into the first quick slot, its object in hand.
			InventoryItem bandage = Give(player, 603001, 2);
			// The bandage was added after the screen was filled, so the slots are refreshed to
			// make a row for it.
			SceneUIManager.instance.UpdateAllSlots();
			Invoke(new UIContextDragable(Find<UIDragableItem>(d => d.item == bandage)), Tr.T("ui.action.equip"));
			Assert.Same(bandage, player.item1Slot.inventoryItem);
			// Equipping the bandage also creates its world object, which is a MedItem.
			Assert.True(player.item1Slot.item is MedItem);
			Assert.Empty(m_log);
		}

		static void Invoke(UIContext menu, string label)
		{
			// Only the first action whose label matches runs, so labels are compared in the
			// current language's text.
			foreach (UIContext.Action a in menu.actions)
				if (a.labelText == label) { a.callback(); return; }
			// An exception is thrown when no label matches, so a missing action fails the test
			// instead of passing silently.
			throw new InvalidOperationException("no action " + label);
		}

		static T Find<T>(Predicate<T> match) where T : UnityEngine.Object
		{
			// Unity gives no order for FindObjectsOfType, so the predicate must single out the
			// object wanted; null comes back when none matches.
			foreach (T o in UnityEngine.Object.FindObjectsOfType<T>())
				if (match(o)) return o;
			return null;
		}

		void Click()
		{
			// Holds the left button down for one frame and releases it for one frame, as one
			// click.
			EngineHost.SetMouseButton(0, true);
			Frames(1);
			EngineHost.SetMouseButton(0, false);
			Frames(1);
		}

		[Fact]
		public void ABlockedSpotRefusesPlacingAndAPlacedBagPacksBackUp()
		{
			Player player = World();
			InventoryItem bag = Give(player, 603501);
			Assert.True(player.UseItem(bag));

			// A rock where the cursor points: the phantom stays, nothing is placed or spent.
			BoxCollider rock = new GameObject("rock").AddComponent<BoxCollider>();
			rock.gameObject.layer = Consts.L_OBSTACLE;
			// The rock sits near where the cursor points, on the obstacle layer, so the click is
			// refused.
			rock.transform.position = new Vector3(1.8f, 0.5f, 0f);
			EngineHost.mousePosition = new Vector3(Screen.width * 0.6f, Screen.height * 0.5f, 0f);
			Frames(2);
			Click();
			Assert.NotNull(Find<PortableRestingPlace>(p => p.isPhantom));
			Assert.Null(Find<PortableRestingPlace>(p => !p.isPhantom));
			Assert.Equal(1, bag.quantity);

			// Destroy takes effect at the end of a frame, so the frames that follow clear the way
			// before the next click.
			UnityEngine.Object.Destroy(rock.gameObject);
			Frames(2);
			Click();
			PortableRestingPlace placed = Find<PortableRestingPlace>(p => !p.isPhantom);
			Assert.NotNull(placed);
			Assert.Null(player.inventory.Find(InfoManager.GetItemInfo(603501)));

			// Held use on the placed bag packs it back into the inventory.
			Assert.True(SceneUIHandler.instance.ProcessUseEntity(placed, true));
			Frames(1);
			Assert.True(placed == null);
			Assert.NotNull(player.inventory.Find(InfoManager.GetItemInfo(603501)));
			Assert.Empty(m_log);
		}

		/// <summary>
		/// Takes the item bound to the key in hand, sending the equip animation's events by hand as
		/// the bottle test does.
		/// </summary>
		void TakeInHand(Player player, KeyCode key)
		{
			EngineHost.SetKey(key, true);
			Frames(1);
			EngineHost.SetKey(key, false);
			player.gameObject.SendMessage("OnChangeLayer");
			player.gameObject.SendMessage("OnChangeLayerEnd");
			Frames(1);
		}

		[Fact]
		public void DroppingTheAxeInHandAndThrowingTheLastBottleEmptyTheirSlots()
		{
			Player player = World();
			InventoryItem bottle = Give(player, 601004);
			InventoryItem axe = Give(player, 601002);
			player.EquipSlot(player.weapon1Slot, bottle);
			player.EquipSlot(player.weapon2Slot, axe);

			TakeInHand(player, KeyCode.Alpha2);
			Assert.Same(player.weapon2Slot, player.activeWeapon);
			Item held = player.weapon2Slot.item;
			// Dropping the item in hand empties its slot and clears the active weapon, and its
			// held object is destroyed.
			Assert.True(player.DropItem(axe));
			Frames(1);
			Assert.Null(player.weapon2Slot.inventoryItem);
			Assert.Null(player.activeWeapon);
			Assert.True(held == null);
			// The axe now lying in the world is found by its id and must not count as equipped.
			Assert.False(Find<Item>(i => i.inventoryItem != null && i.inventoryItem.id == 601002).isEquiped);

			TakeInHand(player, KeyCode.Alpha1);
			EngineHost.mousePosition = new Vector3(Screen.width * 0.7f, Screen.height * 0.5f, 0f);
			Click();
			// Throwing the only bottle removes it from the inventory and empties its slot.
			player.gameObject.SendMessage("OnAttack", 1);
			Frames(1);
			Assert.Null(player.inventory.Find(InfoManager.GetItemInfo(601004)));
			Assert.Null(player.weapon1Slot.inventoryItem);
			Assert.Null(player.activeWeapon);
			Assert.NotNull(Find<Item>(i => i.isThrown));
			Assert.Empty(m_log);
		}

		[Fact]
		public void AnItemTooHeavyToCarryStaysOnTheGround()
		{
			Player player = World();
			InventoryItem wood = Give(player, 610004, 30);

			// 30 kg carried of 31 (25 and 2 for each level of strength): a 1.2 kg jacket is too much and cannot be split.
			Item jacket = Lay(605001, 1, new Vector3(1f, 0f, 0f));
			Assert.True(SceneUIHandler.instance.ProcessUseEntity(jacket, false));
			Frames(1);
			Assert.False(jacket == null);
			Assert.Null(player.inventory.Find(InfoManager.GetItemInfo(605001)));

			// One more kilogram of wood reaches the limit exactly and is taken.
			Item log = Lay(610004, 1, new Vector3(1f, 0f, 0f));
			Assert.True(SceneUIHandler.instance.ProcessUseEntity(log, false));
			Frames(1);
			Assert.True(log == null);
			Assert.Equal(31, wood.quantity);
			Assert.False(player.inventory.isOverload);
			Assert.Empty(m_log);
		}
	
		[Fact]
		public void TakingHalfTheFishOffTheFireLeavesTheRestCooking()
		{
			AmountSelector selector = null;
			UISlider slider = null;
			UIButton ok = null;
			Player player = World(() => { InventoryScreen(out _); selector = AmountDialog(out slider, out ok); });
			// The campfire is spawned directly by its entity id, without a phantom, 2 units from
			// the player.
			Campfire campfire = (Campfire)ObjectTools.SpawnBaseEntity(802001, new Vector3(2f, 0f, 0f), Quaternion.identity, null, false, Vector3.one);
			ItemData data = ItemTools.CreateItemData(InfoManager.GetItemInfo(603102));
			data.quantity = 4;
			// Four fish are put straight into the campfire's input slot to cook.
			Assert.True(campfire.EquipSlot(campfire.inSlot, new InventoryItem(data)));

			// The campfire's panel beside the player's inventory, as the interaction panel shows them.
			GameObject side = new GameObject("side");
			side.SetActive(false);
			// The raw slot accepts item type 3, the type of this fish, so it shows the fish in the
			// slot.
			UIPanelCampfire panel = Add<UIPanelCampfire>(side, "campfire");
			UISlotItem raw = EquipmentSlot(panel, 3);
			Set(panel, "m_pRawSlot", raw);
			UIIPPlayerInventory mine = Add<UIIPPlayerInventory>(side, "player");
			UISlotInventory list = InventoryList(mine);
			Set(mine, "m_pInventorySlot", list);
			side.SetActive(true);
			// Each panel is opened on its own owner, the campfire and the player, and one frame
			// fills them.
			panel.Open(campfire);
			mine.Open(player);
			Frames(1);

			// Two of the four fish are dragged off the fire into the player's inventory.
			UIDragableItem fish = raw.GetComponentInChildren<UIDragableItem>();
			fish.gameObject.SendMessage("OnPress", true);
			UICamera.hoveredObject = list.gameObject;
			// Dropping the stack on the inventory list opens the amount dialog instead of moving
			// all four.
			fish.gameObject.SendMessage("OnDragEnd");
			Assert.True(selector.isOpened);
			// The test expects a slider at 1/3 over four fish to move 2, so 2 reach the inventory
			// and 2 stay cooking in the slot.
			slider.value = 1f / 3f;
			UICamera.Notify(ok.gameObject, "OnClick", null);
			Assert.Equal(2, player.inventory.Find(InfoManager.GetItemInfo(603102)).quantity);
			Assert.NotNull(campfire.inSlot.inventoryItem);
			Assert.Equal(2, campfire.inSlot.inventoryItem.quantity);
			Assert.Empty(m_log);
		}
	}
}
