/*
 * Keeps video options in one dictionary that Settings serializes under its video section.
 * Deserialize replaces the whole dictionary, so a key missing from the file falls back to the
 * default each getter passes to GetValue. Setters only change stored values. Nothing reaches the
 * screen until Apply routes through VideoManager.OnApplySettings, and nothing reaches disk until
 * Settings.Save.
 */
namespace fs
{
    public sealed class Video : Singleton<Video>, ISerializable
    {
        public Video()
        { }

        public Value Serialize()
        {
            return new Value(m_pSettings);
        }

        public bool Deserialize(Value value)
        {
            // Whatever keys were held before are discarded; the loaded dictionary becomes the
            // whole state.
            m_pSettings = value.ToDictionary();
            return true;
        }

        private void SetSetting(string name, Value value)
        {
            m_pSettings[name] = value;
        }

        /// <summary>
        /// Quality levels are stored as the enum's integer value, which the getters cast back.
        /// </summary>
        private void SetQuality(string name, QualityType value)
        {
            SetSetting(name, new Value((int)value));
        }

        public static void Apply()
        {
            // Requires a VideoManager to have run Awake; otherwise instance is null and this
            // throws. Value.invalid is passed because the video branch of OnApplySettings reads
            // the options through these properties rather than from its argument.
            VideoManager.instance.OnApplySettings(SettingsType.Video, Value.invalid);
        }

        public static bool fullscreen
        {
            // Defaults to fullscreen when the key is absent; VideoManager compares this with
            // Screen.fullScreen to decide whether to reset the mode.
            get { return Video.instance.m_pSettings.GetValue("fullscreen", true); }
            set { Video.instance.SetSetting("fullscreen", new Value(value)); }
        }

        public static Vector2i resolution
        {
            // When no resolution is stored, 800x600 is returned. A stored 0x0 is not replaced
            // here, but it makes VideoManager use the desktop resolution.
            get { return Video.instance.m_pSettings.GetValue("resolution", new Vector2i(800, 600)); }
            set { Video.instance.SetSetting("resolution", new Value(value)); }
        }

        public static QualityType shadowResolution
        {
            get { return (QualityType)Video.instance.m_pSettings.GetValue("shadow_resolution", 3); }
            set { Video.instance.SetQuality("shadow_resolution", value); }
        }

        public static QualityType shadowFilter
        {
            get { return (QualityType)Video.instance.m_pSettings.GetValue("shadow_filter", 3); }
            set { Video.instance.SetQuality("shadow_filter", value); }
        }

        public static QualityType shadowQuality
        {
            // Falls back to 6, where the other quality getters fall back to 3. VideoManager also
            // uses this value as the QualitySettings level index.
            get { return (QualityType)Video.instance.m_pSettings.GetValue("shadow_quality", 6); }
            set { Video.instance.SetQuality("shadow_quality", value); }
        }

        public static QualityType ssao
        {
            get { return (QualityType)Video.instance.m_pSettings.GetValue("ssao", 3); }
            set { Video.instance.SetQuality("ssao", value); }
        }

        public static QualityType hdof
        {
            get { return (QualityType)Video.instance.m_pSettings.GetValue("hdof", 3); }
            set { Video.instance.SetQuality("hdof", value); }
        }

        public static bool fxaa
        {
            get { return Video.instance.m_pSettings.GetValue("fxaa", false); }
            set { Video.instance.SetSetting("fxaa", new Value(value)); }
        }

        public static AntiAliasingType antiAliasing
        {
            get { return (AntiAliasingType)Video.instance.m_pSettings.GetValue("anti_aliasing", 0); }
            set { Video.instance.SetSetting("anti_aliasing", new Value((int)value)); }
        }

        public static VSyncType vsync
        {
            get { return (VSyncType)Video.instance.m_pSettings.GetValue("vsync", 0); }
            // Stored as an int that VideoManager copies straight into QualitySettings.vSyncCount.
            set { Video.instance.SetSetting("vsync", new Value((int)value)); }
        }

        public static QualityType textureQuality
        {
            get { return (QualityType)Video.instance.m_pSettings.GetValue("texture_quality", 3); }
            set { Video.instance.SetQuality("texture_quality", value); }
        }

        public static QualityType lightQuality
        {
            get { return (QualityType)Video.instance.m_pSettings.GetValue("light_quality", 3); }
            // When settings are applied, the integer value also becomes
            // QualitySettings.pixelLightCount.
            set { Video.instance.SetQuality("light_quality", value); }
        }

        public static QualityType effectsQuality
        {
            get { return (QualityType)Video.instance.m_pSettings.GetValue("effects_quality", 3); }
            set { Video.instance.SetQuality("effects_quality", value); }
        }

        public static QualityType physicsQuality
        {
            get { return (QualityType)Video.instance.m_pSettings.GetValue("physics_quality", 3); }
            set { Video.instance.SetQuality("physics_quality", value); }
        }

        public static QualityType animationQuality
        {
            get { return (QualityType)Video.instance.m_pSettings.GetValue("animation_quality", 3); }
            set { Video.instance.SetQuality("animation_quality", value); }
        }

        public static float contrast
        {
            get { return Video.instance.m_pSettings.GetValue("contrast", 1.0f); }
            set { Video.instance.m_pSettings["contrast"] = value; }
        }

        public static float brightness
        {
            get { return Video.instance.m_pSettings.GetValue("brightness", 0.0f); }
            set { Video.instance.m_pSettings["brightness"] = value; }
        }

        private ValueDictionary m_pSettings = new ValueDictionary();
    }
}
