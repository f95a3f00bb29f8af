/*
 * A workbench panel with two tabs, repair and upgrade, switched by a pair of toggles in group 21.
 * Open accepts only a workbench prop entity and links the inventory slot, whose ON_SELECT_ITEM
 * signal reaches OnItemSelect and puts the chosen item into the panel's item slot; Close clears
 * the item and removes that link. Each selection runs UpdateSlotsInfo, which rebuilds the repair
 * resource grid and the upgrade list, fills the loss and break-chance labels, then redraws the
 * active tab. Choosing an upgrade entry sets selectedUpgrade, which redraws stat text and required
 * resources; Repair and Upgrade act on the player's inventory and crafting skill and refresh only
 * on success.
 */
using UnityEngine;

namespace fs
{
	public class UIPanelWorkbench : UIIPTopPanel
	{
		//================================

		#region Properties

		public override string panelName { get { return "Workbench"; } }

		/// <summary>
		/// Reads null when no slot is wired. The setter clears selectedUpgrade before storing the
		/// new item, so an upgrade chosen for the previous item is dropped and its details hidden.
		/// </summary>
		private InventoryItem inventoryItem {
			get { return m_pItemSlot == null ? null : m_pItemSlot.item; }
			set {
				selectedUpgrade = null;
				m_pItemSlot.item = value;
			}
		}

		/// <summary>
		/// Assigning the reference already held does nothing, so clicking the current upgrade again
		/// does not rebuild its resource grid; any real change runs UpdateUpgradeInfo.
		/// </summary>
		private ItemUpgradeData selectedUpgrade {
			get { return m_pSelectedUpgrade; }
			set {
				if (m_pSelectedUpgrade == value) 
					return;
				m_pSelectedUpgrade = value;
				UpdateUpgradeInfo();
			}
		}

		#endregion Properties

		//--------------------------------

		#region Editor

		[SerializeField] private Button			m_pToggleBtnRepair = null;
		[SerializeField] private Button			m_pToggleBtnUpgrade = null;

		//--------------------------------

		[SerializeField] private UIDragableItem		m_pItemSlot = null;

		//--------------------------------

		[SerializeField] private GameObject			m_pBlockRepair = null;
		[SerializeField] private GameObject			m_pBlockUpgrade = null;

		//--------------------------------

		[SerializeField] private UILabel 			m_pLblNothingToRepair = null;
		[SerializeField] private UIStatusBar		m_pItemStatus = null;

		[SerializeField] private UILabel 			m_pLblResourceLoss = null;
		[SerializeField] private UILabel 			m_pLblBreakChanceRepair = null;

		[SerializeField] private UILabel			m_pLblRequiredItemsRepair = null;
		[SerializeField] private UIScrollView 		m_pSVItemsRepair = null;
		[SerializeField] private UIGrid 			m_pGridItemsRepair = null;
		[SerializeField] private UIItemInfo 		m_pPrefabItemRepair = null;

		[SerializeField] private Button 			m_pBtnRepair = null;

		//--------------------------------

		[SerializeField] private UILabel 				m_pLblNothingToUpgrade = null;
		[SerializeField] private UIScrollView 			m_pSVUpgrades = null;
		[SerializeField] private UIGrid 				m_pGridUpgrades = null;
		[SerializeField] private UIItemUpgradeData 		m_pPrefabBtnUpgrade = null;
		[SerializeField] private UILabel 				m_pLblStatInfo = null;

		[SerializeField] private UILabel 				m_pLblBreakChanceUpgrade = null;

		[SerializeField] private UILabel			m_pLblRequiredItemsUpgrade = null;
		[SerializeField] private UIScrollView 		m_pSVItemsUpgrade = null;
		[SerializeField] private UIGrid 			m_pGridItemsUpgrade = null;
		[SerializeField] private UIItemInfo 		m_pPrefabItemUpgrade = null;

		[SerializeField] private Button				m_pBtnUpgrade = null;

		#endregion Editor

		//================================

