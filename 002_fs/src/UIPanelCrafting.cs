/*
 * Runs a right-side crafting panel. The player's known recipes are grouped into category widgets,
 * and the selected recipe shows its ingredients, required skill and an amount selector; Create
 * crafts that amount from the player's inventory. UpdateSlotsInfo rebuilds the categories only
 * when the recipe count changes, otherwise it asks each category to refresh, and in both cases it
 * re-renders the selected recipe. OnRecipeSelection rebuilds the ingredient widgets from the
 * static UIRecipe.selected. OnAmountChange and SetMax then work on those widgets, and
 * SetEnoughState keeps the Max and Create buttons in step with them.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
	public class UIPanelCrafting : UILUCHPanel
	{
		[SerializeField] private UIScrollView m_pScrollView;
		[SerializeField] private UITable m_pUITable;
		[SerializeField] private UIRecipeCategory m_pCategoryPrefab;
		[SerializeField] private UIIngredient m_pIngredientPrefab;
		[SerializeField] private UIWidget m_pRecipeInfo;
		[SerializeField] private UIGrid m_pIngredientsGrid;
		[SerializeField] private UILabel m_pLblReqIngredients;
		[SerializeField] private UILabel m_pLblReqLvl;
		[SerializeField] private UILRSelector m_pLRSelector;
		[SerializeField] private UIButton m_pBtnMax;
		[SerializeField] private UILabel m_pLblMax;
		[SerializeField] private UIButton m_pBtnCreate;
		[SerializeField] private UILabel m_pLblCreate;
		[SerializeField] private UIItemFullInfo m_pItemInfo;

		private List<UIRecipeCategory> m_pCategories = new List<UIRecipeCategory>();
		/// <summary>
		/// Last recipe list taken from the player; only its count is compared to decide whether to
		/// rebuild.
		/// </summary>
		private List<CraftingRecipe> m_pRecipeList = new List<CraftingRecipe>();
		private List<UIIngredient> m_pIngredientList = new List<UIIngredient>();

		//================================================

		public override PanelSide side { get { return PanelSide.Right; } }
		public override bool oneSidePanel { get { return true; } }
		public override string panelName { get { return "Crafting"; } }

		//================================================

		protected override void Awake()
		{
			base.Awake();

			if(m_pScrollView == null)
			{
				Debug.LogError("Scroll View is not set in inspector!\n" + transform.GetFullName());
			}

			if(m_pUITable == null)
			{
				Debug.LogError("UITable is not set in inspector!\n" + transform.GetFullName());
			}

			if(m_pCategoryPrefab == null)
			{
				Debug.LogError("Category Prefab is not set in inspector!\n" + transform.GetFullName());
			}

			// Static event: a recipe selection anywhere reaches this panel; the handler is removed
			// again in OnDestroy.
			UIRecipe.SelectionChanged += OnRecipeSelection;

			if(m_pRecipeInfo == null)
			{
				Debug.LogError("\"Recipe Info\" block-widget is not set in inspector!\n" + transform.GetFullName());
			}

			if(m_pIngredientsGrid == null)
			{
				Debug.LogError("Ingredients Grid is not set in inspector!\n" + transform.GetFullName());
			}

			if(m_pLblReqLvl == null)
			{
				Debug.LogError("\"Required Level\" Label is not set in inspector!\n" + transform.GetFullName());
			}

			else
			{
				// Fixed red at half alpha for the required-level warning; 234/255 is about 0.92.
				m_pLblReqLvl.color = new Color(234 / 255f, 0f, 0f, 0.5f);
			}

			if(m_pLRSelector == null)
			{
				Debug.LogError("L-R Amount Selector is not set in inspector!\n" + transform.GetFullName());
			}
			else
			{
				// Each amount change re-applies the amount to every ingredient and re-checks the
				// buttons.
				m_pLRSelector.OnChange += OnAmountChange;
			}

			if(m_pBtnMax == null)
			{
				Debug.LogError("\"Max\" button is not set in inspector!\n" + transform.GetFullName());
			}
			else
			{
				m_pBtnMax.onClick.Add(new EventDelegate(SetMax));
			}

			if(m_pBtnCreate == null)
			{
				Debug.LogError("\"Create\" button is not set in inspector!\n" + transform.GetFullName());
			}
			else
			{
				m_pBtnCreate.onClick.Add(new EventDelegate(Create));
			}

			Tools.CreateLink(UIManager.instance, this);
		}

		//================================================

		protected override void OnDestroy()
		{
			UIRecipe.SelectionChanged -= OnRecipeSelection;

			base.OnDestroy();
		}

		//================================================

		public override void UpdateSlotsInfo()
		{
			if(isVisible == false) return;

			List<CraftingRecipe> recipeList = Player.instance.GetCraftingRecipes();

			// Equal counts are treated as the same recipes, so the categories only refresh; a
			// different count replaces the list and rebuilds every category.
			if(m_pRecipeList.Count == recipeList.Count)
			{
				for(int i = 0; i < m_pCategories.Count; ++i)
				{
					m_pCategories[i].UpdateRecipes();
				}
			}

			else
			{
				m_pRecipeList = recipeList;
				
				RebuildRecipeList();
			}

			// Runs in both branches so the detail block matches UIRecipe.selected after any
			// refresh.
			OnRecipeSelection();
		}

		//================================================

		public override void UpdateLang()
		{
			for(int i = 0; i < m_pCategories.Count; ++i)
			{
				m_pCategories[i].UpdateLang();
			}

			// Re-rendering the selection re-reads translated texts such as the required-level
			// hint.
			OnRecipeSelection();

			if(m_pLblReqIngredients != null) m_pLblReqIngredients.text = Tr.T("ui.hint.required_ingredients");
			if(m_pLblMax != null) m_pLblMax.text = Tr.T("ui.action.max");
			if(m_pLblCreate != null) m_pLblCreate.text = Tr.T("ui.action.create");
		}

		//================================================

		private void RebuildRecipeList()
		{
			for(int i = 0; i < m_pCategories.Count; i++)
			{
				// Unity defers Destroy until the end of the frame, so the old objects may still be
				// children while the new ones are added.
				Destroy(m_pCategories[i].gameObject);
			}

			m_pCategories.Clear();


			for(int i = 0; i < m_pRecipeList.Count; i++)
			{
				AddRecipe(m_pRecipeList[i]);
			}

			// Categories are sorted by their own ordering and renamed from their index, so the
			// table lays them out in that order; each category then sorts its recipes.
			m_pCategories.Sort();

			for(int i = 0; i < m_pCategories.Count; i++)
			{
				m_pCategories[i].name = UITools.AddZeroes(i, 2);
				m_pCategories[i].SortRecipes();
			}

			m_pUITable.Reposition();
			m_pScrollView.ResetPosition();
		}

		//================================================

		private void AddRecipe(CraftingRecipe recipe)
		{
			// Looks for an existing widget with the recipe's category id; recipes of one category,
			// e.g. three with id 2, share the single widget created for the first of them.
			UIRecipeCategory category = null;

			for(int i = 0; i < m_pCategories.Count; i++)
			{
				if(recipe.categoryId == m_pCategories[i].category.id)
				{
					category = m_pCategories[i];
					break;
				}
			}

			if(category == null)
			{
				GameObject catObj = NGUITools.AddChild(m_pUITable.gameObject, m_pCategoryPrefab.gameObject);
				category = catObj.GetComponent<UIRecipeCategory>();
				category.Init(InfoManager.GetCraftingCategory(recipe.categoryId));

				m_pCategories.Add(category);
			}

			category.AddRecipe(recipe);
		}

		//================================================

		private void OnRecipeSelection()
		{
			if(m_pIngredientsGrid == null
				|| m_pIngredientPrefab == null
				|| m_pLRSelector == null)
			{
				return;
			}


			for(int i = 0; i < m_pIngredientList.Count; i++)
			{
			    // Each ingredient is moved to its grandparent before Destroy, which only takes
			    // effect at frame end; this takes it out of the grid at once, so the Reposition at
			    // the end of this method no longer sees it.
			    m_pIngredientList[i].transform.parent = m_pIngredientList[i].transform.parent.parent;
			    Destroy(m_pIngredientList[i].gameObject);
			}

			m_pIngredientList.Clear();


			UIRecipe recipe = UIRecipe.selected;

			if(m_pItemInfo != null)
			{
			    // The item panel is given null when nothing is selected.
			    m_pItemInfo.Set(recipe == null ? null : recipe.craftingData.recipe);
			}

			if(m_pRecipeInfo != null)
			{
			    // With no selection the detail block is hidden and nothing below runs.
			    if(recipe == null)
			    {
			        if(m_pRecipeInfo.gameObject.activeSelf)
			        {
			            NGUITools.SetActive(m_pRecipeInfo.gameObject, false);
			        }
			        
			        return;
			    }

			    // is visible
			    if(!m_pRecipeInfo.gameObject.activeSelf)
			    {
			        NGUITools.SetActive(m_pRecipeInfo.gameObject, true);
			    }
			}

			// ================

			bool skillEnough = recipe.craftingData.recipe.craftingSkill <= Player.instance.craftingSkill;

			// skillEnough compares the recipe's required crafting skill with the player's; e.g. 3
			// required and 2 owned shows the level label filled with 3.
			if(m_pLblReqLvl != null)
			{
			    if(!skillEnough)
			    {
			        NGUITools.SetActive(m_pLblReqLvl.gameObject, true);

			        m_pLblReqLvl.text = string.Format(Tr.T("ui.hint.required_level"), recipe.craftingData.recipe.craftingSkill);
			    }
			    
			    else
			    {
			        NGUITools.SetActive(m_pLblReqLvl.gameObject, false);
			    }
			}


			// Each new selection starts at an amount of 1; the selector is usable only if the
			// recipe is craftable and the skill suffices, and the same test drives the buttons.
			m_pLRSelector.current = 1;

			if(recipe.craftingData.isCraftable && skillEnough)
			{
			    m_pLRSelector.Enable();
			}
			else
			{
			    m_pLRSelector.Disable();
			}

			SetEnoughState(recipe.craftingData.isCraftable && skillEnough);

			for(int i = 0; i < recipe.craftingData.ingredients.Count; i++)
			{
			    GameObject ingrObj = NGUITools.AddChild(m_pIngredientsGrid.gameObject, m_pIngredientPrefab.gameObject);
			    UIIngredient ingr = ingrObj.GetComponent<UIIngredient>();

			    if(ingr == null)
			    {
			        continue;
			    }

			    // The amount is set before Init, so the widget starts with the selector's current
			    // count.
			    ingr.amount = m_pLRSelector.current;
			    ingr.Init(recipe.craftingData.ingredients[i]);

			    m_pIngredientList.Add(ingr);
			}

			m_pIngredientList.Sort();

			for(int i = 0; i < m_pIngredientList.Count; i++)
			{
			    m_pIngredientList[i].name = UITools.AddZeroes(i, 2);
			}

			m_pIngredientsGrid.Reposition();
		}

		//================================================
		
		private void OnAmountChange()
		{
			if(m_pLRSelector == null
				|| UIRecipe.selected == null)
			{
				return;
			}

			// Starts true and ANDs each ingredient's enough flag after applying the new amount, so
			// one short ingredient disables Max and Create; with no ingredients it stays true.
			bool totalEnough = true;

			for(int i = 0; i < m_pIngredientList.Count; i++)
			{
				m_pIngredientList[i].amount = m_pLRSelector.current;
				totalEnough &= m_pIngredientList[i].enough;
			}

			SetEnoughState(totalEnough);
		}

		//================================================

		private void SetEnoughState(bool enough)
		{
			// Each button is written only when its isEnabled state actually changes.
			if(m_pBtnMax != null && m_pBtnMax.isEnabled != enough)
			{
			    m_pBtnMax.isEnabled = enough;
			}

			if(m_pBtnCreate != null && m_pBtnCreate.isEnabled != enough)
			{
			    m_pBtnCreate.isEnabled = enough;
			}
		}

		//================================================

		private void SetMax()
		{
			if(m_pLRSelector == null
				|| m_pIngredientList.Count == 0)
			{
				return;
			}

			// An uncraftable recipe shows a message instead of changing the amount.
			if(UIRecipe.selected != null
				&& !UIRecipe.selected.craftingData.isCraftable)
			{
				SceneUIManager.ShowMessage(Tr.T("player.not_enough_resources"));
				return;
			}

			// The amount becomes the smallest of the selector's max and each ingredient's
			// possibleAmount; e.g. max 99 with possible amounts 4 and 7 gives 4.
			int possible = m_pLRSelector.max;

			for(int i = 0; i < m_pIngredientList.Count; i++)
			{
				if(m_pIngredientList[i].possibleAmount < possible)
				{
					possible = m_pIngredientList[i].possibleAmount;
				}
			}

			m_pLRSelector.current = possible;
		}

		//================================================

		private void Create()
		{
			if(Player.instance == null
				|| UIRecipe.selected == null
				|| m_pLRSelector == null)
			{
				return;
			}

			List<ItemResource> usedItems;
			List<InventoryItem> craftedItems;

			// Crafts the selected amount from the player's inventory; on success, one message is
			// shown per consumed resource, then one for the crafted item.
			bool success = ItemTools.CraftItem(Player.instance.inventory, UIRecipe.selected.craftingData, m_pLRSelector.current, out usedItems, out craftedItems);

			if(success)
			{
				for(int i = 0; i < usedItems.Count; ++i)
				{
					ItemResource res = usedItems[i];

					SceneUIManager.ShowMessage(string.Format(Tr.T("ui.message.item_num_used"), res.item.name, res.quantity));
				}

				// Only the first crafted entry is reported and counted.
				InventoryItem cr = craftedItems[0];

				// Stats are added only while the stats service reports them valid; one fixed item
				// id has its own counter and ammo items have another.
				if(SteamworksManager.statsValid)
				{
					if(cr.id == 603301)
					{
						SteamworksManager.stats.AddCraftedCampfires(cr.quantity);
					}
					else if(cr.type == Types.ITEM_AMMO)
					{
						SteamworksManager.stats.AddCraftedBullets(cr.quantity);
					}
				}

				SceneUIManager.ShowMessage(string.Format(Tr.T("ui.message.item_num_crafted"), cr.name, cr.quantity));
				// Refreshes every slot view after the inventory has changed.
				SceneUIManager.instance.UpdateAllSlots();
			}
			else
			{
				SceneUIManager.ShowMessage(Tr.T("ui.message.craft_failed"));
			}
		}
	}
}
