/*
 * Drives every scene change in the game through one coroutine at a time, tracked in
 * m_pCurrentOperation: each Start* method refuses to begin while another load is running, and each
 * coroutine clears the field itself when it finishes. On start it checks that it is running in the
 * PreLoad scene, quitting otherwise, and then loads the main scene. A world load first writes the
 * player's position parameters into the profile, then loads the scene data and the level. After
 * that, PrepareWorldScene rebuilds the player, camera and vehicle from the stored position type.
 * Loading the main scene saves world state first and then tears the world objects down.
 */
using System;
using System.Collections;
using UnityEngine;

namespace fs
{
	[AddComponentMenu("Bluefin Works/Managers/Load Manager")]
	public sealed class LoadManager : Manager
	{
		/// <summary>
		/// Signal id that LoadWorldSceneProcess emits through EmitSignal once the new world scene
		/// is prepared, after m_pCurrentOperation has been cleared.
		/// </summary>
		public const int ON_LOAD_COMPLETED = 1;
		private static LoadManager s_instance = null;
		
		/// <summary>
		/// Handle of the running load coroutine. While it is non-null, isLoading is true and every
		/// Start* method returns false without doing anything.
		/// </summary>
		private Coroutine m_pCurrentOperation;
		/// <summary>
		/// Request read by LoadWorldSceneProcess. It is stored before the coroutine starts so the
		/// coroutine can read it on its first step.
		/// </summary>
		private LoadSceneData m_pLoadSceneData;
		
		public static LoadManager instance
		{
			get
			{
				return s_instance;
			}
		}
		
		public override int type
		{
			get
			{
				return Types.MANAGER_LOAD;
			}
		}
		
		public bool isLoading
		{
			get
			{
				return m_pCurrentOperation != null;
			}
		}
		
		protected override void Awake()
		{
			// A second LoadManager removes only its own component and skips base.Awake, so the
			// first instance stays registered.
			if (s_instance != null)
			{
				Destroy(this);
				return;
			}
			base.Awake();
			s_instance = this;
		}
		
		protected override void Start()
		{
			base.Start();
			
			var sceneType = Tools.GetSceneType();
			
			// Any scene other than PreLoad quits the application here, so the automatic main scene
			// load below starts only from the PreLoad scene.
			if (sceneType != SceneType.PreLoad)
			{
				Log.Error("An error in the PreLoad scene!");
				Application.Quit();
				return;
			}
			
			StartLoadMainScene();
		}
		
		/// <summary>
		/// Replaces any profile stored under uid with a new one that has empty player, world and
		/// game sections. It saves an Entry-type position that points at the story-mode start
		/// location, which makes PrepareWorldScene look the spawn up by that entry uid.
		/// </summary>
		private PlayerProfile CreateProfile(string uid)
		{
			PlayerProfile.Remove(uid);
			
			var tempProfile = PlayerProfile.Create(Value.invalid, uid);
			
			var gameDataDict = new ValueDictionary();
			gameDataDict["player"] = new ValueDictionary();
			gameDataDict["world"] = new ValueDictionary();
			gameDataDict["game"] = new ValueDictionary();
			
			tempProfile.CreateGameData(gameDataDict.ToValue());
			
			var parameters = new ValueDictionary();
			// These five position keys are the same set that SaveWorldScene and
			// LoadWorldSceneProcess write. PrepareWorldScene reads the type, entry, position and
			// rotation back.
			parameters["player_position_type"] = (int)PlayerPositionType.Entry;
			parameters["player_position"] = Vector3.zero;
			parameters["player_rotation"] = Vector3.zero;
			parameters["player_position_entry"] = InfoManager.worldInfo.storyModeStartLocation.uid;
			parameters["player_position_scene"] = String.Empty;
			
			tempProfile.Save(parameters);
			
			return tempProfile;
		}
		
		private void Update()
		{
			
		}
		
