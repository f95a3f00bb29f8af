/*
 * Drives the campfire interaction panel, which binds four item slots (raw, pot, container, cooked)
 * and two status bars to the linked Campfire and offers charge, take and kindle/choke buttons. The
 * Campfire reference arrives through OnCreateLink, and Open then uses it to install slot
 * acceptance checks, set labels and start the UpdateStatus coroutine. That coroutine mirrors
 * energy and cooking progress every frame until the reference is cleared by Close or
 * OnDestroyLinks, then closes the interaction panel. Slot contents are re-bound in
 * UpdateSlotsInfo, which also runs when the campfire reports cooking finished.
 */
using System.Collections;
using UnityEngine;
using fs;

namespace fs
{
	public class UIPanelCampfire : UIIPTopPanel
	{
		[SerializeField]
		private UILabel m_pLabelCampfire;
		[SerializeField]
		private UIButton m_pBtnCharge;
		[SerializeField]
		private UIButton m_pBtnTake;
		[SerializeField]
		private UILabel m_pLabelTake;
		[SerializeField]
		private UIButton m_pBtnToggle;
		[SerializeField]
		private UILabel m_pLabelToggle;
		[SerializeField]
		private UISlotItem m_pRawSlot;
		[SerializeField]
		private UILabel m_pLabelRaw;
		[SerializeField]
		private UISlotItem m_pPotSlot;
		[SerializeField]
		private UILabel m_pLabelPot;
		[SerializeField]
		private UISlotItem m_pContainerSlot;
		[SerializeField]
		private UILabel m_pLabelContainer;
		[SerializeField]
		private UISlotItem m_pCookedSlot;
		[SerializeField]
		private UILabel m_pLabelCooked;
		[SerializeField]
		private UIStatusBar m_pChargeStatus;
		[SerializeField]
		private UIStatusBar m_pCookingStatus;

		/// <summary>
		/// Set only by OnCreateLink and cleared by Close and OnDestroyLinks; its being non-null is
		/// what keeps UpdateStatus running.
		/// </summary>
		private Campfire m_pCampfire;

		#region UIIPTopPanel implementation

		public override string panelName { get { return "Campfire"; } }

		#endregion

		protected override void Awake()
		{
			base.Awake();

			// Each missing serialized reference is only logged, so the panel still comes up with
			// whatever parts are assigned.
			if (m_pRawSlot == null)
			{
				Log.Error("\"Raw\" item slot is not set in: " + Tools.GetFullName(transform));
			}
			if (m_pPotSlot == null)
			{
				Log.Error("\"Pot\" item slot is not set in: " + Tools.GetFullName(transform));
			}
			if (m_pContainerSlot == null)
			{
				Log.Error("\"Container\" item slot is not set in: " + Tools.GetFullName(transform));
			}
			if (m_pCookedSlot == null)
			{
				Log.Error("\"Cooked\" item slot is not set in: " + Tools.GetFullName(transform));
			}
			if (m_pChargeStatus == null)
			{
				Log.Error("\"Charge\" status bar is not set in: " + Tools.GetFullName(transform));
			}
			if (m_pCookingStatus == null)
			{
				Log.Error("\"Cooking\" status bar is not set in: " + Tools.GetFullName(transform));
			}

			if (m_pBtnCharge == null)
			{
				Log.Error("\"Charge\" button is not set in: " + Tools.GetFullName(transform));
			}
			else
			{
				// Buttons are wired only when assigned, so a missing button leaves its action
				// unreachable instead of throwing here.
				m_pBtnCharge.onClick.Add(new EventDelegate(Charge));
			}
			if (m_pBtnTake == null)
			{
				Log.Error("\"Take\" button is not set in: " + Tools.GetFullName(transform));
			}
			else
			{
				m_pBtnTake.onClick.Add(new EventDelegate(TakeCooked));
			}
			if (m_pBtnToggle == null)
			{
				Log.Error("\"Toggle\" button is not set in: " + Tools.GetFullName(transform));
			}
			else
			{
				m_pBtnToggle.onClick.Add(new EventDelegate(ToggleFire));
			}

			// Linking to the slot makes its signals reach this panel. ON_ITEM_CHANGE reports a
			// change of the raw item.
			Tools.CreateLink(UIManager.instance, this);
			if (m_pRawSlot != null)
			{
				Tools.CreateLink(m_pRawSlot, this);
				Tools.ConnectSignal(m_pRawSlot, UISlotItem.ON_ITEM_CHANGE, this, OnInSlotItemChange);
			}
		}

