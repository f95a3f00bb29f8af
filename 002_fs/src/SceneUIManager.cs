/*
 * Owns the scene's NGUI layer as a single instance: Awake checks the inspector references, loads
 * the HUD and dialog window, builds the main menu, and links itself to the scene and input
 * managers. When a player is linked, the class subscribes to the player's use-target, item-use,
 * death and update signals, and Update polls control flags to open the main menu and LUCH panels.
 * A counter of open fullscreen windows drives the static state property. A count above zero
 * switches to FullScreenMenu, which closes small windows, hides the HUD and pauses. A return to
 * zero picks PopupWindow or InGame and resumes. Static helpers route messages and queries through
 * the single instance.
 */
using UnityEngine;
using alrato;

using System.Collections;
using System.Collections.Generic;

namespace fs
{
	/****************************************/
	/* Interface for working with UI Module */
	/****************************************/
	[AddComponentMenu("CyroZo/Managers/Scene UI Manager")]
	public class SceneUIManager : Manager
	{
		/* Static */
		private static SceneUIManager s_instance = null;

		/* Exported */
		[SerializeField] private UIObjectManager m_pUIObjManager;
		/// <summary>
		/// Each child of this widget is stored by name in m_pWidgetPool by InitPool and fetched
		/// with GetWidgetFromPool.
		/// </summary>
		[SerializeField] private UIWidget m_pPoolRoot;
		[SerializeField] private UILUCH m_pLUCH;
		[SerializeField] private UIInteractionPanel m_pInteractionPanel;
		[SerializeField] private UITexture m_pDragIcon;
		[SerializeField] private ContextMenu m_pContextMenu;
		[SerializeField] private AmountSelector m_pAmountSelector;
		[SerializeField] private UIMessenger m_pMessenger;
		[SerializeField] private WindowDetector m_pWindowDetector;
		[SerializeField] private GameObject m_pMainMenuPrefab;
		[SerializeField] private WindowHint m_pHintWindow;
		[SerializeField] private UIWorldMap m_pWorldMap;
		[SerializeField] private UITooltip m_pTooltip;
		/* Private */
		private UIState m_pState = UIState.InGame;
		/// <summary>
		/// Found in Awake from the UI layer and handed to the tooltip as its camera.
		/// </summary>
		private Camera m_pCamera;

		/// <summary>
		/// Keyed by child object name, so two pool children with the same name make Dictionary.Add
		/// throw in InitPool.
		/// </summary>
		private Dictionary<string, GameObject> m_pWidgetPool = new Dictionary<string, GameObject>();
		private UIRoot m_pUIRoot;
		private UIHUD m_pHUD;
		private MainMenuManager m_pMainMenu;
		private Player m_pPlayer;
		private BaseEntity m_pUseTarget;
		/// <summary>
		/// Holds the value of CoreManager.frame when SceneUIHandler last accepted a use target, and
		/// -1 before any acceptance. useTargetSuccessThisFrame compares it with the current frame.
		/// </summary>
		private int m_pLastUseTargetSuccessFrame = -1;
		
		[SerializeField] private List<UIAtlas> m_pAtlasPool = new List<UIAtlas>();
		/// <summary>
		/// Counts open fullscreen windows (LUCH, main menu, hint window). It is written only
		/// through the fullscreenWinCount property, whose setter also switches the UI state.
		/// </summary>
		private int m_pFullscreenWinCount = 0;
		/// <summary>
		/// The confirm window most recently opened by OnAcquireEntry, so that OnReleaseEntry can
		/// close it.
		/// </summary>
		private PopupConfirm m_pWorldMapConfirm;
		private WindowDialog m_pWinDialog;
		/****************************************/

		//
		// BASE MANAGER INTERFACE
		//
		
#region Manager

