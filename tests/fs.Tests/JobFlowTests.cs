using System.Collections.Generic;
using System.Reflection;
using alrato;
using UnityEngine;
using Xunit;

namespace fs.Tests
{
	public class JobFlowTests : GameTest
	{
		private const string PROFILE = PlayerProfile.C_DEFAULT_PROFILE_ID;
		private readonly List<string> m_errors = new List<string>();

		public JobFlowTests()
		{
			Application.logMessageReceived += OnLog;
		}

		public override void Dispose()
		{
			Application.logMessageReceived -= OnLog;
			PlayerProfile.Deactivate();
			base.Dispose();
		}

		private void OnLog(string text, string trace, LogType type)
		{
			if (type == LogType.Exception)
				m_errors.Add(text + "\n" + trace);
		}

		private static void Set(object target, string field, object value)
		{
			for (System.Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (f != null) { f.SetValue(target, value); return; }
			}
			throw new System.MissingFieldException(field);
		}

		private static void RunUntil(System.Func<bool> done, int max = 1000)
		{
			for (int i = 0; i < max && !done(); i++)
				EngineHost.RunFrame();
			Assert.True(done());
		}

		/// <summary>
		/// The pre_load scene: its managers, kept across level loads as the scene keeps them.
		/// LoadManager.Start loads the main scene.
		/// </summary>
		private void StartProgram()
		{
			LoadGameData();
			GameObject root = new GameObject("pre_load");
			root.SetActive(false);
			root.AddComponent<CoreManager>();
			root.AddComponent<InputManager>();
			UIManager ui = root.AddComponent<UIManager>();
			Set(ui, "m_pFadeEffect", new GameObject("fade").AddComponent<FadeEffect>());
			Set(ui, "m_pLoadingScreen", new GameObject("loading").AddComponent<UILoadingScreen>());
			root.AddComponent<LoadManager>();
			root.AddComponent<UIHandler>();
			root.AddComponent<QuestManager>();
			Object.DontDestroyOnLoad(root);
			root.SetActive(true);
			RunUntil(() => Application.loadedLevelName == "main" && !LoadManager.instance.isLoading);
		}

		/// <summary>The main scene's menu with its Continue button.</summary>
		private MainMenuManager CreateMenu()
		{
			GameObject go = new GameObject("menu");
			go.SetActive(false);
			MainMenuManager menu = go.AddComponent<MainMenuManager>();
			Set(menu, "m_pBtnContinue", new GameObject("continue").AddComponent<UIButton>());
			go.SetActive(true);
			return menu;
		}

		[Fact]
		public void Job3_NewGameAsChosenCharacter()
		{
			StartProgram();
			MainMenuManager menu = CreateMenu();
			menu.SelectPlayerMaria();
			menu.StartNewGame();
			RunUntil(() => Application.loadedLevelName == "location_000_0" && !LoadManager.instance.isLoading);

			Assert.Empty(m_errors);
			Assert.Equal(102000, PlayerProfile.instance.player.id);
			Assert.True(PlayerProfile.Exists(PROFILE));
			PlayerProfile saved = PlayerProfile.Load(PROFILE, Value.invalid);
			Assert.Equal(102000, saved.player.id);
		}
	}
}