		// Internal data
		private UIToggle								m_pToggleRepair = null;
		private UIToggle								m_pToggleUpgrade = null;
		private ItemUpgradeData							m_pSelectedUpgrade = null;
		/// <summary>
		/// Keyed by upgrade type; UpdateUpgradesList replaces it with the selected item's
		/// availableUpgrades and creates one list entry per value.
		/// </summary>
		private System.Collections.Generic.Dictionary<
			string, ItemUpgradeData >					m_pAvailableUpgrades =
			new System.Collections.Generic.Dictionary<
				string, ItemUpgradeData >();

		//================================

		protected override void Awake()
		{
			// Base setup runs before the toggles are wired.
			base.Awake();

			// Both tab toggles join group 21 so turning one on turns the other off, and
			// UpdateSlotsInfo reads the active one back with GetActiveToggle(21); onChange is
			// cleared first so only the tab handlers are attached.
			if (m_pToggleBtnRepair != null) {
				m_pToggleRepair = m_pToggleBtnRepair.GetComponent<UIToggle>();
				if (m_pToggleRepair != null) {
					m_pToggleRepair.group = 21;
					m_pToggleRepair.onChange.Clear();
					m_pToggleRepair.onChange.Add(new
						EventDelegate(ShowRepairPanel));
					// Repair is the default tab; the upgrade toggle starts active only when no
					// repair toggle was found.
					m_pToggleRepair.startsActive = true;
				} else
					Log.Error("\"Repair\" UIToggle is not found in: " +
						Tools.GetFullName(transform));
			} else
				Log.Error("\"Repair\" toggle Button is not set in: " +
					Tools.GetFullName(transform));

			if (m_pToggleBtnUpgrade != null) {
				m_pToggleUpgrade =
					m_pToggleBtnUpgrade.GetComponent<UIToggle>();
				if (m_pToggleUpgrade != null) {
					m_pToggleUpgrade.group = 21;
					m_pToggleUpgrade.onChange.Clear();
					m_pToggleUpgrade.onChange.Add(new
						EventDelegate(ShowUpgradePanel));
					if (m_pToggleRepair == null)
						m_pToggleUpgrade.startsActive = true;
				} else
					Log.Error("\"Upgrade\" UIToggle is not found in: " +
						Tools.GetFullName(transform));
			} else
				Log.Error("\"Upgrade\" toggle Button is not set in: " +
					Tools.GetFullName(transform));

			//--------------------------------

			if(m_pItemSlot == null)
				Log.Error ("\"Item slot\" UIDragableItem is not set in: " +
					Tools.GetFullName(transform));

			//--------------------------------

			if (m_pBlockRepair == null)
				Log.Error ("\"Repair Block\" GameObject is not set in: " +
					Tools.GetFullName(transform));
			if (m_pBlockUpgrade == null)
				Log.Error ("\"Upgrade Block\" GameObject is not set in: " +
					Tools.GetFullName(transform));

			//--------------------------------

			// Repair
			if (m_pLblNothingToRepair == null)
				Log.Error ("\"Nothing to repair\" UILabel is not set in: " +
					Tools.GetFullName(transform));
			if (m_pItemStatus == null)
				Log.Error("Item status bar is not set in: " + Tools.GetFullName(transform));
			if (m_pLblResourceLoss == null)
				Log.Error ("\"Resource Loss\" UILabel is not set in: " +
					Tools.GetFullName(transform));
			if (m_pLblBreakChanceRepair == null)
				Log.Error ("\"Repair Break Chance\" UILabel is not set in: " +
					Tools.GetFullName(transform));
			//--------------------------------
			if (m_pLblRequiredItemsRepair == null)
				Log.Error ("\"Repair Required Items\" UILabel is not set in: " +
					Tools.GetFullName(transform));
			if (m_pSVItemsRepair == null)
				Log.Error ("\"Repairing Items\" UIScrollView is not set in: " +
					Tools.GetFullName(transform));
			if (m_pGridItemsRepair == null)
				Log.Error ("\"Repairing Items\" UIGrid is not set in: " +
					Tools.GetFullName(transform));
			if (m_pPrefabItemRepair == null)
				Log.Error ("\"Repairing Item\" prefab is not set in: " +
					Tools.GetFullName (transform));

			//--------------------------------

			if (m_pBtnRepair != null) {
				// The action button runs Repair on click, separately from the tab toggle that only
				// switches views.
				m_pBtnRepair.button.onClick.Add (new EventDelegate (Repair));
			} else
				Log.Error ("\"Repair\" Button is not set in: " +
					Tools.GetFullName (transform));

			//--------------------------------

			// Upgrade
			if (m_pLblNothingToUpgrade == null)
				Log.Error ("\"Nothing to upgrade\" UILabel is not set in: " +
					Tools.GetFullName(transform));

			//--------------------------------

			if (m_pSVUpgrades == null)
				Log.Error ("\"Upgrades\" UIScrollView is not set in: " +
					Tools.GetFullName(transform));
			if (m_pGridUpgrades == null)
				Log.Error ("\"Upgrades\" UIGrid is not set in: " +
					Tools.GetFullName(transform));
			// Entries are created from this prefab, so setting its toggle to group 22 gives every
			// entry the group that UIItemUpgradeData.Select checks.
			if (m_pPrefabBtnUpgrade == null)
				Log.Error ("\"Upgrades\" prefab is not set in: " +
					Tools.GetFullName(transform));
			else
				m_pPrefabBtnUpgrade.toggle.group = 22;

			//--------------------------------

			if (m_pLblStatInfo == null)
				Log.Error ("\"Stat Change Info\" UILabel is not set in: " +
					Tools.GetFullName(transform));

			//--------------------------------

			if (m_pLblBreakChanceUpgrade == null)
				Log.Error ("\"Upgrade Break Chance\" UILabel is not set in: " +
					Tools.GetFullName(transform));

			//--------------------------------

			if (m_pLblRequiredItemsUpgrade == null)
				Log.Error ("\"Upgrade Required Items\" UILabel is not set in: " +
					Tools.GetFullName(transform));
			if (m_pSVItemsUpgrade == null)
				Log.Error ("\"Upgrade Items\" UIScrollView is not set in: " +
					Tools.GetFullName(transform));
			if (m_pGridItemsUpgrade == null)
				Log.Error ("\"Upgrade Items\" UIGrid is not set in: " +
					Tools.GetFullName(transform));
			if (m_pPrefabItemUpgrade == null)
				Log.Error ("\"Upgrade Items\" prefab is not set in: " +
					Tools.GetFullName (transform));

			//--------------------------------

			if (m_pBtnUpgrade != null) {
				m_pBtnUpgrade.button.onClick.Add (new EventDelegate (Upgrade));
			} else
				Log.Error ("\"Upgrade\" Button is not set in: " +
					Tools.GetFullName (transform));

			//--------------------------------

			Tools.CreateLink(UIManager.instance, this);
		}

