/*
 * Left-side panel that shows the player's inventory grid, carried weight and the details of a
 * selected item. Start links the panel to its item grid and to UIManager and routes the grid's
 * ON_SELECT_ITEM signal to ShowInventoryItemInfo. Open requires an entity, disables the panel when
 * the grid has no inventory, and otherwise clears the detail view. UpdateSlotsInfo refreshes the
 * weight text and binds the grid to the Player's inventory.
 */
using UnityEngine;

namespace fs
{
    public class UIPanelInventory : UILUCHPanel
    {
        [SerializeField] private UILabel m_pWeight;
        [SerializeField] private UISlotInventory m_pItemsSlot;
        [SerializeField] private UIItemFullInfo m_pSelectedItemInfo;

        protected override void Start()
        {
            base.Start();

            if (m_pItemsSlot != null) {
                Tools.CreateLink(this, m_pItemsSlot);
                // ON_SELECT_ITEM from the item grid reports a selected item; the same signal is
                // checked in ShowInventoryItemInfo and sent by Open.
                Tools.ConnectSignal(m_pItemsSlot, UISlotInventory.ON_SELECT_ITEM, this, ShowInventoryItemInfo);
            }
            UpdateLang();

            Tools.CreateLink(UIManager.instance, this);
        }

        public override void Open(Entity e)
        {
            // A null entity is logged and rejected before base.Open runs.
            if (e == null)
            {
                Log.Error("Entity for UIPanelInventory.Open always must be not null! Error emmiter: " + transform.GetFullName());
                return;
            }
            base.Open(e);

            if (m_pItemsSlot == null)
                return;

            // The grid's inventory is assigned in UpdateSlotsInfo; if it is null here, the panel
            // is closed through Disable instead of showing an empty grid.
            if (m_pItemsSlot.inventory == null)
            {
                Disable();
                return;
            }

            // Sends ON_SELECT_ITEM with no item so the detail view starts out empty.
            ShowInventoryItemInfo(this, UISlotInventory.ON_SELECT_ITEM, null);
        }

        public override void UpdateSlotsInfo()
        {
            if (!isVisible)
                return;

            var p = m_pSlotsEntity as Player;

            if (m_pWeight != null && p != null)
            {
                // Weights are divided by 1000 and floored, so 12750 carried of 30000 shows 12/30.
                // The text turns red while isOverload is set.
                m_pWeight.text = Tr.T("string.kg") + " " + Mathf.FloorToInt(p.carriedWeight / 1000f) + "/" + Mathf.FloorToInt(p.maxCarriedWeight / 1000f);
                m_pWeight.color = p.isOverload ? new Color(1, 0, 0) : Color.white;
            }
            if (m_pItemsSlot != null) m_pItemsSlot.inventory = p == null ? null : p.inventory;
        }

        public Value ShowInventoryItemInfo(CoreObject sender, int signalType, params Value[] optional)
        {
            // Returns false while hidden or for any other signal, so the item details are only
            // changed for an ON_SELECT_ITEM selection.
            if (!isVisible || signalType != UISlotInventory.ON_SELECT_ITEM)
                return false;

            // Takes the first optional argument as a UIDragableItem; when that yields null, the
            // detail view is cleared.
            var item = Tools.GetOptionalAs<UIDragableItem>(0, optional);
            m_pSelectedItemInfo.Set(item == null ? null : item.item);
            return true;
        }

        /// <summary>
        /// Rebuilds only the weight text for the new language and leaves its current color as it
        /// is.
        /// </summary>
        public override void UpdateLang()
        {
            var p = m_pSlotsEntity as Player;

            if (m_pWeight != null && p != null)
            {
                m_pWeight.text = Tr.T("string.kg") + " " + Mathf.FloorToInt(p.carriedWeight / 1000f) + "/" + Mathf.FloorToInt(p.maxCarriedWeight / 1000f);
            }
        }

        public override PanelSide side { get { return PanelSide.Left; } }
        public override bool oneSidePanel { get { return true; } }
        public override string panelName { get { return "Inventory"; } }
    }
}
