/*
 * Runs a right-side panel for choosing a construction and starting it. Categories come from
 * InfoManager, the chosen category fills a list of buildings, and the chosen building fills an
 * icon and a table of required resources. UpdateSlotsInfo is the entry point: it builds the
 * category widgets, then either selects the first category or refreshes the building details.
 * Selection lives in static fields on UIBuildCategory and UIBuilding, and their SelectionChanged
 * events reach OnCategorySelection and OnBuildingSelection here. The cached category and building
 * fields let those handlers skip rebuilding when nothing changed, and the Build button hands the
 * selected construction to the player.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
	public class UIPanelBuilding : UILUCHPanel
	{
		[SerializeField] private UIGrid m_pGridCategories;
		private List<UIBuildCategory> m_pCategories = new List<UIBuildCategory>();
		[SerializeField] private UIBuildCategory m_pPrefabCategory;

		[SerializeField] private UIScrollView m_pScrollView;
		[SerializeField] private UIGrid m_pBuildingsList;
		private List<UIBuilding> m_pBuildings = new List<UIBuilding>();
		[SerializeField] private UIBuilding m_pPrefabBuilding;

		[SerializeField] private UITexture m_pBuildingIcon;

		[SerializeField] private UITable m_pIngredientsTable;
		private List<UIBuildIngredient> m_pIngredients = new List<UIBuildIngredient>();
		[SerializeField] private UIBuildIngredient m_pPrefabIngredient;

		[SerializeField] private UIButton m_pBuildButton;

		/// <summary>
		/// Category id seen by the last OnCategorySelection; -1 means none yet, so the first real
		/// selection counts as a change and rebuilds the list.
		/// </summary>
		private int m_pCachedCategory = -1;
		/// <summary>
		/// Building whose ingredients are currently shown; it is compared by reference with
		/// UIBuilding.selected, so reselecting the same building only refreshes the counts.
		/// </summary>
		private UIBuilding m_pCachedBuilding = null;

		//================================================

		public override PanelSide side { get { return PanelSide.Right; } }
		public override bool oneSidePanel { get { return true; } }
		public override string panelName { get { return "Building"; } }

		//================================================

		protected override void Awake()
		{
			base.Awake();

			if(m_pGridCategories == null)
			{
				Debug.LogError("Categories Grid is not set in inspector!\n" + transform.GetFullName());
			}

			if(m_pPrefabCategory == null)
			{
				Debug.LogError("Category Prefab is not set in inspector!\n" + transform.GetFullName());
			}

			if(m_pScrollView == null)
			{
				Debug.LogError("Buildings Scroll View is not set in inspector!\n" + transform.GetFullName());
			}

			if(m_pBuildingsList == null)
			{
				Debug.LogError("Buildings List is not set in inspector!\n" + transform.GetFullName());
			}

			if(m_pPrefabBuilding == null)
			{
				Debug.LogError("Building Prefab is not set in inspector!\n" + transform.GetFullName());
			}

			// Subscribes to a static event, so a selection on any UIBuilding reaches this panel.
			UIBuilding.SelectionChanged += OnBuildingSelection;

			if(m_pBuildingIcon == null)
			{
				Debug.LogError("Building Icon is not set in inspector!\n" + transform.GetFullName());
			}

			if(m_pIngredientsTable == null)
			{
				Debug.LogError("Ingredient Table is not set in inspector!\n" + transform.GetFullName());
			}

			if(m_pPrefabIngredient == null)
			{
				Debug.LogError("Ingredient Prefab is not set in inspector!\n" + transform.GetFullName());
			}

			if(m_pBuildButton == null)
			{
				Debug.LogError("\"Build\" Button is not set in inspector!\n" + transform.GetFullName());
			}

			else
			{
				m_pBuildButton.onClick.Add(new EventDelegate(OnBuildButton));
				// Stays disabled until OnBuildingSelection sees a non-null selection.
				m_pBuildButton.isEnabled = false;
			}

			Tools.CreateLink(UIManager.instance, this);
		}

		//================================================

		protected override void OnDestroy()
		{
			base.OnDestroy();
		}

		//================================================

		public override void UpdateSlotsInfo()
		{
			// Hidden panels do no work; the lists are brought up to date the next time this runs
			// while the panel is visible.
			if(!isVisible) return;

			FillCategoriesList();

			if(m_pCategories.Count > 0)
			{
				// The selection is static, so it outlives closing and reopening the panel; -1
				// means nothing has been picked.
				int categoryId = UIBuildCategory.selectedCategory;

				if(categoryId == -1)
				{
					m_pCategories[0].Select();
				}

				else
				{
					// A remembered id may no longer exist among the categories, in which case the
					// first category is selected instead.
					bool found = false;

					for(int i = 0; i < m_pCategories.Count; i++)
					{
						if(m_pCategories[i].categoryId == categoryId)
						{
							found = true;
							break;
						}
					}

					// When the remembered category still exists, only the building details are
					// refreshed, which updates ingredient counts for the same building.
					if(!found)
					{
						m_pCategories[0].Select();
					}

					else OnBuildingSelection();
				}
			}
		}

		//================================================

		public override void UpdateLang()
		{
			int i = 0;

			for(; i < m_pCategories.Count; ++i)
			{
				m_pCategories[i].UpdateLang();
			}

			for(i = 0; i < m_pBuildings.Count; ++i)
			{
				m_pBuildings[i].UpdateLang();
			}

			for(i = 0; i < m_pIngredients.Count; ++i)
			{
				m_pIngredients[i].UpdateLang();
			}
		}

		//================================================

		private void FillCategoriesList()
		{
			if(m_pGridCategories == null
				|| m_pPrefabCategory == null)
			{
				return;
			}

			List<ConstructionsCategory> infoCategories = InfoManager.GetConstructionsCategories();

			// Rebuilds only when the category count differs; a change that keeps the count, e.g. 5
			// categories replaced by 5 others, leaves the existing widgets in place.
			if(m_pCategories.Count == infoCategories.Count) return;


			m_pCategories.Clear();
			m_pGridCategories.DestroyAllChilds();

			for(int i = 0; i < infoCategories.Count; i++)
			{
				GameObject catObj = NGUITools.AddChild(m_pGridCategories.gameObject, m_pPrefabCategory.gameObject);

				UIBuildCategory category = catObj.GetComponent<UIBuildCategory>();

				category.Init(infoCategories[i]);

				// Each new widget reports its own selection through this handler.
				category.SelectionChanged += OnCategorySelection;

				m_pCategories.Add(category);
			}
		}

		//================================================

		private void OnCategorySelection()
		{
			if (m_pScrollView == null 
				|| m_pGridCategories == null)
			{
				return;
			}

			for(int i = 0; i < m_pCategories.Count; i++)
			{
				UIBuildCategory category = m_pCategories[i];
				// Disables the button of the selected category and enables the rest, so the active
				// category cannot be clicked again.
				category.button.isEnabled = category.category.id != UIBuildCategory.selectedCategory;
			}

			// The flag makes FillBuildingsList rebuild even when the new category has the same
			// number of constructions as the old one, e.g. 3 and 3.
			bool changed = m_pCachedCategory != UIBuildCategory.selectedCategory;
			m_pCachedCategory = UIBuildCategory.selectedCategory;

			FillBuildingsList(UIBuildCategory.selectedCategory, changed);
		}

		//================================================

		private void FillBuildingsList(int catId, bool catChanged)
		{
			if (m_pBuildingsList == null 
				|| m_pPrefabBuilding == null)
			{
				return;
			}

			List<ConstructionInfo> constrInfoList = InfoManager.GetConstructions(catId);
			// Same category and same count: the widgets are kept, and either the current
			// selection's details are refreshed or the first building is selected if nothing is
			// selected.
			if(!catChanged
				&& constrInfoList.Count == m_pBuildings.Count)
			{
				if(UIBuilding.selected != null)
				{
					OnBuildingSelection();
				}

				else if(m_pBuildings.Count > 0)
				{
					UIBuilding.selected = m_pBuildings[0];
				}

				return;
			}

			m_pBuildings.Clear();
			m_pBuildingsList.DestroyAllChilds();

			for(int i = 0; i < constrInfoList.Count; i++)
			{
				GameObject buildObj = NGUITools.AddChild(m_pBuildingsList.gameObject, m_pPrefabBuilding.gameObject);

				UIBuilding building = buildObj.GetComponent<UIBuilding>();
				building.Init(constrInfoList[i]);

				m_pBuildings.Add(building);
			}

			// Lays out the new children and scrolls back to the start before a building is
			// selected.
			m_pBuildingsList.Reposition();
			m_pScrollView.ResetPosition();

			// Selects the first building of a freshly built list; an empty category leaves
			// UIBuilding.selected as it was.
			if(m_pBuildings.Count > 0)
			{
				UIBuilding.selected = m_pBuildings[0];
			}
		}

		//================================================

		private void OnBuildingSelection()
		{
			if (m_pIngredientsTable == null
				|| m_pPrefabIngredient == null
				|| m_pBuildingIcon == null
				|| m_pBuildButton == null)
			{
				return;
			}

			// Same building as last time: only the ingredient amounts are refreshed, and the
			// widgets are kept.
			if(m_pCachedBuilding == UIBuilding.selected)
			{
				for(int i = 0; i < m_pIngredients.Count; i++)
				{
					m_pIngredients[i].UpdateInfo();
				}

				return;
			}

			m_pCachedBuilding = UIBuilding.selected;

			m_pIngredients.Clear();
			m_pIngredientsTable.DestroyAllChilds();

			// The button follows the selection and is enabled only when a building is chosen.
			m_pBuildButton.isEnabled = m_pCachedBuilding != null;

			if(m_pCachedBuilding == null)
			{
				m_pBuildingIcon.mainTexture = null;
				NGUITools.SetActive(m_pBuildingIcon.gameObject, false);

				return;
			}

			if(!m_pBuildingIcon.gameObject.activeSelf)
			{
				NGUITools.SetActive(m_pBuildingIcon.gameObject, true);
			}

			// The icon path from the construction info is loaded from Resources as a Texture; a
			// path that does not resolve leaves the icon with a null texture.
			m_pBuildingIcon.mainTexture = Resources.Load(m_pCachedBuilding.constructionInfo.icon, typeof(Texture)) as Texture;

			List<ItemResource> ingredientRes = m_pCachedBuilding.constructionInfo.objectInfo.constructionResources;
			for(int i = 0; i < ingredientRes.Count; i++)
			{
				ItemResource res = ingredientRes[i];

				GameObject resObj = NGUITools.AddChild(m_pIngredientsTable.gameObject, m_pPrefabIngredient.gameObject);

				UIBuildIngredient uiIngredient = resObj.GetComponent<UIBuildIngredient>();

				// Prefab copies without the component are skipped from the list but remain as
				// children of the table.
				if(uiIngredient == null)
				{
					continue;
				}

				uiIngredient.Init(res);

				m_pIngredients.Add(uiIngredient);
			}

			// Ingredients are sorted by UIBuildIngredient's own ordering, then renamed from their
			// sorted index, so a name-ordered table lays them out in that order.
			m_pIngredients.Sort();

			for(int i = 0; i < m_pIngredients.Count; i++)
			{
				m_pIngredients[i].name = UITools.AddZeroes(i, 2);
			}

			m_pIngredientsTable.Reposition();
		}

		//================================================

		private void OnBuildButton()
		{
			UIBuilding building = UIBuilding.selected;

			if(building == null) return;

			// Builds a new ConstructionData from the info looked up by the selected building's id,
			// passes it to the player and closes the whole panel at once.
			ConstructionData constr = new ConstructionData();
			constr.construction = InfoManager.GetConstruction(building.constructionInfo.id);

			Player.instance.BuildObject(constr);

			UILUCH.instance.CloseImmediately();
		}
	}
}