		/// <summary>
		/// Every link reaches the base handler first; the signal connected here is what feeds
		/// OnItemSelect.
		/// </summary>
		public override void OnCreateLink (ILinkable another)
		{
			base.OnCreateLink (another);
			// The inventory slot's ON_SELECT_ITEM reports item selection; other linked objects get
			// no handler here.
			if (another is UISlotInventory)
				Tools.ConnectSignal (another as UISlotInventory, UISlotInventory.ON_SELECT_ITEM, this, OnItemSelect);
		}

		//--------------------------------

		public override void UpdateLang()
		{
			// Only fixed captions are set here; the loss and break-chance labels are built from
			// translated formats in UpdateItemInfo.
			if (m_pToggleBtnRepair != null)
				m_pToggleBtnRepair.label.text = Tr.T("ui.action.repair");
			if (m_pBtnRepair != null)
				m_pBtnRepair.label.text = Tr.T("ui.action.repair");
			if (m_pToggleBtnUpgrade != null)
				m_pToggleBtnUpgrade.label.text = Tr.T("ui.action.upgrade");
			if (m_pBtnUpgrade != null)
				m_pBtnUpgrade.label.text = Tr.T("ui.action.upgrade");

			if (m_pLblRequiredItemsRepair != null)
				m_pLblRequiredItemsRepair.text = Tr.T("ui.hint.required_resources");
			if (m_pLblRequiredItemsUpgrade != null)
				m_pLblRequiredItemsUpgrade.text = Tr.T("ui.hint.required_resources");
			if (m_pLblNothingToRepair != null)
				m_pLblNothingToRepair.text = Tr.T("ui.hint.nothing_repair");
			if (m_pLblNothingToUpgrade != null)
				m_pLblNothingToUpgrade.text = Tr.T("ui.hint.nothing_upgrade");
		}