		protected override void Awake()
		{
			// A second manager logs an error, destroys only this component and returns before
			// base.Awake, so the duplicate does none of the setup below.
			if (s_instance == null)
				s_instance = this;
			else
			{
				Debug.LogError("There must be only one SceneUIManager!!! This copy on gameObject:\n" +
					Tools.GetFullName(transform) + "\nwill be destroyed!");
				Destroy(this);
				return;
			}

			base.Awake();
			// OnPlayerChangeUseTarget calls SceneUIHandler.instance, so the handler is added here
			// when the object lacks one.
			if (GetComponent<SceneUIHandler>() == null)
				gameObject.AddComponent<SceneUIHandler>();
			
			if (m_pUIObjManager == null)
				Debug.LogError("UIObjectManager component is not set in SceneUIManager's inspector! UI will not work!");
			else
			{
				m_pUIRoot = m_pUIObjManager.GetComponent<UIRoot>();
				if (m_pUIRoot == null)
					Debug.LogError("UIRoot component not found! UI will not work!");
			}
			
			m_pCamera = NGUITools.FindCameraForLayer(Consts.L_UI);
			if (m_pCamera == null)
				Debug.LogError("UI Camera not found for SceneUIManager's purposes! Some UI functions will not work!");

			InitPool();

			m_pHUD = m_pUIObjManager.AddRootObject<UIHUD>("ui/hud");
			if (m_pHUD == null)
				Debug.LogError("HUD is not loaded!");

			if (m_pLUCH == null)
				Debug.LogError("LUCH is not set in editor for " + Tools.GetFullName(transform));

			if (m_pMainMenuPrefab == null)
				Debug.LogError("MainMenuPrefab is not set in SceneUIManager's inspector! " +
				               "Some UI functions will not work!");
			else
			{
				// The main menu is created as a child and left inactive until ShowMainMenu. If the
				// prefab lacks MainMenuManager, the copy is destroyed and m_pMainMenu stays null,
				// so the menu methods return early.
				GameObject mainMenu = UITools.AddChild(gameObject, m_pMainMenuPrefab, true);
				m_pMainMenu = mainMenu.GetComponent<MainMenuManager>();
				if (m_pMainMenu == null)
				{
					Debug.LogError("MainMenuManager component is not found on MainMenuPrefab! " + 
					               "Some UI functions will not work!");
					Destroy(mainMenu);
				}
				else
				{
					mainMenu.name = "_MainMenu";
					NGUITools.SetActive(mainMenu, false);
				}
			}
			
			m_pWinDialog = m_pUIObjManager.AddRootObject<WindowDialog>("ui/windows/dialog");
			if (m_pWinDialog == null)
				Log.Error("Dialog window was not loaded!");
			else
			{
				m_pWinDialog.name = "WindowDialog";
				// The game is paused while the dialog window is open and resumed when it closes.
				m_pWinDialog.OpenCallback += () => CoreManager.Pause();
				m_pWinDialog.CloseCallback += CoreManager.Resume;
			}
			
			if (m_pDragIcon == null)
				Debug.LogError("Drag Icon is not set in editor for " + Tools.GetFullName(transform));
			else { m_pDragIcon.width = 64; m_pDragIcon.height = 64; }

			if (m_pContextMenu == null)
				Debug.LogError("Context menu is not set in editor for " + Tools.GetFullName(transform));
			
			if (m_pAmountSelector == null) 
				Debug.LogError("Amount selector is not set in editor for " + Tools.GetFullName(transform));
			else if (!m_pAmountSelector.gameObject.activeSelf)
				NGUITools.SetActive(m_pAmountSelector.gameObject, true);

			if (m_pInteractionPanel == null)
				Debug.LogError("Interaction panel is not set in editor for " + Tools.GetFullName(transform));
			else
			{
				// The parent is activated first because a child can't be active in the hierarchy
				// under an inactive parent. The panel itself is activated only when no static
				// instance exists yet.
				if (!m_pInteractionPanel.transform.parent.gameObject.activeSelf)
					NGUITools.SetActive(m_pInteractionPanel.transform.parent.gameObject, true);
				if (UIInteractionPanel.instance == null)
					NGUITools.SetActive(m_pInteractionPanel.gameObject, true);
			}
			
			if (m_pMessenger == null)
				Debug.LogError("Message panel is not set in editor for " + Tools.GetFullName(transform));
			else if (!m_pMessenger.awakened || !m_pMessenger.gameObject.activeSelf)
				NGUITools.SetActive(m_pMessenger.gameObject, true);

			// The detector should be active exactly when input is not a joystick. The toggle fires
			// when activeSelf equals isJoystick: with a joystick and an active detector, true ==
			// true, so it is switched off. OnApplySettings repeats this check.
			if (m_pWindowDetector == null)
				Debug.LogError("Window Detector component is not set in editor for " + Tools.GetFullName(transform));
			else if (Control.isJoystick == m_pWindowDetector.gameObject.activeSelf)
				NGUITools.SetActive(m_pWindowDetector.gameObject, !m_pWindowDetector.gameObject.activeSelf);

			if (m_pHintWindow == null)
				Debug.LogError("\"Hint\" Window is not set in editor for " + Tools.GetFullName(transform));
			else
			{
				// The hint window counts as a fullscreen window, so opening it raises the counter
				// and closing it lowers it.
				m_pHintWindow.OpenCallback += OnOpenModal;
				m_pHintWindow.CloseCallback += OnCloseModal;
			}
			
			if (m_pWorldMap == null)
				Debug.LogError("World Map is not set in editor for " + Tools.GetFullName(transform));
			else
				m_pWorldMap.Hide();

			if (m_pTooltip == null)
				Debug.LogError("UI Tooltip is not set in editor for " + Tools.GetFullName(transform));
			else
				m_pTooltip.uiCamera = m_pCamera;
			
			// The SceneManager branch of OnCreateLink is where this class connects the resting and
			// entry signals.
			Tools.CreateLink(SceneManager.instance, this);
			Tools.CreateLink(InputManager.instance, this);
		}