		#region LoadWorldScene
		/// <summary>
		/// Creates the weather, camera and scene core objects only when their singleton is missing,
		/// so repeated world loads reuse existing ones. LoadWorldSceneProcess calls it after the
		/// scene data loads and before the level loads.
		/// </summary>
		public void SetupWorldScene()
		{
			if (WeatherManager.instance == null)
				Tools.Instantiate("core/_Weather");
			
			if (PlayerCamera.instance == null)
				Tools.Instantiate("core/_Camera");
			
			if (SceneManager.instance == null)
				Tools.Instantiate("core/_Scene");
		}
		
		/// <summary>
		/// Disables the player and resets the per-scene managers before a new world scene is
		/// loaded. Each one is null-checked because any of them may be absent.
		/// </summary>
		public void ResetWorldScene()
		{
			if (Player.instance != null)
				Player.instance.SetEnabled(false);
			
			if (DecalManager.instance != null)
				DecalManager.instance.Reset();
			
			if (FootStepManager.instance != null)
				FootStepManager.instance.Reset();
			
			if (WeatherManager.instance != null)
				WeatherManager.instance.Reset();
			
			if (SceneUIManager.instance != null)
				SceneUIManager.instance.Reset();
		}
		#endregion
		
		#region LoadMainScene
		/// <summary>
		/// Destroys the objects that SetupWorldScene creates and despawns the player; this runs
		/// before the "main" level is loaded.
		/// </summary>
		public void SetupMainScene()
		{
			if (WeatherManager.instance != null)
				Tools.Destroy(WeatherManager.instance.gameObject);
			
			if (PlayerCamera.instance != null)
				Tools.Destroy(PlayerCamera.instance.gameObject);
			
			if (SceneManager.instance != null)
				Tools.Destroy(SceneManager.instance.gameObject);
			
			if (Player.instance != null)
				Player.instance.Despawn();
		}
		
		public void ResetMainScene()
		{
			if (UIManager.instance != null)
				UIManager.instance.Reset();
		}
		#endregion
		
		private void PrepareMainScene()
		{
			if (UIManager.instance != null)
			{
				UIManager.instance.Prepare();
			}
		}
		