		public override void Open(Entity e)
		{
			// Only workbench props are accepted; any other entity logs an error and the panel stays
			// closed.
			if (e.type != Types.ENTITY_PROPS || e.subType != Types.PROPS_WORKBENCH)
			{
				Log.Error("Entity for UIPanelWorkbench.Open must be an Workbench entity! Error emmiter: " +
					Tools.GetFullName(transform));
				return;
			}

			// Links the inventory slot so its ON_SELECT_ITEM signal can be connected in
			// OnCreateLink; Close destroys the same link.
			Tools.CreateLink (UIInteractionPanel.instance.panelInventory.inventorySlot, this);

			base.Open(e);
		}

		public override void Close()
		{
			// Clearing the item also drops the selected upgrade through the inventoryItem setter,
			// so reopening starts with no item and no upgrade chosen.
			inventoryItem = null;
			Tools.DestroyLink (UIInteractionPanel.instance.panelInventory.inventorySlot, this);
			base.Close();
		}

		public override void UpdateSlotsInfo()
		{
			// Returns without refreshing when neither tab toggle in group 21 is on. Item content
			// is rebuilt before the tab is redrawn, and any active toggle that is not the repair
			// one shows the upgrade tab.
			UIToggle activeToggle = UIToggle.GetActiveToggle(21);
			if (activeToggle == null)
				return;

			UpdateItemInfo();
			if (activeToggle == m_pToggleRepair)
				ShowRepairPanel();
			else
				ShowUpgradePanel();
		}

		/// <summary>
		/// The first optional argument is the dragged item; a null one empties the slot. Other
		/// signal types return false without touching the panel, handled ones return true.
		/// </summary>
		private Value OnItemSelect(CoreObject sender, int signalType, params Value[] optional)
		{
			if (signalType != UISlotInventory.ON_SELECT_ITEM)
				return false;

			UIDragableItem draggedItem = Tools.GetOptionalAs<UIDragableItem>(0, optional);
			this.inventoryItem = draggedItem == null ? null : draggedItem.item;

			UpdateSlotsInfo();

			return true;
		}

		//--------------------------------

		private void UpdateItemInfo()
		{
			// Both grids are rebuilt even with no item, which leaves them empty; the percentage
			// labels then keep their previous text.
			UpdateRequiredItemsRepair();
			UpdateUpgradesList();

			if (inventoryItem == null)
				return;

			ItemData itemData = inventoryItem.data;

			string s;
			if (m_pLblResourceLoss != null) {
				// A range is shown as two values with one decimal: x = 0.05 and y = 0.15 give
				// "5.0-15.0%". Nearly equal ends use the "P" format instead, so 0.1 becomes a
				// single percentage with two decimals, spacing set by culture.
				s = Mathf.Approximately(itemData.repairResourceLoses.x, itemData.repairResourceLoses.y)
				? itemData.repairResourceLoses.x.ToString("P")
				: string.Format("{0}-{1}%", (itemData.repairResourceLoses.x * 100.0f).ToString("F1"),
					(itemData.repairResourceLoses.y * 100.0f).ToString("F1"));
				m_pLblResourceLoss.text = string.Format(Tr.T("ui.hint.res_lose_chance"), s);
			}

			// Break chance is formatted the same way and written to both tabs, so repair and
			// upgrade always show the same text.
			s = Mathf.Approximately(itemData.repairBreakChance.x, itemData.repairBreakChance.y)
				? itemData.repairBreakChance.x.ToString("P")
				: string.Format("{0}-{1}%", (itemData.repairBreakChance.x * 100.0f).ToString("F1"),
					(itemData.repairBreakChance.y * 100.0f).ToString("F1"));

			if (m_pLblBreakChanceRepair != null)
				m_pLblBreakChanceRepair.text = string.Format(Tr.T("ui.hint.break_chance"), s);
			if (m_pLblBreakChanceUpgrade != null)
				m_pLblBreakChanceUpgrade.text = string.Format(Tr.T("ui.hint.break_chance"), s);
		}