		protected override void Start()
		{
			base.Start();
			
			// The HUD and LUCH are initialized in Start, after every Awake has run. Closing LUCH
			// lowers the fullscreen counter, which OpenLuch raised.
			if (m_pHUD != null)
				m_pHUD.Init();

			if (m_pLUCH != null)
			{
				m_pLUCH.Init();
				m_pLUCH.OnClose += OnCloseModal;
			}
		}
		
		private void Update()
		{
			
			// No menu or hotkey input is handled while no player is linked or the player is dead.
			if (m_pPlayer == null || m_pPlayer.isDead)
				return;

			if (Control.uiOpenMenu) OnMenuButton();
			// The LUCH toggle reopens the last left and right panels that were shown.
			if (Control.uiLuch) OnLUCHButton(UILUCHPanel.lastLeftPanelName, UILUCHPanel.lastRightPanelName);

			// Panel hotkeys work only without a joystick, and the else-if chain acts on at most
			// one hotkey per frame.
			if (!Control.isJoystick)
			{
				// Hotkeys
				if (Control.uiLuchInventory) OpenLUCHPanel("Inventory");
				else if (Control.uiLuchSkills) OpenLUCHPanel("Skills");
				else if (Control.uiLuchMap) OpenLUCHPanel("Map");
				else if (Control.uiLuchManual) OpenLUCHPanel("Manual");
				else if (Control.uiLuchInfo) OpenLUCHPanel("Info");
				else if (Control.uiLuchCrafting) OpenLUCHPanel("Crafting");
				else if (Control.uiLuchJournal) OpenLUCHPanel("Journal");
				else if (Control.uiLuchBuilding) OpenLUCHPanel("Building");
			}
		}
		
		// Manager methods

		/* Overriden */
		private void OnDisable()
		{
			// Also stops a running DragIconFadeIn.
			StopAllCoroutines();
		}

		protected override void OnDestroy()
		{
			if (s_instance == this) s_instance = null;
			base.OnDestroy();
		}
		
		/* Custom */
		protected void OnApplicationFocus(bool taken)
		{
			// Losing focus while the game is unpaused opens the main menu.
			if (!taken && !CoreManager.isPaused)
				ShowMainMenu();
		}

		public override bool OnApplySettings(SettingsType settingsType, Value settings)
		{
			if (settingsType == SettingsType.Control && Control.isJoystick == m_pWindowDetector.gameObject.activeSelf)
				NGUITools.SetActive(m_pWindowDetector.gameObject, !m_pWindowDetector.gameObject.activeSelf);
			return true;
		}

		public override void Prepare()
		{
			base.Prepare();
			SetHudVisibility(true);
		}

		public override void Reset()
		{
			base.Reset();

			// Hiding the HUD also closes whatever belongs to the current state. The world map and
			// messenger are then cleared for the next scene.
			SetHudVisibility(false);

			if (m_pWorldMap != null)
			{
				m_pWorldMap.Close();
				if (m_pWorldMap.mapGrid != null)
					m_pWorldMap.mapGrid.Reset();
			}
			
			if (m_pMessenger != null)
				m_pMessenger.Reset();
		}
#endregion Manager
		