		protected override void Update()
		{
			// With a joystick, the Y button sends an OnClick to the Take button, so it goes
			// through the same click handlers as a mouse press, including TakeCooked.
			if (Control.isJoystick && Control.xY)
			{
				UICamera.Notify(m_pBtnTake.gameObject, "OnClick", null);
			}
		}

		#region UIElement implementation

		public override bool OnApplySettings(SettingsType settingsType, Value settings)
		{
			// A change of control settings can switch between joystick and mouse, so the Take
			// label is rebuilt to add or drop the "(Y) " prefix.
			if (settingsType == SettingsType.Control && m_pLabelTake != null)
			{
				m_pLabelTake.text = (Control.isJoystick ? "(Y) " : string.Empty) + Tr.T("ui.action.take");
			}

			return base.OnApplySettings(settingsType, settings);
		}

		#endregion

		#region UIPanel implementation

		public override void Open(Entity e)
		{
			// Null or non-campfire entities are rejected before base.Open, so the panel stays
			// closed for them.
			if (e == null)
			{
				Log.Error("Entity for UIPanelCampfire.Open always must be not null! Error emmiter: " + Tools.GetFullName(transform));
				return;
			}
			if (e.type != Types.ENTITY_PROPS || e.subType != Types.PROPS_CAMPFIRE)
			{
				Log.Error("Entity for UIPanelCampfire.Open must be an Campfire entity! Error emmiter: " + Tools.GetFullName(transform));
				return;
			}

			base.Open(e);

			// Привязка дополнительной проверки слотов проверкой на параметры приготавливаемого продукта
			if (m_pRawSlot != null)
			{
				// m_pCampfire is read here as the reference set by OnCreateLink; these checks make
				// the raw and container slots accept only items the campfire data allows.
				m_pRawSlot.additionalCheck = m_pCampfire.campfireData.CanRecieveIn;
			}
			if (m_pContainerSlot != null)
			{
				m_pContainerSlot.additionalCheck = m_pCampfire.campfireData.CanRecieveContainer;
			}

			if (m_pLabelCampfire != null)
			{
				m_pLabelCampfire.text = m_pCampfire == null ? string.Empty : m_pCampfire.name;
			}

			UpdToggleButton();

			// The coroutine is started by name and loops until m_pCampfire becomes null.
			StartCoroutine("UpdateStatus");
		}

		public override void Close()
		{
			base.Close();
			// Clearing the reference after base.Close ends the UpdateStatus loop at its next
			// check.
			m_pCampfire = null;
		}

		#endregion

		#region ILinkListener implementation

		public override void OnCreateLink(ILinkable another)
		{
			if (another is Campfire)
			{
				m_pCampfire = another as Campfire;
				// ON_COOKED from the campfire means cooking finished. The slots are refreshed so
				// the cooked result appears.
				Tools.ConnectSignal(m_pCampfire, Campfire.ON_COOKED, this, OnCooked);
			}

			base.OnCreateLink(another);
		}

		public override void OnDestroyLinks(System.Collections.Generic.List<ILinkable> links)
		{
			// The panel holds one campfire, so the first Campfire among the destroyed links is
			// enough to drop the reference and stop UpdateStatus.
			for (int i = 0; i < links.Count; ++i)
			{
				if (links[i] is Campfire)
				{
					m_pCampfire = null;
					break;
				}
			}

			base.OnDestroyLinks(links);
		}

		#endregion

