/*
 * Shows an Inventory as a scrolling grid of draggable item rows, tracks one selected row and
 * colors rows by wear. Assigning inventory links the slot to the owning entity, whose equip,
 * remove and update signals then rebuild the list through UpdateItemList; that rebuild reuses
 * existing rows and destroys stale ones. The category filter and A-Z sorting are static, so every
 * instance shares them. Changing the filter refreshes every enabled instance through a static
 * registry kept by OnEnable and OnDisable. Selection changes move an overlay sprite onto the row
 * and emit ON_SELECT_ITEM.
 */
using System.Collections.Generic;
using UnityEngine;

namespace fs {
public class UISlotInventory : UISlot {
    /// <summary>
    /// Signal id emitted with the newly selected row, or null, whenever the selection changes.
    /// </summary>
    public const int ON_SELECT_ITEM = 301;

    /// <summary>
    /// Declaration order matters: the numeric value doubles as the index into m_pFilterButtons in
    /// Awake and UpdateSlot.
    /// </summary>
    private enum FilterTypes {
        All,
        Weapon,
        Armor,
        Supplies,
        Misc
    }

    #region editor variables

    [SerializeField]
    private UIScrollView m_pScrollView;

    [SerializeField]
    private UIDragableItem m_pPrefabItem;

    /// <summary>
    /// Holds the serialized template until Awake, then the clone placed under the items grid.
    /// </summary>
    [SerializeField]
    private UISprite m_pItemSelector;

    [SerializeField]
    private UIGrid m_pItemsGrid;

    [SerializeField]
    private UIButton m_pFilterWeapon;
    [SerializeField]
    private UIButton m_pFilterArmor;
    [SerializeField]
    private UIButton m_pFilterSupplies;
    [SerializeField]
    private UIButton m_pFilterMisc;
    [SerializeField]
    private UIButton m_pFilterAll;
    [SerializeField]
    private UIToggle m_pFilterSortAZ;

    #endregion

    private Inventory m_pInventory;
    private UIDragableItem m_pSelectedItem;
    /// <summary>
    /// Indexed by FilterTypes value. Slots stay null for buttons left unassigned in the editor.
    /// </summary>
    private UIButton[] m_pFilterButtons = new UIButton[5];
    /// <summary>
    /// Rows currently shown, in display order; UpdateItemList rebuilds it each time.
    /// </summary>
    private List<UIDragableItem> m_pItemList = new List<UIDragableItem>();

    #region statics

    static private Color s_colorDamaged = Color.yellow;
    static private Color s_colorAlmostBroken = new Color(1f, 0.3529412f, 0f);

    /// <summary>
    /// Shared by every inventory slot, so picking a filter in one view applies to all of them.
    /// </summary>
    static private FilterTypes s_filterType = FilterTypes.All;
    static private List<int> s_filterList = new List<int>();
    /// <summary>
    /// Holds enabled instances only, so filter changes refresh only slots that are active.
    /// </summary>
    static private List<UISlotInventory> s_activeUIInventorySlots = new List<UISlotInventory>();
    static private bool s_azSorting = false;

    #endregion

    #region mono

    protected override void Awake()
    {
        base.Awake();

        if (m_pScrollView == null)
            Debug.LogError("Inventory slot's UIScrollView is not set! Inventory list will not work!\n" + Tools.GetFullName(transform));

        if (m_pPrefabItem == null)
            Debug.LogError("Inventory slot's item prefab is not set! Inventory list will not work!\n" + Tools.GetFullName(transform));

        if (m_pItemsGrid == null)
            Debug.LogError("Inventory slot's items container is not set! Inventory list will not work!\n" + Tools.GetFullName(transform));

        if (m_pItemSelector == null)
            Debug.LogWarning("Inventory item selection overlay sprite is not set for inventory slot:\n" + Tools.GetFullName(transform));
        else
        {
            // The selector is cloned into the grid and the field is replaced by the clone. The
            // clone starts hidden until a row is selected.
            m_pItemSelector = UITools.AddChild<UISprite>(m_pItemsGrid.gameObject, m_pItemSelector);
            NGUITools.SetActive(m_pItemSelector.gameObject, false);
        }

        // Filters buttons
        if (m_pFilterAll != null)
        {
            // Each button is stored at the index of its FilterTypes value, so UpdateSlot can
            // disable the button of the active filter.
            m_pFilterAll.onClick.Add(new EventDelegate(FilterByAll));
            m_pFilterButtons[0] = m_pFilterAll;
        }
        if (m_pFilterArmor != null)
        {
            m_pFilterArmor.onClick.Add(new EventDelegate(FilterByArmor));
            m_pFilterButtons[2] = m_pFilterArmor;
        }
        if (m_pFilterMisc != null)
        {
            m_pFilterMisc.onClick.Add(new EventDelegate(FilterByMisc));
            m_pFilterButtons[4] = m_pFilterMisc;
        }
        if (m_pFilterSupplies != null)
        {
            m_pFilterSupplies.onClick.Add(new EventDelegate(FilterBySupplies));
            m_pFilterButtons[3] = m_pFilterSupplies;
        }
        if (m_pFilterWeapon != null)
        {
            m_pFilterWeapon.onClick.Add(new EventDelegate(FilterByWeapon));
            m_pFilterButtons[1] = m_pFilterWeapon;
        }

        if (m_pFilterSortAZ != null)
        {
            // The toggle is matched to the shared sorting flag before its handler is attached, so
            // restoring the value cannot trigger OnSortChange.
            if (m_pFilterSortAZ.value != s_azSorting)
                m_pFilterSortAZ.value = s_azSorting;

            m_pFilterSortAZ.onChange.Add(new EventDelegate(OnSortChange));
        }

        Tools.CreateLink(UIManager.instance, this);
    }

