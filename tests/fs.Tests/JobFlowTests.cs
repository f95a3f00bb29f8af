/*
 * Drives the game's whole run in tests, from the pre_load scene through the main menu into the
 * world and back. StartProgram builds the start scene and runs frames until the main scene has
 * loaded, and EnterWorld adds the prefabs a world load instantiates, skips the intro and starts a
 * new game as the character the caller selects. Run steps frames until a condition holds, and
 * gives each world level that has no EntryArea the entry areas its world info lists. The tests
 * change static game state (the profile, difficulty and intro flag), and Dispose puts that state
 * back.
 */
using System.Collections.Generic;
using System.Reflection;
using alrato;
using UnityEngine;
using Xunit;

namespace fs.Tests
{
	public class JobFlowTests : GameTest
	{
		/// <summary>
		/// The tests look for the save under this profile id, both to check that it exists and to
		/// load it.
		/// </summary>
		private const string PROFILE = PlayerProfile.C_DEFAULT_PROFILE_ID;
		/// <summary>
		/// EnterWorld sets skipIntro and one test sets Hard difficulty inside its select callback,
		/// so both are reset here to keep the next test starting from Easy with the intro.
		/// </summary>
		public override void Dispose()
		{
			PlayerProfile.Deactivate();
			Game.difficulty = Difficulty.Easy;
			Game.skipIntro = false;
			base.Dispose();
		}

		/// <summary>
		/// Reads a private instance field by reflection; a wrong field name makes GetField return
		/// null and the call throw, and a wrong T throws on the cast.
		/// </summary>
		private static T Get<T>(object target, string field)
		{
			return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
		}

		/// <summary>
		/// The pre_load scene as the start builds it, with the quest manager the story needs;
		/// the tables are read behind the licence check. LoadManager.Start loads the main scene.
		/// </summary>
		internal static void StartProgram()
		{
			GameObject root = host.PreLoadScene.Create();
			LoadGameData();
			root.AddComponent<QuestManager>();
			// Run asserts its condition at the end, so a main scene still loading after 1000
			// frames fails the calling test.
			Run(() => Application.loadedLevelName == "main" && !LoadManager.instance.isLoading);
		}

		/// <summary>The main scene's menu with its Continue button.</summary>
		private static MainMenuManager CreateMenu()
		{
			GameObject go = new GameObject("menu");
			// The object stays inactive while the button is set, so the manager's Awake, which
			// runs on activation, already finds its Continue button.
			go.SetActive(false);
			MainMenuManager menu = go.AddComponent<MainMenuManager>();
			Set(menu, "m_pBtnContinue", new GameObject("continue").AddComponent<UIButton>());
			go.SetActive(true);
			return menu;
		}

		private static GameObject Prefab(string name, params System.Type[] components)
		{
			GameObject go = new GameObject(name);
			// Inactive so the template's components do not wake as they are added.
			go.SetActive(false);
			foreach (System.Type t in components)
				go.AddComponent(t);
			return go;
		}

