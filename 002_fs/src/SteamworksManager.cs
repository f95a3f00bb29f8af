/*
 * Starts the Steam API once per process and exposes it through a lazily created singleton that
 * survives scene loads. Awake checks the native binaries, relaunches through Steam when asked to,
 * initializes the API and attaches the stats-and-achievements component to the same object. Update
 * pumps Steam callbacks every frame so that this component's callbacks can fire. Initialized and
 * statsValid gate the other Steam work: if initialization fails the app quits, and most members
 * then skip their Steam calls. OnDestroy shuts the API down only for the live instance.
 */
using UnityEngine;
using System;
using System.Text;
using Steamworks;
using System.Diagnostics;

namespace fs
{
	public sealed class SteamworksManager : Manager
	{
		// Replace with the game's Steam app id
		private const uint STEAM_APP_ID = 0u;

		private static SteamworksManager s_instance;
		private static SteamStatsAndAchievements s_stats;

		bool m_pInitialized;

		// Used for Auth
		SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

		public SteamworksManager() { }

		public override int type
		{
			get { return Types.MANAGER_STEAMWORKS; }
		}

		/// <summary>
		/// When no manager exists yet, reading this property creates a GameObject carrying the
		/// component. That component's Awake registers it and runs initialization, so callers such
		/// as Initialized never see null.
		/// </summary>
		public static SteamworksManager instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new GameObject("SteamworksManager").AddComponent<SteamworksManager>();
				}

				return s_instance;
			}
		}

		public static bool Initialized
		{
			get { return instance.m_pInitialized; }
		}

		public static bool statsValid
		{
			// This is true only after initialization succeeded, the stats component exists, and
			// that component has received the user's stats from Steam.
			get { return Initialized && s_stats != null && s_stats.isValid; }
		}

		public static SteamStatsAndAchievements stats
		{
			get { return s_stats; }
		}

		protected override void Awake()
		{
			// A second manager destroys only its own component, which leaves the first instance as
			// the sole owner of the Steam session.
			if (s_instance != null)
			{
				Destroy(this);
				return;
			}
			s_instance = this;

			base.Awake();

			Log.Info("Steamworks manager create: '" + m_uid + "'");

			DontDestroyOnLoad(gameObject);

			if (!Packsize.Test())
			{
				UnityEngine.Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
			}

			if (!DllCheck.Test())
			{
				UnityEngine.Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
			}

			try
			{
				// A true result means Steam must relaunch the game, so this process opens the
				// Steam link and exits instead of continuing.
				if (SteamAPI.RestartAppIfNecessary(new AppId_t(STEAM_APP_ID)))
				{
					RunThroughSteam();
					Application.Quit();
					return;
				}
			}
			catch (DllNotFoundException e)
			{
				UnityEngine.Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);
				Application.Quit();
				return;
			}

			// Initialize the Steamworks API
			m_pInitialized = SteamAPI.Init();
			if (!m_pInitialized)
			{
				UnityEngine.Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);
				RunThroughSteam();
				Application.Quit();
			}
			else {
				// An existing stats component on this object is reused; otherwise one is added,
				// and it persists with the manager.
				s_stats = GetComponent<SteamStatsAndAchievements>();
				if (s_stats == null) {
					s_stats = gameObject.AddComponent<SteamStatsAndAchievements>();
				}
			}
		}

		private void Update()
		{
			// Steam callbacks, including the stats-received and stats-stored results, are
			// dispatched only from RunCallbacks, so skipping this call would leave the stats
			// component never valid.
			if (!m_pInitialized)
				return;

			// Run Steam client callbacks
			SteamAPI.RunCallbacks();
		}

		private void OnEnable()
		{
			if (s_instance == null)
			{
				s_instance = this;
			}
			if (!m_pInitialized)
				return;

			// The null check registers the warning hook once, even when the object is enabled
			// repeatedly.
			if (m_SteamAPIWarningMessageHook == null)
			{
				// Set up our callback to receive warning messages from Steam.
				// You must launch with "-debug_steamapi" in the launch args to receive warnings.
				m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
				SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
            }
		}

		protected override void OnDestroy()
		{
			// Only the registered instance clears the slot and shuts Steam down, so destroying a
			// duplicate leaves the live session running.
			if (s_instance != this)
				return;

			s_instance = null;

			if (!m_pInitialized)
				return;

			SteamAPI.Shutdown();
		}

		/// <summary>
		/// Opens the game's Steam link. Without a Steam client nothing opens it and the start fails;
		/// the callers quit all the same.
		/// </summary>
		private static void RunThroughSteam()
		{
			try
			{
				Process.Start(new ProcessStartInfo("steam://rungameid/" + STEAM_APP_ID) { UseShellExecute = true });
			}
			catch (System.ComponentModel.Win32Exception)
			{
			}
		}

		//-----------------------------------------------------------------------------
		// Purpose: Debug text hook.
		//-----------------------------------------------------------------------------
		private static void SteamAPIDebugTextHook(int nSeverity, System.Text.StringBuilder pchDebugText)
		{
			UnityEngine.Debug.LogWarning(pchDebugText);
		}

		#region Callbacks
		private void OnGameOverlayActivated(GameOverlayActivated_t pCallback) {
			if (pCallback.m_bActive != 0)
			{
				UnityEngine.Debug.Log("Steam Overlay has been activated");
				if (SceneUIManager.instance != null)
				{
					SceneUIManager.instance.ShowMainMenu();
				}
			}
			else
			{
				UnityEngine.Debug.Log("Steam Overlay has been closed");
				if (SceneUIManager.instance != null)
				{
					SceneUIManager.instance.CloseMainMenu();
				}
			}
		}
		#endregion

		#region External use
		public bool GetAchievementStatus(string achievement) {
			if (!m_pInitialized)
				return false;

			bool reached;
			// A failed lookup is reported the same as an achievement that is not reached.
			if (SteamUserStats.GetAchievement(achievement, out reached)) {
				return reached;
			}
			return false;
		}
		
		public bool SetAchievementStatus(string achievement, bool status) {
			if (!m_pInitialized)
				return false;

			bool ret;
			if (status) {
				ret = SteamUserStats.SetAchievement(achievement);
			}
			else {
				ret = SteamUserStats.ClearAchievement(achievement);
			}
			// StoreStats is requested only after a successful set or clear, which pushes the
			// change to Steam right away instead of waiting for the stats component's next store.
			if (ret) {
				SteamUserStats.StoreStats();
			}
			return ret;
		}
		#endregion
	}
}
