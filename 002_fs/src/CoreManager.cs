using UnityEngine;

namespace fs
{
	/// <summary>
	/// Signals the core manager sends to the objects connected to it.
	/// </summary>
	public enum CoreSignal
	{
		Pause = 1,
		Resume = 2,
	}

	/// <summary>
	/// The game's clock. While paused the game's delta times are 0 and the real ones go on;
	/// logic time runs at logicTimeScale times game time (faster while resting or travelling).
	/// </summary>
	public sealed class CoreManager : Manager
	{
		#region Unity

		protected override void Awake()
		{
			base.Awake();
			s_instance = this;
			// The logic clock starts with the core (a float run on for long loses its small steps).
			s_logicTime = 0f;
			Consts.Init();
		}

		/// <summary>
		/// Once every manager of the scene is awake, the saved settings (or the defaults) are read
		/// and applied, the language with them.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			Settings.Load();
			Control.Apply();
			Video.Apply();
			Audio.Apply();
			Game.Apply();
		}

		private void Update()
		{
			s_logicTime += logicDeltaTime;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (s_instance == this)
				s_instance = null;
		}

		#endregion

		#region Public

		public static void Pause()
		{
			if (s_isPaused)
				return;
			s_isPaused = true;
			if (s_instance != null)
				s_instance.EmitSignal((int)CoreSignal.Pause);
		}

		public static void Resume()
		{
			if (!s_isPaused)
				return;
			s_isPaused = false;
			if (s_instance != null)
				s_instance.EmitSignal((int)CoreSignal.Resume);
		}

		/// <summary>
		/// True on every n-th frame, for work that need not run each frame.
		/// </summary>
		public static bool FrameIsUpdatable(int n)
		{
			return n <= 1 || frame % n == 0;
		}

		#endregion

		#region Properties

		public override int type { get { return Types.MANAGER_CORE; } }

		public static CoreManager instance { get { return s_instance; } }

		public static bool isPaused { get { return s_isPaused; } }

		public static int frame { get { return Time.frameCount; } }

		public static float time { get { return Time.time; } }

		public static float deltaTime { get { return s_isPaused ? 0f : Time.deltaTime; } }

		public static float fixedDeltaTime { get { return s_isPaused ? 0f : Time.fixedDeltaTime; } }

		/// <summary>
		/// Time of the last frame, running on while paused.
		/// </summary>
		public static float realDeltaTime { get { return Time.unscaledDeltaTime; } }

		public static float logicTimeScale
		{
			get { return s_logicTimeScale; }
			set { s_logicTimeScale = value; }
		}

		public static float logicDeltaTime { get { return deltaTime * s_logicTimeScale; } }

		public static float logicTime { get { return s_logicTime; } }

		#endregion

		#region Fields

		private static CoreManager s_instance;
		private static bool s_isPaused;
		private static float s_logicTimeScale = 1f;
		private static float s_logicTime;

		#endregion
	}
}