		//--------------------------------

		private void ShowRepairPanel()
		{
			// Shows the repair block and hides the upgrade one; every SetActive here is called
			// only when the state differs. Without an item slot only the blocks switch.
			if (m_pBlockRepair == null)
				return;

			if (m_pBlockUpgrade != null && m_pBlockUpgrade.activeSelf)
				NGUITools.SetActive(m_pBlockUpgrade, false);
			if(!m_pBlockRepair.activeSelf)
				NGUITools.SetActive(m_pBlockRepair, true);

			if (m_pItemSlot == null)
				return;

			// canBeRepaired drives the hint, labels, resource grid and button, while isRepairable
			// is checked only for the status bar. The hint is meant to be visible exactly when the
			// others are hidden, which is why its test compares activeSelf with canBeRepaired
			// rather than with its negation.
			bool canBeRepaired = inventoryItem != null && inventoryItem.data.canBeRapaired;
			bool isRepairable = inventoryItem != null && inventoryItem.data.isRepairable;

			//--------------------------------

			if (m_pLblNothingToRepair != null &&
				m_pLblNothingToRepair.gameObject.activeSelf == canBeRepaired)
				NGUITools.SetActive(m_pLblNothingToRepair.gameObject, !canBeRepaired);
			if (m_pItemStatus != null)
			{
				if(isRepairable && !m_pItemStatus.gameObject.activeSelf)
					NGUITools.SetActive(m_pItemStatus.gameObject, true);
			}
			//--------------------------------

			if (m_pLblResourceLoss != null &&
				m_pLblResourceLoss.gameObject.activeSelf != canBeRepaired)
				NGUITools.SetActive(m_pLblResourceLoss.gameObject, canBeRepaired);
			if (m_pLblBreakChanceRepair != null &&
				m_pLblBreakChanceRepair.gameObject.activeSelf != canBeRepaired)
				NGUITools.SetActive(m_pLblBreakChanceRepair.gameObject, canBeRepaired);

			//--------------------------------

			if (m_pLblRequiredItemsRepair != null &&
				m_pLblRequiredItemsRepair.gameObject.activeSelf != canBeRepaired)
				NGUITools.SetActive(m_pLblRequiredItemsRepair.gameObject, canBeRepaired);
			if (m_pGridItemsRepair != null)
			{
				if (m_pGridItemsRepair.gameObject.activeSelf != canBeRepaired)
					NGUITools.SetActive(m_pGridItemsRepair.gameObject, canBeRepaired);
				// Re-lays out the entries built in UpdateRequiredItemsRepair once the grid is
				// visible and has any.
				if (canBeRepaired && m_pGridItemsRepair.transform.childCount > 0)
					m_pGridItemsRepair.Reposition();
			}

			//--------------------------------

			if (m_pBtnRepair != null &&
				m_pBtnRepair.gameObject.activeSelf != canBeRepaired)
				NGUITools.SetActive(m_pBtnRepair.gameObject, canBeRepaired);
		}

