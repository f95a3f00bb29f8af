/*
 * Manages the UI centrally. It keeps one static instance, owns a looping music source, the fade
 * effect and the loading screen, and converts between screen pixels and a 1200-pixel-high virtual
 * UI space. Each frame it raises ResolutionChanged when the screen size differs from the last one
 * seen. It also swaps the hardware cursor to the UI texture when no scene UI manager exists, a
 * fullscreen menu is open or the mouse is over a window. Through links it collects Translatable
 * objects and UILocalManagers, and OnApplySettings fans settings out to both: volume for audio,
 * UpdateLang for a language change, and every settings change to each local manager.
 */
using System.Collections.Generic;
using UnityEngine;

namespace fs
{
	[AddComponentMenu("Northwind Games/UI/Manager")]
	public class UIManager : Manager 
	{
		public event EventDelegate.Callback ResolutionChanged;
		
		[SerializeField] private FadeEffect m_pFadeEffect;				// Fade Effect.
		[SerializeField] private UILoadingScreen m_pLoadingScreen;
		[SerializeField] private WindowGameOver m_pGameOverWin;
		[SerializeField] private UIObjectManager m_pUIObjManager;
		[SerializeField] private Texture2D m_pCursorUI;
		[SerializeField] private UICamera m_pUICamera;
		[SerializeField] private Vector2 m_pCursorUIHotspot = Vector2.zero;
		[SerializeField] private GamepadHint m_pGamepadHint;

		private static UIManager s_instance;

		/// <summary>
		/// Only width and height are used, compared against Screen each frame in Update.
		/// </summary>
		private Resolution m_pLastResolution;
		/// <summary>
		/// Remembers which cursor is set, so Cursor.SetCursor runs only when the choice changes,
		/// not every frame.
		/// </summary>
		private bool m_pIsUICursor;

		/// <summary>
		/// A set, so a manager linked twice is kept and notified once. ManageUILocalManager and
		/// UnmanageUILocalManager return whether the set changed.
		/// </summary>
		private HashSet<UILocalManager> m_pLocalManagers = new HashSet<UILocalManager>();
		/// <summary>
		/// Filled by OnCreateLink and trimmed by OnDestroyLinks. OnApplySettings null-checks each
		/// entry before calling it.
		/// </summary>
		private List<Translatable> m_pTranslatable = new List<Translatable>();

		//-------------------------------------------------------------------------
		protected override void Awake() 
		{
			// base.Awake runs even for a duplicate, which then destroys its whole GameObject and
			// skips the setup below.
			base.Awake();

			if (s_instance != null)
			{
				GameObject.Destroy(gameObject);
				return;
			}
			else
			{
				s_instance = this;
			}

			// The music source starts muted and idle. Prepare unmutes it and plays it after one
			// second, and Reset mutes it again. Later code reaches it through
			// GetComponent<AudioSource>.
			AudioSource source = this.gameObject.AddComponent<AudioSource>();
			source.clip = Resources.Load("audio/music/frozen_state_theme_final", typeof(AudioClip)) as AudioClip;
			source.playOnAwake = false;
			source.loop = true;
			source.mute = true;

			if (m_pFadeEffect == null)
			{
				Log.Error("Fade effect is not set in inspector!\n" + Tools.GetFullName(transform));
			}
			else if (!m_pFadeEffect.gameObject.activeSelf)
			{
				// Both overlays are activated here. If they later link in through OnCreateLink,
				// they replace these references and are deactivated.
				NGUITools.SetActive(m_pFadeEffect.gameObject, true);
			}

			if (m_pLoadingScreen == null)
			{
				Log.Error("Loading screen is not set in inspector!\n" + Tools.GetFullName(transform));
			}
			else if (!m_pLoadingScreen.gameObject.activeSelf)
			{
				NGUITools.SetActive(m_pLoadingScreen.gameObject, true);
			}

			if (m_pUICamera == null)
			{
				// Falls back to the first UICamera among the children. The uiCamera getter repeats
				// this lookup while the field is still null.
				m_pUICamera = transform.GetComponentInChildren<UICamera>();
			}

			// Seeding with the current size means Update raises no ResolutionChanged on its first
			// frame.
			m_pLastResolution = new Resolution();
			m_pLastResolution.width = Screen.width;
			m_pLastResolution.height = Screen.height;

			// Создание связей с другими менеджерами:
			this.CreateLink(VideoManager.instance);
			this.CreateLink(AudioManager.instance);
		}

