using System.Collections.Generic;
using UnityEngine;

using Steamworks;

namespace fs {

/// <summary>
/// Reads and writes this game's Steam stats and achievements. Every counter and unlock method does
/// nothing until the stats callback has succeeded, so nothing recorded earlier overwrites the
/// values stored on Steam.
/// </summary>
public class SteamStatsAndAchievements : MonoBehaviour
{
	// Our GameID
	private CGameID m_GameID;

	// Did we get the stats from Steam?
	private bool m_bRequestedStats;
	/// <summary>
	/// Set only by OnUserStatsReceived with k_EResultOK. It gates every Add/Update method and the
	/// per-frame store.
	/// </summary>
	private bool m_bStatsValid;

	// Should we store stats this frame?
	private bool m_bStoreStats;

	// Player stats
	private int m_pMaxSurvivedDays;
	private int m_pGargantuasKilled;
	private int m_pCampfiresCrafted;
	private int m_pKilledAnimalTypes;
	private int m_pBulletsCrafted;
	private int m_pKilledHybridTypes;
	private int m_pFishesCatched;
	private int m_pDeathsCount;
	/// <summary>
	/// 0 or 1. It is set only by a death on Easy and cleared on a new game, and DOESNT_COUNT needs
	/// it to be 0.
	/// </summary>
	private int m_pWasDeadLastGame;
	private int m_pAntrazidolConsumed;
	private int m_pLocksPicked;
	/// <summary>
	/// Measured in WeatherManager.gameTime units, which UpdateSurvivedDays floors into days.
	/// </summary>
	private float m_pLastSleepTime;
	/// <summary>
	/// Bit set indexed by AITypeOffset: bit 0 NPC (0b0001), bit 1 hybrid (0b0010), bit 2 animal
	/// (0b0100). The game-end checks test these exact masks.
	/// </summary>
	private int m_pKilledEnemiesTypes;

	// An array to define all of the relationships between stats and achievements
	private Achievement_t[] m_Achievements = new Achievement_t[] {
		new Achievement_t(Achievement.ALPHA_USER, "Alpha User", ""),
		new Achievement_t(Achievement.SURVIVE_10_DAYS, "Just the Beginning", ""),
		new Achievement_t(Achievement.SURVIVE_30_DAYS, "You're making progress", ""),
		new Achievement_t(Achievement.SURVIVE_90_DAYS, "Snowman", ""),
		new Achievement_t(Achievement.SURVIVE_140_DAYS, "Unstoppable", ""),
		new Achievement_t(Achievement.MONSTER_SLAYER, "Monster slayer", ""),
		new Achievement_t(Achievement.KUNGFU_MASTER, "Kung-fu Master", ""),
		new Achievement_t(Achievement.OUTDOORSMAN, "Outdoorsman", ""),
		new Achievement_t(Achievement.HUNTER, "Hunter", ""),
		new Achievement_t(Achievement.BULLET_MAKER, "Bullet Maker", ""),
		new Achievement_t(Achievement.ADVENTURER, "Adventurer", ""),
		new Achievement_t(Achievement.CAR, "My First Car", ""),
		new Achievement_t(Achievement.COLLECTOR, "Collector", ""),
		new Achievement_t(Achievement.BUILDER, "Builder", ""),
		new Achievement_t(Achievement.ARCHITECT, "Architect", ""),
		new Achievement_t(Achievement.EASY_WALK, "Easy Walk", ""),
		new Achievement_t(Achievement.THROUGH_HELL, "Through Hell", ""),
		new Achievement_t(Achievement.FISHERMAN, "Fisherman", ""),
		new Achievement_t(Achievement.BEAST_NUMBER, "Number of the Beast", ""),
		new Achievement_t(Achievement.DOESNT_COUNT, "Doesn't Count", ""),
		new Achievement_t(Achievement.ON_DRUGS, "On Drugs", ""),
		new Achievement_t(Achievement.BURGLAR, "Burglar", ""),
		new Achievement_t(Achievement.ANIMAL_FRIEND, "Animal Friend", ""),
		new Achievement_t(Achievement.HUMANIST, "Humanist", ""),
		new Achievement_t(Achievement.PACIFIST, "Pacifist", ""),
		new Achievement_t(Achievement.SOLDIER, "Soldier", ""),
		new Achievement_t(Achievement.PUNK, "Punk", ""),
		new Achievement_t(Achievement.SCIENTIST, "Scientist", ""),
		new Achievement_t(Achievement.INSOMNIAC, "Insomniac", ""),
	};