    public override void OnCreateLink(ILinkable another)
    {
        base.OnCreateLink(another);

        // Only entity links get the inventory signals; other linkable objects get the base
        // handling alone.
        if (another is Entity)
        {
            Entity entity = another as Entity;
            // Removing, updating or equipping items on a linked entity rebuilds the item list.
            Tools.ConnectSignal(entity, Entity.ON_EQUIP_INVENTORY_ITEM, this, OnChangeInventory);
            Tools.ConnectSignal(entity, Entity.ON_REMOVE_INVENTORY_ITEMS, this, OnChangeInventory);
            Tools.ConnectSignal(entity, Entity.ON_UPDATE_INVENTORY_ITEMS, this, OnChangeInventory);
        }
    }

    private void OnEnable()
    {
        // Registering here is what makes filter changes reach this slot.
        s_activeUIInventorySlots.Add(this);

        if (m_pItemsGrid != null)
            m_pItemsGrid.Reposition();
    }

    private void OnDisable()
    {
        s_activeUIInventorySlots.Remove(this);
    }

    #endregion

    /// <summary>
    /// First checks the inventory for rotten items. Then it hands the inventory a fresh copy of the
    /// shared filter list, so neither the static list nor the Consts list it may point to is
    /// shared. Every assigned filter button is shown, and only the one matching the active filter
    /// is disabled. For example, with Armor active ft is 2, so only the armor button is disabled.
    /// The rows are then rebuilt with the scroll position reset.
    /// </summary>
    public override void UpdateSlot()
    {
        if (inventory == null)
            return;

        inventory.CheckForRotten();

        inventory.SetExcludedFilter(new List<int>(itemsFilter), null);

        int ft = (int)filterType;
        for (int i = 0; i < m_pFilterButtons.Length; ++i)
        {
            UIButton btn = m_pFilterButtons[i];
            if (btn != null)
            {
                NGUITools.SetActive(btn.gameObject, true);
                btn.isEnabled = (i != ft);
            }
        }

        UpdateItemList(true);
    }

    #region items list work