		/// <summary>
		/// The prefabs a world load instantiates: core/_Scene, _Weather, _Camera, the minimap and
		/// the players at their info's path.
		/// </summary>
		private static void SetWorldPrefabs()
		{
			EngineHost.SetPrefab(Consts.P_MINIMAP, new GameObject("minimap"));
			// The scene's UI: its object manager, LUCH, hint window and the in-game main menu.
			GameObject scene = Prefab("_Scene", typeof(SceneManager), typeof(NoiseManager), typeof(FootStepManager));
			GameObject ui = Child(scene, "ui");
			UIObjectManager om = ui.AddComponent<UIObjectManager>();
			Set(om, "m_pUIRoot", ui.AddComponent<UIRoot>());
			ui.AddComponent<UIPanel>();
			// The in-game menu holds a confirm popup whose 02_OkButton the pause test clicks to
			// leave the game, and a resume button it clicks by its name.
			GameObject menu = Prefab("menu");
			GameObject confirm = Child(menu, "confirm");
			Child(confirm, "02_OkButton").AddComponent<UIButton>();
			confirm.AddComponent<WindowMenuPopup>().m_windowType = WindowMenuPopup.WindowType.Confirm;
			MainMenuManager mm = menu.AddComponent<MainMenuManager>();
			Set(mm, "m_pConfirmPrefab", confirm.GetComponent<WindowMenuPopup>());
			Set(mm, "m_pBtnResume", Child(menu, "resume").AddComponent<UIButton>());
			EngineHost.SetPrefab("ui/main_menu", menu);
			SceneUIManager sui = ui.AddComponent<SceneUIManager>();
			Set(sui, "m_pUIObjManager", om);
			Set(sui, "m_pLUCH", Child(ui, "luch").AddComponent<UILUCH>());
			Set(sui, "m_pHintWindow", Child(ui, "hint").AddComponent<WindowHint>());
			Set(sui, "m_pMainMenuPrefab", menu);
			EngineHost.SetPrefab(Consts.P_SCENE, scene);
			// PopupConfirm's ok child is the button TakeEntry clicks after the player walks into
			// an entry.
			GameObject popup = Prefab("confirm", typeof(UIWidget));
			Set(popup.AddComponent<PopupConfirm>(), "m_pBtnOk", Child(popup, "ok").AddComponent<UIButton>());
			EngineHost.SetPrefab("ui/windows/popup/confirm", popup);
			GameObject weather = Prefab("_Weather");
			WeatherManager wm = weather.AddComponent<WeatherManager>();
			wm.m_sun = Child(weather, "sun").AddComponent<Light>();
			wm.m_snowSystem = Child(weather, "snow").AddComponent<ParticleSystem>();
			wm.m_windSystem = Child(weather, "wind").transform;
			wm.m_windLightSource = weather.AddComponent<AudioSource>();
			wm.m_windMediumSource = weather.AddComponent<AudioSource>();
			wm.m_windHighSource = weather.AddComponent<AudioSource>();
			EngineHost.SetPrefab(Consts.P_WEATHER, weather);

			GameObject cam = Prefab("_Camera", typeof(Camera), typeof(UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration), typeof(FrostEffect), typeof(HearingEffect),
				typeof(UnityStandardAssets.ImageEffects.Antialiasing), typeof(HeightDepthOfField), typeof(UnityStandardAssets.ImageEffects.ScreenSpaceAmbientObscurance), typeof(BloodVignetteEffect));
			// The tag lets Camera.main find this camera once it is instantiated.
			cam.tag = "MainCamera";
			PlayerCamera pc = cam.AddComponent<PlayerCamera>();
			pc.m_hearingCamera = Child(cam, "hearing").AddComponent<Camera>();
			pc.m_frostEffectCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			EngineHost.SetPrefab(Consts.P_CAMERA, cam);

			// One prefab path for each selectable character: SelectPlayerIngvar gives 101000,
			// SelectPlayerMaria 102000 and SelectPlayerStas 103000, as the tests assert.
			foreach (int id in new[] { 101000, 102000, 103000 })
				EngineHost.SetPrefab(InfoManager.GetChrInfo(id).prefab, PlayerWorld.PlayerPrefab());
		}

		/// <summary>
		/// Runs frames; each world level, once loaded, gets what its scene file holds: an entry
		/// area with a spawn point for each of its entry points.
		/// </summary>
		internal static void Run(System.Func<bool> done, int max = 1000)
		{
			// Stops after max frames even when the condition never holds, and the assertion below
			// then fails the test.
			for (int i = 0; i < max && !done(); i++)
			{
				EngineHost.RunFrame();
				// Areas are added only once the level is a world scene without any EntryArea, so
				// each loaded level gets them on the first frame this holds and not again.
				if (Tools.GetSceneType() != SceneType.World || Object.FindObjectOfType<EntryArea>() != null)
					continue;
				foreach (EntryPointInfo ep in InfoManager.worldInfo.scenes[Application.loadedLevelName].entryPoints)
				{
					EntryArea area = new GameObject(ep.uid).AddComponent<EntryArea>();
					// x is ten times the uid's length, so "start" lands at x 50; z is the string
					// hash mod 100 and can be negative. String hashes differ between runs, so the
					// tests compare positions with the area objects rather than with fixed
					// numbers.
					area.transform.position = new Vector3(10f * ep.uid.Length, 0f, ep.uid.GetHashCode() % 100);
					area.SetUid(ep.uid, ep.outEntry);
					// A single Spawn child per area gives the player a spawn point when it arrives
					// through that entry.
					area.m_spawnPoints.Add(new SpawnItem(Child(area.gameObject, "spawn").AddComponent<Spawn>()));
				}
			}
			Assert.True(done());
		}