	// Our callbacks
	protected Callback<UserStatsReceived_t> m_UserStatsReceived;
	protected Callback<UserStatsStored_t> m_UserStatsStored;
	protected Callback<UserAchievementStored_t> m_UserAchievementStored;

	//-----------------------------------------------------------------------------
	// Purpose: Activates and inits SteamStatsAndAchievements objects
	//-----------------------------------------------------------------------------
	private void OnEnable() {
		if (!SteamworksManager.Initialized) {
			return;
		}

		// Cache the GameID for use in the Callbacks
		m_GameID = new CGameID(SteamUtils.GetAppID());

		// These handlers fire only while SteamworksManager.Update keeps calling
		// SteamAPI.RunCallbacks.
		m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
		m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
		m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);

		// These need to be reset to get the stats upon an Assembly reload in the Editor.
		m_bRequestedStats = false;
		m_bStatsValid = false;
	}

	//-----------------------------------------------------------------------------
	// Purpose: Unity Update
	//-----------------------------------------------------------------------------
	private void Update() {
		if (!SteamworksManager.Initialized) {
			return;
		}

		// RequestCurrentStats is retried every frame until it returns true. After that, only the
		// callback sets m_bStatsValid.
		if (!m_bRequestedStats) {
			// Request user stats
			m_bRequestedStats = SteamUserStats.RequestCurrentStats();
		}

		if (!m_bStatsValid) {
			return;
		}

		// INSOMNIAC unlocks once 5.0 gameTime units pass with no rest. Example: last rest at 12.0,
		// unlocked at 17.0 or later.
		if (!m_Achievements[(int)Achievement.INSOMNIAC].m_bAchieved) {
			// Check if achievement is reached
			if (WeatherManager.gameTime - m_pLastSleepTime >= 5.0f) {
				UnlockAchievement(m_Achievements[(int)Achievement.INSOMNIAC]);
			} else {  // Update sleep time
				// While the player rests, the reference point follows gameTime frame by frame, so
				// the 5.0 span counts from the end of the rest.
				if (SceneManager.instance != null && SceneManager.instance.action == SceneAction.Resting) {
					m_pLastSleepTime = WeatherManager.gameTime;
				}
			}
		}

		// Store stats in the Steam database if necessary
		if (m_bStoreStats) {
			// set stats
			SteamUserStats.SetStat("survived_days", m_pMaxSurvivedDays);
			SteamUserStats.SetStat("killed_gargantuas", m_pGargantuasKilled);
			SteamUserStats.SetStat("campfires_crafted", m_pCampfiresCrafted);
			SteamUserStats.SetStat("killed_animal_types", m_pKilledAnimalTypes);
			SteamUserStats.SetStat("bullets_crafted", m_pBulletsCrafted);
			SteamUserStats.SetStat("killed_hybrids_types", m_pKilledHybridTypes);
			SteamUserStats.SetStat("fishes_catched", m_pFishesCatched);
			SteamUserStats.SetStat("deaths", m_pDeathsCount);
			SteamUserStats.SetStat("dead_last_game", m_pWasDeadLastGame);
			SteamUserStats.SetStat("antrazidol_consumed", m_pAntrazidolConsumed);
			SteamUserStats.SetStat("locks_picked", m_pLocksPicked);
			SteamUserStats.SetStat("last_sleeping", m_pLastSleepTime);
			SteamUserStats.SetStat("enemies_killed", m_pKilledEnemiesTypes);

			// Since we've done this, reset the bool so we don't keep doing this every frame!
			bool bSuccess = SteamUserStats.StoreStats();
			// A failed StoreStats leaves the flag set, so the whole stat block is set and stored
			// again next frame. These stat keys must match the GetStat keys in
			// OnUserStatsReceived.
			m_bStoreStats = !bSuccess;
		}
	}