    /// <summary>
    /// Rebuilds m_pItemList in inventory order. For each item, an existing row showing that same
    /// item is taken from a copy of the old list and refreshed; if there is none, a new row is
    /// created. Rows left in the copy match no item and are destroyed. Nothing happens while the
    /// scroll view, grid or prefab is missing. resetPos scrolls back to the start; otherwise the
    /// scroll view only updates its position.
    /// </summary>
    public void UpdateItemList(bool resetPos = false)
    {
        if (m_pScrollView == null || m_pItemsGrid == null || m_pPrefabItem == null)
            return;

        // clear list
        if (m_pInventory == null || m_pInventory.items == null || m_pInventory.items.Count == 0)
        {
            // A missing or empty inventory drops the selection and destroys every row.
            selectedItem = null;
            Tools.DestroyObjects<UIDragableItem>(m_pItemList);

            m_pScrollView.ResetPosition();
            m_pItemList.Clear();
            return;
        }

        // 1. list is not empty
        InventoryList itemsList = m_pInventory.items;

        // items list
        List<UIDragableItem> lstDragableItems = new List<UIDragableItem>(m_pItemList);
        // Working copy of the previous rows. FindDragableItem removes each reused row from it, so
        // whatever remains afterwards is stale.
        m_pItemList.Clear();

        UIDragableItem drItem;
        InventoryItem item;
        bool found = false;
        for (int i = 0; i < itemsList.Count; ++i)
        {
            item = itemsList[i];
            // Reuse comes first, so a row keeps its object and can stay selected. A new row is
            // built only when no row shows this item.
            drItem = FindDragableItem(ref lstDragableItems, item) ?? CreateDragableItem(item);

            if (drItem == null)
                continue;

            m_pItemList.Add(drItem);

            if (selectedItem != null && !found && drItem == selectedItem)
                found = true;

            // Rotten items use the almost-broken color. Separately stored items are colored by
            // remaining resource: 0.5 gives white, 0.07 gives yellow, and 0.05 or less gives the
            // almost-broken color. Other rows are left with their current label color.
            if (drItem.item.isRotten)
                drItem.label.color = s_colorAlmostBroken;
            else if (item.storedSeparately)
                drItem.label.color = (item.resourceNormalized > 0.1f) ? Color.white : (item.resourceNormalized > 0.05f) ? s_colorDamaged : s_colorAlmostBroken;
        }

        // A selected row that was not reused in this pass is about to be destroyed, so the
        // selection is cleared first.
        if (selectedItem != null && !found)
            selectedItem = null;

        Tools.DestroyObjects<UIDragableItem>(lstDragableItems);

        // Sorting uses UIDragableItem's own ordering; without the flag, inventory order is kept.
        if (s_azSorting)
            m_pItemList.Sort();
        // After sorting, each row is renamed after its position through UITools.AddZeroes with
        // width 3, so the names follow display order.
        for (int i = 0; i < m_pItemList.Count; ++i)
            m_pItemList[i].name = UITools.AddZeroes(i, 3);

        m_pItemsGrid.Reposition();
        if (resetPos)
            m_pScrollView.ResetPosition();
        else
            m_pScrollView.UpdatePosition();
    }

    /// <summary>
    /// Relabels every row with its item's current name without rebuilding the list.
    /// </summary>
    public override void UpdateLang()
    {
        for (int i = 0; i < m_pItemList.Count; ++i)
            m_pItemList[i].label.text = m_pItemList[i].item.name;
    }

    /// <summary>
    /// Linear search by item reference. The matching row is removed from the list so it cannot be
    /// matched twice, and its info is refreshed before it is returned. Returns null for a null or
    /// empty list or a null item.
    /// </summary>
    private UIDragableItem FindDragableItem(ref List<UIDragableItem> list, InventoryItem item)
    {
        if (list == null || item == null || list.Count == 0)
            return null;

        UIDragableItem drItem = null;
        for (int i = 0; i < list.Count; ++i)
        {
            drItem = list[i];
            if (drItem.item == item)
            {
                list.RemoveAt(i);
                drItem.UpdateItemInfo();
                return drItem;
            }
        }
        return null;
    }

    private UIDragableItem CreateDragableItem(InventoryItem item)
    {
        if (item == null || m_pItemsGrid == null)
            return null;

        // Clones the prefab under the grid and activates it if the prefab was inactive. It is then
        // sized to the grid's cell width and bound to this slot and the item.
        UIDragableItem drItem = UITools.AddChild<UIDragableItem>(m_pItemsGrid.gameObject, m_pPrefabItem);

        if (!drItem.gameObject.activeSelf)
            NGUITools.SetActive(drItem.gameObject, true);

        drItem.widget.width = (int)m_pItemsGrid.cellWidth;
        drItem.Init(this, item);

        return drItem;
    }

    #endregion

    private void OnSortChange()
    {
        if (m_pFilterSortAZ == null)
            return;

        // The toggle state goes into the shared flag, so later rebuilds in every slot use it; only
        // this slot is rebuilt now.
        s_azSorting = m_pFilterSortAZ.value;
        UpdateItemList();
    }

    /// <summary>
    /// Signal handler for entity inventory changes. It rebuilds the rows while keeping the scroll
    /// position and returns true.
    /// </summary>
    private Value OnChangeInventory(CoreObject sender, int signalType, params Value[] optional)
    {
        UpdateItemList();
        return true;
    }

    public override string ToString()
    {
        return "SlotInventory with " + ((selectedItem == null) ? "null" : selectedItem.item.info.name);
    }

    #region filters

    /// <summary>
    /// Each filter button sets the shared filter; the setter ignores a filter that is already
    /// active.
    /// </summary>
    public void FilterByWeapon()
    {
        filterType = FilterTypes.Weapon;
    }

    public void FilterByArmor()
    {
        filterType = FilterTypes.Armor;
    }

    public void FilterBySupplies()
    {
        filterType = FilterTypes.Supplies;
    }

    public void FilterByMisc()
    {
        filterType = FilterTypes.Misc;
    }

    public void FilterByAll()
    {
        filterType = FilterTypes.All;
    }

    #endregion


