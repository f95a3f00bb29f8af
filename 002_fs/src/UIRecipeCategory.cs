/*
 * Foldable recipe category on the craft panel that holds a list of UIRecipe buttons created from a
 * prefab. Callers Init it with a CraftingCategory, add recipes one at a time with AddRecipe, and
 * then call SortRecipes. SortRecipes orders the buttons by name, renames them by position, lays
 * out the grid and sizes the list. UpdateRecipes re-runs Init on each cached button, and OnDestroy
 * destroys every cached button object.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
    public class UIRecipeCategory : MonoBehaviour, System.IComparable<UIRecipeCategory>
    {
        #region Fields

        [SerializeField] private UILabel          m_pLabelPlusMinus; /// Надпись с плюсиком или минусом, в зависимости от закрытости/открытости.
        [SerializeField] private UILabel          m_pLabelName;      /// Название категории.
        [SerializeField] private UIWidget         m_pRecipeList;     /// Контейнер для кнопок с рецептами.
        [SerializeField] private UIGrid           m_pGrid;           /// Сетка контейнера для рецептов.
        [SerializeField] private UIRecipe         m_pRecipePrefab;   /// Префаб кнопки для рецепта.

        private CraftingCategory m_pCategory;   /// Категория данных о рецепте.
        /// <summary>
        /// Buttons created by AddRecipe, kept in creation order until SortRecipes sorts them.
        /// </summary>
        private List<UIRecipe>   m_pRecipes = new List<UIRecipe>(); /// Кэш кнопок рецептов.

        #endregion // Fields

        #region MonoBehaviour

        private void Awake()
        {
            if (m_pLabelPlusMinus == null)
                Debug.LogError("Label \"PlusMinus\" not set in inspector!\n" + Tools.GetFullName(transform));

            if (m_pLabelName == null)
                Debug.LogError("Label \"Name\" not set in inspector!\n" + Tools.GetFullName(transform));

            if (m_pRecipeList == null)
                Debug.LogError("\"Recipe List\" widget not set in inspector!\n" + Tools.GetFullName(transform));

            if (m_pGrid == null)
                Debug.LogError("UIGrid component not set in inspector!\n" + Tools.GetFullName(transform));

            if (m_pRecipePrefab == null)
                Debug.LogError("Recipe Prefab not set in inspector!\n" + Tools.GetFullName(transform));
            else if (m_pGrid != null)
                m_pGrid.cellHeight = m_pRecipePrefab.height;
        }

        private void OnDestroy()
        {
            for (int i = 0; i < m_pRecipes.Count; i++)
            {
                // Entries already destroyed compare equal to null in Unity and are skipped.
                if (m_pRecipes[i] != null)
                    Destroy(m_pRecipes[i].gameObject);
            }

            m_pRecipes.Clear();
        }

        #endregion // MonoBehaviour

        #region Methods

        public void OnFold()
        {
            if (m_pRecipeList != null && m_pLabelPlusMinus != null)
                m_pLabelPlusMinus.text = Tools.EqualFloat(m_pRecipeList.transform.localScale.y, 1) ? "-" : "+";
        }

        public int CompareTo(UIRecipeCategory other)
        {
            if (other == null || other.m_pLabelName == null)
                return 1;

            if (m_pLabelName == null)
                return -1;

            // Sorts by name: a category without a label sorts first, and a null other sorts last.
            return m_pLabelName.text.CompareTo(other.m_pLabelName.text);
        }

        public void Init(CraftingCategory c)
        {
            if (c == null)
                return;

            m_pCategory = c;
            UpdateLang();
        }

        public void AddRecipe(CraftingRecipe r)
        {
            if (r == null || m_pRecipeList == null || m_pRecipePrefab == null)
                return;

            // The new button is appended but not positioned; SortRecipes does the layout.
            var ingObj    = NGUITools.AddChild(m_pRecipeList.gameObject, m_pRecipePrefab.gameObject);
            var uiRecipe = ingObj.GetComponent<UIRecipe>();
            uiRecipe.Init(r);

            m_pRecipes.Add(uiRecipe);
        }

        /// <summary>
        /// Сортирует рецепты по названию.
        /// </summary>
        public void SortRecipes()
        {
            // List.Sort uses UIRecipe.CompareTo, so the order follows the recipe label text.
            m_pRecipes.Sort();
            
            for (int i = 0; i < m_pRecipes.Count; i++)
                m_pRecipes[i].name = UITools.AddZeroes(i, 2);

            m_pGrid.Reposition();
            // For example, 5 recipes with a 30-pixel prefab background give a list height of 150.
            m_pRecipeList.height = m_pRecipes.Count * m_pRecipePrefab.height;
        }

        public void UpdateRecipes()
        {
            for (int i = 0; i < m_pRecipes.Count; i++)
                m_pRecipes[i].Init(m_pRecipes[i].craftingData.recipe);
        }

        public void UpdateLang()
        {
            if (m_pLabelName != null)
                m_pLabelName.text = Tr.T(m_pCategory.nameKey);
        }

        #endregion // Methods

        #region Properties

        public CraftingCategory category
        {
            get { return m_pCategory; }
        }

        #endregion // Properties
    }
}