		/// <summary>
		/// Returns null for a null, empty or unknown name instead of throwing.
		/// </summary>
		public GameObject GetWidgetFromPool(string wName)
		{
			if (string.IsNullOrEmpty(wName) || !m_pWidgetPool.ContainsKey(wName)) return null;
			return m_pWidgetPool[wName];
		}
		
		public void ShowDragIcon(InventoryItem item)
		{
			if (!m_pDragIcon.gameObject.activeSelf) NGUITools.SetActive(m_pDragIcon.gameObject, true);
			UITools.SetItemTexture(m_pDragIcon, item);
			// The texture is set first, then alpha fades in from the first frame's delta over
			// DragIconFadeIn.
			StartCoroutine("DragIconFadeIn");
		}

		public void HideDragIcon()
		{
			if (m_pDragIcon.gameObject.activeSelf) NGUITools.SetActive(m_pDragIcon.gameObject, false);
		}
		
		public void UpdateDragIcon()
		{
			if(m_pDragIcon.gameObject.activeSelf)
			{
				// With a joystick, the virtual cursor's position is assigned as the icon's local
				// position. Otherwise the icon is placed at the mouse.
				if(Control.isJoystick) m_pDragIcon.transform.localPosition = VirtualCursor.position;
				else UITools.SetAtMousePosition(m_pDragIcon);
			}
		}

		private void InitPool()
		{
			if (m_pPoolRoot == null)
			{
				Debug.LogError("Pool gameObject is not set in SceneUIManager's inspector! " +
				               "Some UI features will not work!");
				return;
			}

			if (!m_pPoolRoot.gameObject.activeSelf) NGUITools.SetActive(m_pPoolRoot.gameObject, true);

			// A repeated call clears the pool and rebuilds it from the current children.
			if (m_pWidgetPool.Count != 0)
			{
				Debug.LogWarning("Hmmm... Why are you initialize UI Pool more than once?...");
				m_pWidgetPool.Clear();
			}

			for(int i = 0; i < m_pPoolRoot.transform.childCount; i++)
			{
				Transform child = m_pPoolRoot.transform.GetChild(i);
				m_pWidgetPool.Add(child.name, child.gameObject);
			}
		}

		private void OnLUCHButton(string left, string right)
		{
			// LUCH input is ignored while the hint window, the world map or a dialog is open.
			if ((m_pHintWindow != null && m_pHintWindow.isOpened) ||
			    (m_pWorldMap != null && m_pWorldMap.isOpened) ||
			    WindowDialog.isOpened) return;
			
			if (m_pLUCH.isOpened)
			{
				// An open LUCH closes on the joystick or on the LUCH toggle. Otherwise it is
				// reopened with the requested panels.
				if (Control.isJoystick || Control.uiLuch) CloseLuch();
				else m_pLUCH.Open(left, right);
			}
			else if (fullscreenWinCount == 0)
				OpenLuch(left, right);
		}

		private void OpenLUCHPanel(string panelName)
		{
			if(m_pLUCH == null) return;
			
			// Unknown panel names are ignored.
			UILUCHPanel p = m_pLUCH.GetPanelByName(panelName);
			if(p == null) return;

			// If LUCH is open, a click on the panel's tab is simulated. Otherwise LUCH opens with
			// this panel on its side and keeps the last panel shown on the other side.
			if(m_pLUCH.isOpened) UICamera.Notify(p.tab.gameObject, "OnClick", null);
			else if(p.side == PanelSide.Left)
				OnLUCHButton(panelName, UILUCHPanel.lastRightPanelName);
			else
				OnLUCHButton(UILUCHPanel.lastLeftPanelName, panelName);
		}
		
		public void OpenLuch(string left, string right)
		{
			// The counter is raised and the game paused only when Open reports success. Raising
			// the counter switches the state to FullScreenMenu.
			if (m_pLUCH != null && m_pLUCH.Open(left, right))
			{
				UIPopupWindow.CloseAll(forceImmediate: false);
				fullscreenWinCount++;
				
				CoreManager.Pause();
			}
		}

		public void CloseLuch()
		{
			if(m_pLUCH != null) m_pLUCH.Close();
		}

		/// <summary>
		/// Paired with OnCloseModal. The counter setter ignores negative values, so it does not go
		/// below zero.
		/// </summary>
		private void OnOpenModal() { fullscreenWinCount++; }
		private void OnCloseModal() { fullscreenWinCount--; }

