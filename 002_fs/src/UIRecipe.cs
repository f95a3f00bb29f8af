/*
 * Button for one recipe on the craft panel. Init fetches the player's CraftingData for the recipe,
 * shows the recipe's name, and dims the background when the recipe cannot be crafted. Selection is
 * a static slot shared by every recipe button, and a click sets it. The setter recolours the old
 * and new labels with each button's own normal and selected colours, then raises the static
 * SelectionChanged event.
 */
using UnityEngine;

namespace fs
{
    /// <summary>
    /// Скрипт для кнопок с рецептами на панели крафта.
    /// </summary>
    public class UIRecipe : MonoBehaviour, System.IComparable<UIRecipe>
    {
        #region Delegates

        public static event EventDelegate.Callback SelectionChanged;

        #endregion // Delegates

        #region Fields

        [SerializeField] private UILabel m_pLabelName;                      /// Текст с названием рецепта.
        [SerializeField] private UISprite m_pBackground;                    /// Фоновая картинка.
        /// <summary>
        /// Label colours applied by the selection setter; each button uses its own pair.
        /// </summary>
        [SerializeField] public Color m_pColorNormal                  = Color.white;
        [SerializeField] public Color m_pColorSelected                = new Color32(164, 255, 0, 255);
        /// <summary>
        /// Background alpha for a craftable recipe (0, invisible) and for one that cannot be
        /// crafted (0.15).
        /// </summary>
        [SerializeField, Range(0, 1)] public float m_pOpacityBgNormal = 0;
        [SerializeField, Range(0, 1)] public float m_pOpacityBgInactive = 0.15f;

        private CraftingData m_pCraftingData;  /// Данные рецепта.
        #endregion // Fields

        #region MonoBehaviour

        private void OnClick()
        {
            selected = this;
        }

        private void OnDestroy()
        {
            // Clears the shared selection without raising SelectionChanged or restoring the label
            // colour.
            if (s_selected == this)
                s_selected = null;
        }

        #endregion // MonoBehaviour

        #region IComparable

        public int CompareTo(UIRecipe other)
        {
            // Sorts by label text: a button without a label sorts first, and a null other sorts
            // last.
            if (other == null || other.m_pLabelName == null)
                return 1;

            if (m_pLabelName == null)
                return -1;

            return m_pLabelName.text.CompareTo(other.m_pLabelName.text);
        }

        #endregion // IComparable

        #region Methods

        /// <summary>
        /// Устанавливает компоненты по данным о рецепте.
        /// </summary>
        public void Init(CraftingRecipe recipe)
        {
            if (recipe == null)
                return;

            // If no data comes back, the error is logged and the label and background keep their
            // previous state.
            if (!Player.instance.GetCraftingData(recipe, out m_pCraftingData))
            {
                Debug.LogError("Can't get CraftingData for \"" + recipe.name + "\" recipe");
                return;
            }

            m_pLabelName.text   = m_pCraftingData.recipe.name;
            // Craftability is read only at Init time; UIRecipeCategory.UpdateRecipes calls Init
            // again to refresh it.
            m_pBackground.alpha = m_pCraftingData.isCraftable ? m_pOpacityBgNormal : m_pOpacityBgInactive;
        }

        public override string ToString()
        {
            return "UIRecipe: " + (craftingData == null ? "witout CraftingRecipe" : craftingData.recipe.name);
        }

        #endregion // Methods

        #region Properties

        public CraftingData craftingData
        {
            get { return m_pCraftingData; }
        }

        public int height
        {
            // Used by UIRecipeCategory as the grid cell height and list row height. It is 0 when
            // there is no background.
            get { return m_pBackground == null ? 0 : m_pBackground.height; }
        }

        #endregion // Properties

        #region Static Methods

        private static void OnSelectionChange()
        {
            if (SelectionChanged != null)
                SelectionChanged();
        }

        #endregion // static Methods

        #region Static Properties

        private static UIRecipe s_selected = null;
        public  static UIRecipe selected
        {
            get { return s_selected; }
            private set
            {
                // Reselecting the same button changes no colours and raises nothing.
                if (s_selected == value)
                    return;

                if (s_selected != null)
                    s_selected.m_pLabelName.color = s_selected.m_pColorNormal;
               
                s_selected = value;

                if (s_selected != null)
                    s_selected.m_pLabelName.color = s_selected.m_pColorSelected;

                OnSelectionChange();
            }
        }
        #endregion // Static Properties
    }
}
