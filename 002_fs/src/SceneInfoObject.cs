/*
 * Scene component carrying ambient audio, temperature, colour and closed-level settings. It also
 * keeps a static registry of every live instance, with one global and one current entry. Awake
 * registers the instance and OnDestroy removes it, and a global instance becomes current when none
 * is. Activate switches current to this instance and stops the previous background sound. The
 * static properties read the current instance and return fixed defaults when there is none, and
 * only the current instance fades its background sound in Update.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
    [AddComponentMenu("CyroZo/Scene/Scene Info")]
    public class SceneInfoObject : CoreObject
    {
        #region Static stuff
        /// <summary>
        /// Rate factor for the background volume lerp, multiplied by the frame delta time.
        /// </summary>
        private const float VOLUME_SPEED = 4.0f;

        private static SceneInfoObject s_current = null;
        private static SceneInfoObject s_global = null;
        private static List<SceneInfoObject> s_available = new List<SceneInfoObject>();
        #endregion
        #region SerializeField
        public int m_version = 1;

        [SerializeField]
        private string m_pUid = string.Empty;
        [SerializeField]
        private bool m_pIsGlobal = true;
        [SerializeField]
        private AudioBackgroundSound m_pBackgroundSound;
        [SerializeField]
        [Range(0, 1)]
        private float m_pWeatherVolume = 1f;
        [SerializeField]
        private AudioReverbPreset m_pAudioReverbType;
        [SerializeField]
        private bool m_pOverrideTemperature = false;
        [SerializeField]
        private bool m_pTemperatureAsBonus = true;
        [SerializeField]
        private float m_pTemperature;
        [SerializeField]
        private Color m_pAmbientColor = Color.white;
        [SerializeField]
        private Color m_pBuildingAmbientColor = Color.white;
        
        [SerializeField]
        private bool m_pIsClosedLevel = false;
        #endregion

        #region Properties
        public override int objectType { get { return Types.OBJECT_SCENE_INFO; } }
        public string uid { get { return m_pUid; } }
        public bool isGlobal { get { return m_pIsGlobal; } }
        public bool isRegistered { get { return s_available.Contains(this); } }

        /// <summary>
        /// Each static setting below falls back to a fixed default while no instance is current,
        /// for example weather volume 1 and reverb off.
        /// </summary>
        public static int version { get { return s_current == null ? 1 : s_current.m_version; } }

        public static SceneInfoObject current { get { return s_current; } }
        public static float weatherVolume { get { return s_current == null ? 1f : s_current.m_pWeatherVolume; } }
        public static AudioReverbPreset audioReverbType { get { return s_current == null ? AudioReverbPreset.Off : s_current.m_pAudioReverbType; } }
        public static bool overrideTemperature { get { return s_current == null ? false : s_current.m_pOverrideTemperature; } }
        public static bool temperatureAsBonus { get { return s_current == null ? true : s_current.m_pTemperatureAsBonus; } }
        public static float temperature { get { return s_current == null ? 0 : s_current.m_pTemperature; } }
        public static bool isClosedLevel { get { return s_current == null ? false : s_current.m_pIsClosedLevel; } }
        public static Color ambientColor { get { return s_current == null ? Color.white : s_current.m_pAmbientColor; } }
        public static Color ambientInBuildingColor { get { return s_current == null ? Color.white : s_current.m_pBuildingAmbientColor; } }
        #endregion

        #region Mono
        protected override void Awake()
        {
            base.Awake();
            // Registering the same instance a second time fails and only logs an error; the object
            // stays in the scene.
            if (!Register(this))
                Log.Error("Something goes wrong on SceneInfoObject registration.");
        }

        protected override void Start()
        {
            base.Start();

            if (m_pUid.IsEmpty())
                Log.Error("There is ScneInfoObject with empty uid in the scene!\n" + Tools.GetFullName(transform));
        }

        private void Update()
        {
            // Instances that are not current leave their background sound untouched.
            if (s_current != this)
                return;

            if(m_pBackgroundSound != null)
            {
                // The target is the weather volume, scaled by the floors' wind factor while the
                // player is inside a building; a weather volume of 0.8 with a factor of 0.5 gives
                // 0.4.
                float target = weatherVolume * (Player.instance != null && Player.instance.isInBuilding ? Tools.CalcAverageWindSoundVolumeFactor(Player.instance.activedFloors) : 1f);

                // Mathf.Lerp clamps t to 0..1. At 60 frames per second t is about 4/60 ≈ 0.067, so
                // each frame closes roughly 6.7% of the gap. At a delta of 0.25 s or more, the
                // volume jumps straight to the target.
                m_pBackgroundSound.volumeFactor = Mathf.Lerp(m_pBackgroundSound.volumeFactor, target, CoreManager.deltaTime * VOLUME_SPEED);
                // The 0.001 threshold decides playback: at or below it a playing sound stops, and
                // above it a stopped sound starts.
                if (m_pBackgroundSound.isPlaying && m_pBackgroundSound.volumeFactor <= 0.001f)
                {
                    m_pBackgroundSound.Stop();
                }
                else if (!m_pBackgroundSound.isPlaying && m_pBackgroundSound.volumeFactor > 0.001f)
                {
                    m_pBackgroundSound.Play();
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Unregister(this);
        }
        #endregion

        #region Methods
        public bool Activate()
        {
            // Awake normally registers the instance already; this branch covers an instance that
            // is not in the registry.
            if(!isRegistered && !Register(this))
            {
                Log.Error("Something goes wrong on SceneInfoObject registration on it's activation.");
                return false;
            }

            // The previous current instance's sound is stopped, even when that instance is this
            // one.
            if(s_current != null && s_current.m_pBackgroundSound != null)
                s_current.m_pBackgroundSound.Stop();

            s_current = this;
            return true;
        }

        public static bool Register(SceneInfoObject o)
        {
            if(o == null)
            {
                Log.Error("Parameter is null!");
                return false;
            }

            if (s_available.Contains(o))
            {
                Log.Error("SceneInfoObject already registered: " + Tools.GetFullName(o.transform));
                return false;
            }

            s_available.Add(o);
            // A later global instance replaces the stored global with only a warning, but it
            // becomes current only when nothing is current yet.
            if(o.m_pIsGlobal)
            {
                if(s_global != null)
                {
                    Log.Warning("Global SceneInfoObject already exist in the scene.");
                }

                s_global = o;
                if (s_current == null)
                    s_current = o;
            }

            return true;
        }

        public static bool Unregister(SceneInfoObject o)
        {
            if (o == null)
                return false;

            if (!s_available.Remove(o))
                return false;

            if (s_global == o)
                s_global = null;

            // Removing the current instance falls back to the global one, which is null if the
            // global was just removed.
            if (s_current == o)
                s_current = s_global;

            return true;
        }

        public static void ResetCurrent()
        {
            // Stops the current sound and returns to the global instance, which may be null.
            if (s_current != null && s_current.m_pBackgroundSound != null)
                s_current.m_pBackgroundSound.Stop();

            s_current = s_global;
        } 
        #endregion
    }
}