		private void OnMenuButton()
		{
			// When the menu is already shown, the menu button does nothing. When LUCH is open, the
			// button closes LUCH instead of opening the menu.
			if(m_pMainMenu != null && m_pMainMenu.gameObject.activeSelf) return;
			
			if(m_pLUCH.isOpened)
				m_pLUCH.Close();
			else if (m_pMainMenu != null && !m_pMainMenu.gameObject.activeSelf)
				ShowMainMenu();
		}

		/// <summary>
		/// Each call raises the fullscreen counter, and CloseMainMenu lowers it.
		/// </summary>
		public void ShowMainMenu()
		{
			if (!m_pMainMenu) return;
			
			m_pMainMenu.OpenMenu();
			fullscreenWinCount++;
		}

		public void CloseMainMenu()
		{
			if (!m_pMainMenu) return;
			
			m_pMainMenu.CloseMenu();
			fullscreenWinCount--;
		}
		
		public void OpenInteractionPanel(string panelType)
		{
			// Interaction panels are refused under a fullscreen menu. Open popups are closed
			// first, and the panel opens only for an Entity target while a player is linked.
			if (state == UIState.FullScreenMenu)
				return;
			
			if (state == UIState.PopupWindow) 
				UIPopupWindow.CloseAll(forceImmediate: false);
			
			if (m_pPlayer != null && useTargetEntity != null && UIInteractionPanel.instance != null)
				UIInteractionPanel.instance.Open(panelType, useTargetEntity);
		}
		
		public void CloseInteractionPanel()
		{
			if (UIInteractionPanel.instance != null)
				UIInteractionPanel.instance.Close();
		}
		
		/// <summary>
		/// Linear search by atlas name that logs every atlas it checks. Returns null when no atlas
		/// matches.
		/// </summary>
		private UIAtlas GetAtlas(string atlasName)
		{
			for(int i = 0; i < m_pAtlasPool.Count; i++)
			{
				Debug.Log("Atlas "+m_pAtlasPool[i].name);
				if (m_pAtlasPool[i].name == atlasName)
					return m_pAtlasPool[i];
			}
			
			return null;
		}

		/// <summary>
		/// The window is returned unopened, so the caller must call Open. Returns null when the
		/// object manager is missing or the load fails.
		/// </summary>
		public PopupConfirm ShowConfirmWindow(string text, EventDelegate.Callback onConfirm, EventDelegate.Callback onClose)
		{
			if(m_pUIObjManager == null) return null;

			PopupConfirm wConfirm =
				m_pUIObjManager.AddRootObject<PopupConfirm>("ui/windows/popup/confirm");
			if(wConfirm != null)
			{
				wConfirm.text = text;
				if (onConfirm != null) wConfirm.OnConfirm += onConfirm;
				if (onClose != null) wConfirm.CloseCallback += onClose;
			}

			return wConfirm;
		}

		private Value OnPlayerChangeUseTarget(CoreObject sender, int signalType, params Value[] optional)
		{
			if (optional == null || optional.Length < 2) return false;

			// optional[0] is the new target, and the 'as' cast turns a non-BaseEntity into null.
			// optional[1] is the input flag passed to the handler.
			m_pUseTarget = optional[0].ToObject() as BaseEntity;
			bool input = (bool) optional[1];
			
			if (SceneUIHandler.instance.ProcessUseEntity(m_pUseTarget, input))
				m_pLastUseTargetSuccessFrame = CoreManager.frame;
			
			return true;
		}

		private Value OnPlayerUseItem(CoreObject sender, int signalType, params Value[] optional)
		{
			if (optional == null || optional.Length < 1) return false;

			UsableItemData item = optional[0].ToObject() as UsableItemData;
			if (item == null) return false;
				
			bool successSound = false;

			// Only drink, food and medicine play a sound and show the consumed message. Other
			// usable types still return true.
			switch (item.usableType)
			{
				case Types.USABLE_DRINK: PlaySound("use_drink"); successSound = true; break;
				case Types.USABLE_FOOD: PlaySound("use_food"); successSound = true; break;
				case Types.USABLE_MED: PlaySound("use_medicament"); successSound = true; break;
			}

			if (successSound) ShowMessage(string.Format(Tr.T("ui.message.item_consumed"), item.name));

			return true;
		}

		private Value OnPlayerDie(CoreObject sender, int signalType, params Value[] optional)
		{
			SetHudVisibility(false);

			return true;
		}