		[Fact]
		public void NewGameAsChosenCharacter()
		{
			StartProgram();
			MainMenuManager menu = CreateMenu();
			menu.SelectPlayerMaria();
			menu.StartNewGame();
			// Without skipIntro a new game ends in location_000_0 and not in the world's first
			// location.
			Run(() => Application.loadedLevelName == "location_000_0" && !LoadManager.instance.isLoading);

			Assert.Empty(m_log);
			// SelectPlayerMaria picks character 102000, and the saved profile has to hold the same
			// id.
			Assert.Equal(102000, PlayerProfile.instance.player.id);
			Assert.True(PlayerProfile.Exists(PROFILE));
			PlayerProfile saved = PlayerProfile.Load(PROFILE, Value.invalid);
			Assert.Equal(102000, saved.player.id);
		}

		/// <summary>A new game as the given character, in the world.</summary>
		internal static void EnterWorld(System.Action<MainMenuManager> select, System.Action prefabs = null)
		{
			StartProgram();
			SetWorldPrefabs();
			// Runs after the world prefabs are set, so a caller can add or replace prefabs before
			// the game starts.
			prefabs?.Invoke();
			Game.skipIntro = true;
			MainMenuManager menu = CreateMenu();
			// The select callback runs before StartNewGame, so it can also set options such as
			// difficulty for the new game.
			select(menu);
			menu.StartNewGame();
			Run(() => Tools.GetSceneType() == SceneType.World && !LoadManager.instance.isLoading);
		}

		[Fact]
		public void SaveProgressAndContinue()
		{
			EnterWorld(m => m.SelectPlayerStas());
			Player.instance.position = new Vector3(3f, 0f, 4f);
			// A knife in the second weapon slot, not in hand.
			EngineHost.SetPrefab(InfoManager.GetInfo(601002).prefab, new GameObject("knife", typeof(WeaponItem), typeof(BoxCollider), typeof(Rigidbody)));
			// The knife goes to the second slot, and the assertion at the end shows that loading
			// leaves it out of the hand.
			Assert.True(Player.instance.EquipSlot(Player.instance.weapon2Slot, Player.instance.inventory.Add(ObjectTools.CreateBaseEntityData(601002) as ItemData)));
			int items = Player.instance.inventory.items.Count;
			// Waiting until game time has moved past zero makes the time check after Continue
			// meaningful.
			Run(() => WeatherManager.gameTime > 0f);
			float time = WeatherManager.gameTime;
			Player.instance.playerData.health = 40f;

			// Leaving the world saves the player and the location. The save (and a death) wakes
			// SteamworksManager, whose licence check asks to quit as Steam refuses here; the tests
			// go on behind it.
			Assert.True(LoadManager.instance.StartLoadMainScene());
			Run(() => Application.loadedLevelName == "main" && !LoadManager.instance.isLoading);
			Assert.True(Player.instance == null);
			// Leaving the world writes location_001_0, the first world location when the intro is
			// skipped.
			Assert.True(System.IO.File.Exists(PlayerProfile.instance.scenesPath + "location_001_0.dat"));

			MainMenuManager menu = CreateMenu();
			Assert.True(ContinueEnabled(menu));
			// A new game with no character chosen starts nothing and leaves the save as it was.
			menu.StartNewGame();
			// A few frames give the refused new game the chance to act before Continue is pressed.
			for (int i = 0; i < 3; i++)
				EngineHost.RunFrame();
			menu.LoadGame();
			Run(() => Tools.GetSceneType() == SceneType.World && !LoadManager.instance.isLoading);
			Assert.Equal(103000, Player.instance.playerData.id);
			Assert.Equal(new Vector3(3f, 0f, 4f), Player.instance.position);
			Assert.Equal(items, Player.instance.inventory.items.Count);
			// Game time is compared to two decimal places, because it only has to survive the save
			// and load.
			Assert.Equal(time, WeatherManager.gameTime, 2);
			Assert.Equal(40f, Player.instance.playerData.health, 1);
			Assert.Null(Player.instance.activeWeapon);
			Assert.Empty(m_log);
		}