		/// <summary>
		/// Runs after the level has finished loading. It prepares the scene managers, chooses a
		/// starting pose from the stored position type, then places the player, aligns the camera
		/// and restores any saved vehicle.
		/// </summary>
		private void PrepareWorldScene()
		{
			if (SceneManager.instance != null)
			{
				SceneManager.instance.Prepare();
			}
			
			if (DecalManager.instance != null)
			{
				DecalManager.instance.Prepare();
			}
			
			if (FootStepManager.instance != null)
			{
				FootStepManager.instance.Prepare();
			}
			
			if (WeatherManager.instance != null)
			{
				WeatherManager.instance.Prepare();
			}
			
			if (PathManager.instance != null)
			{
				PathManager.instance.Prepare();
			}
			
			PlayerGameData data = PlayerGameData.instance;
			
			var paramss = data.loadedPlayerPosition;
			// For example, type Position with a stored rotation of (0, 90, 0) gives
			// Quaternion.Euler(0, 90, 0) and skips every spawn lookup. The Spawn, Entry and Map
			// cases all take their pose from a Spawn point found by SceneManager.
			var posType = (PlayerPositionType)paramss["player_position_type"].ToInt();
			Spawn spawn = null;
			
			Vector3 position = Vector3.zero;
			Quaternion rotation = Quaternion.identity;
			
			switch (posType)
			{
				case PlayerPositionType.Spawn:
				// Unknown type values fall into the Spawn case and use a random player spawn
				// point.
				default:
					spawn = SceneManager.instance.GetRandomSpawnPlayerPoint();
					position = spawn.position;
					rotation = spawn.rotation;
					break;
				case PlayerPositionType.Entry:
					spawn = SceneManager.instance.GetEntrySpawn((string)paramss["player_position_entry"]);
					position = spawn.position;
					rotation = spawn.rotation;
					break;
				case PlayerPositionType.Position:
					position = (Vector3)paramss["player_position"];
					rotation = Quaternion.Euler((Vector3)paramss["player_rotation"]);
					break;
				case PlayerPositionType.Map:
					// The Map case picks a random entry point of the current map's scene,
					// mirroring the entry that SaveWorldScene stores for the Map type.
					spawn = SceneManager.instance.GetEntrySpawn(WorldData.instance.GetCurrentMapElement(false).scene.GetRandomEntryPoint());
					position = spawn.position;
					rotation = spawn.rotation;
					break;
			}
			
			var player = Player.instance;
			// An existing player is reused; a new one is spawned from the profile's player only
			// when no instance exists.
			if (player == null)
				player = Player.Spawn(PlayerProfile.instance.player, position, rotation);
			if (player == null)
			{
				Log.Error("Spawn Player error!");
				return;
			}
			
			player.Deserialize(PlayerProfile.instance.data.loadedPlayerData);
			player.Setup(new ValueDictionary());
			
			// The pose is assigned after Deserialize and Setup, so the computed position and
			// rotation are applied after those two calls.
			player.position = position;
			player.rotation = rotation;
			
			player.SetEnabled(true);
			player.UpdateSignal();
			
			// The camera is found by the MainCamera tag and snapped to the player's rotation
			// before it updates its target.
			var playerCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<PlayerCamera>();
			playerCamera.SetRotationImmediately(rotation);
			playerCamera.UpdateTarget();
			
			if (SceneUIManager.instance != null)
			{
				SceneUIManager.instance.Prepare();
			}
			
			// When vehicle data was saved, the vehicle is rebuilt from its object_id and spawned
			// at the player's pose. It goes on the floor whose saved uid is read, with an empty
			// uid when the key is missing, and is then deserialized and set up.
			if (PlayerGameData.instance.loadedVehicleData != null)
			{
				var vdata = PlayerGameData.instance.loadedVehicleData;
				var floor = SceneManager.instance.GetFloorByUid(vdata.GetValue<string>("floor_uid", string.Empty));
				var vehData = ObjectTools.CreateBaseEntityData((int)vdata["object_id"], vdata) as VehicleData;
				var vehicle = ObjectTools.SpawnBaseEntity(vehData, Player.instance.position, Player.instance.rotation, floor) as Vehicle;
				
				vehicle.Deserialize(vdata);
				vehicle.Setup(SceneManager.instance.GetElementParameters(vdata));
			}
		}
		
		/// <summary>
		/// Performs the same destruction as the first three steps of SetupMainScene but leaves the
		/// player in place.
		/// </summary>
		public void ClearWorldScene()
		{
			if (WeatherManager.instance != null)
				Tools.Destroy(WeatherManager.instance.gameObject);
			
			if (PlayerCamera.instance != null)
				Tools.Destroy(PlayerCamera.instance.gameObject);
			
			if (SceneManager.instance != null)
				Tools.Destroy(SceneManager.instance.gameObject);
		}
		
		/// <summary>
		/// Returns false when a load is already running; otherwise returns whether the coroutine
		/// handle was obtained.
		/// </summary>
		public bool StartLoadMainScene()
		{
			if (m_pCurrentOperation != null)
				return false;
			
			m_pCurrentOperation = Coroutine.StartCoroutineWithResult(this, LoadMainSceneProccess());
			return m_pCurrentOperation != null;
		}
		
