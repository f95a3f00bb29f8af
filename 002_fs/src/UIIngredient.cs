/*
 * Shows one recipe ingredient on the craft panel as a "required/" count and an available count,
 * over a background coloured by whether the player has enough. The amount property is the number
 * of crafts being prepared. Changing it recomputes requiredForAmount and redraws through
 * UpdateVisuals, which Init also calls. Every count property returns 0 until Init has stored an
 * ingredient.
 */
using UnityEngine;

namespace fs
{
    /// <summary>
    /// Ингредиент рецепта на панели крафта.
    /// </summary>
    public class UIIngredient : MonoBehaviour, System.IComparable<UIIngredient>
    {
        #region Fields

        [SerializeField] private UIWidget m_pBackground;       /// Фон ингредиента.
        [SerializeField] private UILabel  m_pLblItemName;      /// Название ингредиента.
        [SerializeField] private UILabel  m_pLblRequired;      /// Требуемое количество для создания.
        [SerializeField] private UILabel  m_pLblAvailable;     /// Количество в инвентаре игрока.
        [SerializeField] private UnityEngine.Color32 m_pColorEnough    = new Color32(167, 214, 148, 255);
        [SerializeField] private UnityEngine.Color32 m_pColorNotEnough = new Color32(240, 127, 090, 255);

        private CraftingIngredient m_pBaseIngredient; /// Базовый ингредиент с рецепта.
        /// <summary>
        /// Number of items to craft, not a count of ingredients. It starts at 0, so requirements
        /// show as 0 until amount is set.
        /// </summary>
        private int m_pAmount = 0;                      /// Количество предметов, которое необходимо для создания.
        #endregion // Fields

        #region IComparable

        public int CompareTo(UIIngredient other)
        {
            if (other == null || other.m_pLblItemName == null)
                return 1;

            if (m_pLblItemName == null)
                return -1;

            return m_pLblItemName.text.CompareTo(other.m_pLblItemName.text);
        }

        #endregion // IComparable

        #region Methods

        public void Init(CraftingIngredient ingredient)
        {
            if (ingredient == null)
                return;

            m_pBaseIngredient = ingredient;
            UpdateVisuals();
        }

        public void UpdateVisuals()
        {
            if (m_pBaseIngredient == null)
                return;

            if (m_pLblItemName != null)
                m_pLblItemName.text = m_pBaseIngredient.itemInfo.name;

            if (m_pLblRequired != null)
                m_pLblRequired.text = requiredForAmount.ToString() + "/";

            if (m_pLblAvailable != null)
                m_pLblAvailable.text = available.ToString();

            if (m_pBackground != null)
                m_pBackground.color = ((requiredForAmount > available) ? m_pColorNotEnough : m_pColorEnough);
        }

        #endregion // Methods

        #region Properties

        public int required
        {
            get { return m_pBaseIngredient == null ? 0 : m_pBaseIngredient.requiredQuantity; }
        }

        public int requiredForAmount
        {
            get { return m_pBaseIngredient == null ? 0 : m_pBaseIngredient.requiredQuantity * m_pAmount; }
        }

        public int available
        {
            get { return m_pBaseIngredient == null ? 0 : m_pBaseIngredient.quantity; }
        }

        public int amount
        {
            get { return m_pAmount; }
            set
            {
                // Only a real change of value triggers a redraw.
                if (m_pAmount == value)
                    return;
                        
                m_pAmount = value;

                UpdateVisuals();
            }
        }

        public int possibleAmount
        {
            // Integer division gives how many crafts the stock covers, rounded down: 5 in stock at
            // 2 each gives 2.
            get { return m_pBaseIngredient == null ? 0 : m_pBaseIngredient.quantity / m_pBaseIngredient.requiredQuantity; }
        }

        public bool enough
        {
            // Also true before Init, since both sides are then 0.
            get { return requiredForAmount <= available; }
        }

        #endregion // Properties
    }
}