    /// <summary>
    /// Hides the overlay when nothing is selected. Otherwise it shows the overlay and anchors it to
    /// the selected row with the ITEM_LIST_SELECTOR_OFFSET margins, so it follows the row as the
    /// grid moves.
    /// </summary>
    private void UpdateSelector()
    {
        if (m_pItemSelector == null)
            return;

        if (m_pSelectedItem == null)
        {
            if (m_pItemSelector.gameObject.activeSelf)
                m_pItemSelector.gameObject.SetActive(false);
        }
        else
        {
            if (!m_pItemSelector.gameObject.activeSelf)
                m_pItemSelector.gameObject.SetActive(true);

            m_pItemSelector.SetAnchor(m_pSelectedItem.gameObject, SceneUIConsts.ITEM_LIST_SELECTOR_OFFSET.left, SceneUIConsts.ITEM_LIST_SELECTOR_OFFSET.bottom,
                SceneUIConsts.ITEM_LIST_SELECTOR_OFFSET.right, SceneUIConsts.ITEM_LIST_SELECTOR_OFFSET.top);
        }
    }

    #region slot impl

    public override bool CanRecieveItem(InventoryItem item)
    {
        // Accepts only when receiving is enabled and an inventory is set. An item already in this
        // inventory is always accepted; for any other item, Inventory.CanAdd decides.
        return m_pCanReceiveItems && m_pInventory != null && item != null && (item.inventory == m_pInventory || m_pInventory.CanAdd(item, false));
    }

    #endregion

    #region getters/setters

    public override SlotType slotType
    {
        get
        {
            return SlotType.Inventory;
        }
    }

    public Inventory inventory
    {
        get
        {
            return m_pInventory;
        }
        // Switching inventory drops the old rows and selection and unlinks the old entity. It then
        // links the new entity, which connects its inventory signals through OnCreateLink, and
        // rebuilds. Assigning the same inventory again does nothing.
        set
        {
            if (m_pInventory == value)
                return;

            if (m_pInventory != null)
            {
                selectedItem = null;
                Tools.DestroyObjects<UIDragableItem>(m_pItemList);

                m_pScrollView.ResetPosition();
                m_pItemList.Clear();

                // The old entity is unlinked only while the inventory still reports itself valid.
                if (m_pInventory.isValid)
                    Tools.DestroyLink(m_pInventory.entityData.entity, this);
            }

            m_pInventory = value;

            if (m_pInventory != null && m_pInventory.isValid)
                Tools.CreateLink(m_pInventory.entityData.entity, this);

            UpdateSlot();
        }
    }

    public UIScrollView scrollView
    {
        get { return m_pScrollView; }
    }

    public UIDragableItem selectedItem
    {
        get
        {
            return m_pSelectedItem;
        }
        // Only a real change acts. A non-null selection plays a sound, the overlay is moved, and
        // ON_SELECT_ITEM carries the new row, including null.
        set
        {
            if (m_pSelectedItem == value)
                return;
            m_pSelectedItem = value;

            if (m_pSelectedItem != null)
                SceneUIManager.PlaySound("item_selected");

            UpdateSelector();
            EmitSignal(ON_SELECT_ITEM, m_pSelectedItem);
        }
    }

    private static FilterTypes filterType {
        get { return s_filterType; }
        // Points the shared filter list at the category's list in Consts, or at a new empty list
        // for All. It then calls UpdateSlot on every enabled inventory slot so all active lists
        // refresh.
        set
        {
            if (s_filterType == value)
                return;

            s_filterType = value;
            switch (filterType)
            {
                case FilterTypes.All:
                {
                    s_filterList = new List<int>();
                    break;
                }
                case FilterTypes.Armor:
                {
                    s_filterList = Consts.ITEM_FILTER_ARMOR_TYPES;
                    break;
                }
                case FilterTypes.Misc:
                {
                    s_filterList = Consts.ITEM_FILTER_MISC_TYPES;
                    break;
                }
                case FilterTypes.Supplies:
                {
                    s_filterList = Consts.ITEM_FILTER_SUPPLIES_TYPES;
                    break;
                }
                case FilterTypes.Weapon:
                {
                    s_filterList = Consts.ITEM_FILTER_WEAPON_TYPES;
                    break;
                }
                default:
                {
                    s_filterList = new List<int>();
                    break;
                }
            }

            for (int i = 0; i < s_activeUIInventorySlots.Count; ++i)
                s_activeUIInventorySlots[i].UpdateSlot();
        }
    }
    private static List<int> itemsFilter {
        get { return s_filterList; }
    }

    public static Color colorAlmostBroken
    {
        get
        {
            return s_colorAlmostBroken;
        }
    }

    #endregion
}
}
