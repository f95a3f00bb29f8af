/*
 * Right-side panel that shows the player's condition bars and equipment slots. Awake warns about
 * unassigned condition bars and links the panel to UIManager. While the panel is enabled, a
 * coroutine refreshes the bars from Player.instance at a fixed interval. UpdateSlotsInfo binds
 * each slot widget to the matching slot of the Player held in slotsEntity, and UpdateLang fills
 * bar and label captions with translated strings. Each use of a widget reference is null-checked,
 * so any of them can be left unassigned in the inspector.
 */
using UnityEngine;

namespace fs
{
    public class UIPanelInfo : UILUCHPanel
    {
        /// <summary>
        /// Health and stamina bars get a max value and a ratio; the other eight bars only get a
        /// current value read from playerData.
        /// </summary>
        [SerializeField] private UIStatusBar m_pBarHealth;
        [SerializeField] private UIStatusBar m_pBarStamina;
        [SerializeField] private UIStatusBar m_pBarHunger;
        [SerializeField] private UIStatusBar m_pBarDehydration;
        [SerializeField] private UIStatusBar m_pBarTemperature;
        [SerializeField] private UIStatusBar m_pBarFatigue;
        [SerializeField] private UIStatusBar m_pBarBleeding;
        [SerializeField] private UIStatusBar m_pBarPoisoning;
        [SerializeField] private UIStatusBar m_pBarBurns;
        [SerializeField] private UIStatusBar m_pBarFractures;
        /// <summary>
        /// Caption labels are only written in UpdateLang.
        /// </summary>
        [SerializeField] private UILabel m_pLabelCondition;
        [SerializeField] private UILabel m_pLabelHead;
        [SerializeField] private UILabel m_pLabelBody;
        [SerializeField] private UILabel m_pLabelPrimary;
        [SerializeField] private UILabel m_pLabelSecondary;
        [SerializeField] private UILabel m_pLabelGadgets;
        [SerializeField] private UILabel m_pLabelItems;
        /// <summary>
        /// Slot widgets are only bound in UpdateSlotsInfo, where each one gets the matching Player
        /// slot or null.
        /// </summary>
        [SerializeField] private UISlotItem m_pSlotHead;
        [SerializeField] private UISlotItem m_pSlotBody;
        [SerializeField] private UISlotItem m_pSlotWeaponPrimary;
        [SerializeField] private UISlotItem m_pSlotWeaponSecondary;
        [SerializeField] private UISlotItem m_pSlotGadget1;
        [SerializeField] private UISlotItem m_pSlotGadget2;
        [SerializeField] private UISlotItem m_pSlotGadget3;
        [SerializeField] private UISlotItem m_pSlotItem1;
        [SerializeField] private UISlotItem m_pSlotItem2;
        [SerializeField] private UILabel m_pBagsCaption;
        [SerializeField] private UISlotItem m_pBagSlot1;
        [SerializeField] private UISlotItem m_pBagSlot2;
        [SerializeField] private UISlotItem m_pBagSlot3;

        protected override void Awake()
        {
            base.Awake();

            // Only the ten bars are checked here; missing labels and slots produce no warning and
            // are simply skipped where they are used.
            if (m_pBarHealth == null) Debug.LogWarning("Health bar is not assigned in UIPanelInfo: " + transform.GetFullName());
            if (m_pBarStamina == null) Debug.LogWarning("Stamina bar is not assigned in UIPanelInfo: " + transform.GetFullName());
            if (m_pBarHunger == null) Debug.LogWarning("Hunger bar is not assigned in UIPanelInfo: " + transform.GetFullName());
            if (m_pBarDehydration == null) Debug.LogWarning("Dehydration bar is not assigned in UIPanelInfo: " + transform.GetFullName());
            if (m_pBarTemperature == null) Debug.LogWarning("Temperature bar is not assigned in UIPanelInfo: " + transform.GetFullName());
            if (m_pBarFatigue == null) Debug.LogWarning("Fatigue bar is not assigned in UIPanelInfo: " + transform.GetFullName());
            if (m_pBarBleeding == null) Debug.LogWarning("Bleeding bar is not assigned in UIPanelInfo: " + transform.GetFullName());
            if (m_pBarPoisoning == null) Debug.LogWarning("Poisoning bar is not assigned in UIPanelInfo: " + transform.GetFullName());
            if (m_pBarBurns == null) Debug.LogWarning("Burns bar is not assigned in UIPanelInfo: " + transform.GetFullName());
            if (m_pBarFractures == null) Debug.LogWarning("Fracture bar is not assigned in UIPanelInfo: " + transform.GetFullName());

            // Registers the panel with UIManager.instance through Tools.CreateLink, so
            // UIManager.instance is read during Awake.
            Tools.CreateLink(UIManager.instance, this);
        }

        /// <summary>
        /// Adds nothing to the base Open; the bars are filled by the coroutine and the slots by
        /// UpdateSlotsInfo.
        /// </summary>
        public override void Open(Entity e)
        {
            base.Open(e);
        }

        /// <summary>
        /// The coroutine is started by its string name, which must match the method
        /// UpdateInfoCoroutine so that StopCoroutine with the same name in OnDisable can stop it.
        /// </summary>
        protected override void OnEnable()
        {
            StartCoroutine("UpdateInfoCoroutine");
        }

        protected override void OnDisable()
        {
            StopCoroutine("UpdateInfoCoroutine");
        }