		/// <summary>
		/// Handler for ON_ITEM_CHANGE from the raw slot. It returns false when the slot content has
		/// not changed (the same item, or still empty), so the pot and container hints are not shown
		/// twice. Otherwise it returns true after the hints.
		/// </summary>
		private Value OnInSlotItemChange(CoreObject obj, int signal, params Value[] param)
		{
			if (m_pRawSlot == null)
			{
				return false;
			}

			// param[0] is the item the slot held before. For example, previous null and slot still
			// empty returns false, previous A with the slot still holding A returns false, and
			// previous A with the slot now holding B shows the hints.
			InventoryItem previousItem = (InventoryItem)param[0].ToObject();
			if (previousItem != null)
			{
				if (m_pRawSlot.item != null && m_pRawSlot.item == previousItem)
				{
					return false;
				}
			}
			else
			{
				if (m_pRawSlot.item == null)
				{
					return false;
				}
			}

			if (m_pPotSlot != null)
			{
				bool needPot = m_pRawSlot.item != null && m_pRawSlot.item.requirePot;
				if (needPot)
				{
					SceneUIManager.ShowMessage(string.Format(Tr.T("ui.hint.pot_required_to_cook"), m_pRawSlot.item.name), LogType.Warning);
				}
			}
			if (m_pContainerSlot != null)
			{
				bool needContainer = m_pRawSlot.item != null && m_pRawSlot.item.requiredContainers.Length > 0;
				if (needContainer)
				{
					ItemInfo[] containerInfo = m_pRawSlot.item.requiredContainers;
					string containerNames = string.Empty;
					if (containerInfo.Length > 0)
					{
						// Names are joined with ", " between them, so two containers named Jar and
						// Bowl give "Jar, Bowl".
						for (int i = 0; i < containerInfo.Length; ++i)
						{
							containerNames += (i > 0 ? ", " : string.Empty) + containerInfo[i].name;
						}
					}
					SceneUIManager.ShowMessage(string.Format(Tr.T("ui.hint.suitable_containers_for"), m_pRawSlot.item.name, containerNames), LogType.Warning);
				}
			}

			return true;
		}

		/// <summary>
		/// Re-binds every UI slot to the matching campfire slot, or to null when no campfire is
		/// linked.
		/// </summary>
		public override void UpdateSlotsInfo()
		{
			if (m_pRawSlot != null)
			{
				m_pRawSlot.inventorySlot = m_pCampfire == null ? null : m_pCampfire.inSlot;
				// UpdateStatus only writes cooking progress while raw input is present, so the bar
				// is reset here when the raw slot is empty.
				if (m_pRawSlot.item == null && m_pCookingStatus != null)
				{
					m_pCookingStatus.currentValue = 0f;
				}
			}
			if (m_pPotSlot != null)
			{
				m_pPotSlot.inventorySlot = m_pCampfire == null ? null : m_pCampfire.potSlot;
				// The pot slot is shown when it already holds a pot or when the current raw item
				// needs one; the container slot below follows the same rule.
				m_pPotSlot.gameObject.SetActive(m_pPotSlot.item != null || (m_pRawSlot.item != null && m_pRawSlot.item.requirePot));
			}
			if (m_pContainerSlot != null)
			{
				m_pContainerSlot.inventorySlot = m_pCampfire == null ? null : m_pCampfire.containerSlot;
				m_pContainerSlot.gameObject.SetActive(m_pContainerSlot.item != null || (m_pRawSlot.item != null && m_pRawSlot.item.requiredContainers.Length > 0));
			}
			if (m_pCookedSlot != null)
			{
				m_pCookedSlot.inventorySlot = m_pCampfire == null ? null : m_pCampfire.outSlot;
				if (m_pBtnTake != null)
				{
					// Take is enabled only while the cooked slot holds an item.
					m_pBtnTake.isEnabled = !(m_pCookedSlot.item == null);
				}
			}
		}

		public override void UpdateLang()
		{
			if (m_pLabelCampfire != null)
			{
				m_pLabelCampfire.text = (m_pCampfire == null ? string.Empty : m_pCampfire.name);
			}
			if (m_pLabelTake != null)
			{
				m_pLabelTake.text = (Control.isJoystick ? "(Y) " : string.Empty) + Tr.T("ui.action.take");
			}
			if (m_pLabelRaw != null)
			{
				m_pLabelRaw.text = Tr.T("string.raw");
			}
			if (m_pLabelPot != null)
			{
				m_pLabelPot.text = Tr.T("string.pot");
			}
			if (m_pLabelContainer != null)
			{
				m_pLabelContainer.text = Tr.T("string.container");
			}
			if (m_pLabelCooked != null)
			{
				m_pLabelCooked.text = Tr.T("string.cooked");
			}

			UpdToggleButton();
		}