		/// <summary>
		/// Mirrors ShowRepairPanel for the upgrade block, with the same skip-if-unchanged
		/// activation.
		/// </summary>
		private void ShowUpgradePanel()
		{
			if (m_pBlockUpgrade == null)
				return;

			if (m_pBlockRepair != null && m_pBlockRepair.activeSelf)
				NGUITools.SetActive(m_pBlockRepair, false);
			if(!m_pBlockUpgrade.activeSelf)
				NGUITools.SetActive(m_pBlockUpgrade, true);

			if (m_pItemSlot == null)
				return;

			bool canBeUpgraded = inventoryItem != null && inventoryItem.data.isUpgradable;
			// The list and its hint depend only on whether the item is upgradable; stat text,
			// break chance, resources and the button also need a selected upgrade. An upgradable
			// item with nothing chosen shows just the list.
			bool shouldShowUpgradeInfo = canBeUpgraded && m_pSelectedUpgrade != null;

			//--------------------------------

			if (m_pLblNothingToUpgrade != null &&
				m_pLblNothingToUpgrade.gameObject.activeSelf == canBeUpgraded)
				NGUITools.SetActive(m_pLblNothingToUpgrade.gameObject, !canBeUpgraded);

			if (m_pGridUpgrades != null)
			{
				if (m_pGridUpgrades.gameObject.activeSelf != canBeUpgraded)
					NGUITools.SetActive(m_pGridUpgrades.gameObject, canBeUpgraded);
				if (canBeUpgraded && m_pGridUpgrades.transform.childCount > 0)
					m_pGridUpgrades.Reposition();
			}

			//--------------------------------

			if (m_pLblStatInfo != null &&
				m_pLblStatInfo.gameObject.activeSelf != shouldShowUpgradeInfo)
				NGUITools.SetActive(m_pLblStatInfo.gameObject, shouldShowUpgradeInfo);

			//--------------------------------

			if (m_pLblBreakChanceUpgrade != null &&
				m_pLblBreakChanceUpgrade.gameObject.activeSelf != shouldShowUpgradeInfo)
				NGUITools.SetActive(m_pLblBreakChanceUpgrade.gameObject, shouldShowUpgradeInfo);

			//--------------------------------

			if (m_pLblRequiredItemsUpgrade != null &&
				m_pLblRequiredItemsUpgrade.gameObject.activeSelf != shouldShowUpgradeInfo)
				NGUITools.SetActive(m_pLblRequiredItemsUpgrade.gameObject, shouldShowUpgradeInfo);
			if (m_pGridItemsUpgrade != null)
			{
				if (m_pGridItemsUpgrade.gameObject.activeSelf != shouldShowUpgradeInfo)
					NGUITools.SetActive(m_pGridItemsUpgrade.gameObject, shouldShowUpgradeInfo);
				if (shouldShowUpgradeInfo && m_pGridItemsUpgrade.transform.childCount > 0)
					m_pGridItemsUpgrade.Reposition();
			}

			//--------------------------------

			if (m_pBtnUpgrade != null &&
				m_pBtnUpgrade.gameObject.activeSelf != shouldShowUpgradeInfo)
				NGUITools.SetActive(m_pBtnUpgrade.gameObject, shouldShowUpgradeInfo);
		}


		/// <summary>
		/// Called by the list entries; going through the property means a repeat of the current
		/// upgrade is ignored.
		/// </summary>
		public void OnUpgradeSelect(ItemUpgradeData upgradeData)
		{
			selectedUpgrade = upgradeData;
		}

		/// <summary>
		/// Visibility is redrawn first, then the stat text is built from the current item's data
		/// and the upgrade type, or emptied when no upgrade is chosen, and finally the resource
		/// grid is rebuilt.
		/// </summary>
		private void UpdateUpgradeInfo()
		{
			ShowUpgradePanel();

			if (m_pLblStatInfo != null)
				m_pLblStatInfo.text = selectedUpgrade == null
					? string.Empty
					: ItemTools.GetUpgradeStatText(inventoryItem.data, selectedUpgrade.upgradeType);

			UpdateRequiredItemsUpgrade();
		}

		/// <summary>
		/// Runs after a successful repair: redraws visibility, has the item slot refresh its own
		/// item display, then rebuilds the repair resource grid.
		/// </summary>
		private void UpdateRepairInfo()
		{
			ShowRepairPanel();

			if (m_pItemSlot != null)
				m_pItemSlot.UpdateItemInfo();

			UpdateRequiredItemsRepair();
		}

		//--------------------------------

		private void UpdateUpgradesList()
		{
			// All three widgets are needed, or the list is left as it is. Old entries are
			// destroyed before the item check, so an empty slot yields an empty list.
			if (m_pSVUpgrades == null || m_pGridUpgrades == null || m_pPrefabBtnUpgrade == null)
				return;

			Tools.DestroyAllChilds(m_pGridUpgrades.transform);
			m_pAvailableUpgrades.Clear();

			if (m_pItemSlot == null || inventoryItem == null)
				return;

			m_pAvailableUpgrades = inventoryItem.data.availableUpgrades;
			
			foreach (ItemUpgradeData availableUpgrade in m_pAvailableUpgrades.Values)
			{
				UIItemUpgradeData upgradeData =
						UITools.AddChild<UIItemUpgradeData>(m_pGridUpgrades.gameObject, m_pPrefabBtnUpgrade);
				// Setting upgradeData names the entry after its type and fills its label.
				upgradeData.upgradeData = availableUpgrade;
			}

			// Lays out the new entries and returns the scroll view to its start position.
			m_pGridUpgrades.Reposition();
			m_pSVUpgrades.ResetPosition();
		}