		private Value OnPlayerUpdate(CoreObject sender, int signalType, params Value[] optional)
		{
			if(m_pHUD != null)
			{
				if (!m_pHUD.gameObject.activeSelf) NGUITools.SetActive(m_pHUD.gameObject, true);
				// A null target with false input clears the use target when the player updates.
				OnPlayerChangeUseTarget(sender, signalType, new Value(null), false);
			} else
			{
				Debug.LogError("HUD Root not found! HUD will not be displayed!");
				return false;
			}

			return true;
		}
		
		private Value OnRestingCanceled(CoreObject sender, int signalType, params Value[] optional)
		{
			ShowMessage(Tr.T("ui.message.cant_sleep"));
			return true;
		}

		private Value OnAcquireEntry(CoreObject sender, int signalType, params Value[] optional)
		{
			IEntry entry = Tools.GetOptionalAs<IEntry>(0, optional);
			EventDelegate.Callback onConfirm;
			string msg;
			
			// Entry resolution. A World entry confirms to the world map. An opposite entry in
			// another scene activates this entry point. An out entry present in this scene
			// teleports there. Otherwise a warning is shown and false is returned.
			if (entry.entryType == EntryType.World)
			{
				onConfirm = () => ShowMap();
				msg = Tr.T("ui.message.want_leave_location");
			}
			else 
			{
				EntryPointInfo oppositeEntry = WorldData.instance.GetEntryPoint(entry.outEntryUid);
				if (oppositeEntry != null && oppositeEntry.scene != WorldData.instance.currentScene.id)
				{
					onConfirm = () => SceneManager.instance.ActivateSceneEntryPoint(
						WorldData.instance.GetEntryPoint(entry.entryUid));
					msg = Tr.T("ui.message.want_leave_location");
				}
				else if (SceneManager.instance.EntryExists(entry.outEntryUid))
				{
					onConfirm = () => SceneManager.instance.StartTeleportation(
						new TeleportationData(SceneManager.instance.GetEntry(entry.outEntryUid)));
					msg = Tr.T("ui.message.want_go_this_way");
				}
				else
				{
					ShowMessage(Tr.T("ui.message.out_not_found"), LogType.Warning);
					return false;
				}
			}
			
			// Closing the confirm window calls ReleaseMapEntry, which releases the entry on
			// SceneManager. The window is then placed 250 units below its parent's origin.
			m_pWorldMapConfirm = ShowConfirmWindow(msg, onConfirm, ReleaseMapEntry);
			if (m_pWorldMapConfirm != null)
			{
				m_pWorldMapConfirm.Open();
				m_pWorldMapConfirm.transform.localPosition = new Vector3(0, -250, 0);
			}
			
			return true;
		}

		private Value OnReleaseEntry(CoreObject sender, int signalType, params Value[] optional)
		{
			if (m_pWorldMapConfirm != null)
			{
				m_pWorldMapConfirm.Close();
			}
			return true;
		}

		public override void OnCreateLink(ILinkable another)
		{
			base.OnCreateLink(another);
			
			// The player is stored, its signals are connected, it is linked to the HUD, and
			// OnPlayerUpdate is called directly so that the HUD appears and the use target is
			// cleared at once.
			if (another is Player)
			{
				m_pPlayer = another as Player;
				RegisterPlayer(m_pPlayer);
				Tools.CreateLink(m_pPlayer, m_pHUD);
				Debug.Log("Player linked!");
				OnPlayerUpdate(player, Player.ON_UPDATE);
			}
			else if (another is SceneManager)
			{
				SceneManager sm = another as SceneManager;
				Tools.ConnectSignal(sm, SceneManager.ON_RESTING_CANCELED, this, OnRestingCanceled);
				Tools.ConnectSignal(sm, SceneManager.ON_ACQUIRE_ENTRY, this, OnAcquireEntry);
				Tools.ConnectSignal(sm, SceneManager.ON_RELEASE_ENTRY, this, OnReleaseEntry);
			}
		}
		
		public override void OnDestroyLinks(List<ILinkable> links)
		{
			// Only the player reference is cleared here.
			for(int i = 0; i < links.Count; i++)
				if (links[i] is Player)
				{
					m_pPlayer = null;
					Debug.Log("Player unlinked!");
				}

			base.OnDestroyLinks(links);
		}
		
		public static void PlaySound(string soundName)
		{
			AudioManager.PlayEffect(InfoManager.GetUIAudioInfo(soundName));
		}
		