	//-----------------------------------------------------------------------------
	// Purpose: Accumulate stats and check for achievements
	//-----------------------------------------------------------------------------
	// Check applicability and update
	private enum AITypeOffset : int {
		/// <summary>
		/// Bit positions used in m_pKilledEnemiesTypes. Reordering them changes what the masks in
		/// OnGameStateChange test.
		/// </summary>
		NPC = 0,
		Hybrid,
		Animal,
	};
	/// <summary>
	/// Records one kill: its kind bit, its distinct subType bit, and the kill-based achievements. A
	/// null AI or a call before stats load is ignored.
	/// </summary>
	public void AddKilled(AI killedAI) {
		if (!m_bStatsValid || killedAI == null) {
			return;
		}

		// Bit of the killed creature's kind
		int n;
		// Used to store a set of distinct types in a single integer
		int distinctType;

		// Offset according to type
		switch (killedAI.type) {
		case Types.ENTITY_ENEMY:
			n = 1 << (int)AITypeOffset.Hybrid;

			// subType 5 kills are counted for life. The third one (count > 2) unlocks
			// MONSTER_SLAYER.
			if (killedAI.subType == 5) {
				m_pGargantuasKilled++;
				// Check if achievement is reached
				if (!m_Achievements[(int)Achievement.MONSTER_SLAYER].m_bAchieved
					&& m_pGargantuasKilled > 2) {
					UnlockAchievement(m_Achievements[(int)Achievement.MONSTER_SLAYER]);
				}
			}
			// Check kung fu master
			if (!m_Achievements[(int)Achievement.KUNGFU_MASTER].m_bAchieved)
			{
				// Needs a recorded last hit of type Direct and no active player weapon at the
				// moment of death.
				if (killedAI.subType == 2 && killedAI.lastHit != null
					&& killedAI.lastHit.type == HitType.Direct
					&& Player.instance.activeWeapon == null)
				{
					UnlockAchievement(m_Achievements[(int)Achievement.KUNGFU_MASTER]);
				}
			}
			// Distinct type
			distinctType = 1 << (killedAI.subType - 1);
			// Each subType owns one bit: subType 1 is bit 0, subType 8 is bit 7 (0x80). Repeated
			// kills of a seen subType change nothing.
			if ((m_pKilledHybridTypes & distinctType) == 0) {
				// COLLECTOR needs the mask to equal 0xFF exactly, meaning subTypes 1–8 and no
				// other bit.
				m_pKilledHybridTypes |= distinctType;
				// Collector achievement
				if (!m_Achievements[(int)Achievement.COLLECTOR].m_bAchieved
					&& m_pKilledHybridTypes == 0xFF) {
					UnlockAchievement(m_Achievements[(int)Achievement.COLLECTOR]);
				}
			}
			break;
		case Types.ENTITY_ANIMAL:
			n = 1 << (int)AITypeOffset.Animal;

			// Distinct type
			distinctType = 1 << (killedAI.subType - 1);
			if ((m_pKilledAnimalTypes & distinctType) == 0) {
				// HUNTER needs the mask to equal 0x3F exactly, meaning animal subTypes 1–6 and no
				// other bit.
				m_pKilledAnimalTypes |= distinctType;
				// Hunter achievement
				if (!m_Achievements[(int)Achievement.HUNTER].m_bAchieved
					&& m_pKilledAnimalTypes == 0x3F) {
					UnlockAchievement(m_Achievements[(int)Achievement.HUNTER]);
				}
			}
			break;
		default:
			n = 1 << (int)AITypeOffset.NPC;
			break;
		}

		// Distinct kind
		if ((m_pKilledEnemiesTypes & n) == 0) {
			// Any type other than enemy (hybrid) or animal counts as NPC.
			m_pKilledEnemiesTypes |= n;
		}
	}
	//-----------------------------------------------------------------------------
	public void AddCraftedCampfires(int crafted) {
		// Zero or negative amounts are ignored, so the lifetime count never shrinks.
		if (!m_bStatsValid || crafted < 1) {
			return;
		}

		// OUTDOORSMAN unlocks at 150 total (> 149).
		m_pCampfiresCrafted += crafted;
		
		// Check if achievement is reached
		if (!m_Achievements[(int)Achievement.OUTDOORSMAN].m_bAchieved
			&& m_pCampfiresCrafted > 149) {
			UnlockAchievement(m_Achievements[(int)Achievement.OUTDOORSMAN]);
		}
	}

