using System.Collections.Generic;
using System.Globalization;

namespace fs
{
	public enum Difficulty
	{
		Easy = 0,
		Hard = 1,
	}

	/// <summary>
	/// The game section of the settings: language, difficulty, intro and hints. As the other
	/// sections it keeps a loose dictionary and each property has its own default.
	/// </summary>
	public sealed class Game : Singleton<Game>, ISerializable
	{
		public Value Serialize()
		{
			return new Value(m_pSettings);
		}

		public bool Deserialize(Value value)
		{
			m_pSettings = value.ToDictionary() ?? new ValueDictionary();
			return true;
		}

		/// <summary>
		/// Loads the chosen language (once InfoManager has read the language tables) and tells
		/// the UI, and through it the texts, that the game settings changed.
		/// </summary>
		public static void Apply()
		{
			if (InfoManager.instance != null && InfoManager.availableLanguages.Count > 0)
				Tr.Load();
			if (UIManager.instance != null)
				UIManager.instance.OnApplySettings(SettingsType.Game, Game.instance.Serialize());
		}

		/// <summary>
		/// The available language matching the system's, else English, else the first one.
		/// </summary>
		public static string GetSystemLang()
		{
			string lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
			if (InfoManager.instance == null)
				return lang;
			Dictionary<string, LangInfo> langs = InfoManager.availableLanguages;
			if (langs.ContainsKey(lang))
				return lang;
			if (langs.ContainsKey("en"))
				return "en";
			foreach (string id in langs.Keys)
				return id;
			return lang;
		}

		public static string language
		{
			get { return Game.instance.m_pSettings.GetValue("language", string.Empty); }
			set { Game.instance.m_pSettings["language"] = value; }
		}

		public static Difficulty difficulty
		{
			get { return (Difficulty)Game.instance.m_pSettings.GetValue("difficulty", (int)Difficulty.Easy); }
			set { Game.instance.m_pSettings["difficulty"] = (int)value; }
		}

		public static bool skipIntro
		{
			get { return Game.instance.m_pSettings.GetValue("skip_intro", false); }
			set { Game.instance.m_pSettings["skip_intro"] = value; }
		}

		public static bool autoHints
		{
			get { return Game.instance.m_pSettings.GetValue("auto_hints", true); }
			set { Game.instance.m_pSettings["auto_hints"] = value; }
		}

		private ValueDictionary m_pSettings = new ValueDictionary();
	}
}
