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
			GameObject go = new GameObject(name);
			go.transform.parent = parent;
			return go.AddComponent<T>();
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

		private static void Click(Component c)
		{
			UICamera.Notify(c.gameObject, "OnClick", null);
		}

		/// <summary>
		/// The scene's UI: the manager and the LUCH screen with the inventory and the given right panel.
		/// </summary>
		private static T SceneUI<T>(GameObject panels, T rightPanel) where T : UILUCHPanel
		{
			GameObject ui = Root("ui");
			UIRoot root = ui.AddComponent<UIRoot>();
			ui.AddComponent<UIPanel>();
			UIObjectManager objManager = Set(ui.AddComponent<UIObjectManager>(), "m_pUIRoot", root);

			UILUCH luch = Add<UILUCH>(ui.transform, "luch");
			UISprite onOff = Add<UISprite>(luch.transform, "on_off");
			onOff.gameObject.AddComponent<UIButton>();
			UIPanelInventory inventory = Add<UIPanelInventory>(luch.transform, "inventory");
			Set(inventory, "m_pTab", Tab(inventory.transform));
			Set(rightPanel, "m_pTab", Tab(rightPanel.transform));
			panels.transform.parent = luch.transform;
			Set(luch, "m_pBtnOnOff", onOff);
			Set(luch, "m_pInitPanels", new UILUCHPanel[] { inventory, rightPanel });

			SceneUIManager manager = Set(ui.AddComponent<SceneUIManager>(), "m_pUIObjManager", objManager);
			Set(manager, "m_pLUCH", luch);
			panels.SetActive(true);
			ui.SetActive(true);
			return rightPanel;
		}

		/// <summary>The player as its prefab holds it, given the chosen character's data.</summary>
		private static Player SpawnPlayer()
		{
			Player player = Root("player").AddComponent<Player>();
			player.gameObject.AddComponent<Animator>();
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

			GameObject panels = Root("panels");
			UIPanelCrafting crafting = Add<UIPanelCrafting>(panels.transform, "crafting");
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
			SceneUI(panels, crafting);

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

			Assert.Empty(m_log);
			Assert.Equal(2, player.inventory.Find(InfoManager.GetItemInfo(603301)).quantity);
			Assert.Equal(1, player.inventory.Find(InfoManager.GetItemInfo(610004)).quantity);
		}
	}
}