		/// <summary>
		/// true only shows the HUD. false closes what belongs to the current state. For
		/// FullScreenMenu that is the map, the menu and LUCH, and for SidePanel the interaction
		/// panel is closed immediately before the HUD is hidden.
		/// </summary>
		public void SetHudVisibility(bool visible)
		{
			if(visible) 
			{
				if(m_pHUD != null) m_pHUD.Show();
				return;
			}
			
			switch(state)
			{
			case UIState.PopupWindow:
				UIPopupWindow.CloseAll(forceImmediate: false);
				break;
				
			case UIState.FullScreenMenu:
				m_pWorldMap.Close();
				CloseMainMenu();
				CloseLuch();
				break;
				
			case UIState.SidePanel:
				if (m_pInteractionPanel != null)
					m_pInteractionPanel.CloseImmediately();
				if (m_pHUD != null)
					m_pHUD.Hide();
				break;
				
			case UIState.InGame:
				if (m_pHUD != null)
					m_pHUD.Hide();
				break;
			}	
		}
		
		public void ShowHint(Entity e) {
			if(m_pHUD != null)
				m_pHUD.ShowHint(e);
		}

		/// <summary>
		/// Without an instance or a messenger, the message is silently dropped.
		/// </summary>
		public static void ShowMessage(string message, LogType msgType)
		{
			if (s_instance == null || s_instance.m_pMessenger == null) return;
			s_instance.m_pMessenger.ShowMessage(message, msgType);
		}
		
		public static void ShowMessage(string message)
		{
			ShowMessage(message, LogType.Log);
		}
		
		public void UpdateAllSlots()
		{
			// An active LUCH refreshes both of its panels. Otherwise only the side panel's slots
			// are refreshed, when that state is current.
			if(m_pLUCH.gameObject.activeSelf)
			{
				UILUCHPanel.leftPanel.UpdateSlotsInfo();
				UILUCHPanel.rightPanel.UpdateSlotsInfo();
				return;
			}

			if(m_pState == UIState.SidePanel)
			{
				m_pInteractionPanel.UpdateAllSlots();
				return;
			}
		}

		private void RegisterPlayer(Player p)
		{
			if (p == null) return;
			
			Tools.ConnectSignal(p, Chr.ON_DIE, this, OnPlayerDie);
			Tools.ConnectSignal(p, Player.ON_CHANGE_USE_TARGET, this, OnPlayerChangeUseTarget);
			Tools.ConnectSignal(p, Player.ON_USE_ITEM, this, OnPlayerUseItem);
			Tools.ConnectSignal(p, Player.ON_UPDATE, this, OnPlayerUpdate);
		}
		
		public void ShowMap()
		{
			// The map opens only when it is closed and SceneManager.StartWorldMap returns true.
			if (m_pWorldMap == null || m_pWorldMap.isOpened || !SceneManager.instance.StartWorldMap())
				return;
			
			m_pWorldMap.Open();
		}
		
		private void ReleaseMapEntry()
		{
			SceneManager.instance.ReleaseEntry(null);
		}
		
		private IEnumerator DragIconFadeIn()
		{
			const float fadeTime = 0.4f;
			
			// Real delta time is used because the game may be paused. Alpha is elapsed / 0.4:
			// after 0.1 s it is 0.25, and once elapsed reaches 0.4 the loop ends and alpha is set
			// to 1.
			float passedTime = CoreManager.realDeltaTime;
			while (passedTime < fadeTime)
			{
				m_pDragIcon.alpha = passedTime / fadeTime;
				yield return null;
				// If the icon is hidden mid-fade, the coroutine ends without setting full alpha.
				if (!m_pDragIcon.gameObject.activeSelf) yield break;
				passedTime += CoreManager.realDeltaTime;
			}

			m_pDragIcon.alpha = 1.0f;
		}

		/* Public properties */
#region Public properties
		// Access
		public override int type { get { return Types.MANAGER_UI; } }
		
		public static SceneUIManager instance { get { return s_instance; } }