	public void AddCraftedBullets(int crafted) {
		if (!m_bStatsValid || crafted < 1) {
			return;
		}
		
		// BULLET_MAKER unlocks at 100 total (> 99).
		m_pBulletsCrafted += crafted;
		// Check if achievement is reached
		if (!m_Achievements[(int)Achievement.BULLET_MAKER].m_bAchieved
			&& m_pBulletsCrafted > 99) {
			UnlockAchievement(m_Achievements[(int)Achievement.BULLET_MAKER]);
		}
	}

	/// <summary>
	/// Only these two building ids count. Every other id returns before any check.
	/// </summary>
	public void AddBuildingBuilt(int id) {
		if (!m_bStatsValid || !(
			id == 904007 || id == 904008
		)) {
			return;
		}
		// The first id unlocks BUILDER, the other unlocks ARCHITECT.
		if (id == 904007) {
			if (!m_Achievements[(int)Achievement.BUILDER].m_bAchieved) {
				UnlockAchievement(m_Achievements[(int)Achievement.BUILDER]);
			}
		}
		else {
			if (!m_Achievements[(int)Achievement.ARCHITECT].m_bAchieved) {
				UnlockAchievement(m_Achievements[(int)Achievement.ARCHITECT]);
			}
		}
	}

	//-----------------------------------------------------------------------------
	// Purpose: Achivement triggers
	//-----------------------------------------------------------------------------
	public void EnterACar() {
		// Car achievement
		if (!m_bStatsValid || m_Achievements[(int)Achievement.CAR].m_bAchieved) {
			return;
		}

		UnlockAchievement(m_Achievements[(int)Achievement.CAR]);
	}

	/// <summary>
	/// Counts for life across games. FISHERMAN unlocks at the 30th fish (&gt; 29).
	/// </summary>
	public void AddFishesCatched(int amount) {
		if (!m_bStatsValid || amount < 1) {
			return;
		}
		
		// Update count
		m_pFishesCatched += amount;

		// Check if achievement is reached
		if (!m_Achievements[(int)Achievement.FISHERMAN].m_bAchieved
			&& m_pFishesCatched > 29) {
			UnlockAchievement(m_Achievements[(int)Achievement.FISHERMAN]);
		}
	}

	public void AddAntrazidolConsumed(int amount) {
		if (!m_bStatsValid || amount < 1) {
			return;
		}
		
		// ON_DRUGS unlocks at 1000 total (> 999).
		m_pAntrazidolConsumed += amount;

		// Check if achievement is reached
		if (!m_Achievements[(int)Achievement.ON_DRUGS].m_bAchieved
			&& m_pAntrazidolConsumed > 999) {
			UnlockAchievement(m_Achievements[(int)Achievement.ON_DRUGS]);
		}
	}

	public void AddPickedLock() {
		if (!m_bStatsValid) {
			return;
		}

		// BURGLAR unlocks at the 50th lock (> 49).
		m_pLocksPicked++;

		// Check if achievement is reached
		if (!m_Achievements[(int)Achievement.BURGLAR].m_bAchieved
			&& m_pLocksPicked > 49) {
			UnlockAchievement(m_Achievements[(int)Achievement.BURGLAR]);
		}
	}