		//-------------------------------------------------------------------------
		void Update() 
		{
			if (m_pLastResolution.height != Screen.height || m_pLastResolution.width != Screen.width)
			{
				m_pLastResolution.width = Screen.width;
				m_pLastResolution.height = Screen.height;
				OnChangeResolution();
			}

			// Without a scene UI manager, the UI cursor is used. Switching back to the system
			// cursor happens only while a scene UI manager exists.
			if (SceneUIManager.instance == null || SceneUIManager.isInFullscreenMenu || SceneUIManager.isMouseOverWindow)
			{
				if (!m_pIsUICursor)
				{
					m_pIsUICursor = true;
					Cursor.SetCursor(m_pCursorUI, m_pCursorUIHotspot, CursorMode.Auto);
				}
			}
			else
			{
				if (m_pIsUICursor)
				{
					m_pIsUICursor = false;
					Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
				}
			}

		}

		//-------------------------------------------------------------------------
		public override void OnCreateLink(ILinkable another)
		{
			// Link types are tested in order and the first match returns. An object that is both
			// Translatable and UILocalManager is therefore registered only as Translatable.
			Translatable trans = another as Translatable;
			if (trans != null)
			{
				m_pTranslatable.Add(trans);
				return;
			}

			UILocalManager mgr = another as UILocalManager;
			if (mgr != null)
			{
				ManageUILocalManager(mgr);
				return;
			}

			if (another is UILoadingScreen)
			{
				m_pLoadingScreen = another as UILoadingScreen;
				NGUITools.SetActive(m_pLoadingScreen.gameObject, false);
			}
			else if (another is FadeEffect)
			{
				m_pFadeEffect = another as FadeEffect;
				NGUITools.SetActive(m_pFadeEffect.gameObject, false);
			}
		}

		//-------------------------------------------------------------------------
		public override void OnDestroyLinks(List<ILinkable> links)
		{
			// Removal checks both types independently, so an object is taken out of every
			// collection it may be in.
			for (int i = 0; i < links.Count; i++)
			{
				UILocalManager mgr = links[i] as UILocalManager;
				if (mgr != null)
				{
					UnmanageUILocalManager(mgr);
				}

				// Если разрушается переводимый объект,
				// удаляем его из списка переводимых:
				Translatable trans = links[i] as Translatable;
				if (trans != null)
				{
					m_pTranslatable.Remove(trans);
				}
			}
		}

		//-------------------------------------------------------------------------
		// Вызывается в момент применения настроек в игре.
		public override bool OnApplySettings(SettingsType settingsType, Value settings)
		{
			// Music volume:
			if (settingsType == SettingsType.Audio)
			{
				// Reads the music volume from fs.Audio, not from the passed settings value.
				GetComponent<AudioSource>().volume = fs.Audio.musicVolume;
			}

			// Смена языка:
			else if (settingsType == SettingsType.Game && settings.ToDictionary().ContainsKey("language"))
			{
				// A language change is detected by a "language" key being present in the game
				// settings, whatever its value.
				for (int i = 0; i < m_pTranslatable.Count; i++)
				{
					if (m_pTranslatable[i] != null)
						m_pTranslatable[i].UpdateLang();
				}
			}

			// Сообщение об изменении настроек другим элементам UI:
			foreach (UILocalManager elem in m_pLocalManagers)
			{
				// Every local manager is notified for any settings type, after the music and
				// language handling.
				elem.OnApplySettings(settingsType, settings);
			}

			// Always reports success.
			return true;
		}

		//-------------------------------------------------------------------------
		public bool ManageUILocalManager(UILocalManager m)
		{
			return m_pLocalManagers.Add(m);
		}

		//-------------------------------------------------------------------------
		public bool UnmanageUILocalManager(UILocalManager m)
		{
			return m_pLocalManagers.Remove(m);
		}

		//-------------------------------------------------------------------------
		public static float UnitsToPixels(float unit)
		{
			// Units are fractions of screen height, rounded to whole pixels, e.g. 0.5 on a
			// 1080-pixel screen gives 540.
			return Mathf.RoundToInt(unit * height);
		}

		//-------------------------------------------------------------------------
		public static float VirtualToRealPixels(float virtPxs)
		{
			// Rounds half up after scaling from the 1200-high layout, e.g. 100 virtual pixels at
			// 1080 high give 90 + 0.5 = 90.5, floored to 90.
			return Mathf.FloorToInt(virtPxs * yScale + 0.5f);
		}

