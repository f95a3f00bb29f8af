/*
 * Shows a Vehicle's inventory like the loot panel, adding a Refuel button, the selected item's
 * name and a charge bar. Open stores the vehicle and starts UpdateStatus, which copies the
 * normalized fuel into the bar every frame until Close clears m_pVehicle. Take All reuses the
 * static UIPanelLoot.TakeAll on the scene's use target. Refuel takes the first matching energy
 * item from the player's inventory and passes it to the vehicle.
 */
using System.Collections;
using UnityEngine;

namespace fs
{
    public class UIPanelVehicle : UIIPTopPanel
    {
        // MONO SERIALIZED FIELDS //

        [SerializeField]
        private UILabel         m_pLabelEntityName = null;

        [SerializeField]
        private UIButton        m_pBtnTakeAll = null;
        [SerializeField]
        private UILabel         m_pLabelTakeAll = null;

        [SerializeField]
        private UIButton        m_pBtnRefuel = null;
        [SerializeField]
        private UILabel         m_pLabelRefuel = null;

        [SerializeField]
        private UITexture       m_pSelectedItemIcon = null;
        [SerializeField]
        private UILabel     m_pSelectedItemName = null;
        [SerializeField]
        private UISlotInventory m_pInventorySlot = null;

        [SerializeField]
        private UIStatusBar     m_pChargeStatus = null;

        // PRIVATE FIELDS //

        private Vehicle         m_pVehicle = null;
        /// <summary>
        /// Remembers the current selection so UpdateLang can refill the name label in the new
        /// language.
        /// </summary>
        private InventoryItem   m_pLastSelectedItem = null;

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
                m_pBtnTakeAll.onClick.Add(new EventDelegate(UIPanelLoot.TakeAll));

            if (m_pBtnRefuel == null)
                Log.Error("\"Refuel\" button is not set in: " + Tools.GetFullName(transform));
            else
                m_pBtnRefuel.onClick.Add(new EventDelegate(Refuel));

            if (m_pInventorySlot != null)
            {
                Tools.CreateLink(this, m_pInventorySlot);
                Tools.ConnectSignal(m_pInventorySlot, UISlotInventory.ON_SELECT_ITEM, this, ShowInventoryItemInfo);
            }

            Tools.CreateLink(UIManager.instance, this);
        }

        protected override void Update()
        {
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
            // The cast result is stored before the check, so a non-vehicle entity leaves
            // m_pVehicle null.
            m_pVehicle = e as Vehicle;
            if (m_pVehicle == null)
            {
                Log.Error("Entity for UIPanelLoot.Open must be Vehicle! " +
                          "Error emmiter: " + Tools.GetFullName(transform));
                return;
            }

            base.Open(e);

            if (m_pLabelEntityName != null)
                m_pLabelEntityName.text = m_pVehicle.name;

            if (m_pInventorySlot == null)
                return;

            m_pInventorySlot.FilterByAll();
            m_pInventorySlot.inventory = m_pVehicle.inventory;

            ShowInventoryItemInfo(this, UISlotInventory.ON_SELECT_ITEM, null);

            // Starts the charge-bar loop; it runs until Close clears m_pVehicle.
            StartCoroutine("UpdateStatus");
        }

        public override void Close()
        {
            base.Close();
            // Clearing the vehicle after base.Close ends UpdateStatus at its next frame.
            m_pVehicle = null;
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

            if (m_pLabelRefuel != null)
                m_pLabelRefuel.text = Tr.T("ui.action.refuel");

            if (m_pSelectedItemName != null)
                m_pSelectedItemName.text = (m_pLastSelectedItem == null ? string.Empty
                                                                      : m_pLastSelectedItem.name);
        }

        // SIGNAL TARGETS //

        public Value ShowInventoryItemInfo(CoreObject sender, int signalType, params Value[] optional)
        {
            if (signalType != UISlotInventory.ON_SELECT_ITEM)
                return false;

            UIDragableItem item = Tools.GetOptionalAs<UIDragableItem>(0, optional);
            // Stored separately so UpdateLang can rebuild the name label later.
            m_pLastSelectedItem = item == null ? null : item.item;
            UITools.SetItemTexture(m_pSelectedItemIcon, item == null ? null : item.item);
            m_pSelectedItemName.text = (m_pLastSelectedItem == null ? string.Empty
                                                                  : m_pLastSelectedItem.name);
            return true;
        }

        private void Refuel()
        {
            if (Player.instance == null)
                return;

            // Finds the first player item that matches any of the vehicle's energy items.
            InventoryItem item = Player.instance.inventory.Find(m_pVehicle.energyItems, RottenType.Both);
            if (item != null)
            {
                // Hands the found item and a count of 1 to the vehicle, then refreshes every slot
                // so the used item disappears from the player's view.
                m_pVehicle.Refuel(item, 1);

                if (UIInteractionPanel.instance != null)
                    UIInteractionPanel.instance.UpdateAllSlots();
            }
            else
                SceneUIManager.ShowMessage(string.Format(Tr.T("ui.message.has_no_to_charge"),
                                                         ItemTools.ItemListToString(m_pVehicle.energyItems),
                                                         m_pVehicle.name),
                                           LogType.Error);
        }

        // COROUTINES //

        private IEnumerator UpdateStatus()
        {
            if (m_pChargeStatus == null)
                yield break;

            // Runs once per frame while a vehicle is set, so the bar follows fuel changes made by
            // Refuel or elsewhere.
            while (m_pVehicle != null)
            {
                m_pChargeStatus.currentValue = m_pVehicle.fuelNormalized;
                yield return null;
            }
        }

        // GETTERS / SETTERS //

        public override string panelName { get { return "Vehicle"; } }

        public UISlotInventory inventorySlot { get { return m_pInventorySlot; } }
    }
}