	//-----------------------------------------------------------------------------
	// Purpose: Checks if the survived days can be updated and updates it
	//-----------------------------------------------------------------------------
	public void UpdateSurvivedDays() {
		if (!m_bStatsValid) {
			return;
		}

		// Whole days only. Example: gameTime 29.9 gives 29, so SURVIVE_30_DAYS waits for 30.0.
		int gameDays = Mathf.FloorToInt(WeatherManager.gameTime);
		// Keeps the best run ever. A new game never lowers it.
		if (m_pMaxSurvivedDays < gameDays) {
			m_pMaxSurvivedDays = gameDays;

			// Check if survived achievements are reached
			// 10 days
			if (!m_Achievements[(int)Achievement.SURVIVE_10_DAYS].m_bAchieved
				&& m_pMaxSurvivedDays > 9) {
				UnlockAchievement(m_Achievements[(int)Achievement.SURVIVE_10_DAYS]);
			}
			// 30 days
			if (!m_Achievements[(int)Achievement.SURVIVE_30_DAYS].m_bAchieved
				&& m_pMaxSurvivedDays > 29) {
				UnlockAchievement(m_Achievements[(int)Achievement.SURVIVE_30_DAYS]);
			}
			// 90 days
			if (!m_Achievements[(int)Achievement.SURVIVE_90_DAYS].m_bAchieved
				&& m_pMaxSurvivedDays > 89) {
				UnlockAchievement(m_Achievements[(int)Achievement.SURVIVE_90_DAYS]);
			}
			// 140 days
			if (!m_Achievements[(int)Achievement.SURVIVE_140_DAYS].m_bAchieved
				&& m_pMaxSurvivedDays > 139) {
				UnlockAchievement(m_Achievements[(int)Achievement.SURVIVE_140_DAYS]);
			}
		}
	}

	//-----------------------------------------------------------------------------
	// Purpose: GameState changes
	//-----------------------------------------------------------------------------
	public void OnGameStateChange(FSClientGameState eNewState) {
		if (!m_bStatsValid) {
			return;
		}
		
		switch (eNewState) {
			case FSClientGameState.fsSignal_NewGame:
				// Only the per-game values are reset here. Deaths, crafting, fishing, locks and
				// max days stay lifetime totals.
				m_pKilledAnimalTypes = 0;
				m_pKilledHybridTypes = 0;
				m_pWasDeadLastGame = 0;
				m_pLastSleepTime = 0.0f;
				m_pKilledEnemiesTypes = 0;
				break;
			case FSClientGameState.fsSignal_GameCompleted:
				// Check adventurer: all quests finished successfully
				if (!m_Achievements[(int)Achievement.ADVENTURER].m_bAchieved) {
					List<Quest> finishedQuests = QuestManager.instance.finishedQuests;
					// Every known quest must be finished, and every one of them successfully.
					if (finishedQuests.Count == InfoManager.questsCount) {
						bool success = true;
						for (int i = 0; i < finishedQuests.Count; ++i) {
							if (!finishedQuests[i].isSuccessful) {
								success = false;
								break;
							}
						}
						if (success) {
							UnlockAchievement(m_Achievements[(int)Achievement.ADVENTURER]);
						}
					}
				}

				// Check difficulty done
				int diffAchievement;
				// Any difficulty other than EASY counts as THROUGH_HELL.
				if (Game.difficulty == Difficulty.Easy) {
					diffAchievement = (int)Achievement.EASY_WALK;

					// Check doesn't count: Easy and nobody died
					if (!m_Achievements[(int)Achievement.DOESNT_COUNT].m_bAchieved
						&& m_pWasDeadLastGame == 0) {
						UnlockAchievement(m_Achievements[(int)Achievement.DOESNT_COUNT]);
					}
				}
				else {
					diffAchievement = (int)Achievement.THROUGH_HELL;
				}
				if (!m_Achievements[diffAchievement].m_bAchieved) {
					UnlockAchievement(m_Achievements[diffAchievement]);
				}

				// Check Animal Friend (killed no animals)
				if (!m_Achievements[(int)Achievement.ANIMAL_FRIEND].m_bAchieved
					&& (m_pKilledEnemiesTypes & 0b0100) == 0) {
					// The run has no animal kill (bit 2 clear).
					UnlockAchievement(m_Achievements[(int)Achievement.ANIMAL_FRIEND]);
				}

				// Check Humanist (killed no NPCs)
				if (!m_Achievements[(int)Achievement.HUMANIST].m_bAchieved
					&& (m_pKilledEnemiesTypes & 0b0001) == 0) {
					// The run has no NPC kill (bit 0 clear).
					UnlockAchievement(m_Achievements[(int)Achievement.HUMANIST]);
				}

				// Check Pacifist: Killed neither NPCs nor hybrids
				if (!m_Achievements[(int)Achievement.PACIFIST].m_bAchieved
					&& (m_pKilledEnemiesTypes & 0b0001) == 0
					&& (m_pKilledEnemiesTypes & 0b0010) == 0) {
					// Both the NPC bit and the hybrid bit are clear. Animal kills are allowed.
					UnlockAchievement(m_Achievements[(int)Achievement.PACIFIST]);
				}

				// Character checks
				diffAchievement = Player.instance.subType == Types.PLAYER_INGVAR ? (int)Achievement.SOLDIER :
					Player.instance.subType == Types.PLAYER_STAS ? (int)Achievement.PUNK :
					(int)Achievement.SCIENTIST;
				// Player subType 1 maps to SOLDIER and 3 to PUNK. Any other value maps to
				// SCIENTIST.
				if (!m_Achievements[diffAchievement].m_bAchieved) {
					UnlockAchievement(m_Achievements[diffAchievement]);
				}

				break;
			case FSClientGameState.fsSignal_PlayerDead:
				// Only a death on Easy marks the run, so deaths on other difficulties leave
				// DOESNT_COUNT possible there.
				if (m_pWasDeadLastGame == 0 && Game.difficulty == Difficulty.Easy) {
					m_pWasDeadLastGame = 1;
				}
				// BEAST_NUMBER unlocks at the 666th lifetime death (> 665).
				m_pDeathsCount++;
				// Check if achievement is reached
				if (!m_Achievements[(int)Achievement.BEAST_NUMBER].m_bAchieved
					&& m_pDeathsCount > 665) {
					UnlockAchievement(m_Achievements[(int)Achievement.BEAST_NUMBER]);
				}
				break;
		}
	}