		//-------------------------------------------------------------------------
		public static string GetAbsoluteName(string path)
		{
			return "_Game/Resources/" + path;
		}

		//-------------------------------------------------------------------------
		// Активирует затемнение с заранее определенным значением прозрачности.
		public bool ActivateFade(bool targetState, float time)
		{
			if (m_pFadeEffect == null)
				return false;

			// Чтобы не возникло ошибки с 2мя одновременными корутинами:
			m_pFadeEffect.ClearText();
			return m_pFadeEffect.ActivateFade(targetState, time);
		}

		//-------------------------------------------------------------------------
		// Активирует затемнение с текстом:
		public bool ActivateFade(bool targetState, float time, List<string> text)
		{
			if (m_pFadeEffect == null)
				return false;

			// Text is shown before the fade starts. The overload without text clears any shown
			// text instead.
			m_pFadeEffect.ShowText(text);
			return m_pFadeEffect.ActivateFade(targetState, time);
		}

		//-------------------------------------------------------------------------
		// Активирует затемнение с текстом:
		public bool ActivateFade(bool targetState, float time, string text)
		{
			// Wraps the single line in a list and reuses the list overload.
			List<string> mes = new List<string>();
			mes.Add(text);
			return ActivateFade(targetState, time, mes);
		}

		//-------------------------------------------------------------------------
		// Активирует экран Loading.
		public bool ActivateLoadingScreen(bool targetState)
		{
			if (m_pLoadingScreen != null)
			{
				return m_pLoadingScreen.ActivateLoading(targetState);
			}

			// Returns false when no loading screen is set.
			return false;
		}

		//-------------------------------------------------------------------------
		private void OnChangeResolution()
		{
			if (ResolutionChanged != null)
			{
				ResolutionChanged();
			}
		}

		//-------------------------------------------------------------------------
		public override void Prepare()
		{
			base.Prepare();
			// The music starts one second after preparation and loops until Reset mutes it.
			GetComponent<AudioSource>().mute = false;
			GetComponent<AudioSource>().PlayDelayed(1.0f);
		}

		//-------------------------------------------------------------------------
		public override void Reset()
		{
			base.Reset();
			GetComponent<AudioSource>().mute = true;
		}
		
		//-------------------------------------------------------------------------
		public static UIManager instance { get { return s_instance; } }
		public override int type { get { return Types.MANAGER_UI; } }

		// Returns screen width in pixels.
		public static float width { get { return Screen.width;  } }
		// Returns screen height in pixels.
		public static float height { get { return Screen.height; } }
		// Returns the current resolution of the screen.
		public static Resolution resolution { get { return Screen.currentResolution; } }
		public static float xScale { get { return Screen.width / 1920.0f; } }
		/// <summary>
		/// The virtual layout is 1920×1200, and yScale is the factor the NGUI conversions apply to
		/// both axes. For example, on a 1920×1080 screen yScale is 0.9 and nguiWidth is
		/// floor(2133.3 + 0.5) = 2133.
		/// </summary>
		public static float yScale { get { return Screen.height / 1200.0f; } }
		// Returns a pixel size screen width of the scene UI that can be rendered on the whole screen.
		public static int nguiWidth {  get { return Mathf.FloorToInt(Screen.width / yScale + 0.5f); } }
		// Returns a pixel size screen height of the scene UI that can be rendered on the whole screen.
		public static int nguiHeight {  get { return 1200; } }

		// Затемнение экрана:
		public FadeEffect fadeEffect { get { return m_pFadeEffect; } }

		public UICamera uiCamera
		{
			get
			{
				if (m_pUICamera == null)
				{
					m_pUICamera = transform.GetComponentInChildren<UICamera>();
				}
				return m_pUICamera;
			}
		}
		/// <summary>
		/// Reads through the static instance, so calling this before the first Awake sets it throws
		/// a NullReferenceException.
		/// </summary>
		public static WindowGameOver gameOverWindow { get { return s_instance.m_pGameOverWin; } }

		static int s_lastNavFrame = -1;
		/// <summary>
		/// Starts at −1 until a caller stores a frame number.
		/// </summary>
		public static int lastNavFrame
		{
			get { return s_lastNavFrame; }
			set
			{
				if (s_lastNavFrame != value)
				{
					s_lastNavFrame = value;
				}
			}
		}

		/// <summary>
		/// Like gameOverWindow, this needs the static instance to be set.
		/// </summary>
		public static GamepadHint gamepadHint { get { return s_instance.m_pGamepadHint; } }
	}
}
