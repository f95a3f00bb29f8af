/*
 * Shows the player's inventory in the interaction side panel and renders a carried/max weight
 * label, red when overloaded. UpdateSlotsInfo binds the slot grid to the shown entity's inventory
 * and refreshes the weight text and colour; UpdateLang refreshes the translated texts.
 */
using UnityEngine;

namespace fs
{
    public class UIIPPlayerInventory : UIEntityWindow
    {
        [SerializeField]
        private UILabel     m_pCaptionLabel  = null;
        [SerializeField]
        private UILabel     m_pExitLabel     = null;
        [SerializeField]
        private UILabel     m_pLblKg            = null;
        [SerializeField]
        private UISlotInventory m_pInventorySlot = null;

        protected override void Awake()
        {
            base.Awake();

            Tools.CreateLink(UIManager.instance, this);
        }

        public override void UpdateSlotsInfo()
        {
            if (m_pInventorySlot != null)
            {
                // A null entity clears the slot binding.
                m_pInventorySlot.inventory = (slotsEntity == null ? null : slotsEntity.inventory);
            }

            Player player = m_pSlotsEntity as Player;
            if (m_pLblKg != null && player != null)
            {
                // Both weights are divided by 1000 and floored, so 12500 of 30000 shows as "12/30"
                // after the translated unit.
                m_pLblKg.text = Tr.T("string.kg") + ' ' + Mathf.FloorToInt(player.carriedWeight / 1000f) + '/' + Mathf.FloorToInt(player.maxCarriedWeight / 1000f);
                m_pLblKg.color = player.isOverload ? new Color(1.0f, 0.0f, 0.0f) : Color.white;
            }
        }

        public override void UpdateLang()
        {
            if (m_pCaptionLabel != null)
            {
                m_pCaptionLabel.text = Tr.T("string.inventory");
            }

            if (m_pExitLabel != null)
            {
                m_pExitLabel.text = Tr.T("ui.action.exit");
            }

            // Only the text is rebuilt here; the overload colour stays as UpdateSlotsInfo set it.
            Player player = m_pSlotsEntity as Player;
            if (m_pLblKg != null && player != null)
            {
                m_pLblKg.text = Tr.T("string.kg") + ' ' + Mathf.FloorToInt(player.carriedWeight / 1000f) + '/' + Mathf.FloorToInt(player.maxCarriedWeight / 1000f);
            }
        }

        public UISlotInventory inventorySlot
        {
            get
            {
                return m_pInventorySlot;
            }
        }
    }
}