		private IEnumerator LoadMainSceneProccess()
		{
			UIManager.instance.ActivateLoadingScreen(true);
			yield return StartCoroutine(Coroutine.WaitForRealSeconds(2.0f));
			
			// Saving happens before SetupMainScene because SaveWorldScene reads Player.instance
			// and SceneManager.instance, which SetupMainScene despawns and destroys.
			SaveWorldScene();
			
			SetupMainScene();
			PrepareMainScene();
			
			Application.LoadLevel("main");
			
			UIManager.instance.ActivateFade(true, Consts.C_LOADSCENE_FADE_TIME);
			yield return StartCoroutine(Coroutine.WaitForRealSeconds(0.3f));
			
			UIManager.instance.ActivateLoadingScreen(false);
			UIManager.instance.ActivateFade(false, Consts.C_LOADSCENE_FADE_TIME);
			
			// The operation is cleared before the caches are cleared, so isLoading is already
			// false at that point.
			m_pCurrentOperation = null;
			
			if (InfoManager.instance != null)
				InfoManager.instance.ClearCaches();
		}
		
		public bool StartLoadIntroScene()
		{
			if (m_pCurrentOperation != null)
				return false;
			
			m_pCurrentOperation = Coroutine.StartCoroutineWithResult(this, LoadIntroSceneProccess());
			return m_pCurrentOperation != null;
		}
		
		private IEnumerator LoadIntroSceneProccess()
		{
			UIManager.instance.ActivateLoadingScreen(true);
			yield return StartCoroutine(Coroutine.WaitForRealSeconds(2.0f));
			
			ResetMainScene();
			
			Application.LoadLevel("location_000_0");
			
			UIManager.instance.ActivateFade(true, Consts.C_LOADSCENE_FADE_TIME);
			yield return StartCoroutine(Coroutine.WaitForRealSeconds(0.3f));
			
			UIManager.instance.ActivateLoadingScreen(false);
			// Unlike the main scene load, the intro load removes its fade at once with a duration
			// of 0.
			UIManager.instance.ActivateFade(false, 0f);
			
			m_pCurrentOperation = null;
		}
		
		public bool StartLoadOutroScene()
		{
			if (m_pCurrentOperation != null)
				return false;
			
			m_pCurrentOperation = Coroutine.StartCoroutineWithResult(this, LoadOutroSceneProccess());
			return m_pCurrentOperation != null;
		}
		
		private IEnumerator LoadOutroSceneProccess()
		{
			UIManager.instance.ActivateLoadingScreen(true);
			yield return StartCoroutine(Coroutine.WaitForRealSeconds(2.0f));
			
			// The world objects are despawned and destroyed here, before "location_000_1" is
			// loaded.
			if (Player.instance != null)
				Player.instance.Despawn();
			
			if (WeatherManager.instance != null)
				Tools.Destroy(WeatherManager.instance.gameObject);
			
			if (PlayerCamera.instance != null)
				Tools.Destroy(PlayerCamera.instance.gameObject);
			
			if (SceneUIManager.instance != null)
			{
				SceneUIManager.instance.Reset();
				Destroy(SceneUIManager.instance);
			}
			
			if (DecalManager.instance != null)
				Destroy(DecalManager.instance);
			
			if (FootStepManager.instance != null)
				Destroy(FootStepManager.instance);
			
			if (WeatherManager.instance != null)
				Destroy(WeatherManager.instance);
			
			Application.LoadLevel("location_000_1");
			
			UIManager.instance.ActivateFade(true, Consts.C_LOADSCENE_FADE_TIME);
			yield return StartCoroutine(Coroutine.WaitForRealSeconds(0.3f));
			
			UIManager.instance.ActivateLoadingScreen(false);
			UIManager.instance.ActivateFade(false, 1.0f);
			
			m_pCurrentOperation = null;
		}
		
		/// <summary>
		/// The HUD is hidden only when the load is accepted, because a refused call returns before
		/// reaching it.
		/// </summary>
		public bool StartLoadWorldScene(LoadSceneData data)
		{
			if (m_pCurrentOperation != null)
				return false;
			
			m_pLoadSceneData = data;
			
			if (SceneUIManager.instance != null)
			{
				SceneUIManager.instance.SetHudVisibility(false);
			}
			
			m_pCurrentOperation = Coroutine.StartCoroutineWithResult(this, LoadWorldSceneProcess());
			return m_pCurrentOperation != null;
		}
		