        void UpdateInfo()
        {
            // Returns early while hidden or when no player exists; the coroutine keeps looping and
            // tries again on its next tick.
            if (!isVisible || Player.instance == null) return;

            var p = Player.instance;

            if (m_pBarHealth != null)
            {
                // maxValue gets maxHealth cut to an integer by the cast (99.9 becomes 99), while
                // currentValue gets the ratio health / maxHealth rather than the absolute health.
                m_pBarHealth.maxValue = (int)p.maxHealth;
                m_pBarHealth.currentValue = p.health / p.maxHealth;
            }

            if (m_pBarStamina != null)
            {
                m_pBarStamina.maxValue = (int)p.maxStamina;
                m_pBarStamina.currentValue = p.stamina / p.maxStamina;
            }

            // These bars receive the playerData values as they are, with no maxValue set here.
            if (m_pBarHunger != null) m_pBarHunger.currentValue = p.playerData.hunger;
            if (m_pBarDehydration != null) m_pBarDehydration.currentValue = p.playerData.dehydration;
            if (m_pBarTemperature != null) m_pBarTemperature.currentValue = p.playerData.temperature;
            if (m_pBarFatigue != null) m_pBarFatigue.currentValue = p.playerData.fatigue;
            if (m_pBarBleeding != null) m_pBarBleeding.currentValue = p.playerData.bleeding;
            if (m_pBarPoisoning != null) m_pBarPoisoning.currentValue = p.playerData.poisoning;
            if (m_pBarBurns != null) m_pBarBurns.currentValue = p.playerData.burns;
            if (m_pBarFractures != null) m_pBarFractures.currentValue = p.playerData.fractures;
        }

        public override void UpdateSlotsInfo()
        {
            // If slotsEntity is not a Player, p is null and every assigned slot widget is set to
            // null, so none keeps showing an earlier entity's slots.
            var p = slotsEntity as Player;

            if (m_pBagSlot1 != null) m_pBagSlot1.inventorySlot = p == null ? null : p.bag1Slot;
            if (m_pBagSlot2 != null) m_pBagSlot2.inventorySlot = p == null ? null : p.bag2Slot;
            if (m_pBagSlot3 != null) m_pBagSlot3.inventorySlot = p == null ? null : p.bag3Slot;
            if (m_pSlotHead != null) m_pSlotHead.inventorySlot = p == null ? null : p.armorHeadSlot;
            if (m_pSlotBody != null) m_pSlotBody.inventorySlot = p == null ? null : p.armorBodySlot;
            if (m_pSlotWeaponPrimary != null) m_pSlotWeaponPrimary.inventorySlot = p == null ? null : p.weapon1Slot;
            if (m_pSlotWeaponSecondary != null) m_pSlotWeaponSecondary.inventorySlot = p == null ? null : p.weapon2Slot;
            if (m_pSlotGadget1 != null) m_pSlotGadget1.inventorySlot = p == null ? null : p.gadget1Slot;
            if (m_pSlotGadget2 != null) m_pSlotGadget2.inventorySlot = p == null ? null : p.gadget2Slot;
            if (m_pSlotGadget3 != null) m_pSlotGadget3.inventorySlot = p == null ? null : p.gadget3Slot;
            if (m_pSlotItem1 != null) m_pSlotItem1.inventorySlot = p == null ? null : p.item1Slot;
            if (m_pSlotItem2 != null) m_pSlotItem2.inventorySlot = p == null ? null : p.item2Slot;
        }

        public override void UpdateLang()
        {
            // Only captions change here; bar values and slot contents are left untouched.
            if (m_pBarHealth != null) m_pBarHealth.labelText = Tr.T("string.health");
            if (m_pBarStamina != null) m_pBarStamina.labelText = Tr.T("string.stamina");
            if (m_pLabelCondition != null) m_pLabelCondition.text = Tr.T("string.condition");
            if (m_pBarHunger != null) m_pBarHunger.labelText = Tr.T("string.hunger");
            if (m_pBarDehydration != null) m_pBarDehydration.labelText = Tr.T("string.dehydration");
            if (m_pBarTemperature != null) m_pBarTemperature.labelText = Tr.T("string.temperature");
            if (m_pBarFatigue != null) m_pBarFatigue.labelText = Tr.T("string.fatigue");
            if (m_pBarBleeding != null) m_pBarBleeding.labelText = Tr.T("string.bleeding");
            if (m_pBarPoisoning != null) m_pBarPoisoning.labelText = Tr.T("string.poisoning");
            if (m_pBarBurns != null) m_pBarBurns.labelText = Tr.T("string.burns");
            if (m_pBarFractures != null) m_pBarFractures.labelText = Tr.T("string.fractures");
            if (m_pBagsCaption != null) m_pBagsCaption.text = Tr.T("string.bags");
            if (m_pLabelHead != null) m_pLabelHead.text = Tr.T("string.head");
            if (m_pLabelBody != null) m_pLabelBody.text = Tr.T("string.body");
            if (m_pLabelPrimary != null) m_pLabelPrimary.text = Tr.T("string.primary");
            if (m_pLabelSecondary != null) m_pLabelSecondary.text = Tr.T("string.secondary");
            if (m_pLabelGadgets != null) m_pLabelGadgets.text = Tr.T("string.gadgets");
            if (m_pLabelItems != null) m_pLabelItems.text = Tr.T("string.items");
        }

        System.Collections.IEnumerator UpdateInfoCoroutine()
        {
            // The loop ends once the GameObject is deactivated. Between refreshes it waits
            // UIConsts.STATUS_UPDATE_TIME through Coroutine.WaitForRealSeconds, so the bars update
            // periodically rather than every frame.
            while (gameObject.activeSelf)
            {
                UpdateInfo();
                yield return StartCoroutine(Coroutine.WaitForRealSeconds(UIConsts.STATUS_UPDATE_TIME));
            }
        }

        public override PanelSide side { get { return PanelSide.Right; } }
        public override bool oneSidePanel { get { return true; } }
        public override string panelName { get { return "Info"; } }
    }
}