	//-----------------------------------------------------------------------------
	public void SaveStats() {
		// Store stats for the next frame
		if (!m_bStoreStats) {
			// Only raises the flag. The Steam calls run in the next Update.
			m_bStoreStats = true;
		}
	}

	//-----------------------------------------------------------------------------
	// Purpose: Achievement helpers
	//-----------------------------------------------------------------------------
	private void UnlockAchievement(Achievement_t achievement) {
		// The local flag is set first so the callers' "not achieved" guards skip repeat unlocks.
		// The store happens in Update, not here.
		achievement.m_bAchieved = true;

		// mark it down
		SteamUserStats.SetAchievement(achievement.m_eAchievementID.ToString());

		// Store stats end of frame
		m_bStoreStats = true;
	}

	//-----------------------------------------------------------------------------
	// Purpose: Received the user's stats
	//-----------------------------------------------------------------------------
	private void OnUserStatsReceived(UserStatsReceived_t pCallback) {
		if (!SteamworksManager.Initialized) {
			return;
		}

		// we may get callbacks for other games' stats arriving, ignore them
		if ((ulong)m_GameID != pCallback.m_nGameID) {
			return;
		}
		
		// On failure m_bStatsValid stays false and the request is not sent again, so all tracking
		// stays off.
		if (pCallback.m_eResult == EResult.k_EResultOK) {
			Debug.Log("Received stats and achievements from Steam\n");
			
			// Set before loading so a synthesized reload from OnUserStatsStored sees valid stats.
			m_bStatsValid = true;

			// load achievements
			foreach (Achievement_t achievement in m_Achievements) {
				// Writing through out into a field of the foreach variable works only because
				// Achievement_t is a class.
				bool ret = SteamUserStats.GetAchievement(achievement.m_eAchievementID.ToString(), out achievement.m_bAchieved);
				if (ret) {
					// Steam's display name and description replace the built-in strings. If the
					// lookup fails, the built-in strings stay.
					achievement.m_strName = SteamUserStats.GetAchievementDisplayAttribute(achievement.m_eAchievementID.ToString(), "name");
					achievement.m_strDescription = SteamUserStats.GetAchievementDisplayAttribute(achievement.m_eAchievementID.ToString(), "desc");
				}
				else {
					Debug.LogWarning("SteamUserStats.GetAchievement failed for Achievement " + achievement.m_eAchievementID + "\nIs it registered in the Steam Partner site?");
				}
			}

			// load stats
			SteamUserStats.GetStat("survived_days", out m_pMaxSurvivedDays);
			// GetStat fills each field by out. The keys must match the SetStat keys in Update.
			SteamUserStats.GetStat("killed_gargantuas", out m_pGargantuasKilled);
			SteamUserStats.GetStat("campfires_crafted", out m_pCampfiresCrafted);
			SteamUserStats.GetStat("killed_animal_types", out m_pKilledAnimalTypes);
			SteamUserStats.GetStat("bullets_crafted", out m_pBulletsCrafted);
			SteamUserStats.GetStat("killed_hybrids_types", out m_pKilledHybridTypes);
			SteamUserStats.GetStat("fishes_catched", out m_pFishesCatched);
			SteamUserStats.GetStat("deaths", out m_pDeathsCount);
			SteamUserStats.GetStat("dead_last_game", out m_pWasDeadLastGame);
			SteamUserStats.GetStat("antrazidol_consumed", out m_pAntrazidolConsumed);
			SteamUserStats.GetStat("locks_picked", out m_pLocksPicked);
			SteamUserStats.GetStat("last_sleeping", out m_pLastSleepTime);
			SteamUserStats.GetStat("enemies_killed", out m_pKilledEnemiesTypes);
		}
		else {
			Debug.Log("RequestStats - failed, " + pCallback.m_eResult);
		}
	}

