/*
 * Runs the game's crafting, repair, upgrade, campfire, resting and construction features through a
 * headless engine host, and also checks the same rules on entity data alone. Each scene test first
 * calls PreLoad to reach the "main" level. It then builds the UI hierarchy by hand with SceneUI,
 * filling component fields by name through Set, and spawns the player and the world objects it
 * needs before clicking buttons and running frames. Every prefab a spawn looks up is registered
 * with EngineHost.SetPrefab before that spawn runs. Data tests call only LoadGameData and work on
 * PlayerData, ItemTools and entity data directly, often rebuilding an entity from Serialize to
 * show its state survives a save. Every scene test ends with NoExceptions.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace fs.Tests
{
	public class JobCraftTests : GameTest
	{
		#region the engine's part: scene and prefab objects

		/// <summary>An object of the scene or a prefab, built under a parent (inactive until the scene starts).</summary>
		private static T Add<T>(Transform parent, string name) where T : Component
		{
			// Only a parentless object goes through Root; a child is a plain new GameObject, so
			// whether it is active follows its parent.
			GameObject go = parent == null ? Root(name) : new GameObject(name);
			// For a root the parent assigned is null, which leaves it at the top of the hierarchy,
			// so both branches can share this line.
			go.transform.parent = parent;
			return go.AddComponent<T>();
		}

		/// <summary>The curves and gradients a component shows in the editor are never null in a saved scene.</summary>
		private static T Curves<T>(T c)
		{
			// Reflection runs over typeof(T), the static type argument, which inference sets to
			// the exact component type at each call here; GetFields does not return private fields
			// declared on base classes of T. Each AnimationCurve or Gradient field still null gets
			// a new empty instance from its parameterless constructor, and fields already set are
			// left alone.
			foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if ((f.FieldType == typeof(AnimationCurve) || f.FieldType == typeof(Gradient)) && f.GetValue(c) == null)
					f.SetValue(c, System.Activator.CreateInstance(f.FieldType));
			// Returns the same component, so a call can wrap an AddComponent inline, as for the
			// weather manager, the camera effects and the campfire.
			return c;
		}

		/// <summary>
		/// Builds a "tab" child under the panel and links its m_pButton to whatever UIButton
		/// GetComponent finds on the tab's own object.
		/// </summary>
		private static UIPanelTab Tab(Transform parent)
		{
			UIPanelTab tab = Add<UIPanelTab>(parent, "tab");
			return Set(tab, "m_pButton", tab.GetComponent<UIButton>());
		}

		/// <summary>
		/// Searches root and all its descendants, inactive ones included, and returns the first
		/// component of type T whose object has the given name, or null. The type filter matters
		/// where names repeat: in the workbench panel both the "repair" block widget and the Button
		/// under it are named "repair", and Child&lt;Button&gt; finds only the button.
		/// </summary>
		private static T Child<T>(Component root, string name) where T : Component
		{
			foreach (T c in root.GetComponentsInChildren<T>(true))
				if (c.name == name)
					return c;
			return null;
		}

		/// <summary>
		/// The program's first scene (its managers stay), with the game's data read behind the licence
		/// check; the game's scene is built once it has loaded the main scene.
		/// </summary>
		private static void PreLoad()
		{
			GameObject managers = host.PreLoadScene.Create();
			// The program's managers stay for the whole run, in the game's scenes too.
			Object.DontDestroyOnLoad(managers);
			// InfoManager's Init is non-public, so it is called through reflection on the
			// managers' InfoManager before any frame runs.
			typeof(InfoManager).GetMethod("Init", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(managers.GetComponentInChildren<InfoManager>(), null);
			// Runs at most 400 frames and stops once the loaded level is "main" and LoadManager
			// has finished loading; the assertion below fails the test if 400 frames were not
			// enough.
			for (int i = 0; i < 400 && (Application.loadedLevelName != "main" || LoadManager.instance.isLoading); i++)
				EngineHost.RunFrame();
			Assert.Equal("main", Application.loadedLevelName);
		}

		/// <summary>
		/// The scene's UI: the manager, the LUCH screen (the inventory and the given right panel) and the
		/// interaction side panel (the player's inventory list and the given top panel).
		/// </summary>
		private static void SceneUI(UILUCHPanel rightPanel, UIIPTopPanel topPanel, UIWindow popup = null)
		{
			GameObject ui = Root("ui");
			UIRoot root = ui.AddComponent<UIRoot>();
			ui.AddComponent<UIPanel>();
			// The object manager gets the UIRoot here; SceneUIManager gets the object manager near
			// the end.
			UIObjectManager objManager = Set(ui.AddComponent<UIObjectManager>(), "m_pUIRoot", root);

			Add<VirtualCursor>(ui.transform, "cursor");
			UILUCH luch = Add<UILUCH>(ui.transform, "luch");
			UISprite onOff = Add<UISprite>(luch.transform, "on_off");
			onOff.gameObject.AddComponent<UIButton>();
			UIPanelInventory inventory = Add<UIPanelInventory>(luch.transform, "inventory");
			Set(inventory, "m_pTab", Tab(inventory.transform));
			Set(luch, "m_pBtnOnOff", onOff);
			// The inventory is always the first LUCH panel; a given right panel, such as the
			// crafting or building panel, comes second.
			Set(luch, "m_pInitPanels", rightPanel == null ? new UILUCHPanel[] { inventory } : new UILUCHPanel[] { inventory, rightPanel });
			if (rightPanel != null)
			{
				// The right panel is built as a root by its test; here it gets a tab, moves under
				// the LUCH and is activated.
				Set(rightPanel, "m_pTab", Tab(rightPanel.transform));
				rightPanel.transform.parent = luch.transform;
				rightPanel.gameObject.SetActive(true);
			}

			// The interaction panel sits on the same object as a UIWidget created first.
			UIInteractionPanel side = Add<UIWidget>(ui.transform, "interaction").gameObject.AddComponent<UIInteractionPanel>();
			UIWidget top = Add<UIWidget>(side.transform, "top");
			if (topPanel != null)
			{
				// A top panel, such as the workbench or campfire panel, goes under the "top"
				// widget, which is the object m_pTopPanelsContainer points to.
				topPanel.transform.parent = top.transform;
				topPanel.gameObject.SetActive(true);
			}
			UIIPPlayerInventory playerInventory = Add<UIIPPlayerInventory>(side.transform, "player_inventory");
			// The slot's rows come from the row prefab kept under a separate "prefabs" root;
			// OpenWorkbench later searches this slot's UIDragableItem children to find a row.
			UISlotInventory slot = Add<UISlotInventory>(playerInventory.transform, "slot");
			GameObject prefabs = Root("prefabs");
			UIDragableItem row = Add<UIDragableItem>(prefabs.transform, "row");
			row.gameObject.AddComponent<UIWidget>();
			Set(row, "m_pLabel", row.gameObject.AddComponent<UILabel>());
			Set(slot, "m_pScrollView", slot.gameObject.AddComponent<UIScrollView>());
			Set(slot, "m_pItemsGrid", Add<UIGrid>(slot.transform, "grid"));
			Set(slot, "m_pPrefabItem", row);
			Set(slot, "m_pParentWindow", playerInventory);
			Set(playerInventory, "m_pInventorySlot", slot);
			Set(side, "m_pTopPanelsContainer", top);
			Set(side, "m_pPlayerInventoryWindow", playerInventory);
			Set(side, "m_pBtnExit", Add<UIButton>(side.transform, "exit"));

			if (popup != null)
			{
				// A popup such as the rest popup is moved straight under the UI root and
				// activated.
				popup.transform.parent = ui.transform;
				popup.gameObject.SetActive(true);
			}

			// The manager is added after the LUCH and the interaction panel exist, and it is given
			// both.
			SceneUIManager manager = Set(ui.AddComponent<SceneUIManager>(), "m_pUIObjManager", objManager);
			Set(manager, "m_pLUCH", luch);
			Set(manager, "m_pInteractionPanel", side);
			// The UI root is activated only after every reference above is set, so components that
			// read their fields when their objects become active find them filled.
			ui.SetActive(true);
		}

		/// <summary>
		/// The game scene's managers, and the player as its prefab holds it, given the chosen character's data.
		/// </summary>
		private static Player SpawnPlayer()
		{
			EngineHost.SetPrefab("core/minimap", Root("minimap"));
			new GameObject("scene").AddComponent<SceneManager>();
			// Curves fills any null curve or gradient field of the weather manager before its sun
			// and wind sources are assigned.
			WeatherManager weather = Curves(Root("weather").AddComponent<WeatherManager>());
			weather.m_sun = Add<Light>(weather.transform, "sun");
			weather.m_windLightSource = Add<AudioSource>(weather.transform, "wind_light");
			weather.m_windMediumSource = Add<AudioSource>(weather.transform, "wind_medium");
			weather.m_windHighSource = Add<AudioSource>(weather.transform, "wind_high");
			GameObject camera = Root("camera");
			camera.AddComponent<Camera>();
			camera.AddComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>();
			camera.AddComponent<UnityStandardAssets.ImageEffects.Antialiasing>();
			camera.AddComponent<UnityStandardAssets.ImageEffects.ScreenSpaceAmbientObscurance>();
			camera.AddComponent<HeightDepthOfField>();
			camera.AddComponent<FrostEffect>();
			Curves(camera.AddComponent<BloodVignetteEffect>());
			camera.AddComponent<HearingEffect>();
			// The PlayerCamera also gets its curves filled and a child "hearing" camera as
			// m_hearingCamera; the camera and weather objects are activated only after all of
			// their components are attached.
			Set(Curves(camera.AddComponent<PlayerCamera>()), "m_hearingCamera", Add<Camera>(camera.transform, "hearing"));
			camera.SetActive(true);
			weather.gameObject.SetActive(true);
			GameObject prefab = Root("player");
			prefab.AddComponent<Player>();
			prefab.AddComponent<Animator>();
			prefab.AddComponent<Highlightable>();
			Add<FallDetector>(prefab.transform, "fall_detector");
			// Player data for entity 101000. The hand-built prefab is registered under its
			// baseEntityInfo.prefab path, so Player.Spawn can find it.
			PlayerData data = ObjectTools.CreateBaseEntityData(101000) as PlayerData;
			EngineHost.SetPrefab(data.baseEntityInfo.prefab, prefab);
			PlayerWorld.SnowSourcePrefab();
			// Spawns at the origin; the campfire and the bed are placed one unit forward of this
			// position in their tests.
			return Player.Spawn(data, Vector3.zero, Quaternion.identity);
		}

		private static InventoryItem Give(Player player, int id, int quantity)
		{
			// Forwards to the Inventory overload defined next to the data tests.
			return Give(player.inventory, id, quantity);
		}

		private static Button Btn(Transform parent, string name)
		{
			// The inner UIButton and the UILabel both sit on the Button's own object; the value
			// Set returns gives back the Button.
			Button b = Add<Button>(parent, name);
			Set(b, "m_pButton", b.gameObject.AddComponent<UIButton>());
			return Set(b, "m_pLabel", b.gameObject.AddComponent<UILabel>());
		}

		/// <summary>The workbench panel as the interaction panel's prefab holds it.</summary>
		private static UIPanelWorkbench WorkbenchPanel()
		{
			// Built as a root; SceneUI later moves it under the interaction panel's "top" widget.
			UIPanelWorkbench panel = Add<UIPanelWorkbench>(null, "workbench");
			Button repairTab = Btn(panel.transform, "repair_tab");
			// Each tab Button also carries a UIToggle on its object.
			repairTab.gameObject.AddComponent<UIToggle>();
			Button upgradeTab = Btn(panel.transform, "upgrade_tab");
			upgradeTab.gameObject.AddComponent<UIToggle>();
			Set(panel, "m_pToggleBtnRepair", repairTab);
			Set(panel, "m_pToggleBtnUpgrade", upgradeTab);
			UIDragableItem slot = Add<UIDragableItem>(panel.transform, "slot");
			Set(panel, "m_pItemSlot", slot);
			GameObject repair = Add<UIWidget>(panel.transform, "repair").gameObject;
			GameObject upgrade = Add<UIWidget>(panel.transform, "upgrade").gameObject;
			Set(panel, "m_pBlockRepair", repair);
			Set(panel, "m_pBlockUpgrade", upgrade);
			Set(panel, "m_pBtnRepair", Btn(repair.transform, "repair"));
			Set(panel, "m_pSVUpgrades", upgrade.AddComponent<UIScrollView>());
			Set(panel, "m_pGridUpgrades", Add<UIGrid>(upgrade.transform, "upgrades"));
			Set(panel, "m_pBtnUpgrade", Btn(upgrade.transform, "upgrade"));
			// The upgrade row prefab lives under its own "prefabs" root and points back to the
			// panel through m_pPanel; UpgradesArmourAtTheWorkbench looks up the "defence" row with
			// Child under the panel itself.
			UIItemUpgradeData upgradePrefab = Add<UIItemUpgradeData>(Root("prefabs").transform, "upgrade");
			Set(upgradePrefab, "m_pPanel", panel);
			Set(upgradePrefab, "m_pToggle", upgradePrefab.gameObject.AddComponent<UIToggle>());
			Set(upgradePrefab, "m_pLabel", upgradePrefab.gameObject.AddComponent<UILabel>());
			Set(panel, "m_pPrefabBtnUpgrade", upgradePrefab);
			return panel;
		}

		/// <summary>A workbench of the scene, and the player's item chosen in the workbench panel's inventory list.</summary>
		private static UIPanelWorkbench OpenWorkbench(InventoryItem item)
		{
			Workbench workbench = Root("workbench").AddComponent<Workbench>();
			workbench.gameObject.SetActive(true);
			// The workbench is spawned from entity data 809001 before the interaction panel is
			// opened on it.
			workbench.Spawn(ObjectTools.CreateBaseEntityData(809001));
			UIInteractionPanel.instance.Open("Workbench", workbench);
			// One frame runs after opening, before the inventory list's rows are searched.
			EngineHost.RunFrame();
			// Rows are matched to the given InventoryItem by reference. An OnPress(true)
			// notification on the matching row chooses it; if no row matches, nothing is pressed.
			foreach (UIDragableItem row in UIInteractionPanel.instance.panelInventory.inventorySlot.GetComponentsInChildren<UIDragableItem>())
				if (row.item == item)
					UICamera.Notify(row.gameObject, "OnPress", true);
			// The cast uses as, so a top panel of another type gives null, and the caller's
			// Assert.Same then fails.
			return UIInteractionPanel.activeTopPanel as UIPanelWorkbench;
		}

		/// <summary>The campfire panel as the interaction panel's prefab holds it.</summary>
		private static UIPanelCampfire CampfirePanel()
		{
			UIPanelCampfire panel = Add<UIPanelCampfire>(null, "campfire");
			// Each slot name is both the child's name and the panel field's name, with its first
			// letter raised: "raw" is set as m_pRawSlot and "container" as m_pContainerSlot. Each
			// slot gets an item child and points back to the panel.
			foreach (string slot in new[] { "raw", "pot", "container", "cooked" })
			{
				UISlotItem s = Add<UISlotItem>(panel.transform, slot);
				Set(s, "m_pItem", Add<UIDragableItem>(s.transform, "item"));
				Set(s, "m_pParentWindow", panel);
				Set(panel, "m_p" + char.ToUpper(slot[0]) + slot.Substring(1) + "Slot", s);
			}
			// "Charge" is stored as m_pBtnCharge on an object named "charge", which is the name
			// the campfire test passes to Child.
			foreach (string button in new[] { "Charge", "Take", "Toggle" })
				Set(panel, "m_pBtn" + button, Add<UIButton>(panel.transform, button.ToLower()));
			return panel;
		}

		/// <summary>A campfire of the scene as its prefab holds it: fire and smoke, light and sound.</summary>
		private static Campfire SpawnCampfire(Vector3 position)
		{
			Campfire campfire = Curves(Root("campfire").AddComponent<Campfire>());
			campfire.gameObject.AddComponent<AudioSource>();
			campfire.gameObject.AddComponent<Highlightable>();
			// Each particle system gets a Renderer on its object.
			campfire.m_fireSystem = Add<ParticleSystem>(campfire.transform, "fire");
			campfire.m_fireSystem.gameObject.AddComponent<Renderer>();
			campfire.m_smokeSystem = Add<ParticleSystem>(campfire.transform, "smoke");
			campfire.m_smokeSystem.gameObject.AddComponent<Renderer>();
			campfire.m_light = Add<Light>(campfire.transform, "light");
			// The position is set before activation and Spawn, so in the campfire test the
			// campfire starts one unit ahead of the player.
			campfire.transform.position = position;
			campfire.gameObject.SetActive(true);
			campfire.Spawn(ObjectTools.CreateBaseEntityData(802001));
			return campfire;
		}

		/// <summary>
		/// A new game in its start location: the profile steps of MainMenuManager's new
		/// game, its activation, and the scene the world load puts the player in.
		/// </summary>
		private static void EnterStartLocation()
		{
			PlayerProfile profile = PlayerProfile.Create(Value.invalid, "craft");
			// The game data starts as three empty dictionaries under "player", "world" and "game"
			// before CreateGameData.
			ValueDictionary data = new ValueDictionary();
			data["player"] = new ValueDictionary();
			data["world"] = new ValueDictionary();
			data["game"] = new ValueDictionary();
			profile.CreateGameData(data);
			PlayerProfile.Activate(profile);
			WorldData world = WorldData.instance;
			// Loads the map scene of the entry point found by the story mode start location's uid;
			// LoadScene must return true.
			Assert.True(world.LoadScene(world.GetMapElement(world.GetEntryPoint(InfoManager.worldInfo.storyModeStartLocation.uid).scene)));
		}

		/// <summary>
		/// The prefabs of the cabin's construction site (its spawner makes the cabin where the site
		/// stood) and of the cabin.
		/// </summary>
		private static void ConstructionPrefabs()
		{
			UnderConstructionObject site = Root("cabin_site").AddComponent<UnderConstructionObject>();
			site.gameObject.AddComponent<BoxCollider>();
			site.gameObject.AddComponent<Highlightable>();
			// The phantom material is built with a null shader.
			site.m_phantomMaterial = new Material((Shader)null);
			site.m_spawner = Add<ObjectSpawner>(site.transform, "spawner");
			site.m_spawner.gameObject.AddComponent<Spawn>();
			// The spawner holds one item with id 904007, the id the built cabin is later asserted
			// to have.
			site.m_spawner.m_items.Add(new ObjectSpawner.ObjectItem { id = 904007 });
			// Both prefabs are registered here, and the tests call this before the player or any
			// site is spawned.
			EngineHost.SetPrefab("constructions/cabin_site", site.gameObject);
			GameObject cabin = Root("cabin");
			cabin.AddComponent<BoxCollider>();
			cabin.AddComponent<BuildingConstructionObject>();
			EngineHost.SetPrefab("constructions/cabin", cabin);
		}

		#endregion

		[Fact]
		public void CraftsTheChosenAmountOfARecipe()
		{
			PreLoad();
			GameObject prefabs = Root("prefabs");
			// The recipe, category and ingredient prefabs sit under a separate "prefabs" root; the
			// category prefab's own list and grid take its recipe rows.
			UIRecipe recipePrefab = Add<UIRecipe>(prefabs.transform, "recipe");
			Set(recipePrefab, "m_pLabelName", recipePrefab.gameObject.AddComponent<UILabel>());
			Set(recipePrefab, "m_pBackground", Add<UISprite>(recipePrefab.transform, "bg"));
			UIRecipeCategory categoryPrefab = Add<UIRecipeCategory>(prefabs.transform, "category");
			Set(categoryPrefab, "m_pLabelName", categoryPrefab.gameObject.AddComponent<UILabel>());
			Set(categoryPrefab, "m_pLabelPlusMinus", Add<UILabel>(categoryPrefab.transform, "pm"));
			UIWidget list = Add<UIWidget>(categoryPrefab.transform, "list");
			Set(categoryPrefab, "m_pRecipeList", list);
			Set(categoryPrefab, "m_pGrid", list.gameObject.AddComponent<UIGrid>());
			Set(categoryPrefab, "m_pRecipePrefab", recipePrefab);
			UIIngredient ingredientPrefab = Add<UIIngredient>(prefabs.transform, "ingredient");
			Set(ingredientPrefab, "m_pLblItemName", ingredientPrefab.gameObject.AddComponent<UILabel>());

			UIPanelCrafting crafting = Add<UIPanelCrafting>(null, "crafting");
			Set(crafting, "m_pScrollView", crafting.gameObject.AddComponent<UIScrollView>());
			Set(crafting, "m_pUITable", Add<UITable>(crafting.transform, "table"));
			Set(crafting, "m_pCategoryPrefab", categoryPrefab);
			Set(crafting, "m_pIngredientPrefab", ingredientPrefab);
			Set(crafting, "m_pRecipeInfo", Add<UIWidget>(crafting.transform, "info"));
			Set(crafting, "m_pIngredientsGrid", Add<UIGrid>(crafting.transform, "ingredients"));
			Set(crafting, "m_pLblReqLvl", Add<UILabel>(crafting.transform, "lvl"));
			UILRSelector amount = Add<UILRSelector>(crafting.transform, "amount");
			// The amount selector allows at most 99.
			Set(amount, "m_pMax", 99);
			Set(amount, "m_pBtnPrevious", Add<UIButton>(amount.transform, "prev"));
			Set(amount, "m_pBtnNext", Add<UIButton>(amount.transform, "next"));
			Set(crafting, "m_pLRSelector", amount);
			Set(crafting, "m_pBtnMax", Add<UIButton>(crafting.transform, "max"));
			UIButton create = Add<UIButton>(crafting.transform, "create");
			Set(crafting, "m_pBtnCreate", create);
			SceneUI(crafting, null);

			Player player = SpawnPlayer();
			// Five of item 610004.
			Give(player, 610004, 5);
			SceneUIManager.instance.OpenLuch("Inventory", "Crafting");

			// The campfire kit: two firewood each. Five firewood make two kits at once.
			UIRecipe recipe = crafting.GetComponentInChildren<UIRecipe>();
			// Clicking the first recipe row found in the panel selects it.
			Click(recipe);
			Assert.Same(recipe, UIRecipe.selected);
			// One SetNext takes the amount to 2, as asserted next.
			amount.SetNext();
			Assert.Equal(2, amount.current);
			Click(create);

			NoExceptions();
			// Worked through: 5 of 610004, less 2 a unit for 2 units, leaves 1, and 2 of 603301
			// are added.
			Assert.Equal(2, player.inventory.Find(InfoManager.GetItemInfo(603301)).quantity);
			Assert.Equal(1, player.inventory.Find(InfoManager.GetItemInfo(610004)).quantity);
		}

		[Fact]
		public void RepairsAWornItemAtTheWorkbench()
		{
			PreLoad();
			UIPanelWorkbench panel = WorkbenchPanel();
			SceneUI(null, panel);
			Player player = SpawnPlayer();
			InventoryItem axe = Give(player, 601002, 1);
			// The axe's resource is set to 40, below its maximum; the two 610005 given next cover
			// the cost.
			axe.data.resource = 40;
			Give(player, 610005, 2);

			// Assert.Same shows that the hand-built panel is the one the interaction panel shows
			// for a workbench.
			Assert.Same(panel, OpenWorkbench(axe));
			// Child<Button> with "repair" skips the block widget of the same name, and the click
			// goes to the button's inner UIButton.
			Click(Child<Button>(panel, "repair").button);
			// One of the two 610005 is spent, and the resource is back at maxResource, which is
			// checked to lie between 90 and 99.
			Assert.Equal(1, player.inventory.Find(InfoManager.GetItemInfo(610005)).quantity);
			Assert.Equal(axe.maxResource, axe.resource);
			Assert.InRange(axe.maxResource, 90, 99);
			NoExceptions();
		}

		[Fact]
		public void UpgradesArmourAtTheWorkbench()
		{
			PreLoad();
			UIPanelWorkbench panel = WorkbenchPanel();
			SceneUI(null, panel);
			Player player = SpawnPlayer();
			InventoryItem jacket = Give(player, 605001, 1);
			Give(player, 610005, 2);

			OpenWorkbench(jacket);
			Click(Child<Button>(panel, "upgrade_tab"));
			// A frame runs after the tab switch and before the "defence" row is looked up in the
			// panel.
			EngineHost.RunFrame();
			Click(Child<UIItemUpgradeData>(panel, "defence"));
			Click(Child<Button>(panel, "upgrade").button);

			// Defence rises to 0.15 (it is 0.1 before, as the data test below shows), one of the
			// two 610005 is spent, and the jacket can't be upgraded again.
			Assert.Equal(0.15f, ((ArmorItemData)jacket.data).defence);
			Assert.Equal(1, player.inventory.Find(InfoManager.GetItemInfo(610005)).quantity);
			Assert.False(jacket.data.isUpgradable);
			NoExceptions();
		}

		[Fact]
		public void LightsFuelsAndCooksAtACampfireAndWarmsThePlayer()
		{
			PreLoad();
			UIPanelCampfire panel = CampfirePanel();
			SceneUI(null, panel);
			Player player = SpawnPlayer();
			// Two of 610004 and one 603102.
			Give(player, 610004, 2);
			InventoryItem fish = Give(player, 603102, 1);
			Campfire campfire = SpawnCampfire(player.position + Vector3.forward);
			// The panel is opened straight on the campfire, then one frame runs.
			UIInteractionPanel.instance.Open("Campfire", campfire);
			EngineHost.RunFrame();

			// One firewood fuels the fire, the other kindles it.
			Click(Child<UIButton>(panel, "charge"));
			Click(Child<UIButton>(panel, "toggle"));
			Assert.True(campfire.isActivated);
			// Find returns null once none remain, so both were used up.
			Assert.Null(player.inventory.Find(InfoManager.GetItemInfo(610004)));

			// Dropping the fish on the raw slot ends in the campfire's EquipSlot (drag and drop is tested with the inventory).
			Assert.True(campfire.EquipSlot(campfire.inSlot, fish));
			// The player stands in the fire's warmth volume; half an hour of cooking in 10-second steps.
			campfire.OnVolumeTriggerEnter(player.GetComponent<Collider>());
			// 200 frames run with fixedDeltaTime at 10 seconds. It is then set back to 0.02, the
			// engine's usual default, before one more frame, so the frames of later code run at a
			// normal step.
			Time.fixedDeltaTime = 10f;
			for (int i = 0; i < 200; i++)
				EngineHost.RunFrame();
			Time.fixedDeltaTime = 0.02f;
			EngineHost.RunFrame();
			NoExceptions();
			// A cooked item is in the out slot before Take is clicked.
			Assert.NotNull(campfire.outSlot.inventoryItem);
			Click(Child<UIButton>(panel, "take"));
			// After Take, 603103 is in the player's inventory and gone from both the out slot and
			// the campfire's own inventory.
			Assert.Equal(603103, player.inventory.Find(InfoManager.GetItemInfo(603103)).id);
			Assert.Null(campfire.outSlot.inventoryItem);
			Assert.Null(campfire.inventory.Find(InfoManager.GetItemInfo(603103)));
			// The "otb" value in the player's serialized condition is read as a float and must be
			// above zero after the player stood in the volume.
			Assert.True((float)player.playerData.Serialize()["player"]["condition"]["otb"] > 0f);
		}

		[Fact]
		public void RestsInABedForTheChosenHours()
		{
			PreLoad();
			// The rest popup has a float slider wrapping a UISlider, plus rest and cancel buttons;
			// SceneUI puts it under the UI root.
			PopupRest popup = Add<PopupRest>(null, "rest");
			UIFloatSlider hours = Add<UIFloatSlider>(popup.transform, "hours");
			Set(hours, "m_pSlider", hours.gameObject.AddComponent<UISlider>());
			Set(popup, "m_pSlider", hours);
			UIButton rest = Add<UIButton>(popup.transform, "rest");
			Set(popup, "m_pBtnRest", rest);
			Set(popup, "m_pBtnCancel", Add<UIButton>(popup.transform, "cancel"));
			SceneUI(null, null, popup);
			Player player = SpawnPlayer();
			RestingPlace bed = Root("bed").AddComponent<RestingPlace>();
			bed.transform.position = player.position + Vector3.forward;
			bed.gameObject.SetActive(true);
			// Bed data 805001, one unit ahead of the player.
			bed.Spawn(ObjectTools.CreateBaseEntityData(805001));
			EngineHost.RunFrame();
			// The world load sets the weather's clock going (LoadManager; this scene is built without it).
			WeatherManager.instance.Prepare();

			// Using the bed opens the popup; six hours (its default) are chosen.
			Assert.True(SceneUIHandler.instance.ProcessUseEntity(bed, false));
			Assert.True(popup.isOpened);
			// The clock is read before rest is clicked.
			float gameTime = WeatherManager.gameTime;
			Click(rest);
			Assert.False(popup.isOpened);
			Assert.True(SceneManager.instance.isResting);
			// At most 1000 frames run, stopping as soon as resting ends.
			for (int i = 0; i < 1000 && SceneManager.instance.isResting; i++)
				EngineHost.RunFrame();

			Assert.False(SceneManager.instance.isResting);
			// The logic time scale is back at 1. The clock check below expects 6/24 = 0.25 day,
			// with up to 0.01 day (14.4 minutes) of slack.
			Assert.Equal(1f, CoreManager.logicTimeScale);
			// The game's clock (in days) went on by the six hours.
			Assert.InRange(WeatherManager.gameTime - gameTime, 0.25f, 0.26f);
			NoExceptions();
		}

		[Fact]
		public void ChoosesTheCabinAndHoldsItsSiteToPlace()
		{
			PreLoad();
			UIPanelBuilding building = Add<UIPanelBuilding>(null, "building");
			GameObject prefabs = Root("prefabs");
			// The category and building rows are UIButtons, with their own components added on the
			// same object.
			UIBuildCategory category = Add<UIButton>(prefabs.transform, "category").gameObject.AddComponent<UIBuildCategory>();
			UIBuilding row = Add<UIButton>(prefabs.transform, "building").gameObject.AddComponent<UIBuilding>();
			Set(row, "m_pButton", row.GetComponent<UIButton>());
			Set(row, "m_pLabelName", row.gameObject.AddComponent<UILabel>());
			UIBuildIngredient ingredient = Add<UIBuildIngredient>(prefabs.transform, "ingredient");
			Set(ingredient, "m_pLabelItemAmount", ingredient.gameObject.AddComponent<UILabel>());
			Set(building, "m_pGridCategories", Add<UIGrid>(building.transform, "categories"));
			Set(building, "m_pPrefabCategory", category);
			Set(building, "m_pScrollView", building.gameObject.AddComponent<UIScrollView>());
			Set(building, "m_pBuildingsList", Add<UIGrid>(building.transform, "buildings"));
			Set(building, "m_pPrefabBuilding", row);
			Set(building, "m_pBuildingIcon", Add<UITexture>(building.transform, "icon"));
			Set(building, "m_pIngredientsTable", Add<UITable>(building.transform, "ingredients"));
			Set(building, "m_pPrefabIngredient", ingredient);
			UIButton build = Add<UIButton>(building.transform, "build");
			Set(building, "m_pBuildButton", build);
			SceneUI(building, null);
			// The construction prefabs are registered before the player is spawned and the start
			// location loads.
			ConstructionPrefabs();
			Player player = SpawnPlayer();
			EnterStartLocation();
			// One of item 610004.
			Give(player, 610004, 1);
			EngineHost.RunFrame();
			SceneUIManager.instance.OpenLuch("Inventory", "Building");
			// Opening the building screen pauses the game.
			Assert.True(CoreManager.isPaused);

			// The only category and its cabin are chosen; one of its two firewood is at hand.
			Assert.Equal(1, UIBuilding.selected.constructionInfo.id);
			Assert.Equal("1/2", building.GetComponentInChildren<UIBuildIngredient>().GetComponent<UILabel>().text);
			Click(build);

			// The screen closes and the game goes on, so the player can place the site.
			Assert.False(UILUCH.instance.isOpened);
			Assert.False(CoreManager.isPaused);
			// The phantom site is found among the player's children; its id is the site's entity
			// id 903001 and it is flagged as a phantom.
			UnderConstructionObject phantom = player.GetComponentInChildren<UnderConstructionObject>();
			Assert.Equal(903001, phantom.id);
			Assert.True(phantom.isPhantom);
			NoExceptions();
		}

		[Fact]
		public void BuildsUpASiteIntoTheCabinOrCancelsIt()
		{
			PreLoad();
			SceneUI(null, null);
			ConstructionPrefabs();
			Player player = SpawnPlayer();
			EnterStartLocation();
			Give(player, 610004, 1);
			// Construction 1, the one the previous test finds chosen.
			ConstructionInfo cabin = InfoManager.GetConstruction(1);

			// A placed site: the player's placing spawns and activates it.
			UnderConstructionObject site = ObjectTools.SpawnBaseEntity(cabin.objectInfo, new Vector3(5f, 0f, 0f), Quaternion.identity) as UnderConstructionObject;
			// Activate(true) must succeed before the site is used.
			Assert.True(site.Activate(true));
			// The first use takes the one 610004 the player holds, which brings progress to 0.5.
			Assert.True(SceneUIHandler.instance.ProcessUseEntity(site, true));
			Assert.Equal(0.5f, site.progress);
			// A second use, with one more 610004, finishes the site; one frame then runs before
			// the site is checked.
			Give(player, 610004, 1);
			SceneUIHandler.instance.ProcessUseEntity(site, true);
			EngineHost.RunFrame();

			// Unity's overloaded == treats a destroyed object as null, while Assert.Null compares
			// the plain reference; this is why the check is written as Assert.True(site == null).
			Assert.True(site == null);
			BuildingConstructionObject built = Object.FindObjectOfType<BuildingConstructionObject>();
			Assert.Equal(904007, built.id);
			// The cabin stands where the site was, at (5, 0, 0).
			Assert.Equal(new Vector3(5f, 0f, 0f), built.position);
			Assert.Null(player.inventory.Find(InfoManager.GetItemInfo(610004)));

			// A second site, half built, then cancelled: its firewood is dropped where it stood.
			GameObject firewood = Root("firewood");
			firewood.AddComponent<BoxCollider>();
			firewood.AddComponent<MiscItem>();
			// The "items/firewood" prefab is registered before the site is cancelled; the dropped
			// object is then found as an Item with id 610004.
			EngineHost.SetPrefab("items/firewood", firewood);
			Give(player, 610004, 1);
			site = ObjectTools.SpawnBaseEntity(cabin.objectInfo, new Vector3(-5f, 0f, 0f), Quaternion.identity) as UnderConstructionObject;
			site.Activate(true);
			SceneUIHandler.instance.ProcessUseEntity(site, true);
			// Cancelling returns true and leaves usedConstructionResources empty.
			Assert.True(site.CancelBuilding());
			Assert.Empty(site.usedConstructionResources);
			Item dropped = Object.FindObjectOfType<Item>();
			Assert.Equal(610004, dropped.id);
			// The drop lies within 2 units of the site's position.
			Assert.InRange(Vector3.Distance(dropped.position, site.position), 0f, 2f);
			NoExceptions();
		}

		private static InventoryItem Give(Inventory inventory, int id, int quantity)
		{
			// The entity data for the id is cast to ItemData, and its quantity is set before Add.
			// The returned InventoryItem is what the tests later compare against rows or read
			// from.
			ItemData data = ObjectTools.CreateBaseEntityData(id) as ItemData;
			data.quantity = quantity;
			return inventory.Add(data);
		}

		[Fact]
		public void CraftingRefusesWhatTheResourcesDoNotCoverAndSpendsNothing()
		{
			// Data only: the game data is loaded, with no scene or UI.
			LoadGameData();
			PlayerData player = ObjectTools.CreateBaseEntityData(101000) as PlayerData;
			CraftingRecipe kit = InfoManager.GetCraftingRecipe(1);
			CraftingData data;
			player.GetCraftingData(kit, out data);
			// With an empty inventory the recipe is not craftable.
			Assert.False(data.isCraftable);

			Give(player.inventory, 610004, 3);
			player.GetCraftingData(kit, out data);
			// Three of 610004 cover one unit at two each, so the recipe is craftable.
			Assert.True(data.isCraftable);
			List<ItemResource> used;
			List<InventoryItem> crafted;
			// Two units would need four, one more than is held. CraftItem returns false, crafted
			// is empty, the three 610004 are untouched and no 603301 is added.
			Assert.False(ItemTools.CraftItem(player.inventory, data, 2, out used, out crafted));
			Assert.Empty(crafted);
			Assert.Equal(3, player.inventory.Find(InfoManager.GetItemInfo(610004)).quantity);
			Assert.Null(player.inventory.Find(InfoManager.GetItemInfo(603301)));
		}

		[Fact]
		public void RepairAndUpgradeRefuseWithoutCostAndAnUpgradeOutlivesASave()
		{
			LoadGameData();
			Inventory inventory = (ObjectTools.CreateBaseEntityData(101000) as PlayerData).inventory;
			InventoryItem axe = Give(inventory, 601002, 1);
			// A full axe is refused repair.
			Assert.False(ItemTools.RepairItem(axe, inventory, 1));
			axe.data.resource = 50;
			// At 50, with no 610005 in the inventory, the repair is refused and the resource stays
			// 50.
			Assert.False(ItemTools.RepairItem(axe, inventory, 1));
			Assert.Equal(50, axe.resource);

			Give(inventory, 610005, 2);
			ArmorItemData jacket = ObjectTools.CreateBaseEntityData(605001) as ArmorItemData;
			// UpgradeItem with 0 as its last argument is refused; neither of the two 610005 is
			// spent and defence stays 0.1.
			Assert.False(ItemTools.UpgradeItem(inventory.Add(jacket), "defence", inventory, 0));
			Assert.Equal(2, inventory.Find(InfoManager.GetItemInfo(610005)).quantity);
			Assert.Equal(0.1f, jacket.defence);

			// Upgrade with 10 succeeds. The copy built from jacket.Serialize() keeps 0.15 and
			// refuses a second upgrade, and only one 610005 was spent in all.
			Assert.True(jacket.Upgrade("defence", inventory, 10));
			ArmorItemData loaded = ObjectTools.CreateBaseEntityData(605001, jacket.Serialize()) as ArmorItemData;
			Assert.Equal(0.15f, loaded.defence);
			Assert.False(loaded.isUpgradable);
			Assert.False(loaded.Upgrade("defence", inventory, 10));
			Assert.Equal(1, inventory.Find(InfoManager.GetItemInfo(610005)).quantity);
		}

		[Fact]
		public void ASitesProgressOutlivesASaveAndItTakesOnlyWhatIsMissing()
		{
			LoadGameData();
			Inventory inventory = (ObjectTools.CreateBaseEntityData(101000) as PlayerData).inventory;
			UnderConstructionObjectData site = ObjectTools.CreateBaseEntityData(903001) as UnderConstructionObjectData;
			// An empty inventory gives an unsuccessful iteration.
			Assert.False(site.BuildIteration(3, inventory).success);

			Give(inventory, 610004, 1);
			// With one 610004 the iteration succeeds; the copy rebuilt from Serialize then reads
			// progress 0.5.
			Assert.True(site.BuildIteration(3, inventory).success);
			UnderConstructionObjectData loaded = ObjectTools.CreateBaseEntityData(903001, site.Serialize()) as UnderConstructionObjectData;
			Assert.Equal(0.5f, loaded.progress);

			Give(inventory, 610004, 3);
			// On the rebuilt copy, with 3 more given, the iteration finishes the site. Only one
			// was still missing, so 3 − 1 = 2 remain.
			Assert.True(loaded.BuildIteration(3, inventory).constructed);
			Assert.Equal(2, inventory.Find(InfoManager.GetItemInfo(610004)).quantity);
		}

		[Fact]
		public void ACampfireNeedsKindlingAndKeepsItsFireAndFoodInASave()
		{
			LoadGameData();
			CampfireData fire = ObjectTools.CreateBaseEntityData(802001) as CampfireData;
			PlayerData player = ObjectTools.CreateBaseEntityData(101000) as PlayerData;
			// Activation without 610004 fails and leaves the campfire unlit.
			Assert.False(fire.Activate(true, player));
			Assert.False(fire.isActivated);

			Give(player.inventory, 610004, 1);
			// With one 610004 held, activation succeeds and takes it from the player.
			Assert.True(fire.Activate(true, player));
			Assert.Null(player.inventory.Find(InfoManager.GetItemInfo(610004)));
			// Two of 603102 go into the campfire's own inventory as one InventoryItem, which is
			// equipped in the in slot.
			InventoryItem fish = Give(fire.inventory, 603102, 2);
			fire.inSlot.Equip(fish);

			CampfireData loaded = ObjectTools.CreateBaseEntityData(802001, fire.Serialize()) as CampfireData;
			Assert.True(loaded.isActivated);
			// The rebuilt campfire is lit and holds one inventory entry, the stack of two, with
			// the same uid.
			Assert.Equal(1, loaded.inventory.count);
			Assert.Equal(fish.uid, loaded.inventory.Find(InfoManager.GetItemInfo(603102)).uid);
		}
	}
}
