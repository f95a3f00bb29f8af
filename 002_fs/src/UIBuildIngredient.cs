/*
 * Shows one ingredient that a building needs on the craft panel. Init stores the required item
 * resource, and UpdateInfo fills the name label, a "have/need" count summed from the player's
 * inventory, and the item icon. The count label and the icon are tinted white when the player
 * holds enough and m_colorNotEnough otherwise. CompareTo lets a list of these rows be sorted by
 * their displayed name.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
    /// <summary>
    /// Ингредиент для строительства на панели крафта.
    /// </summary>
    public class UIBuildIngredient : MonoBehaviour, System.IComparable<UIBuildIngredient>
    {
        #region Fields

        [SerializeField] private UILabel      m_pLabelItemName;   /// Название ингредиента.
        [SerializeField] private UILabel      m_pLabelItemAmount; /// Количество необходимых ингредиентов.
        [SerializeField] private UITexture    m_pItemIcon;        /// Иконка предмета ингредиента.
        private ItemResource                  m_pItemRes;         /// Ресурс реквизита игрока.
        /// <summary>
        /// Tint for the amount label and icon when the player holds fewer items than required. It
        /// is orange-red by default and public, so it can differ per instance.
        /// </summary>
        public  Color32 m_colorNotEnough = new Color32(255, 55, 0, 255);

        #endregion // Fields

        #region IComparable

        /// <summary>
        /// Orders rows by the text of the name label. A row without a label sorts before one that
        /// has a label, and a null other sorts after this row.
        /// </summary>
        public int CompareTo(UIBuildIngredient other)
        {
            if (other == null || other.m_pLabelItemName == null)
                return 1;

            if (m_pLabelItemName == null)
                return -1;

            return m_pLabelItemName.text.CompareTo(other.m_pLabelItemName.text);
        }

        #endregion // IComparable

        #region Methods

        public void Init(ItemResource res)
        {
            m_pItemRes = res;
            UpdateInfo();
        }

        public void UpdateInfo()
        {
            UpdateLang();

            if (m_pLabelItemAmount != null)
            {
                List<InventoryItem> pTempList;
                // Collects every inventory stack of the item, rotten or not, so the total below
                // covers all of them. For example, stacks of 3 and 4 against a need of 10 show
                // "7/10" in the warning colour.
                Player.instance.inventory.FindAll(m_pItemRes.item, out pTempList, RottenType.Both);
  
                int amount = 0;

                for(int i = 0; i < pTempList.Count; i++)
                    amount += pTempList[i].quantity;

                m_pLabelItemAmount.text = amount.ToString() + "/" + m_pItemRes.quantity.ToString();

                var enough = amount >= m_pItemRes.quantity;

                m_pLabelItemAmount.color = enough ? Color.white : m_colorNotEnough;
                
                // The icon is tinted only inside this branch, so without an amount label it keeps
                // its current colour.
                if (m_pItemIcon != null)
                    m_pItemIcon.color = enough ? Color.white : m_colorNotEnough;
            }

            if (m_pItemIcon != null)
                m_pItemIcon.mainTexture = Resources.Load(m_pItemRes.item.icon, typeof(Texture)) as Texture;
        }

        public void UpdateLang()
        {
            if (m_pLabelItemName != null)
                m_pLabelItemName.text = m_pItemRes.item.name;
        }

        #endregion // Methods
    }
}