		/// <summary>
		/// Returns false without saving when there is no scene manager or no active profile. With
		/// no player, the profile is still saved, with empty parameters. Outside any scene, the Map
		/// type is stored with a random entry point, falling back to a random map when there is no
		/// current one. Inside a scene, the player's exact position and Euler rotation are stored.
		/// </summary>
		public bool SaveWorldScene()
		{
		    if (SceneManager.instance == null || PlayerProfile.instance == null || !PlayerProfile.instance.isActived)
				return false;
			
			var parameters = new ValueDictionary();
			
			if (Player.instance != null)
			{
				var map = WorldData.instance.GetCurrentMapElement(false);
				
				if (WorldData.instance.currentScene == null)
				{
					if (map == null)
						map = WorldData.instance.GetRandomMapElement();
					
					parameters["player_position_type"] = (int)PlayerPositionType.Map;
					parameters["player_position_entry"] = map.scene.GetRandomEntryPoint().uid;
					parameters["player_position_scene"] = map.id;
					parameters["player_position"] = Vector3.zero;
					parameters["player_rotation"] = Vector3.zero;
				}
				else
				{
					parameters["player_position_type"] = (int)PlayerPositionType.Position;
					parameters["player_position_entry"] = String.Empty;
					parameters["player_position_scene"] = (map != null ? map.id : String.Empty);
					parameters["player_position"] = Player.instance.position;
					parameters["player_rotation"] = Player.instance.rotation.eulerAngles;
				}
			}
			if (SteamworksManager.statsValid)
			{
				SteamworksManager.stats.SaveStats();
			}
			// The result is the profile's save result; the stats save above does not affect it.
			return PlayerProfile.instance.Save(parameters);
		}
		
