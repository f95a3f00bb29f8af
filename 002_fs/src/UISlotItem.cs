/*
 * Slot holding a single item through one UIDragableItem, optionally tied to an InventorySlot whose
 * item it mirrors on UpdateSlot. Drops are checked against per-type flags, an optional
 * only-if-empty rule and an optional additionalCheck delegate. Every change of the held item,
 * except null to null, emits ON_ITEM_CHANGE with the previous item.
 */
using UnityEngine;

namespace fs {
public class UISlotItem : UISlot {
    public const int ON_ITEM_CHANGE = 310;
    public delegate bool BoolDelegate(InventoryItem item);

    #region editor variables

    [SerializeField]
    private UIDragableItem m_pItem;

    [SerializeField]
    protected bool m_pOnlyIfEmpty = false;

    public BoolDelegate additionalCheck;

    #endregion

    private InventorySlot m_pSlot;
    [SerializeField]
    protected bool[] m_pSupportedItemTypes = new bool[14];

    #region mono

    protected override void Awake()
    {
        base.Awake();
        if (m_pItem == null)
            Debug.LogError("Item slot has no assigned UIDragableItem!\n" + Tools.GetFullName(transform));
        else
            m_pItem.slot = this;
    }

    #endregion

    public override string ToString()
    {
        return "SlotItem with " + ((m_pItem == null || m_pItem.item == null) ? "null" : m_pItem.item.info.name);
    }

    public override void UpdateSlot()
    {
        item = (m_pSlot == null) ? null : m_pSlot.inventoryItem;
    }

    #region impl ItemSlot

    public override bool CanRecieveItem(InventoryItem item)
    {
        // A null item passes the type check, so clearing depends only on receiving being enabled
        // and on additionalCheck. For other items the type check runs before additionalCheck.
        return m_pCanReceiveItems && (item == null || IsSupportedItem(item)) && (additionalCheck == null || additionalCheck(item));
    }

    #endregion

    #region support

    bool IsSupportedItem(InventoryItem item)
    {
        // When the slot must be empty and already holds an item, a message asks the player to
        // remove it first and the drop is refused. For a stacked item the message shows its name
        // with the quantity, such as "Arrow x20".
        if (m_pOnlyIfEmpty && m_pItem.isItemInSlot)
        {
            InventoryItem curItem = m_pItem.item;
            SceneUIManager.ShowMessage(string.Format(Tr.T("ui.message.remove_item_first"), curItem.name + (curItem.storedSeparately ? string.Empty : " x" + curItem.quantity)));
            return false;
        }

        int itemType = item.type;

        // map item type to supported types index
        if (itemType > 12)
            itemType -= 2;
        else if (itemType > 5)
            itemType -= 1;

        return m_pSupportedItemTypes[itemType];
    }

    #endregion

    #region getters/setters

    public override SlotType slotType
    {
        get
        {
            return SlotType.Item;
        }
    }

    public InventorySlot inventorySlot
    {
        get { return m_pSlot; }
        set
        {
            if (m_pSlot != value)
                m_pSlot = value;
            // Refreshes every time, even when the same slot is assigned again.
            UpdateSlot();
        }
    }

    public InventoryItem item
    {
        get { return (m_pItem == null) ? null : m_pItem.item; }
        set
        {
            if (m_pItem == null)
                return;

            InventoryItem curItem = m_pItem.item;
            m_pItem.item = value;
            // Emits unless both the old and new item are null; the signal carries the previous
            // item.
            if (curItem != null || value != null)
                EmitSignal(ON_ITEM_CHANGE, new Value(curItem));
        }
    }

    #endregion
}
}
