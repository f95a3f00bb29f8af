/*
 * Drives the main menu both at game start and over a running world scene. Awake registers the
 * static instance, checks inspector references and wires Resume to close the scene menu. OnEnable
 * sets up buttons and layout depending on whether a World scene is loaded. Update turns controller
 * cancel and confirm input into clicks on the first active button of each list. A new game needs a
 * select method to run first to set the player id; StartNewGame then runs NewGame, which recreates
 * the default profile and hands it to UIHandler.StartGame. LoadGame resumes from the existing
 * default profile.
 */
using UnityEngine;
using fs;
using System.Collections;

namespace alrato
{
	public class MainMenuManager : Manager
	{
		[SerializeField] 
		private UIButton 		m_pBtnContinue;
		
		[SerializeField] 
		private UIButton 		m_pBtnResume;
		
		[SerializeField] 
		private UIButton 		m_pBtnDifficulty;
		
		[SerializeField] 
		private WindowMenuPopup	m_pConfirmPrefab;
		

		[SerializeField]
		private UIButton[] 		m_pOnCancelButtons = new UIButton[0];
		[SerializeField]					
		private UIButton[] 		m_pOnConfirmButtons = new UIButton[0];
		
		[SerializeField]
		private GUIMultipleAffects m_pConfigForMain;
		
		[SerializeField]
		private GUIMultipleAffects m_pConfigForLUCH;
		
		[SerializeField]
		private UILabel       m_pLblVersion;
			
		[SerializeField]
		private UIRebinding m_pRebindingOverlay = null;
		
		private static MainMenuManager s_instance;
		
		/// <summary>
		/// 0 means nothing is selected. The select methods store fixed nonzero ids, and NewGame
		/// refuses to run while the id is still 0.
		/// </summary>
		private int m_pSelectedPlayer; //запоминаем кого игрок выбрал, чтобы запустить новую игру за него.
		
		private static bool s_firstAppearance = true;
		protected override void Awake()
		{
			base.Awake();
			// The last instance to run Awake wins. OnDestroy clears the static only if it still
			// points to this object.
			s_instance = this;
			
			if (m_pConfigForMain == null)
			{
				Log.Error("\"ConfigForMain\" GUIMultipleAffects component is not set in inspector.\n" + Tools.GetFullName(transform));
			}
			
			if( m_pBtnContinue == null)
			{
				Log.Error("\"Continue\" button is not set in inspector.\n" + Tools.GetFullName(transform));
			}
			
			if (m_pBtnResume == null)
			{
				Log.Error("\"Resume\" button is not set in inspector.\n" + Tools.GetFullName(transform));
			}
			else if (SceneUIManager.instance != null)
			{
				// Resume is wired only if SceneUIManager exists when Awake runs. The subscription
				// is made once and is not repeated later.
				m_pBtnResume.onClick.Add(new EventDelegate(SceneUIManager.instance.CloseMainMenu));
			}
			
			if (m_pBtnDifficulty == null)
			{
				Log.Error("\"Difficulty\" button is not set in inspector.\n" + Tools.GetFullName(transform));
			}
			
			if (m_pLblVersion == null)
			{
				Log.Error("\"Version\" label is not set in inspector.\n" + Tools.GetFullName(transform));
			}
			
			Tools.CreateLink(InputManager.instance, this);
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			if (s_instance == this)
				s_instance = null;
		}		
		
		void OnEnable()
		{
			if (Control.isJoystick)
			{
				VirtualCursor.Show();
				UIManager.gamepadHint.Show(Tr.T("control.hint_menu"));
			}
	

			if (m_pLblVersion != null)
				m_pLblVersion.text = "v" + Version.GetTextVersion() + "\nSample Games. 2016";
			
			// A World scene means the menu is opened over a running game: the LUCH layout is
			// applied and difficulty is locked. Otherwise the main layout is applied, and Continue
			// is enabled only when a saved default profile exists.
			bool onMainLocation = Tools.GetSceneType() == SceneType.World;

			if (onMainLocation)
			{
				if (m_pConfigForLUCH != null)
				{
					m_pConfigForLUCH.AffectThings();
				}
				if (m_pBtnDifficulty != null)
				{
					m_pBtnDifficulty.isEnabled = false;
				}
			}
			else
			{
				if (m_pConfigForMain != null)
				{
					m_pConfigForMain.AffectThings();
				}
			
				if (m_pBtnContinue != null)
				{
					m_pBtnContinue.isEnabled = PlayerProfile.Exists(PlayerProfile.C_DEFAULT_PROFILE_ID);		
				}
			}
		}
		
		void OnDisable()
		{
			if (Control.isJoystick)
			{
				VirtualCursor.Hide();
				UIManager.gamepadHint.HideImmediately();
			}
		}
		
		void Update()
		{
			// Input is ignored while the rebinding overlay or any popup is open, so presses meant
			// for them do not click menu buttons.
			if (m_pRebindingOverlay == null || !m_pRebindingOverlay.isOpened)
			{
				if (UIPopupWindow.openedPopupsCount == 0)
				{
					// With a joystick the cancel action reads uiLuch; otherwise it reads
					// uiOpenMenu.
					if (Control.isJoystick ? Control.uiLuch : Control.uiOpenMenu)
					{
						PressUIButton(ref m_pOnCancelButtons);
					}
					if (Control.uiConfirm)
					{
						PressUIButton(ref m_pOnConfirmButtons);
					}
				}
				
			}
			
			
		}
		
