using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace fs.Tests
{
	public class JobCraftTests : GameTest
	{
		private readonly List<string> m_log = new List<string>();
		private readonly Application.LogCallback m_onLog;

		public JobCraftTests()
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

		/// <summary>Sets an inspector field as the scene or prefab would.</summary>
		private static T Set<T>(T obj, string field, object value)
		{
			for (System.Type t = obj.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (f != null) { f.SetValue(obj, value); return obj; }
			}
			throw new System.MissingFieldException(obj.GetType().Name, field);
		}

		/// <summary>An object of the scene or a prefab, built under a parent (inactive until the scene starts).</summary>
		private static T Add<T>(Transform parent, string name) where T : Component
		{
			GameObject go = parent == null ? Root(name) : new GameObject(name);
			go.transform.parent = parent;
			return go.AddComponent<T>();
		}

		/// <summary>The curves and gradients a component shows in the editor are never null in a saved scene.</summary>
		private static T Curves<T>(T c)
		{
			foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if ((f.FieldType == typeof(AnimationCurve) || f.FieldType == typeof(Gradient)) && f.GetValue(c) == null)
					f.SetValue(c, System.Activator.CreateInstance(f.FieldType));
			return c;
		}

		private static GameObject Root(string name)
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			return go;
		}

		private static UIPanelTab Tab(Transform parent)
		{
			UIPanelTab tab = Add<UIPanelTab>(parent, "tab");
			return Set(tab, "m_pButton", tab.GetComponent<UIButton>());
		}

		private static T Child<T>(Component root, string name) where T : Component
		{
			foreach (T c in root.GetComponentsInChildren<T>(true))
				if (c.name == name)
					return c;
			return null;
		}

		private static void Click(Component c)
		{
			UICamera.Notify(c.gameObject, "OnClick", null);
		}

		/// <summary>
		/// The scene's UI: the manager, the LUCH screen (the inventory and the given right panel) and the
		/// interaction side panel (the player's inventory list and the given top panel).
		/// </summary>
		private static void SceneUI(UILUCHPanel rightPanel, UIIPTopPanel topPanel)
		{
			GameObject ui = Root("ui");
			UIRoot root = ui.AddComponent<UIRoot>();
			ui.AddComponent<UIPanel>();
			UIObjectManager objManager = Set(ui.AddComponent<UIObjectManager>(), "m_pUIRoot", root);

			Add<VirtualCursor>(ui.transform, "cursor");
			UILUCH luch = Add<UILUCH>(ui.transform, "luch");
			UISprite onOff = Add<UISprite>(luch.transform, "on_off");
			onOff.gameObject.AddComponent<UIButton>();
			UIPanelInventory inventory = Add<UIPanelInventory>(luch.transform, "inventory");
			Set(inventory, "m_pTab", Tab(inventory.transform));
			Set(luch, "m_pBtnOnOff", onOff);
			Set(luch, "m_pInitPanels", rightPanel == null ? new UILUCHPanel[] { inventory } : new UILUCHPanel[] { inventory, rightPanel });
			if (rightPanel != null)
			{
				Set(rightPanel, "m_pTab", Tab(rightPanel.transform));
				rightPanel.transform.parent = luch.transform;
				rightPanel.gameObject.SetActive(true);
			}

			UIInteractionPanel side = Add<UIWidget>(ui.transform, "interaction").gameObject.AddComponent<UIInteractionPanel>();
			UIWidget top = Add<UIWidget>(side.transform, "top");
			if (topPanel != null)
			{
				topPanel.transform.parent = top.transform;
				topPanel.gameObject.SetActive(true);
			}
			UIIPPlayerInventory playerInventory = Add<UIIPPlayerInventory>(side.transform, "player_inventory");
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

			SceneUIManager manager = Set(ui.AddComponent<SceneUIManager>(), "m_pUIObjManager", objManager);
			Set(manager, "m_pLUCH", luch);
			Set(manager, "m_pInteractionPanel", side);
			ui.SetActive(true);
		}

		/// <summary>
		/// The game scene's managers, and the player as its prefab holds it, given the chosen character's data.
		/// </summary>
		private static Player SpawnPlayer()
		{
			new GameObject("core").AddComponent<CoreManager>();
			new GameObject("ui_manager").AddComponent<UIManager>();
			EngineHost.SetPrefab("core/minimap", Root("minimap"));
			new GameObject("scene").AddComponent<SceneManager>();
			WeatherManager weather = Curves(Root("weather").AddComponent<WeatherManager>());
			weather.m_sun = Add<Light>(weather.transform, "sun");
			weather.m_windLightSource = Add<AudioSource>(weather.transform, "wind_light");
			weather.m_windMediumSource = Add<AudioSource>(weather.transform, "wind_medium");
			weather.m_windHighSource = Add<AudioSource>(weather.transform, "wind_high");
			GameObject camera = Root("camera");
			camera.AddComponent<Camera>();
			camera.AddComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>();
			camera.AddComponent<FrostEffect>();
			Curves(camera.AddComponent<BloodVignetteEffect>());
			camera.AddComponent<HearingEffect>();
			Set(Curves(camera.AddComponent<PlayerCamera>()), "m_hearingCamera", Add<Camera>(camera.transform, "hearing"));
			camera.SetActive(true);
			weather.gameObject.SetActive(true);
			Player player = Root("player").AddComponent<Player>();
			player.gameObject.AddComponent<Animator>();
			player.gameObject.AddComponent<Highlightable>();
			Add<FallDetector>(player.transform, "fall_detector");
			player.gameObject.SetActive(true);
			player.Spawn(ObjectTools.CreateBaseEntityData(101000));
			return player;
		}

		private static InventoryItem Give(Player player, int id, int quantity)
		{
			ItemData data = ObjectTools.CreateBaseEntityData(id) as ItemData;
			data.quantity = quantity;
			return player.inventory.Add(data);
		}

		private static Button Btn(Transform parent, string name)
		{
			Button b = Add<Button>(parent, name);
			Set(b, "m_pButton", b.gameObject.AddComponent<UIButton>());
			return Set(b, "m_pLabel", b.gameObject.AddComponent<UILabel>());
		}

		/// <summary>The workbench panel as the interaction panel's prefab holds it.</summary>
		private static UIPanelWorkbench WorkbenchPanel()
		{
			UIPanelWorkbench panel = Add<UIPanelWorkbench>(null, "workbench");
			Button repairTab = Btn(panel.transform, "repair_tab");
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
			UIItemUpgradeData upgradePrefab = Add<UIItemUpgradeData>(Root("prefabs").transform, "upgrade");
			Set(upgradePrefab, "m_pPanel", panel);
			Set(upgradePrefab, "m_pToggle", upgradePrefab.gameObject.AddComponent<UIToggle>());
			Set(upgradePrefab, "m_pLabel", upgradePrefab.gameObject.AddComponent<UILabel>());
			Set(panel, "m_pPrefabBtnUpgrade", upgradePrefab);
			return panel;
		}

		/// <summary>A workbench of the scene, and the player's item chosen in the workbench panel's inventory list.</summary>
		private static UIPanelWorkbench OpenWorkbench(Player player, InventoryItem item)
		{
			Workbench workbench = Root("workbench").AddComponent<Workbench>();
			workbench.gameObject.SetActive(true);
			workbench.Spawn(ObjectTools.CreateBaseEntityData(809001));
			UIInteractionPanel.instance.Open("Workbench", workbench);
			EngineHost.RunFrame();
			foreach (UIDragableItem row in UIInteractionPanel.instance.panelInventory.inventorySlot.GetComponentsInChildren<UIDragableItem>())
				if (row.item == item)
					UICamera.Notify(row.gameObject, "OnPress", true);
			return UIInteractionPanel.activeTopPanel as UIPanelWorkbench;
		}

		/// <summary>The campfire panel as the interaction panel's prefab holds it.</summary>
		private static UIPanelCampfire CampfirePanel()
		{
			UIPanelCampfire panel = Add<UIPanelCampfire>(null, "campfire");
			foreach (string slot in new[] { "raw", "pot", "container", "cooked" })
			{
				UISlotItem s = Add<UISlotItem>(panel.transform, slot);
				Set(s, "m_pItem", Add<UIDragableItem>(s.transform, "item"));
				Set(s, "m_pParentWindow", panel);
				Set(panel, "m_p" + char.ToUpper(slot[0]) + slot.Substring(1) + "Slot", s);
			}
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
			campfire.m_fireSystem = Add<ParticleSystem>(campfire.transform, "fire");
			campfire.m_fireSystem.gameObject.AddComponent<Renderer>();
			campfire.m_smokeSystem = Add<ParticleSystem>(campfire.transform, "smoke");
			campfire.m_smokeSystem.gameObject.AddComponent<Renderer>();
			campfire.m_light = Add<Light>(campfire.transform, "light");
			campfire.transform.position = position;
			campfire.gameObject.SetActive(true);
			campfire.Spawn(ObjectTools.CreateBaseEntityData(802001));
			return campfire;
		}

		#endregion

		[Fact]
		public void CraftsTheChosenAmountOfARecipe()
		{
			LoadGameData();
			GameObject prefabs = Root("prefabs");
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
			Set(amount, "m_pMax", 99);
			Set(amount, "m_pBtnPrevious", Add<UIButton>(amount.transform, "prev"));
			Set(amount, "m_pBtnNext", Add<UIButton>(amount.transform, "next"));
			Set(crafting, "m_pLRSelector", amount);
			Set(crafting, "m_pBtnMax", Add<UIButton>(crafting.transform, "max"));
			UIButton create = Add<UIButton>(crafting.transform, "create");
			Set(crafting, "m_pBtnCreate", create);
			SceneUI(crafting, null);

			Player player = SpawnPlayer();
			Give(player, 610004, 5);
			SceneUIManager.instance.OpenLuch("Inventory", "Crafting");

			// The campfire kit: two firewood each. Five firewood make two kits at once.
			UIRecipe recipe = crafting.GetComponentInChildren<UIRecipe>();
			Click(recipe);
			Assert.Same(recipe, UIRecipe.selected);
			amount.SetNext();
			Assert.Equal(2, amount.current);
			Click(create);

			Assert.True(m_log.Count == 0, string.Join("\n", m_log));
			Assert.Equal(2, player.inventory.Find(InfoManager.GetItemInfo(603301)).quantity);
			Assert.Equal(1, player.inventory.Find(InfoManager.GetItemInfo(610004)).quantity);
		}

		[Fact]
		public void RepairsAWornItemAtTheWorkbench()
		{
			LoadGameData();
			UIPanelWorkbench panel = WorkbenchPanel();
			SceneUI(null, panel);
			Player player = SpawnPlayer();
			InventoryItem axe = Give(player, 601002, 1);
			axe.data.resource = 40;
			Give(player, 610005, 2);

			Assert.Same(panel, OpenWorkbench(player, axe));
			Click(Child<Button>(panel, "repair").button);
			Assert.Equal(1, player.inventory.Find(InfoManager.GetItemInfo(610005)).quantity);
			Assert.Equal(axe.maxResource, axe.resource);
			Assert.InRange(axe.maxResource, 90, 99);
			Assert.True(m_log.Count == 0, string.Join("\n", m_log));
		}

		[Fact]
		public void UpgradesArmourAtTheWorkbench()
		{
			LoadGameData();
			UIPanelWorkbench panel = WorkbenchPanel();
			SceneUI(null, panel);
			Player player = SpawnPlayer();
			InventoryItem jacket = Give(player, 605001, 1);
			Give(player, 610005, 2);

			OpenWorkbench(player, jacket);
			Click(Child<Button>(panel, "upgrade_tab"));
			EngineHost.RunFrame();
			Click(Child<UIItemUpgradeData>(panel, "defence"));
			Click(Child<Button>(panel, "upgrade").button);

			Assert.Equal(0.15f, ((ArmorItemData)jacket.data).defence);
			Assert.Equal(1, player.inventory.Find(InfoManager.GetItemInfo(610005)).quantity);
			Assert.False(jacket.data.isUpgradable);
			Assert.True(m_log.Count == 0, string.Join("\n", m_log));
		}

		[Fact]
		public void LightsFuelsAndCooksAtACampfireAndWarmsThePlayer()
		{
			LoadGameData();
			UIPanelCampfire panel = CampfirePanel();
			SceneUI(null, panel);
			Player player = SpawnPlayer();
			Give(player, 610004, 2);
			InventoryItem fish = Give(player, 603102, 1);
			Campfire campfire = SpawnCampfire(player.position + Vector3.forward);
			UIInteractionPanel.instance.Open("Campfire", campfire);
			EngineHost.RunFrame();

			// One firewood fuels the fire, the other kindles it.
			Click(Child<UIButton>(panel, "charge"));
			Click(Child<UIButton>(panel, "toggle"));
			Assert.True(campfire.isActivated);
			Assert.Null(player.inventory.Find(InfoManager.GetItemInfo(610004)));

			// Dropping the fish on the raw slot ends in the campfire's EquipSlot (drag and drop is job 17).
			Assert.True(campfire.EquipSlot(campfire.inSlot, fish));
			// The player stands in the fire's warmth volume; half an hour of cooking in 10-second steps.
			campfire.OnVolumeTriggerEnter(player.GetComponent<Collider>());
			Time.fixedDeltaTime = 10f;
			for (int i = 0; i < 200; i++)
				EngineHost.RunFrame();
			Time.fixedDeltaTime = 0.02f;
			EngineHost.RunFrame();
			Assert.True(m_log.Count == 0, string.Join("\n", m_log));
			Assert.NotNull(campfire.outSlot.inventoryItem);
			Click(Child<UIButton>(panel, "take"));
			Assert.Equal(603103, player.inventory.Find(InfoManager.GetItemInfo(603103)).id);
			Assert.True((float)player.playerData.Serialize()["player"]["condition"]["otb"] > 0f);
		}
	}
}
