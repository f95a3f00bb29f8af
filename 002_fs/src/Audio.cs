/*
 * Keeps the audio volume settings in one dictionary on a singleton, read and written through
 * static properties and saved or loaded as a whole through Serialize and Deserialize. Setting a
 * volume only stores it; Apply is the separate step that calls AudioManager.OnApplySettings with
 * SettingsType.Audio.
 */
using UnityEngine;


using fs;

namespace fs {
public sealed class Audio : Singleton<Audio>, ISerializable {
    #region members
    ValueDictionary m_pSettings = new ValueDictionary();
    #endregion



    #region constructor/destructor

    public Audio() {
    }

    #endregion



    #region methods

    public Value Serialize() {
        return new Value(m_pSettings);
    }

    /// <summary>
    /// Replaces the whole dictionary, so any key missing from the loaded value reads back as 1
    /// through the getters below. It returns true whatever the input.
    /// </summary>
    public bool Deserialize(Value value) {
        m_pSettings = value.ToDictionary();

        return true;
    }

    public static void Apply() {
        AudioManager.instance.OnApplySettings(SettingsType.Audio, Value.invalid);
    }

    #endregion

    #region static methods

    /// <summary>
    /// Each property maps to one dictionary key, and a key that was never set reads as 1.
    /// </summary>
    public static float volume {
        set { Singleton<Audio>.instance.m_pSettings["volume"] = value; }
        get { return Singleton<Audio>.instance.m_pSettings.GetValue<float>("volume", 1f); }
    }

    public static float effectsVolume {
        set { Singleton<Audio>.instance.m_pSettings["volume_effects"] = value; }
        get { return Singleton<Audio>.instance.m_pSettings.GetValue<float>("volume_effects", 1f); }
    }

    public static float footStepsVolume {
        set { Singleton<Audio>.instance.m_pSettings["volume_foot_steps"] = value; }
        get { return Singleton<Audio>.instance.m_pSettings.GetValue<float>("volume_foot_steps", 1f); }
    }

    public static float musicVolume {
        set { Singleton<Audio>.instance.m_pSettings["volume_music"] = value; }
        get { return Singleton<Audio>.instance.m_pSettings.GetValue<float>("volume_music", 1f); }
    }

    public static float backgroundVolume {
        set { Singleton<Audio>.instance.m_pSettings["volume_background"] = value; }
        get { return Singleton<Audio>.instance.m_pSettings.GetValue<float>("volume_background", 1f); }
    }

    #endregion
}

}
