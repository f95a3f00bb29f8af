// Stands in for Steamworks.NET, the binding of Steam (a sign-in and licence service). Steam is not
// here: SteamAPI.Init refuses, always. Stats and achievements are kept in memory, and their results
// come back through Callback<T> when SteamAPI.RunCallbacks runs, as Steam would send them.
using System;
using System.Collections.Generic;
using System.Text;

namespace Steamworks
{
	public enum EResult { k_EResultOK = 1, k_EResultInvalidParam = 8 }

	public enum EOverlayToStoreFlag { k_EOverlayToStoreFlag_None = 0 }

	public struct AppId_t
	{
		public uint m_AppId;
		public AppId_t(uint value) { m_AppId = value; }
		public static explicit operator AppId_t(uint value) => new AppId_t(value);
	}

	public struct CGameID
	{
		public ulong m_GameID;
		public CGameID(AppId_t appId) { m_GameID = appId.m_AppId & 0xFFFFFFu; }
		public static explicit operator ulong(CGameID id) => id.m_GameID;
	}

	public struct UserStatsReceived_t { public ulong m_nGameID; public EResult m_eResult; }
	public struct UserStatsStored_t { public ulong m_nGameID; public EResult m_eResult; }
	public struct UserAchievementStored_t
	{
		public ulong m_nGameID;
		public string m_rgchAchievementName;
		public uint m_nCurProgress, m_nMaxProgress;
	}
	public struct GameOverlayActivated_t { public byte m_bActive; }

	public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

	public static class SteamAPI
	{
		internal static readonly Queue<Action> s_pending = new Queue<Action>();

		/// <summary>Steam is absent here, so it never signs the user in.</summary>
		public static bool Init() => false;

		/// <summary>No Steam client is here to relaunch the game; the app id is kept for SteamUtils.</summary>
		public static bool RestartAppIfNecessary(AppId_t appId) { SteamUtils.s_appId = appId; return false; }

		public static void RunCallbacks()
		{
			while (s_pending.Count > 0)
				s_pending.Dequeue()();
		}

		public static void Shutdown() => s_pending.Clear();
	}

	public static class Packsize { public static bool Test() => true; }
	public static class DllCheck { public static bool Test() => true; }

	public sealed class Callback<T>
	{
		public delegate void DispatchDelegate(T param);

		static readonly List<Callback<T>> s_registered = new List<Callback<T>>();
		DispatchDelegate m_func;

		public static Callback<T> Create(DispatchDelegate func)
		{
			var cb = new Callback<T> { m_func = func };
			s_registered.Add(cb);
			return cb;
		}

		/// <summary>Queues a result for every registered handler, delivered by SteamAPI.RunCallbacks.</summary>
		internal static void Post(T param) => SteamAPI.s_pending.Enqueue(() => {
			foreach (var cb in s_registered.ToArray())
				cb.m_func(param);
		});
	}

	public static class SteamUtils
	{
		internal static AppId_t s_appId;
		public static AppId_t GetAppID() => s_appId;
	}

	public static class SteamClient
	{
		/// <summary>No Steam client runs here, so no warning is ever sent to the hook.</summary>
		public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t function) { }
	}

	public static class SteamFriends
	{
		/// <summary>There is no overlay to open without Steam.</summary>
		public static void ActivateGameOverlayToStore(AppId_t nAppID, EOverlayToStoreFlag eFlag) { }
	}

	public static class SteamUserStats
	{
		static readonly Dictionary<string, int> s_intStats = new Dictionary<string, int>();
		static readonly Dictionary<string, float> s_floatStats = new Dictionary<string, float>();
		static readonly Dictionary<string, bool> s_achievements = new Dictionary<string, bool>();
		static readonly HashSet<string> s_unlocked = new HashSet<string>();

		static ulong GameID => (ulong)new CGameID(SteamUtils.GetAppID());

		public static bool RequestCurrentStats()
		{
			Callback<UserStatsReceived_t>.Post(new UserStatsReceived_t { m_nGameID = GameID, m_eResult = EResult.k_EResultOK });
			return true;
		}

		// No stats schema is held here: every name is a stat or an achievement, unset until set.
		public static bool GetStat(string pchName, out int pData) { s_intStats.TryGetValue(pchName, out pData); return true; }
		public static bool GetStat(string pchName, out float pData) { s_floatStats.TryGetValue(pchName, out pData); return true; }
		public static bool SetStat(string pchName, int nData) { s_intStats[pchName] = nData; return true; }
		public static bool SetStat(string pchName, float fData) { s_floatStats[pchName] = fData; return true; }

		public static bool GetAchievement(string pchName, out bool pbAchieved) { s_achievements.TryGetValue(pchName, out pbAchieved); return true; }

		public static bool SetAchievement(string pchName)
		{
			if (!s_achievements.TryGetValue(pchName, out bool had) || !had)
				s_unlocked.Add(pchName);
			s_achievements[pchName] = true;
			return true;
		}

		public static bool ClearAchievement(string pchName) { s_achievements[pchName] = false; s_unlocked.Remove(pchName); return true; }

		/// <summary>No achievement schema is held here, so there are no display texts.</summary>
		public static string GetAchievementDisplayAttribute(string pchName, string pchKey) => "";

		public static bool StoreStats()
		{
			Callback<UserStatsStored_t>.Post(new UserStatsStored_t { m_nGameID = GameID, m_eResult = EResult.k_EResultOK });
			foreach (var name in s_unlocked)
				Callback<UserAchievementStored_t>.Post(new UserAchievementStored_t { m_nGameID = GameID, m_rgchAchievementName = name });
			s_unlocked.Clear();
			return true;
		}

		public static bool ResetAllStats(bool bAchievementsToo)
		{
			s_intStats.Clear();
			s_floatStats.Clear();
			if (bAchievementsToo) { s_achievements.Clear(); s_unlocked.Clear(); }
			return true;
		}
	}
}