		internal static void TakeEntry(string uid)
		{
			// Stands in for the physics trigger by passing the player's collider, then confirms
			// through the PopupConfirm's ok button.
			GameObject.Find(uid).SendMessage("OnTriggerEnter", Player.instance.GetComponent<Collider>());
			UICamera.Notify(Object.FindObjectOfType<PopupConfirm>().transform.Find("ok").gameObject, "OnClick", null);
		}

		[Fact]
		public void EnterTheWorldAndMoveBetweenLocations()
		{
			EnterWorld(m => m.SelectPlayerIngvar());
			Assert.Equal(101000, Player.instance.playerData.id);
			Assert.Equal(GameObject.Find("start").transform.position, Player.instance.position);

			// The player walks into an entry and confirms: a way out in this location teleports
			// within it, one leading elsewhere loads that location.
			TakeEntry("start");
			// The start entry leads to e001_0 in the same location, so the player is teleported
			// there and no load follows.
			Run(() => Player.instance.position == GameObject.Find("e001_0").transform.position);
			EngineHost.RunFrame();
			TakeEntry("e001_0");
			Run(() => Application.loadedLevelName == "location_002_0" && !LoadManager.instance.isLoading);
			Assert.Equal("location_002_0", WorldData.instance.currentScene.id);
			Assert.Equal(GameObject.Find("e002_0").transform.position, Player.instance.position);
			Assert.False(CoreManager.isPaused);
			Assert.Empty(m_log);
		}

		[Fact]
		public void PauseResumeAndLeaveToTheMainMenu()
		{
			EnterWorld(m => m.SelectPlayerMaria());
			EngineHost.RunFrame();
			// The key is held for one frame and released, so it counts as a single press of
			// Escape.
			EngineHost.SetKey(KeyCode.Escape, true);
			EngineHost.RunFrame();
			EngineHost.SetKey(KeyCode.Escape, false);
			MainMenuManager menu = MainMenuManager.instance;
			Assert.True(menu.gameObject.activeSelf);
			Assert.True(CoreManager.isPaused);

			UICamera.Notify(menu.transform.Find("resume").gameObject, "OnClick", null);
			Assert.False(menu.gameObject.activeSelf);
			Assert.False(CoreManager.isPaused);

			SceneUIManager.instance.ShowMainMenu();
			menu.ShowLeaveGameConfirm();
			// The menu keeps its confirm popup in a private field, so the test reads it by name.
			WindowMenuPopup confirm = Get<WindowMenuPopup>(menu, "m_pConfirmPrefab");
			Assert.True(confirm.isOpened);
			UICamera.Notify(confirm.transform.Find("02_OkButton").gameObject, "OnClick", null);
			Run(() => Application.loadedLevelName == "main" && !LoadManager.instance.isLoading);
			// Both singletons are cleared once the main scene has loaded.
			Assert.True(Player.instance == null && SceneManager.instance == null);
			Assert.True(PlayerProfile.Exists(PROFILE));
			Assert.Empty(m_log);
		}

		private static void Die()
		{
			HitData hit = new HitData();
			hit.type = HitType.Direct;
			// The hit is large enough to kill the player outright, and Run waits until isDead
			// reports it.
			hit.damageData.damage = 1000f;
			Player.instance.OnHit(hit);
			Run(() => Player.instance.isDead);
		}

