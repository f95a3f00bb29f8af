/*
 * Shows a lootable entity's inventory in a UISlotInventory, with an icon preview of the selected
 * item and a Take All action. Awake links the slot to the panel and routes its ON_SELECT_ITEM
 * signal to ShowInventoryItemInfo. Open checks the entity, points the slot at that entity's
 * inventory and clears the preview. TakeAll is static and works on SceneUIManager.useTargetEntity
 * rather than on this panel's entity, so the vehicle panel reuses it.
 */
using UnityEngine;

namespace fs
{
    public class UIPanelLoot : UIIPTopPanel
    {
        // MONO SERIALIZED FIELDS //

        [SerializeField]
        private UILabel         m_pLabelEntityName = null;
        [SerializeField]
        private UILabel         m_pLabelTakeAll = null;
        [SerializeField]
        private UIButton        m_pBtnTakeAll = null;
        [SerializeField]
        private UITexture       m_pSelectedItemIcon = null;
        [SerializeField]
        private UISlotInventory m_pInventorySlot = null;

        // OVERRIDED MONOBEHAVIOUR METHODS //

        protected override void Awake()
        {
            base.Awake();

            if (m_pInventorySlot == null)
                Log.Error("Inventory slot is not set in UIPanelLoot. Panel will not work correctly!\n" +
                          Tools.GetFullName(transform));

            if (m_pBtnTakeAll == null)
                Log.Error("\"Take all\" button is not set in: " + Tools.GetFullName(transform));
            else
                m_pBtnTakeAll.onClick.Add(new EventDelegate(TakeAll));

            if (m_pInventorySlot != null)
            {
                // Links the slot to this panel so it becomes part of the panel's linked objects.
                Tools.CreateLink(this, m_pInventorySlot);
                // ON_SELECT_ITEM reports the selected item from the slot and drives the icon preview.
                Tools.ConnectSignal(m_pInventorySlot, UISlotInventory.ON_SELECT_ITEM, this, ShowInventoryItemInfo);
            }

            Tools.CreateLink(UIManager.instance, this);
        }

        protected override void Update()
        {
            // The joystick Y input simulates a click on Take All through NGUI, so it follows the
            // same onClick path as the mouse.
            if (Control.isJoystick && Control.xY)
                UICamera.Notify(m_pBtnTakeAll.gameObject, "OnClick", null);
        }

        // OVERRIDED BASE CLASS METHODS //

        public override void Open(Entity e)
        {
            if (e == null)
            {
                Log.Error("Entity for UIPanelLoot.Open always must be not null! " +
                          "Error emmiter: " + Tools.GetFullName(transform));
                return;
            }
            // Only entities flagged as lootable are accepted; others are logged and the panel is
            // not opened.
            if (!e.isLootable)
            {
                Log.Error("Entity for UIPanelLoot.Open must be Lootable! " +
                          "Error emmiter: " + Tools.GetFullName(transform));
                return;
            }

            // The inventory below is read from m_pSlotsEntity after base.Open has run.
            base.Open(e);

            if (m_pLabelEntityName != null)
                m_pLabelEntityName.text = e.name;

            if (m_pInventorySlot == null)
                return;

            // Resets the slot's filter so a previous filter choice does not hide items of the
            // newly opened inventory.
            m_pInventorySlot.FilterByAll();
            m_pInventorySlot.inventory = m_pSlotsEntity.inventory;

            // A null selection clears the preview icon.
            ShowInventoryItemInfo(this, UISlotInventory.ON_SELECT_ITEM, null);
        }

        public override bool OnApplySettings(SettingsType settingsType, Value settings)
        {
            // Control settings decide the "(Y) " prefix on the Take All label, so the texts are
            // rebuilt when they change.
            if (settingsType == SettingsType.Control)
                UpdateLang();

            return base.OnApplySettings(settingsType, settings);
        }

        public override void UpdateSlotsInfo()
        {
            if (m_pInventorySlot != null)
                m_pInventorySlot.inventory = slotsEntity == null ? null : slotsEntity.inventory;
        }

        // PUBLIC METHODS //

        public override void UpdateLang()
        {
            if (m_pLabelTakeAll != null)
                m_pLabelTakeAll.text = (Control.isJoystick ? "(Y) " : string.Empty) + Tr.T("ui.action.take_all");
        }

        // SIGNAL TARGETS //

        public Value ShowInventoryItemInfo(CoreObject sender, int signalType, params Value[] optional)
        {
            // Other signals return false; optional[0] carries the selected UIDragableItem, and a
            // missing value yields null, which clears the icon.
            if (signalType != UISlotInventory.ON_SELECT_ITEM)
                return false;

            UIDragableItem item = Tools.GetOptionalAs<UIDragableItem>(0, optional);
            UITools.SetItemTexture(m_pSelectedItemIcon, item == null ? null : item.item);
            return true;
        }

        // GETTERS / SETTERS //

        public override string panelName { get { return "Loot"; } }

        public UISlotInventory inventorySlot { get { return m_pInventorySlot; } }

        // STATIC METHODS //

        public static void TakeAll()
        {
            // Needs both a player and a current use target; otherwise nothing is moved.
            if (    Player.instance == null
                 || SceneUIManager.useTargetEntity == null)
                return;

            // The sound and slot refresh happen only when TakeAllFrom returns true.
            if (Player.instance.inventory.TakeAllFrom(SceneUIManager.useTargetEntity.inventory))
            {
                SceneUIManager.PlaySound("looting");
                SceneUIManager.instance.UpdateAllSlots();
            }
        }
    }
}