		public static UIState state
		{
			get { return s_instance == null ? UIState.InGame : s_instance.m_pState; }
			set
			{
				// Ignored when there is no instance or the state is unchanged. PopupWindow is
				// refused while any fullscreen window is counted.
				if (s_instance == null || s_instance.m_pState == value) return;

				// Check state
				if (value == UIState.PopupWindow && s_instance.m_pFullscreenWinCount > 0) return;
				
				s_instance.m_pState = value;
				
				// Entering FullScreenMenu closes the interaction panel and every popup
				// immediately, hides the HUD, pauses the game and takes focus from the dialog
				// window.
				if(s_instance.m_pState == UIState.FullScreenMenu)
				{
					// Close all small windows
					if (UIInteractionPanel.isOpened)
						s_instance.m_pInteractionPanel.CloseImmediately();
					UIPopupWindow.CloseAll(forceImmediate: true);
					// Hide HUD
					if(s_instance.m_pHUD != null) s_instance.m_pHUD.Hide();
					// Pause the game if required
					if (!CoreManager.isPaused) CoreManager.Pause();
					// Release focus from dialog window if needed
					if (WindowDialog.isOpened) WindowDialog.instance.ReleaseFocus();
				} else
				{
					// Leaving FullScreenMenu hands focus back to an open dialog, which keeps the
					// pause. With no dialog open, the game is resumed. The HUD returns only for a
					// living player.
					if (CoreManager.isPaused)
					{
						if (WindowDialog.isOpened) WindowDialog.instance.ReturnFocus();
						else CoreManager.Resume();
					}

					if(s_instance.m_pHUD != null && Player.instance != null && !Player.instance.isDead)
						s_instance.m_pHUD.Show();
				}
			}
		}
		
		public int fullscreenWinCount
		{
			get { return m_pFullscreenWinCount; }
			private set
			{
				// Example: going from 1 to 0 with two popups open sets PopupWindow, and going from
				// 0 to 1 sets FullScreenMenu. A negative or unchanged value does nothing.
				if (value < 0 || m_pFullscreenWinCount == value) return;

				m_pFullscreenWinCount = value;

				if (m_pFullscreenWinCount == 0)
				{
					if (UIPopupWindow.openedPopupsCount > 0)
						state = UIState.PopupWindow;
					else
						state = UIState.InGame;
				}
				else
				{
					state = UIState.FullScreenMenu;
				}
			}
		}
	
		public static bool inGame
		{
			get { return s_instance == null ? false : s_instance.m_pState == UIState.InGame; }
		}
		
		public static bool isMouseOverWindow
		{
			get {
				// With no instance or with a joystick, any selected NGUI object counts as a
				// window. Otherwise the WindowDetector decides.
				return s_instance == null || Control.isJoystick
					? UICamera.selectedObject != null
					: s_instance.m_pWindowDetector != null && s_instance.m_pWindowDetector.isMouseOverWindow;
			}
		}
	
		public static bool isPlayerLinked
		{
			get { return s_instance != null && s_instance.m_pPlayer != null; }
		}

		public Player player
		{
			get { return m_pPlayer; }
		}

		public Vector2 screenCenterOffset
		{
			get { return new Vector2(UIInteractionPanel.usedScreenSpace, 0.0f); }
		}

		public ContextMenu contextMenu
		{
			get { return m_pContextMenu; }
		}

		public UIWidget poolRoot { get { return m_pPoolRoot; } }

		public WindowDialog winDialog
		{
			get { return m_pWinDialog; }
		}

		public static bool isInFullscreenMenu
		{
			// Returns false when the hint window is the only counted window: a count of 1 with the
			// hint open gives false despite the FullScreenMenu state.
			get { return s_instance == null ? false :
					s_instance.m_pState == UIState.FullScreenMenu &&
					!(s_instance.m_pFullscreenWinCount == 1 && s_instance.m_pHintWindow.isOpened);
			}
		}

		/// <summary>
		/// Both are read through the instance. useTargetEntity is null when the target is not an
		/// Entity.
		/// </summary>
		public static BaseEntity useTarget { get { return s_instance.m_pUseTarget; } }
		public static Entity useTargetEntity { get { return s_instance.m_pUseTarget as Entity; } }
		/// <summary>
		/// True only during the frame in which the handler accepted the last target.
		/// </summary>
		public bool useTargetSuccessThisFrame { get { return m_pLastUseTargetSuccessFrame == CoreManager.frame; } }
		
		public WindowHint hintWindow { get { return m_pHintWindow; } }
		public UIHUD hud { get { return m_pHUD; } }
		public UIHUDHint hudHint { get { return m_pHUD == null ? null : m_pHUD.hint; } }
#endregion Public properties
	}
}