		/// <summary>
		/// Built from the selected upgrade's next level; with no selection the grid is just
		/// emptied.
		/// </summary>
		private void UpdateRequiredItemsUpgrade()
		{
			if (m_pSVItemsUpgrade == null || m_pGridItemsUpgrade == null || m_pPrefabItemUpgrade == null)
				return;
			
			Tools.DestroyAllChilds (m_pGridItemsUpgrade.transform);

			if (selectedUpgrade == null)
				return;

			System.Collections.Generic.List<ItemResource> reqItems = selectedUpgrade.nextLevelInfo.requiredItems;

			for (int i = 0; i < reqItems.Count; i++) {
				UIItemInfo itemInfo = UITools.AddChild<UIItemInfo> (m_pGridItemsUpgrade.gameObject, m_pPrefabItemUpgrade);
				// Entries are named from their index in list order.
				itemInfo.name = UITools.AddZeroes(i, 2);
				itemInfo.Set (reqItems [i]);
			}

			m_pGridItemsUpgrade.Reposition();
			m_pSVItemsUpgrade.ResetPosition();
		}

		/// <summary>
		/// Filled from the item's repair resources whether or not it can be repaired;
		/// ShowRepairPanel decides if the grid is shown.
		/// </summary>
		private void UpdateRequiredItemsRepair()
		{
			if (m_pSVItemsRepair == null || m_pGridItemsRepair == null || m_pPrefabItemRepair == null)
				return;
			
			Tools.DestroyAllChilds (m_pGridItemsRepair.transform);

			if (inventoryItem == null)
				return;

			System.Collections.Generic.List<ItemResource> repResources = inventoryItem.data.repairResources;

			for (int i = 0; i < repResources.Count; i++) {
				UIItemInfo itemInfo = UITools.AddChild<UIItemInfo> (m_pGridItemsRepair.gameObject, m_pPrefabItemRepair);
				itemInfo.name = UITools.AddZeroes(i, 2);
				itemInfo.Set (repResources [i]);
			}

			m_pGridItemsRepair.Reposition();
			m_pSVItemsRepair.ResetPosition();
		}

		//--------------------------------

		private void Repair()
		{
			// Needs an item and a player; when RepairItem returns false nothing on screen changes.
			if (m_pItemSlot == null || inventoryItem == null || Player.instance == null)
				return;

			Player player = Player.instance;

			if (ItemTools.RepairItem(inventoryItem, player.inventory, player.craftingSkill))
			{
				SceneUIManager.ShowMessage(string.Format(Tr.T("ui.message.obj_repaired"),
				                                         inventoryItem.name), LogType.Warning);
				UpdateRepairInfo();
			}
		}

		private void Upgrade()
		{
			if (m_pItemSlot == null || inventoryItem == null || Player.instance == null || m_pSelectedUpgrade == null)
				return;

			Player player = Player.instance;

			// On success the message names the upgrade type, the item and nextLevel, read before
			// SetNext is called.
			if (ItemTools.UpgradeItem(inventoryItem, m_pSelectedUpgrade.upgradeType,
			                          player.inventory, player.craftingSkill))
			{
				SceneUIManager.ShowMessage(string.Format(Tr.T("ui.message.obj_upgraded_to"),
				                                         Tr.T(Consts.D_UPGRADE_TYPES[m_pSelectedUpgrade.upgradeType]),
				                                         inventoryItem.name, m_pSelectedUpgrade.nextLevel), LogType.Warning);
				// When SetNext returns true the same upgrade stays selected and its info is
				// redrawn. Otherwise the selection is cleared through the property, hiding the
				// details, and the list is rebuilt from the item's upgrades.
				if (selectedUpgrade.SetNext())
				{
					UpdateUpgradeInfo();
				}
				else
				{
					selectedUpgrade = null;
					UpdateUpgradesList();
				}
			}
		}
	}
}