	//-----------------------------------------------------------------------------
	// Purpose: Result of our request to store the user stats
	//-----------------------------------------------------------------------------
	private void OnUserStatsStored(UserStatsStored_t pCallback) {
		// we may get callbacks for other games' stats arriving, ignore them
		if ((ulong)m_GameID == pCallback.m_nGameID) {
			if (pCallback.m_eResult == EResult.k_EResultOK) {
				Debug.Log("StoreStats - success");
			} else if (pCallback.m_eResult == EResult.k_EResultInvalidParam) {
				// One or more stats we set broke a constraint. They've been reverted, and we should re-iterate the values now to keep in sync.
				Debug.Log("StoreStats - some failed to validate");
				// Fake up a callback here so that we re-load the values.
				UserStatsReceived_t callback = new UserStatsReceived_t();
				// A synthesized OK callback carrying our own GameID passes the filter in
				// OnUserStatsReceived and reloads the values Steam reverted.
				callback.m_eResult = EResult.k_EResultOK;
				callback.m_nGameID = (ulong)m_GameID;
				OnUserStatsReceived(callback);
			} else {
				Debug.Log("StoreStats - failed, " + pCallback.m_eResult);
			}
		}
	}

	//-----------------------------------------------------------------------------
	// Purpose: We have stored the user's stats
	//-----------------------------------------------------------------------------
	private void OnAchievementStored(UserAchievementStored_t pCallback) {
		// we may get callbacks for other games' stats arriving, ignore them
		if ((ulong)m_GameID == pCallback.m_nGameID) {
			// A zero max progress means a full unlock. Otherwise it is a progress report.
			if (0 == pCallback.m_nMaxProgress) {
				Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
			} else {
				Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
			}
		}
	}

	//-----------------------------------------------------------------------------
	// Helper class for storing cheevos
	//-----------------------------------------------------------------------------
	private class Achievement_t {
		/// <summary>
		/// Must stay a reference type. The array entries are changed in place by UnlockAchievement
		/// and by the out parameter in OnUserStatsReceived.
		/// </summary>
		public Achievement m_eAchievementID;
		public string m_strName;
		public string m_strDescription;
		public bool m_bAchieved;