		[Fact]
		public void DeathAndGameOver()
		{
			EnterWorld(m => m.SelectPlayerIngvar());
			// The window is taken before death, so the same instance can be watched through both
			// deaths.
			WindowGameOver over = UIManager.gameOverWindow;
			Die();
			Run(() => over.isOpened);
			// After a death on the normal difficulty the active profile is cleared until the last
			// save is loaded.
			Assert.Null(PlayerProfile.instance);

			// Load the last save: the world again with a living player.
			UICamera.Notify(over.transform.Find("load").gameObject, "OnClick", null);
			Run(() => Player.instance != null && !LoadManager.instance.isLoading);
			Assert.False(Player.instance.isDead);

			// Give up: the save is gone and the main menu loads.
			Die();
			Run(() => over.isOpened);
			UICamera.Notify(over.transform.Find("give_up").gameObject, "OnClick", null);
			Run(() => Application.loadedLevelName == "main" && !LoadManager.instance.isLoading);
			Assert.False(PlayerProfile.Exists(PROFILE));
			Assert.Empty(m_log);
		}

		private static bool ContinueEnabled(MainMenuManager menu)
		{
			return Get<UIButton>(menu, "m_pBtnContinue").isEnabled;
		}

		[Fact]
		public void OnHardADeathRemovesTheSaveAndReturnsToTheMenu()
		{
			// Dispose resets difficulty afterwards, so Hard stays within this test.
			EnterWorld(m => { Game.difficulty = Difficulty.Hard; m.SelectPlayerMaria(); });
			// A Hard game starts with the short list of items.
			Assert.Equal(3, Player.instance.inventory.items.Count);
			Die();
			Run(() => Application.loadedLevelName == "main" && !LoadManager.instance.isLoading);
			// On Hard a death returns to the main menu, and the game over window never opens.
			Assert.False(UIManager.gameOverWindow.isOpened);
			Assert.False(PlayerProfile.Exists(PROFILE));
			Assert.False(ContinueEnabled(CreateMenu()));
		}

		[Fact]
		public void ADamagedOrOlderSaveIsRemovedAndCannotBeContinued()
		{
			StartProgram();
			string dir = Tools.GetProfilePath(PROFILE);
			System.IO.Directory.CreateDirectory(dir);
			// A save file that cannot be read: building the menu, while it checks Continue,
			// deletes the whole profile directory.
			System.IO.File.WriteAllText(dir + "game_data.dat", "damaged");
			MainMenuManager menu = CreateMenu();
			Assert.False(ContinueEnabled(menu));
			Assert.False(System.IO.Directory.Exists(dir));

			ValueDictionary old = new ValueDictionary();
			// A save one version below PlayerGameData.VERSION: LoadGame deletes it and leaves no
			// active profile.
			old["version"] = PlayerGameData.VERSION - 1;
			JSON.SaveSecure(dir + "game_data.dat", old, "SAVE_DATA_PASSWORD_PLACEHOLDER");
			menu.LoadGame();
			Assert.False(System.IO.Directory.Exists(dir));
			Assert.Null(PlayerProfile.instance);
			Assert.Empty(m_log);
		}

		[Fact]
		public void ContinueReturnsToTheLocationLeftThroughAnEntry()
		{
			EnterWorld(m => m.SelectPlayerIngvar());
			TakeEntry("e001_0");
			Run(() => Application.loadedLevelName == "location_002_0" && !LoadManager.instance.isLoading);
			Player.instance.position = new Vector3(1f, 0f, 2f);
			// The event trigger state belongs to the location's data, and the check after Continue
			// shows it is saved with that location.
			SceneData.instance.SetEventTrigger("bridge", true, 5f);
			LoadManager.instance.StartLoadMainScene();
			Run(() => Application.loadedLevelName == "main" && !LoadManager.instance.isLoading);
			CreateMenu().LoadGame();
			Run(() => Tools.GetSceneType() == SceneType.World && !LoadManager.instance.isLoading);
			Assert.Equal("location_002_0", Application.loadedLevelName);
			Assert.Equal(new Vector3(1f, 0f, 2f), Player.instance.position);
			Assert.True(SceneData.instance.EventTriggerIsActivated("bridge"));
			Assert.Empty(m_log);
		}

	}
}
