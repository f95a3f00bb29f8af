using UnityEngine;
using Xunit;

namespace fs.Tests
{
	public class JobWorldTests : GameTest
	{
		public override void Dispose()
		{
			PlayerProfile.Deactivate();
			base.Dispose();
		}

		#region the engine's part: scene and prefab objects

		/// <summary>A door of the scene as its prefab holds it, spawned from the scene file's entry.</summary>
		private static T SpawnDoor<T>(float z, float range, int lockType = 0, int keyType = 0, int lockId = -1, string lockUid = "") where T : Door
		{
			ValueDictionary entry = ObjectTools.CreateBaseEntityData(901001).Serialize().ToDictionary();
			ValueDictionary d = entry["door"].ToDictionary();
			d["range"] = range;
			d["lock_type"] = lockType;
			d["key_type"] = keyType;
			d["locked_type"] = lockType == 0 ? 0 : 1;
			d["lock_id"] = lockId;
			d["lock_uid"] = lockUid;
			return Aimable<T>(ObjectTools.CreateBaseEntityData(901001, entry), new Vector3(0f, 0f, z), door => door.gameObject.AddComponent<Rigidbody>());
		}

		/// <summary>
		/// The scene's UI, built before the player who links to it: the manager and the interaction
		/// side panel with the lock and loot panels as the scene's prefab holds them.
		/// </summary>
		private static void SceneUI(out UIPanelLock lockPanel, out UIPanelLoot loot)
		{
			GameObject ui = new GameObject("ui");
			ui.SetActive(false);
			UIRoot root = ui.AddComponent<UIRoot>();
			ui.AddComponent<UIPanel>();
			SceneUIManager manager = ui.AddComponent<SceneUIManager>();
			Set(manager, "m_pUIObjManager", Set(ui.AddComponent<UIObjectManager>(), "m_pUIRoot", root));

			UIInteractionPanel panel = Add<UIWidget>(ui.transform, "interaction").gameObject.AddComponent<UIInteractionPanel>();
			Set(panel, "m_pBtnExit", Add<UIButton>(panel.transform, "exit"));
			UIWidget top = Add<UIWidget>(panel.transform, "top");
			Set(panel, "m_pTopPanelsContainer", top);

			lockPanel = Add<UIPanelLock>(top.transform, "lock");
			Set(lockPanel, "m_pSliderLatch", Add<UISlider>(lockPanel.transform, "latch"));
			UIDragableItem key = Add<UIDragableItem>(lockPanel.transform, "key");
			Set(key, "m_pLabel", key.gameObject.AddComponent<UILabel>());
			Set(lockPanel, "m_pSlotKey", key);
			Set(lockPanel, "m_pPanelCode", Add<UIWidget>(lockPanel.transform, "code"));
			Set(lockPanel, "m_pLabelEnterField", Add<UILabel>(lockPanel.transform, "field"));
			UIWidget numKeys = Add<UIWidget>(lockPanel.transform, "num_keys");
			for (int i = 0; i < 10; i++)
				Add<UIButton>(numKeys.transform, i.ToString());
			Set(lockPanel, "m_pPanelNumKeys", numKeys);
			Set(lockPanel, "m_pBtnEnter", Add<UIButton>(lockPanel.transform, "enter"));
			Set(lockPanel, "m_pBtnReset", Add<UIButton>(lockPanel.transform, "reset"));
			Set(lockPanel, "m_pBtnPickLock", Add<UIButton>(lockPanel.transform, "pick"));
			UIDragableItem tool = Add<UIDragableItem>(lockPanel.transform, "tool");
			Set(tool, "m_pLabel", tool.gameObject.AddComponent<UILabel>());
			Set(lockPanel, "m_pSlotUnlockTool", tool);

			loot = Add<UIPanelLoot>(top.transform, "loot");
			Set(loot, "m_pBtnTakeAll", Add<UIButton>(loot.transform, "take_all"));
			Set(manager, "m_pInteractionPanel", panel);
			UILUCH luch = Add<UILUCH>(ui.transform, "luch");
			luch.gameObject.SetActive(false);
			Set(manager, "m_pLUCH", luch);
			Add<VirtualCursor>(ui.transform, "cursor");
			ui.SetActive(true);
		}

		private static void Click(string name, Component panel)
		{
			foreach (UIButton b in panel.GetComponentsInChildren<UIButton>(true))
				if (b.name == name)
					UICamera.Notify(b.gameObject, "OnClick", null);
		}