		/// <summary>
		/// Creates an Achievement. You must also mirror the data provided here in https://partner.steamgames.com/apps/achievements/yourappid
		/// </summary>
		/// <param name="achievementID">The "API Name Progress Stat" used to uniquely identify the achievement.</param>
		/// <param name="name">The "Display Name" that will be shown to players in game and on the Steam Community.</param>
		/// <param name="desc">The "Description" that will be shown to players in game and on the Steam Community.</param>
		public Achievement_t(Achievement achievementID, string name, string desc) {
			m_eAchievementID = achievementID;
			m_strName = name;
			m_strDescription = desc;
			m_bAchieved = false;
		}
	}

	/// <summary>
	/// Debug view built with GUILayout, so it must run during an OnGUI pass.
	/// </summary>
	public void Render() {
		if (!SteamworksManager.Initialized) {
			GUILayout.Label("Steamworks not Initialized");
			return;
		}

		GUILayout.Label("Requested: " + m_bRequestedStats + ", Received: " + m_bStatsValid);
		GUILayout.Space(10.0f);

		GUILayout.Label("survived_days: " + m_pMaxSurvivedDays);
		GUILayout.Label("killed_gargantuas: " + m_pGargantuasKilled);
		GUILayout.Label("campfires_crafted: " + m_pCampfiresCrafted);
		GUILayout.Label("killed_animal_types: " + m_pKilledAnimalTypes);
		GUILayout.Label("bullets_crafted: " + m_pBulletsCrafted);
		GUILayout.Label("killed_hybrids_types: " + m_pKilledHybridTypes);
		GUILayout.Label("fishes_catched: " + m_pFishesCatched);
		GUILayout.Label("deaths: " + m_pDeathsCount);
		GUILayout.Label("dead_last_game: " + m_pWasDeadLastGame);
		GUILayout.Label("antrazidol_consumed: " + m_pAntrazidolConsumed);
		GUILayout.Label("locks_picked: " + m_pLocksPicked);
		GUILayout.Label("last_sleeping: " + m_pLastSleepTime);
		GUILayout.Label("enemies_killed: " + m_pKilledEnemiesTypes);

		// The achievement list is drawn in a 300-pixel column on the right edge of the screen.
		GUILayout.BeginArea(new Rect(Screen.width - 300, 0, 300, 1000));
		foreach (Achievement_t ach in m_Achievements) {
			GUILayout.Label(ach.m_eAchievementID.ToString() + ": " + ach.m_bAchieved);
			GUILayout.Space(6);
		}
		if (GUILayout.Button("RESET STATS AND ACHIEVEMENTS")) {
			// true also clears achievements. The local values refresh when the new
			// UserStatsReceived callback arrives.
			SteamUserStats.ResetAllStats(true);
			SteamUserStats.RequestCurrentStats();
			OnGameStateChange(FSClientGameState.fsSignal_NewGame);
		}
		GUILayout.EndArea();
	}

	public bool isValid {
		get {
			return m_bStatsValid;
		}
	}

	#region Internal
	/// <summary>
	/// Values double as indexes into m_Achievements. Enum order must match the array order, and
	/// ToString() gives the Steam API name.
	/// </summary>
	enum Achievement : int
	{
		ALPHA_USER,
		SURVIVE_10_DAYS,
		SURVIVE_30_DAYS,
		SURVIVE_90_DAYS,
		SURVIVE_140_DAYS,
		MONSTER_SLAYER,
		KUNGFU_MASTER,
		OUTDOORSMAN,
		HUNTER,
		BULLET_MAKER,
		ADVENTURER,
		CAR,
		COLLECTOR,
		BUILDER,
		ARCHITECT,
		EASY_WALK,
		THROUGH_HELL,
		FISHERMAN,
		BEAST_NUMBER,
		DOESNT_COUNT,
		ON_DRUGS,
		BURGLAR,
		ANIMAL_FRIEND,
		HUMANIST,
		PACIFIST,
		SOLDIER,
		PUNK,
		SCIENTIST,
		INSOMNIAC,
	};
	#endregion
}
}
