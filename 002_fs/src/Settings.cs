/*
 * Persists all game settings as one JSON document with four sections, each owned by a separate
 * singleton. Load reads the file named by Tools.SettingsFile, or the bundled default_settings
 * resource when that file is absent, and Deserialize hands each section to its owner. Save
 * serializes the same four sections back to that file. Init also keeps the defaults resource in
 * memory for callers that need it.
 */
using UnityEngine;

namespace fs
{
    public sealed class Settings : Singleton<Settings>, ISerializable
    {
        public Settings()
        { }

        public Value Serialize()
        {
            var value = new Value(new ValueDictionary());
            value["control"] = Control.instance.Serialize();
            value["video"] = Video.instance.Serialize();
            value["audio"] = Audio.instance.Serialize();
            value["game"] = Game.instance.Serialize();
            return value;
        }

        public bool Deserialize(Value value)
        {
            Control.instance.Deserialize(value["control"]);
            Video.instance.Deserialize(value["video"]);
            Audio.instance.Deserialize(value["audio"]);
            Game.instance.Deserialize(value["game"]);
            // Always true: the results of the four section loads are not checked.
            return true;
        }

        public static bool Load()
        {
            string file = Tools.SettingsFile();

            bool newSettings = true;
            Value value;

            if (Tools.FileIsExists(file))
            {
                value = JSON.Load(file);
                newSettings = false;
            }
            else
            {
                value = JSON.LoadResource("default_settings");
            }

            bool result = Settings.instance.Deserialize(value);
            if (newSettings)
            {
                // Only on first run, the last entry of Screen.resolutions replaces the default
                // resolution. An empty array throws on index -1, and the catch leaves the default
                // in place. Nothing is written to disk until Save.
                try
                {
                    Resolution res = Screen.resolutions[Screen.resolutions.Length - 1];
                    Video.resolution = new Vector2i(res.width, res.height);
                }
                catch
                { }
            }
            return result;
        }

        protected override void Init()
        {
            m_pDefaultSettings = (ValueDictionary)JSON.LoadResource("default_settings");
        }

        public static void Save()
        {
            JSON.Save(Tools.SettingsFile(), Settings.instance.Serialize());
        }

        public static ValueDictionary defaultSettings
        {
            get { return Settings.instance.m_pDefaultSettings; }
        }

        private ValueDictionary m_pDefaultSettings;
    }
}