		/// <summary>
		/// The player in a world scene (PlayerWorld), and the scene's use handler.
		/// </summary>
		private static Player World()
		{
			Player player = PlayerWorld.Create();
			// The prefab's body is on the player's layer and its hands at the chest.
			player.gameObject.layer = LayerMask.NameToLayer("Player");
			foreach (Transform hand in player.m_handsPivots)
				hand.localPosition = new Vector3(hand.localPosition.x, 1.2f, 0.3f);
			new GameObject("ui_handler").AddComponent<SceneUIHandler>();
			return player;
		}

		/// <summary>
		/// A game in progress at its start location: the profile MainMenuManager.NewGame makes and
		/// the location LoadManager.StartLoadWorldScene enters (the scene itself is not loaded).
		/// </summary>
		private static WorldData NewGame()
		{
			PlayerProfile profile = PlayerProfile.Create(Value.invalid, string.Empty);
			ValueDictionary data = new ValueDictionary();
			data["player"] = new ValueDictionary();
			data["world"] = new ValueDictionary();
			data["game"] = new ValueDictionary();
			profile.CreateGameData(data.ToValue());
			PlayerProfile.Activate(profile);
			WorldData world = WorldData.instance;
			world.LoadScene(world.GetMapElement(world.GetEntryPoint(InfoManager.worldInfo.storyModeStartLocation.uid).scene));
			return world;
		}

		/// <summary>
		/// A world object as its prefab holds it: a body and an aim trigger for the player's cursor.
		/// </summary>
		private static T Aimable<T>(int id, Vector3 position, System.Action<T> prefab = null) where T : Entity
		{
			return Aimable(ObjectTools.CreateBaseEntityData(id), position, prefab);
		}

		private static T Aimable<T>(BaseEntityData data, Vector3 position, System.Action<T> prefab = null) where T : Entity
		{
			GameObject go = new GameObject(data.baseEntityInfo.name) { layer = LayerMask.NameToLayer("Entity") };
			go.SetActive(false);
			go.transform.position = position;
			BoxCollider body = go.AddComponent<BoxCollider>();
			body.center = Vector3.up;
			body.size = new Vector3(0.5f, 2f, 0.5f);
			T e = go.AddComponent<T>();
			GameObject aim = new GameObject("aim") { layer = LayerMask.NameToLayer("Aim") };
			aim.transform.SetParent(go.transform, false);
			BoxCollider box = aim.AddComponent<BoxCollider>();
			box.center = body.center;
			box.size = body.size;
			aim.AddComponent<AimTrigger>().m_relatedObject = e;
			if (prefab != null)
				prefab(e);
			go.SetActive(true);
			e.Spawn(data);
			return e;
		}

		/// <summary>The cursor on an object, a frame for the player to aim at it.</summary>
		private static void PointAt(Entity e)
		{
			EngineHost.mousePosition = PlayerCamera.instance.camera.WorldToScreenPoint(e.center);
			Frames(2);
		}

		/// <summary>The use key pressed and released (a short use).</summary>
		private static void PressUse()
		{
			EngineHost.SetKey(KeyCode.E, true);
			Frames(1);
			EngineHost.SetKey(KeyCode.E, false);
			Frames(1);
		}

		/// <summary>The use key held for more than a second (a long use) and released.</summary>
		private static void HoldUse()
		{
			EngineHost.SetKey(KeyCode.E, true);
			Frames(60);
			EngineHost.SetKey(KeyCode.E, false);
			Frames(1);
		}

		/// <summary>
		/// The axe (its prefab, and the impact its blows spawn from the scene's pools) equipped and
		/// taken in hand with its key; the equip clip calls its events.
		/// </summary>
		private static InventoryItem TakeAxe(Player player)
		{
			EngineHost.SetPrefab("effects/impact", new GameObject("impact", typeof(Impact)));
			GameObject pools = new GameObject("pools");
			pools.SetActive(false);
			pools.AddComponent<PoolManager>().m_tempStorage = new GameObject("temp").transform;
			pools.SetActive(true);
			return TakeInHand(player, 601002);
		}