		/// <summary>
		/// The arrays are in priority order. Only the first button that is active in the hierarchy
		/// gets a simulated OnClick, so one press clicks at most one button.
		/// </summary>
		private void PressUIButton(ref UIButton[] buttons)
		{
			for(int i = 0; i < buttons.Length; i++)
			{
				if (buttons[i].gameObject.activeInHierarchy)
				{
					UICamera.Notify(buttons[i].gameObject, "OnClick", null);
					break;
				}
			}
		}
		
		public void StartNewGame()
		{
		
			// The coroutine is started by its name. Renaming NewGame without changing this string
			// stops new games from starting.
			StartCoroutine("NewGame");

		}
	
		public void LoadGame()
		{
			if (!PlayerProfile.Exists(PlayerProfile.C_DEFAULT_PROFILE_ID))
			{
				Log.Error("Default player profile don't exists, loading should not be called, \"Continue\" button must be disabled!");
				return;
			}

			// new_game false tells StartGame to continue the loaded profile instead of starting
			// fresh.
			PlayerProfile profile = PlayerProfile.Load(PlayerProfile.C_DEFAULT_PROFILE_ID, Value.invalid);
			ValueDictionary startGameData = new ValueDictionary();
			startGameData["new_game"] = false;
			startGameData["profile"] = new Value(profile);
			
			UIHandler.instance.StartGame(startGameData);
		}

		public void OpenMenu()
		{
			if (!gameObject.activeSelf)
			{
				NGUITools.SetActive(gameObject, true);
			}
		}
		
		public void CloseMenu()
		{
			if (gameObject.activeSelf)
			{
				NGUITools.SetActive(gameObject, false);
			}
		}
		
		public void QuitGame()
		{
			Application.Quit();
		}
		
		/// <summary>
		/// Only Control settings that carry an active or gamepad_hint key are handled. On a
		/// joystick while enabled, the cursor is shown and reset only when active is present, and
		/// the hint is shown in either case. Without a joystick the cursor is hidden whether or not
		/// the menu is enabled. The method always returns true.
		/// </summary>
		public override bool OnApplySettings(SettingsType settingsType, Value settings)
		{
			bool onMainLocation = Tools.GetSceneType() == SceneType.World;

			if (settingsType == SettingsType.Control)
			{
				if (settings.Contains("active") || settings.Contains("gamepad_hint"))
				{
					if (Control.isJoystick)
					{
						if (enabled)
						{
							if (settings.Contains("active"))
							{
								VirtualCursor.Show();
								VirtualCursor.ResetPos();
							}
							UIManager.gamepadHint.Show(Tr.T("control.hint_menu"));
						}
					}
					else
					{
						VirtualCursor.Hide();
					}
				}
			}
			
			return true;
		}
		
		
		// Обработка нажатия на кнопки в главном меню. Начало новой игры.
		private IEnumerator NewGame()
		{
			if (m_pSelectedPlayer == 0)
			{
				Debug.LogError("Can't satrt new game: player is not selected!");
				yield break;
			}
			
			UIManager.instance.ActivateLoadingScreen(true);
			// Yielding one frame lets the loading screen appear before the blocking profile work
			// begins.
			yield return null;
			
			//if profile exists, delete it;
			if (PlayerProfile.Exists(PlayerProfile.C_DEFAULT_PROFILE_ID))
			{
				PlayerProfile.Remove(PlayerProfile.C_DEFAULT_PROFILE_ID);
			}

			// The new profile gets game data holding the selected player id and empty world and
			// game dictionaries. It is saved only after that data is created.
			PlayerProfile profile = PlayerProfile.Create(Value.invalid, PlayerProfile.C_DEFAULT_PROFILE_ID);
			
			ValueDictionary gameDataParams = new ValueDictionary();
			gameDataParams["player"] = new Value(new ValueDictionary());
			
			// Runs after the old profile was removed and a new one created; a missing selection
			// is already stopped at the start, before any profile work.
			if (m_pSelectedPlayer != 0)
			{
				gameDataParams["player"].ToDictionary()["id"] = m_pSelectedPlayer;
			}
			else
			{
				Debug.LogError("Can't satrt new game: player is not selected!");
				yield break;
			}
			
			gameDataParams["world"] = new Value(new ValueDictionary());
			gameDataParams["game"] = new Value(new ValueDictionary());
			
			profile.CreateGameData(gameDataParams.ToValue());
				
			profile.Save(new Value(new ValueDictionary()));		
			
			ValueDictionary startGameData = new ValueDictionary();
			startGameData["new_game"] = true;
			startGameData["profile"] = new Value(profile);
			
			// new_game true tells StartGame to start from the fresh profile instead of continuing
			// a loaded one.
			UIHandler.instance.StartGame(startGameData);	

		}
		public void SelectPlayerMaria()
		{
			m_pSelectedPlayer = 102000;
		}
		public void SelectPlayerStas()
		{
			m_pSelectedPlayer = 103000;
		}
		public void SelectPlayerIngvar()
		{
			m_pSelectedPlayer = 101000;
		}
		public void ShowLeaveGameConfirm()
		{
			if (m_pConfirmPrefab == null)
				return;
			m_pConfirmPrefab.text = Tr.T("ui.message.want_leave_game");
			// The popup reports the answer through BoolClose to LeaveGame, which leaves the game
			// only on yes.
			m_pConfirmPrefab.BoolClose += LeaveGame;
			m_pConfirmPrefab.Open();
		}
		private void LeaveGame(WindowMenuPopup source, bool yes)
		{
			if (yes)
				SceneUIHandler.instance.LeaveGame();
		}
		
		public override int type
		{
			get { return Types.MANAGER_MENU; }
		}
		
		public static MainMenuManager instance { get {return s_instance;} }
	}
}
