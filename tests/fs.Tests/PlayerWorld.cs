using UnityEngine;
using static fs.Tests.GameTest;

namespace fs.Tests
{
	/// <summary>
	/// The engine's part for the character jobs: the objects a world scene holds (the managers of
	/// core/_Scene, core/_Weather and core/_Camera, the minimap prefab SceneManager instantiates, a
	/// floor) and the player prefab at its info's path (with the snow source's), which the game's own Player.Spawn
	/// instantiates.
	/// </summary>
	public static class PlayerWorld
	{
		public static Player Create(int chrId = 101000)
		{
			CreateScene();
			return SpawnPlayer(chrId);
		}

		public static void CreateScene()
		{
			EngineHost.SetPrefab(Consts.P_MINIMAP, new GameObject("minimap"));
			// The managers of the first scene that stay for the world.
			GameObject core = new GameObject("_Core");
			core.AddComponent<InputManager>();
			core.AddComponent<VideoManager>();
			core.AddComponent<AudioReverbFilter>();
			core.AddComponent<AudioManager>();
			core.AddComponent<CoreManager>();

			GameObject scene = new GameObject("_Scene");
			scene.AddComponent<SceneManager>();
			scene.AddComponent<NoiseManager>();
			scene.AddComponent<FootStepManager>();

			GameObject weatherObject = new GameObject("_Weather");
			weatherObject.SetActive(false);
			WeatherManager weather = weatherObject.AddComponent<WeatherManager>();
			weather.m_sun = Child(weatherObject, "sun").AddComponent<Light>();
			weather.m_snowSystem = weatherObject.AddComponent<ParticleSystem>();
			weather.m_windLightSource = weatherObject.AddComponent<AudioSource>();
			weather.m_windMediumSource = weatherObject.AddComponent<AudioSource>();
			weather.m_windHighSource = weatherObject.AddComponent<AudioSource>();
			weatherObject.SetActive(true);

			GameObject cam = new GameObject("_Camera") { tag = "MainCamera" };
			cam.SetActive(false);
			cam.AddComponent<Camera>();
			cam.AddComponent<UnityStandardAssets.ImageEffects.Antialiasing>();
			cam.AddComponent<UnityStandardAssets.ImageEffects.ScreenSpaceAmbientObscurance>();
			cam.AddComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>();
			cam.AddComponent<HeightDepthOfField>();
			cam.AddComponent<FrostEffect>();
			cam.AddComponent<HearingEffect>();
			cam.AddComponent<BloodVignetteEffect>();
			PlayerCamera pc = cam.AddComponent<PlayerCamera>();
			pc.m_hearingCamera = Child(cam, "hearing").AddComponent<Camera>();
			pc.m_frostEffectCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			cam.SetActive(true);

			// A world load ends resumed (SceneManager.OnLoadSceneCompleted); this scene is built
			// without the loader, and the pause of an earlier test outlives EngineHost.Reset.
			CoreManager.Resume();

			// The floor under the player: the fall detector's trigger meets it as the engine would.
			GameObject floor = new GameObject("floor") { layer = LayerMask.NameToLayer("Terrain") };
			floor.AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);
			floor.transform.position = new Vector3(0f, -0.5f, 0f);

		}

		/// <summary>
		/// The scene's managers start before the player is spawned into it (as the world load
		/// does it, a frame later).
		/// </summary>
		public static Player SpawnPlayer(int chrId = 101000)
		{
			EngineHost.RunFrame();
			PlayerData data = ObjectTools.CreateBaseEntityData(chrId) as PlayerData;
			EngineHost.SetPrefab(data.baseEntityInfo.prefab, PlayerPrefab());
			Player player = Player.Spawn(data, Vector3.zero, Quaternion.identity);
			player.GetComponentInChildren<FallDetector>().SendMessage("OnTriggerEnter", GameObject.Find("floor").GetComponent<Collider>());
			return player;
		}

		/// <summary>The prefab of the hidden snow source that the player spawns to dig in.</summary>
		internal static void SnowSourcePrefab()
		{
			EngineHost.SetPrefab(InfoManager.GetInfo(807003).prefab, new GameObject("snowdrift", typeof(ResourceSource)));
		}

		/// <summary>
		/// The player prefab: body, colliders, animator, audio, hands and the fall detector.
		/// </summary>
		internal static GameObject PlayerPrefab()
		{
			SnowSourcePrefab();
			GameObject go = new GameObject("player") { tag = "Player" };
			go.SetActive(false);
			go.AddComponent<Rigidbody>();
			CapsuleCollider capsule = go.AddComponent<CapsuleCollider>();
			capsule.height = 2f;
			capsule.center = Vector3.up;
			go.AddComponent<FogOfWar>();
			// The animator controller's state machine behaviour tells the player of its states.
			go.AddComponent<Animator>().behaviours.Add(ScriptableObject.CreateInstance<AnimStateMachineBahaviour>());
			go.AddComponent<LineRenderer>();
			go.AddComponent<Highlightable>();
			Player p = go.AddComponent<Player>();
			p.m_footStepsAudioSource = go.AddComponent<AudioSource>();
			p.m_baseAudioSource = go.AddComponent<AudioSource>();
			p.m_actionAudioSource = go.AddComponent<AudioSource>();
			p.m_boundsCollider = Child(go, "bounds").AddComponent<BoxCollider>();
			p.m_boundsCrouchCollider = Child(go, "bounds_crouch").AddComponent<BoxCollider>();
			p.m_handsPivots.Add(Child(go, "hand_l").transform);
			p.m_handsPivots.Add(Child(go, "hand_r").transform);
			p.m_flashligthPivot = Child(go, "flashlight").transform;
			p.m_upperBody = Child(go, "spine").transform;
			p.m_fallDetector = Child(go, "fall_detector").AddComponent<FallDetector>();
			return go;
		}
	}
}