		/// <summary>A weapon or tool (its prefab) equipped in the first or second weapon slot and taken in hand with its key.</summary>
		private static InventoryItem TakeInHand(Player player, int id, bool second = false)
		{
			EngineHost.SetPrefab(InfoManager.GetInfo(id).prefab, new GameObject("tool", typeof(WeaponItem), typeof(BoxCollider), typeof(Rigidbody)));
			InventoryItem tool = Give(player, id, 1);
			Assert.True(player.EquipSlot(second ? player.weapon2Slot : player.weapon1Slot, tool));
			KeyCode key = second ? KeyCode.Alpha2 : KeyCode.Alpha1;
			EngineHost.SetKey(key, true);
			Frames(2);
			EngineHost.SetKey(key, false);
			player.gameObject.SendMessage("OnChangeLayer");
			player.gameObject.SendMessage("OnChangeLayerEnd");
			return tool;
		}

		/// <summary>A click of the fire button; the swing clip calls OnAttack.</summary>
		private static void Swing(Player player)
		{
			EngineHost.SetMouseButton(0, true);
			Frames(1);
			player.gameObject.SendMessage("OnAttack", 1);
			EngineHost.SetMouseButton(0, false);
			Frames(30);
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
		public void GathersByHandChopsWoodAndDigsSnow()
		{
			LoadGameData();
			SceneUI(out UIPanelLock lockPanel, out UIPanelLoot loot);
			Player player = World();

			// Brushwood is gathered by hand on a long use: three in stock, each unit with one more
			// for Ingvar's gathering skill.
			ResourceSource brushwood = Aimable<ResourceSource>(807004, new Vector3(0f, 0f, 1f));
			PointAt(brushwood);
			Assert.Same(brushwood, player.aimTarget);
			for (int i = 0; i < 3; i++)
				HoldUse();
			Assert.Equal(6, Count(player.inventory, 610004));
			Assert.False(brushwood.canUse);
			ObjectTools.DespawnBaseEntity(brushwood);

			// The tree wants the axe in hand and a swing at it; the swing clip calls OnAttack.
			InventoryItem item = TakeAxe(player);
			ResourceSource tree = Aimable<ResourceSource>(807001, new Vector3(0f, 0f, 1f));
			PointAt(tree);
			Swing(player);
			Assert.Equal(8, Count(player.inventory, 610004));
			Assert.Equal(4, tree.resourceQuantity);
			Assert.Equal(99, item.resource);

			// Snow is dug where the player stands on snowy open ground, with the spade in hand.
			GameObject terrain = new GameObject("terrain");
			terrain.SetActive(false);
			terrain.AddComponent<TerrainManager>();
			Terrain ground = Add<Terrain>(terrain, "ground");
			ground.terrainData = new TerrainData();
			float[,,] snowLayer = new float[8, 8, 1];
			for (int y = 0; y < 8; y++)
				for (int x = 0; x < 8; x++)
					snowLayer[y, x, 0] = 1f;
			ground.terrainData.SetAlphamaps(snowLayer);
			terrain.SetActive(true);
			ObjectTools.DespawnBaseEntity(tree);
			EngineHost.mousePosition = Vector3.zero;
			Frames(1);
			Assert.Null(player.aimTarget);
			TakeInHand(player, 610003, true);
			Frames(1);
			Assert.True(player.aimTarget is ResourceSource);
			HoldUse();
			Assert.Equal(2, Count(player.inventory, 603239));
			NoExceptions();
		}

		[Fact]
		public void FishesForTheChosenHours()
		{
			LoadGameData();
			GameObject pre = new GameObject("pre_load");
			pre.SetActive(false);
			UIManager uiManager = pre.AddComponent<UIManager>();
			Set(uiManager, "m_pFadeEffect", new GameObject("fade").AddComponent<FadeEffect>());
			pre.SetActive(true);
			SceneUI(out UIPanelLock lockPanel, out UIPanelLoot loot);
			Player player = World();

			// The fishing popup as the scene's UI holds it.
			GameObject go = new GameObject("fishing");
			go.SetActive(false);
			go.AddComponent<UIWidget>();
			PopupFishing popup = go.AddComponent<PopupFishing>();
			Set(popup, "m_pItemNSlider", Add<UIWidget>(go.transform, "item_slider"));
			UIDragableItem item = Add<UIDragableItem>(go.transform, "item");
			Set(item, "m_pLabel", item.gameObject.AddComponent<UILabel>());
			Set(popup, "m_pItem", item);
			UIFloatSlider slider = Add<UIFloatSlider>(go.transform, "slider");
			Set(slider, "m_pSlider", slider.gameObject.AddComponent<UISlider>());
			Set(popup, "m_pSlider", slider);
			Set(popup, "m_pBtnOk", Add<UIButton>(go.transform, "ok"));
			Set(popup, "m_pBtnCancel", Add<UIButton>(go.transform, "cancel"));
			go.SetActive(true);

			// With the tackle the popup offers the hours (3 by default); OK starts the scene's fishing,
			// which ends with a raw fish and one more for Ingvar's gathering skill.
			ResourceSource lake = Aimable<ResourceSource>(807002, new Vector3(0f, 0f, 1f));
			Give(player, 610002, 1);
			PointAt(lake);
			PressUse();
			Assert.True(popup.isOpened);
			Assert.Same(Player.instance.inventory.Find(InfoManager.GetItemInfo(610002)), item.item);
			Click("ok", popup);
			Assert.False(popup.isOpened);
			Assert.True(SceneManager.instance.isInAction);
			for (int i = 0; i < 1000 && SceneManager.instance.isInAction; i++)
				EngineHost.RunFrame();
			Assert.False(SceneManager.instance.isInAction);
			Assert.Equal(2, Count(player.inventory, 603102));
			NoExceptions();
		}

		[Fact]
		public void HidesPlaysARadioAndKindlesATorch()
		{
			LoadGameData();
			SceneUI(out UIPanelLock lockPanel, out UIPanelLoot loot);
			Player player = World();

			// A closet hides the player; the use key brings the player out where the player went in.
			HiddenPlace closet = Aimable<HiddenPlace>(804001, new Vector3(0f, 0f, 1f));
			PointAt(closet);
			PressUse();
			Assert.True(player.isHidden);
			Frames(5);
			Assert.True(player.isHidden);
			PressUse();
			Assert.False(player.isHidden);
			Assert.Equal(0f, player.position.z, 2);
			ObjectTools.DespawnBaseEntity(closet);

			// A radio set placed from the inventory plays on the set's charge; a press switches it.
			ItemData set = ObjectTools.CreateBaseEntityData(603401) as ItemData;
			Radio radio = Aimable<Radio>(set.CreateOnUseData(), new Vector3(0f, 0f, 1f), r => r.gameObject.AddComponent<AudioSource>());
			Assert.Equal(15f, radio.noiseDistance);
			PointAt(radio);
			PressUse();
			Assert.False(radio.isActivated);
			Assert.Equal(0f, radio.noiseDistance);
			PressUse();
			Assert.True(radio.isActivated);
			ObjectTools.DespawnBaseEntity(radio);

			// A burnt-out torch of the scene takes firewood, then kindles and burns.
			ValueDictionary entry = ObjectTools.CreateBaseEntityData(808001).Serialize().ToDictionary();
			entry["light_source"].ToDictionary()["resource"] = 0f;
			LightSource torch = Aimable<LightSource>(ObjectTools.CreateBaseEntityData(808001, entry), new Vector3(0f, 0f, 1f), t =>
			{
				t.gameObject.AddComponent<AudioSource>();
				t.m_light = new GameObject("light").AddComponent<Light>();
				t.m_lightYPosition = t.m_lightRange = t.m_lightIntensity = t.m_lightShadowStrength = AnimationCurve.Linear(0f, 1f, 1f, 1f);
				t.m_lightColor = new Gradient();
			});
			Assert.False(torch.canUse);
			InventoryItem wood = Give(player, 610004, 2);
			Assert.True(torch.Recharge(wood, 1));
			Assert.Equal(1, Count(player.inventory, 610004));
			PointAt(torch);
			PressUse();
			Assert.True(torch.isActivated);
			Frames(5);
			Assert.True(torch.m_light.enabled);
			PressUse();
			Assert.False(torch.isActivated);
			NoExceptions();
		}

		[Fact]
		public void OpensClosesAndBreaksADoor()
		{
			LoadGameData();
			SceneUI(out UIPanelLock lockPanel, out UIPanelLoot loot);
			Player player = World();

			// A press of the use key swings a hinged door its range open, another shut.
			HingedDoor door = SpawnDoor<HingedDoor>(1.1f, 90f);
			PointAt(door);
			PressUse();
			Assert.Equal(DoorStatus.Opening, door.status);
			Frames(60);
			Assert.Equal(DoorStatus.Opened, door.status);
			Assert.Equal(90f, door.rotation.eulerAngles.y, 1);
			PressUse();
			Frames(60);
			Assert.Equal(DoorStatus.Closed, door.status);
			Assert.Equal(0f, door.rotation.eulerAngles.y, 1);

			// Four blows of the axe (20, and 8 for Ingvar's strength) break the door of 100 health;
			// a broken door no longer opens.
			TakeAxe(player);
			for (int i = 0; i < 4; i++)
				Swing(player);
			Assert.True(door.isBroken);
			Assert.False(door.canUse);
			Assert.False(door.Toggle(player));
			ObjectTools.DespawnBaseEntity(door);

			// A sliding door moves its range along its forward axis.
			SlidingDoor sliding = SpawnDoor<SlidingDoor>(1.1f, 1.2f);
			PointAt(sliding);
			PressUse();
			Frames(400);
			Assert.Equal(DoorStatus.Opened, sliding.status);
			Assert.Equal(2.3f, sliding.position.z, 2);
			sliding.Toggle(player);
			Frames(400);
			Assert.Equal(DoorStatus.Closed, sliding.status);
			Assert.Equal(1.1f, sliding.position.z, 2);
			NoExceptions();
		}

		[Fact]
		public void UnlocksWithLatchKeyCodeAndLockPick()
		{
			LoadGameData();
			SceneUI(out UIPanelLock lockPanel, out UIPanelLoot loot);
			Player player = World();

			// A crate behind a latch: sliding it open unlocks the crate and shows its loot.
			Container crate = Aimable<Container>(801001, new Vector3(0f, 0f, 1f));
			crate.containerData.lockType = LockType.Simple;
			crate.containerData.lockedType = LockedType.Locked;
			PointAt(crate);
			PressUse();
			Assert.Same(lockPanel, UIInteractionPanel.activeTopPanel);
			lockPanel.GetComponentInChildren<UISlider>().value = 1f;
			Assert.Equal(LockedType.Unlocked, crate.lockedType);
			Assert.Same(loot, UIInteractionPanel.activeTopPanel);
			ObjectTools.DespawnBaseEntity(crate);

			// A door with a key lock (held use): the key in the inventory fills the key slot; Enter
			// turns it.
			HingedDoor door = SpawnDoor<HingedDoor>(1.1f, 90f, (int)LockType.Key, (int)KeyType.KeyId, 610040);
			PointAt(door);
			HoldUse();
			Assert.Same(lockPanel, UIInteractionPanel.activeTopPanel);
			Click("enter", lockPanel);
			Assert.Equal(LockedType.Locked, door.lockedType);
			Give(player, 610040, 1);
			lockPanel.UpdateSlotsInfo();
			Click("enter", lockPanel);
			Assert.Equal(LockedType.Unlocked, door.lockedType);
			ObjectTools.DespawnBaseEntity(door);

			// A crate with a code: the digits typed on the keys, then Enter.
			Container safe = Aimable<Container>(801001, new Vector3(0f, 0f, 1f));
			safe.containerData.lockType = LockType.Key;
			safe.containerData.keyType = KeyType.Code;
			safe.containerData.lockedType = LockedType.Locked;
			safe.containerData.lockUid = "042";
			PointAt(safe);
			PressUse();
			Click("0", lockPanel); Click("4", lockPanel); Click("2", lockPanel);
			Click("enter", lockPanel);
			Assert.Equal(LockedType.Unlocked, safe.lockedType);
			Assert.Same(loot, UIInteractionPanel.activeTopPanel);
			ObjectTools.DespawnBaseEntity(safe);

			// A door with a key lock picked with a lock pick, which is used up.
			HingedDoor back = SpawnDoor<HingedDoor>(1.1f, 90f, (int)LockType.Key, (int)KeyType.KeyId, 610099);
			Give(player, 610035, 2);
			PointAt(back);
			HoldUse();
			Click("pick", lockPanel);
			Assert.Equal(LockedType.Unlocked, back.lockedType);
			Assert.Equal(1, Count(player.inventory, 610035));
			NoExceptions();
		}

		[Fact]
		public void LootsACrateAndABodyOfTheirRandomInventories()
		{
			LoadGameData();
			NewGame();
			SceneUI(out UIPanelLock lockPanel, out UIPanelLoot loot);
			Player player = World();

			// The spawner rolls the crate's inventory from its base scheme: food, bandages, and ammo
			// half of the time.
			Container crate = Aimable<Container>(801001, new Vector3(0f, 0f, 1f));
			crate.RandomInventory(null, true);
			Assert.InRange(Count(crate.inventory, 603101), 1, 3);
			Assert.Equal(1, Count(crate.inventory, 603001));
			int food = Count(crate.inventory, 603101), ammo = Count(crate.inventory, 604001);

			PointAt(crate);
			PressUse();
			Assert.Same(loot, UIInteractionPanel.activeTopPanel);
			Click("take_all", loot);
			Assert.Empty(crate.inventory.items);
			Assert.Equal(1, Count(player.inventory, 603001));
			Assert.Equal(food, Count(player.inventory, 603101));
			Assert.Equal(ammo, Count(player.inventory, 604001));
			ObjectTools.DespawnBaseEntity(crate);

			// A selector that takes all of its schemes rolls each of them once.
			ItemRandomSchemeSelector all = new ItemRandomSchemeSelector(2, JSON.Parse("{\"name\":\"all\",\"type\":1,\"schemes\":[1]}"));
			var schemes = (System.Collections.Generic.List<ItemRandomScheme>)typeof(ItemRandomSchemeSelector).GetField("m_pSchemes", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(all);
			schemes.Add(new ItemRandomScheme(2, JSON.Parse("{\"name\":\"more\",\"type\":0,\"items\":[]}")));
			for (int i = 0; i < 10; i++)
			{
				Assert.True(all.GetRandom(out var rolled));
				Assert.Equal(schemes, rolled);
			}

			// A gaunt (its prefab: controller, body, animator, hands) killed with three blows of the
			// axe; its body holds what its scheme rolls as it dies.
			Gaunt gaunt = Aimable<Gaunt>(303001, new Vector3(0f, 0f, 1f), g =>
			{
				CharacterController cc = g.gameObject.AddComponent<CharacterController>();
				cc.height = 2f;
				cc.center = Vector3.up;
				g.gameObject.AddComponent<Rigidbody>();
				g.gameObject.AddComponent<CapsuleCollider>();
				g.gameObject.AddComponent<Animator>();
				g.gameObject.AddComponent<AudioSource>();
				g.gameObject.AddComponent<AIPathController>();
				g.m_rootRenderer = Add<MeshRenderer>(g.transform, "body");
				g.m_rootRenderer.material = new Material(Shader.Find("Bumped Diffuse"));
				g.m_handsPivots.Add(g.transform);
				g.m_handsPivots.Add(g.transform);
			});
			TakeAxe(player);
			PointAt(gaunt);
			for (int i = 0; i < 3; i++)
				Swing(player);
			Assert.True(gaunt.isDead);
			Assert.NotEmpty(gaunt.inventory.items);
			PointAt(gaunt);
			PressUse();
			Assert.Same(loot, UIInteractionPanel.activeTopPanel);
			Click("take_all", loot);
			Assert.Empty(gaunt.inventory.items);
			NoExceptions();
		}

		[Fact]
		public void OpensACodeDoorWithTheWorldsCode()
		{
			LoadGameData();
			WorldData world = NewGame();
			SceneUI(out UIPanelLock lockPanel, out UIPanelLoot loot);
			World();

			// The door's code is the world's random element named by its lock uid.
			HingedDoor door = SpawnDoor<HingedDoor>(1.1f, 90f, (int)LockType.Key, (int)KeyType.Code, -1, "radio_code");
			string code = (string)world.GetWorldRandomElementValue("radio_code");
			PointAt(door);
			HoldUse();
			Click(code[0] == '0' ? "1" : "0", lockPanel);
			Click("enter", lockPanel);
			Assert.Equal(LockedType.Locked, door.lockedType);
			Click("reset", lockPanel);
			foreach (char c in code)
				Click(c.ToString(), lockPanel);
			Click("enter", lockPanel);
			Assert.Equal(LockedType.Unlocked, door.lockedType);
			NoExceptions();
		}

		[Fact]
		public void ADoorClosesWhenToldWhileThePlayerStandsInIt()
		{
			LoadGameData();
			SceneUI(out UIPanelLock lockPanel, out UIPanelLoot loot);
			Player player = World();

			// The player stands in the door's way: it stays a trigger until the player leaves, and
			// a press meanwhile still swings it shut.
			HingedDoor door = SpawnDoor<HingedDoor>(0.6f, 90f);
			PointAt(door);
			PressUse();
			Frames(60);
			Assert.Equal(DoorStatus.Opened, door.status);
			Assert.True(door.collider.isTrigger);
			PressUse();
			Frames(60);
			Assert.Equal(DoorStatus.Closed, door.status);
			Assert.Equal(0f, door.rotation.eulerAngles.y, 1);
			NoExceptions();
		}
	}
}