		/// <summary>
		/// Expose the slot widgets to other panels.
		/// </summary>
		public UISlotItem rawSlot { get { return m_pRawSlot; } }
		public UISlotItem potSlot { get { return m_pPotSlot; } }
		public UISlotItem containerSlot { get { return m_pContainerSlot; } }

		private Value OnCooked(CoreObject sender, int signalType, params Value[] optional)
		{
			UpdateSlotsInfo();
			return true;
		}

		private void Charge()
		{
			if (Player.instance == null)
			{
				return;
			}
			
			// Looks for any of the campfire's accepted fuel items in the player's inventory; one
			// unit is then spent on the recharge.
			InventoryItem invItem = Player.instance.inventory.Find(m_pCampfire.energyItems, RottenType.Both);
			if (invItem != null)
			{
				m_pCampfire.Recharge(invItem, 1);
				
				if (UIInteractionPanel.instance != null)
				{
					// The interaction panel's slots are refreshed because the player's inventory
					// has just changed.
					UIInteractionPanel.instance.UpdateAllSlots();
				}
			}
			else
			{
				// The error names the accepted fuel items and the campfire.
				SceneUIManager.ShowMessage(string.Format(Tr.T("ui.message.has_no_to_charge"), ItemTools.ItemListToString(m_pCampfire.energyItems), m_pCampfire.name), LogType.Error);
			}
		}

		private void TakeCooked()
		{
			if (Player.instance == null || m_pCookedSlot == null || m_pCookedSlot.item == null)
			{
				return;
			}
			
			// CanAdd is checked first, so the cooked item is added only when the whole amount
			// fits.
			if (Player.instance.inventory.CanAdd(m_pCookedSlot.item, true))
			{
				Player.instance.inventory.Add(m_pCookedSlot.item, true);
				
				if (UIInteractionPanel.instance != null)
				{
					UIInteractionPanel.instance.UpdateAllSlots();
				}
			}
			else
			{
				// Separately stored items are named alone; others get " xN" with their quantity.
				SceneUIManager.ShowMessage("Player can't take \"" + m_pCookedSlot.item.name + (m_pCookedSlot.item.storedSeparately ? string.Empty : " x" + m_pCookedSlot.item.quantity) + "\" from camp fire.");
			}
		}

		private void ToggleFire()
		{
			if (m_pCampfire == null)
			{
				return;
			}

			// Toggle switches the fire between burning and out, and the label is refreshed
			// afterwards to show the next action.
			m_pCampfire.Toggle(Player.instance);

			UpdToggleButton();
		}

		private void UpdToggleButton()
		{
			if (m_pCampfire == null)
			{
				return;
			}

			if (m_pLabelToggle != null)
			{
				// The label names the action the button will perform: choking when the fire is
				// active, kindling when it is not.
				m_pLabelToggle.text = m_pCampfire.isActivated ? Tr.T("ui.action.choke_fire") : Tr.T("ui.action.kindle_fire");
			}
		}

		private IEnumerator UpdateStatus()
		{
			// Runs once per frame through yield return null.
			while (m_pCampfire != null)
			{
				if (m_pChargeStatus != null)
				{
					m_pChargeStatus.currentValue = m_pCampfire.energyResource;
				}
				// Cooking progress is copied only while the campfire's input slot holds an item,
				// so an empty input leaves the bar at the value UpdateSlotsInfo set.
				if (m_pCampfire.inSlot.inventoryItem != null && m_pCookingStatus != null)
				{
					m_pCookingStatus.currentValue = m_pCampfire.cookingProgress;
				}

				yield return null;
			}

			// Reached only after the campfire reference is cleared, which closes the interaction
			// panel along with this one.
			SceneUIManager.instance.CloseInteractionPanel();
		}
	}
}