		private IEnumerator LoadWorldSceneProcess()
		{
			// The screen is faded out, either over the fade time or at once, before the loading
			// screen replaces it and the fade is removed.
			if (m_pLoadSceneData.fadeIn)
			{
				UIManager.instance.ActivateFade(true, Consts.C_LOADSCENE_FADE_TIME);
				yield return StartCoroutine(Coroutine.WaitForRealSeconds(0.3f));
			}
			else
			{
				UIManager.instance.ActivateFade(true, 0.0f);
			}
			
			UIManager.instance.ActivateLoadingScreen(true);
			UIManager.instance.ActivateFade(false, 0.0f);
			ResetMainScene();
			ResetWorldScene();
			
			var location = m_pLoadSceneData.scene;
			var world = WorldData.instance;
			var gameData = PlayerGameData.instance;
			
			// Position parameters are saved only for transitions; a selfLoad or firstLoad keeps
			// whatever the profile already holds. Outside any scene, the Map type with the
			// requested entry is stored. With an entry, the Entry type is stored. With a live
			// player, the Position type is stored. Otherwise, the Spawn type is stored.
			if (!m_pLoadSceneData.selfLoad && !m_pLoadSceneData.firstLoad)
			{
				var parameters = new ValueDictionary();
				var curLoc = world.GetCurrentMapElement(false);
				
				if (world.currentScene == null)
				{
					parameters["player_position_type"] = (int)PlayerPositionType.Map;
					parameters["player_position_entry"] = m_pLoadSceneData.entry.uid;
					parameters["player_position_scene"] = location.id;
					parameters["player_position"] = Vector3.zero;
					parameters["player_rotation"] = Vector3.zero;
				}
				else if (m_pLoadSceneData.entry != null)
				{
					parameters["player_position_type"] = (int)PlayerPositionType.Entry;
					parameters["player_position_entry"] = m_pLoadSceneData.entry.uid;
					
					parameters["player_position_scene"] = curLoc.id;
					parameters["player_position"] = Vector3.zero;
					parameters["player_rotation"] = Vector3.zero;
				}
				else if (Player.instance != null)
				{
					parameters["player_position_type"] = (int)PlayerPositionType.Position;
					parameters["player_position_entry"] = String.Empty;
					parameters["player_position_scene"] = curLoc.id;
					parameters["player_position"] = Player.instance.position;
					parameters["player_rotation"] = Player.instance.rotation.eulerAngles;
				}
				else
				{
					parameters["player_position_type"] = (int)PlayerPositionType.Spawn;
					parameters["player_position_entry"] = String.Empty;
					parameters["player_position_scene"] = curLoc.id;
					parameters["player_position"] = Vector3.zero;
					parameters["player_rotation"] = Vector3.zero;
				}
				
				PlayerProfile.instance.Save(parameters);
			}
			
			// If this fails, the coroutine clears m_pCurrentOperation and hides the loading screen
			// before it ends, so later Start* calls can run.
			if (!world.LoadScene(m_pLoadSceneData.scene))
			{
				Log.Error("Can't load scene data '" + (location != null ? location.id + " - " + location.scene.name : "null") + "'");
				m_pCurrentOperation = null;
				UIManager.instance.ActivateLoadingScreen(false);
				yield break;
			}
			
			SetupWorldScene();
			
			Log.Info("Start level loading : " + location.scene.name);
			// A selfLoad skips the asynchronous level load and prepares the level that is already
			// open.
			if (!m_pLoadSceneData.selfLoad)
			{
				var operation = Application.LoadLevelAsync(location.scene.id);
				if (operation == null)
				{
					Log.Error("Can't load scene '" + location.scene.id + " - " + location.scene.name + "'");
					m_pCurrentOperation = null;
					UIManager.instance.ActivateLoadingScreen(false);
					yield break;
				}
				
				Log.Info("Waiting while scene loading ...");
				// The loop yields once per frame until the level has finished loading, and only
				// then lets PrepareWorldScene look for scene objects.
				while (!operation.isDone)
				{
					yield return null;
				}
			}
			
			PrepareWorldScene();
			
			if (world.currentScene != null)
			{
				// Scene save data is applied after PrepareWorldScene, so it runs on top of the
				// freshly placed player and managers.
				SceneManager.instance.Deserialize(world.currentScene.saveData);
			}
			
			if (WeatherManager.instance != null)
			{
				WeatherManager.instance.Deserialize(gameData.loadedAWTData);
			}
			
			Log.Info("World level loaded : " + location.scene.name);
			
			if (InfoManager.instance != null)
				InfoManager.instance.ClearCaches();
			
			yield return null;
			
			// The operation is cleared before the signal is emitted, so listeners of
			// ON_LOAD_COMPLETED see isLoading as false and may start another load.
			m_pCurrentOperation = null;
			EmitSignal(ON_LOAD_COMPLETED);
			
			if (m_pLoadSceneData.firstLoad)
			{
				// On the first load, a stored Map position opens the map UI instead of leaving the
				// player at a spawn.
				if (PlayerGameData.instance.loadedPlayerPosition["player_position_type"].ToInt() == (int)PlayerPositionType.Map)
				{
					SceneUIManager.instance.ShowMap();
				}
			}
			
			// Closing sequence: fade to black over the fade time or at once (with a 0.1 s wait),
			// hide the loading screen, then fade back in over the fade time or instantly,
			// depending on fadeOut.
			if (m_pLoadSceneData.fadeIn)
			{
				UIManager.instance.ActivateFade(true, Consts.C_LOADSCENE_FADE_TIME);
				yield return StartCoroutine(Coroutine.WaitForRealSeconds(0.3f));
			}
			else
			{
				UIManager.instance.ActivateFade(true, 0.0f);
				yield return StartCoroutine(Coroutine.WaitForRealSeconds(0.1f));
			}
			
			UIManager.instance.ActivateLoadingScreen(false);
			
			if (m_pLoadSceneData.fadeOut)
			{
				UIManager.instance.ActivateFade(false, Consts.C_LOADSCENE_FADE_TIME);
			}
			else
			{
				UIManager.instance.ActivateFade(false, 0.0f);
			}
		}
	}
}
