namespace fs {

    #region Class

    /// <summary> Implements API of the weather, sky and sound effects of the scene. </summary>
    [UnityEngine.AddComponentMenu("Northpeak Games/Weather/Weather Manager")]
    public sealed class WeatherManager : Manager, ISerializable {
        #region Support

        #region Other

        /// <summary> Implements weather effect. </summary>
        [System.Serializable]
        public class WeatherEffect : ISerializable {
            #region Fields

            [UnityEngine.SerializeField]
            public UnityEngine.AnimationCurve m_curve;      //!< Filled animation curve. This curve can only be in the range of 0 to 1.
            [UnityEngine.SerializeField]
            public UnityEngine.AnimationCurve m_random;     //!< Effect perturbation function. This function determines the degree of deviation from the main feature.
            [UnityEngine.SerializeField]
            private float m_pStartValue;                    //!< Previous value.
            [UnityEngine.SerializeField]
            private float m_pCursor;                        //!< Current position.

            #endregion

            #region Functions

            /// <summary> Create new effect. </summary>
            public WeatherEffect () {
                this.m_curve = new UnityEngine.AnimationCurve();
            }

            /// <summary> Calling functions to serialize and save parameter values. </summary>
            /// <returns> Used as a container for storing the serialized values of class members. </returns>
            public Value Serialize () {
                ValueDictionary serialized = new ValueDictionary();

                // Save fields.
                serialized["value"] = new Value(this.m_curve);
                serialized["random"] = new Value(this.m_random);

                return new Value(serialized);
            }
            /// <summary> Calling functions to deserialize and restore the values of the class members saved in the container. </summary>
            /// <param name="value"> Used as a container for storing the serialized values of class members. </param>
            /// <returns> Return true in case of successful completion, otherwise return false. </returns>
            public bool Deserialize (Value value) {
                ValueDictionary serialized = value.ToDictionary();

                // Load fields.
                this.m_curve = serialized["value"].ToCurve();
                this.m_random = serialized["random"].ToCurve();

                // Reset
                this.m_pCursor = this.m_pStartValue = 0.0f;

                return true;
            }

            /// <summary> Evaluates effect in the specified location. </summary>
            public float Evaluate (float time) {
                // Adds a random deviation between zero and the random curve's value, so the result
                // never goes below the main curve.
                return (this.m_curve.Evaluate(time) + UnityEngine.Random.Range(0.0f, this.m_random.Evaluate(time)));
            }
            /// <summary> Evaluates effect in the specified location. </summary>
            public float EvaluateValue (float time) {
                return this.m_curve.Evaluate(time);
            }

            /// <summary> Remembers current value into start value. </summary>
            public void SetStart () {
                this.m_pStartValue = this.m_pCursor;
            }

            #endregion
            #region Properties

            public float start => this.m_pStartValue;
            public float cursor {
                get => this.m_pCursor;
                set => this.m_pCursor = value;
            }

            #endregion
        }

        /// <summary> Phase level with properties. </summary>
        [System.Serializable]
        public class PhaseLevel {
            #region Fields

            public float duration;          //!< Period of action.
            public UnityEngine.Vector2 phase = UnityEngine.Vector2.zero;    //!< Allowed phase scatter.
            public float speed = 1.0f;      //!< The speed of increment to the Phase.
            public UnityEngine.Vector2
                timeFrequence = UnityEngine.Vector2.one;    //!< The range of time between calling new phase value (it's applicable only for clouds).

            #endregion

            #region Fuctions

            /// <summary> Save level data into referenced dictionary. </summary>
            public Value ToValue () {
                ValueDictionary dictionary = new ValueDictionary();
                dictionary["phase"] = this.phase;
                dictionary["duration"] = this.duration;
                dictionary["speed"] = this.speed;
                dictionary["time_frequence"] = this.timeFrequence;

                return new Value(dictionary);
            }
            /// <summary> Loads level data from referenced value. </summary>
            public bool FromValue (Value value) {
                ValueDictionary dictionary = value.ToDictionary();
                this.phase = dictionary["phase"];
                this.duration = dictionary["duration"];
                this.speed = dictionary["speed"];
                this.timeFrequence = dictionary["time_frequence"];

                return true;
            }

            #endregion
        };

        /// <summary> Phase scheme with properties. </summary>
        [System.Serializable]
        public class PhaseScheme {
            #region Fields

            public float interval;          //!< Time interval until the next appearance.
            public float lastTime;          //!< Time of the last appearance.
            public int uid = -1;            //!< Unique identifier.
            public string name = "unnamed"; //!< Scheme name.
            public System.Collections.Generic.List<PhaseLevel>
                levels = new System.Collections.Generic.List<PhaseLevel>(); //!< Pharse levels.
            public float probability = 1.0f;    //!< The chances of occurrence during the test.

            #endregion

            #region Functions

            /// <summary> Save scheme data into new value. </summary>
            public Value ToValue () {
                ValueDictionary dictionary = new ValueDictionary();
                dictionary["interval"] = this.interval;
                dictionary["probability"] = this.probability;
                dictionary["uid"] = this.uid;
                // Name is stored under the key "unnamed", and FromValue reads the same key, so the
                // two must change together.
                dictionary["unnamed"] = this.name;

                ValueList list = new ValueList();
                for (int i = 0; i < this.levels.Count; i++) {
                    list.Add(this.levels[i].ToValue());
                }
                dictionary["levels"] = list;

                return new Value(dictionary);
            }
            /// <summary> Load scheme data from value. </summary>
            public bool FromValue (Value value) {
                ValueDictionary dictionary = value.ToDictionary();
                this.interval = dictionary["interval"];
                this.probability = dictionary["probability"];
                this.uid = dictionary["uid"];
                this.name = dictionary["unnamed"];

                // Levels are appended without clearing first, so loading into an existing scheme
                // would double its levels; Load always uses new schemes.
                ValueList list = dictionary["levels"].ToList();
                for (int i = 0; i < list.Count; i++) {
                    PhaseLevel level = new PhaseLevel();
                    level.FromValue(list[i]);
                    this.levels.Add(level);
                }

                return true;
            }

            /// <summary> Save scheme data into savable value. </summary>
            public Value Save () {
                ValueDictionary dictionary = new ValueDictionary();
                dictionary["lastTime"] = this.lastTime;

                return new Value(dictionary);
            }
            /// <summary> Load scheme data from savable value. </summary>
            public bool Load (Value value) {
                ValueDictionary dictionary = value.ToDictionary();
                this.lastTime = dictionary["lastTime"];

                return true;
            }

            #endregion
        }

        #endregion

        #endregion

        #region Variables

        #region Fields

        public WeatherEffect m_cloud = new WeatherEffect(); //!< Clouds (visual).
        public WeatherEffect m_snow = new WeatherEffect();  //!< Snowfall (precipitation density).
        public UnityEngine.AnimationCurve m_snowExternalForces; //!< Complex wind (swaying of living organisms).
        public UnityEngine.Gradient m_ambient;          //!< Ambient light.
        public UnityEngine.Gradient m_buildingAmbient;
        public UnityEngine.AnimationCurve m_temperature;//!< Ambient temperature in Celsius.
        public UnityEngine.AnimationCurve m_phaseTemperature;   //!< Ambien temperature correctio in Celsius.
        public UnityEngine.AnimationCurve m_dayNightTemparature;
        public UnityEngine.AnimationCurve m_visibility; //!< Visibility in meters.
        public UnityEngine.AnimationCurve m_phaseVisibility;    //!< Visibility phase correction.
        public UnityEngine.AnimationCurve m_vision;     //!< Clarity of vision in the range of 0 to 1.
        public UnityEngine.Transform m_windSystem;      //!< Wind system for tree windimpulse with phase support. Remember that rotation applies only in Y axes.
        public UnityEngine.AnimationCurve m_windAngle;  //!< Angle of wind rotate in degrees (please see inspector for more info).
        public UnityEngine.AnimationCurve m_windMain;   //!< Main wind in meters per second (strength).
        public UnityEngine.AnimationCurve m_windTurbulence; //!< Turbulence, the difference between the minimum and maximum wind speed in meters per second.
        public UnityEngine.AnimationCurve m_windPulseMagnitude; //!< The strength of the pulse impulse (wind burst).
        public UnityEngine.AnimationCurve m_windPulseFrequence; //!< Wind burst frequency in seconds.
        public UnityEngine.AudioSource m_windLightSource;   //!< Light wind sound source.
        public UnityEngine.AnimationCurve m_windLight;          //!< Volume wind sound level.
        public UnityEngine.Vector2 m_windLightPhaseTime;
        public UnityEngine.AudioSource m_windMediumSource;  //!< Medium wind sound source.
        public UnityEngine.AnimationCurve m_windMedium;         //!< Volume wind sound level.
        public UnityEngine.Vector2 m_windMediumPhaseTime;
        public UnityEngine.AudioSource m_windHighSource;    //!< High wind sound source.
        public UnityEngine.AnimationCurve m_windHigh;           //!< Volume wind sound level.
        public UnityEngine.Vector2 m_windHighPhaseTime;
        public UnityEngine.Light m_sun;     //!< Sun, point of light oscillating with time and changing light intensity.
        public float m_sunShadowFactor;     //!< The degree of influence of sunlight on the shadows.
        public float m_sunIntensityFactor;  //!< The degree of influence of sunlight on its intensity.
        public float m_sunAngle;            //!< The angle of movement of the sun in relation to its original position.
        public UnityEngine.AnimationCurve m_sunAngleTime;    //!< Angular addition based on day time.
        public UnityEngine.Gradient m_sunColor; //!< Color of the sun on the skydome gradient.
        public UnityEngine.AnimationCurve m_sunShadowStrength;   //!< Strength of shadows.
        public UnityEngine.AnimationCurve m_sunIntensity;    //!< Intensity of the sun.
        public float m_sunDayStart = 0.208f;
        public float m_sunDayEnd = 0.91633f;
        public float m_dayLength = 1200.0f; //!< Day time in seconds.
        //!< Time of the current day.
        public float m_time;
        //!< Time of the current phase.
        public float m_phase;
        //!< No timer to move it.
        public bool m_timeStopped;
        //!< Snow particle effect.
        public UnityEngine.ParticleSystem m_snowSystem;
        public System.Collections.Generic.List<PhaseScheme>
            m_phaseSchemes = new System.Collections.Generic.List<PhaseScheme>(); //!< Phase schemes.
        public UnityEngine.AnimationCurve m_gfHeightScale;
        public UnityEngine.AnimationCurve m_gfHeight;
        public UnityEngine.Gradient m_gfColor;

        #endregion
        #region Private variables

        [UnityEngine.SerializeField]
        private float m_pGameTime;              //!< Time of the all time.
        [UnityEngine.SerializeField]
        private float m_pChangeSpeed = (4.0f * 12.0f * 3.0f);  //!< Speed of change of state per day.
        [UnityEngine.SerializeField]
        private UnityEngine.ParticleSystem m_pSnowParticleSystem;   //!< System of the snow particles.
        [UnityEngine.SerializeField]
        private float m_pCloudValue;    //!< Current clouds.
        [UnityEngine.SerializeField]
        private float m_pSnowValue;     //!< Current snow density.
        [UnityEngine.SerializeField]
        private float m_pTemperature;   //!< Current ambient temperature.
        [UnityEngine.SerializeField]
        private float m_pVisibility;    //!< Current visibility.
        [UnityEngine.SerializeField]
        private float m_pSpeed;         //!< Changes speed.
        [UnityEngine.SerializeField]
        private float m_pSunTime;       //!< Time with sun in range of 0 to 1, while the day lasts from day start to day end.
        //!< Color of ambient light.
        [UnityEngine.SerializeField]
        private UnityEngine.Color m_pAmbient = UnityEngine.Color.clear;
        [UnityEngine.SerializeField]
        private UnityEngine.Color m_pAmbientTarget = UnityEngine.Color.clear;
        [UnityEngine.SerializeField]
        private int m_pCurrentPhaseScheme = -1; //!< UID of current phase scheme.
        [UnityEngine.SerializeField]
        private int m_pCurrentPhaseLevel = -1;  //!< Current phase level.
        [UnityEngine.SerializeField]
        private float m_pCurrentPhaseLevelTime; //!< Timer refers to current phase level.
        private System.Collections.Generic.Dictionary<int, PhaseScheme>
            m_pPhaseSchemes = new System.Collections.Generic.Dictionary<int, PhaseScheme>();    //!< Phase schemes referenced by uid.
        private Coroutine m_pPhaseProcess;      //!< Coroutine.
        private bool m_pIsPaused = true;        //!< Pause of updating.

        #endregion

        #endregion

        #region Functions
        private const float AMBIENT_SPEED = 5f;
        private const float TEMPERATURE_SPEED = 2f;
        private const float VISIBILITY_SPEED = 2f;
        private const float SNOW_SPEED = 10f;
        private const float VOLUME_SPEED = 4f;
        private const float WIND_SPEED = 2f;
        private static WeatherManager s_instance = null;
        #region Unity

        /// <summary> Called when the script instance is being loaded. In other words, when a script is being created. </summary>
        protected override void Awake () {
            // A second manager destroys itself, so the first one keeps the static instance, which
            // survives scene loads.
            if (s_instance != null) {
                Log.Error("A scene can contain only one WeatherManager!");

                UnityEngine.Object.Destroy(this.gameObject);
                return;
            }

            // Don't destroy this object.
            UnityEngine.Object.DontDestroyOnLoad(this.gameObject);

            base.Awake();
            s_instance = this;

            // Create secondary links
            Tools.CreateLink(this, VideoManager.instance);
            Tools.CreateLink(this, CoreManager.instance);

            // Connect to signals
            Tools.ConnectSignal(CoreManager.instance, (int)CoreSignal.Pause, this, this.OnPause);
            Tools.ConnectSignal(CoreManager.instance, (int)CoreSignal.Resume, this, this.OnResume);
        }
        /// <summary> This function is called before the first frame update. </summary>
        protected override void Start () {
            base.Start();

            if (this.m_snowSystem == null) {
                Log.Error("Snow System: null");
            }

            // The resource config replaces inspector values first; the UID map is then built from
            // the freshly loaded schemes, and a duplicate UID overwrites an earlier one.
            Load(JSON.LoadResource("weather/weather"));
            for (int i = 0; i < m_phaseSchemes.Count; i++) {
                this.m_pPhaseSchemes[m_phaseSchemes[i].uid] = m_phaseSchemes[i];
            }

            // Initialize
            this.UpdateCounters();
            this.UpdateSystem();

            // The phase coroutine starts after the first update, so it sees the loaded phase as
            // its starting target.
            this.m_pPhaseProcess = fs.Coroutine.StartCoroutineWithResult(this, this.PhaseProcess());
        }
        /// <summary> Update per frame. </summary>
        private void Update () {
            if (CoreManager.isPaused) {
                return;
            }

            // Updates run only after Prepare has cleared the pause flag, which is set again by
            // Reset.
            if (!m_pIsPaused) {
                this.UpdateCounters();
                this.UpdateSystem();
                this.UpdateSounds();
            }
        }

        #endregion

        #region Loading & Saving

        /// <summary> Load the data from file by path.  </summary>
        /// <param name="path"> The path to the loaded file. </param>
        public void Load (string path) {
            Load(new Value(JSON.Load(path).ToDictionary()));
        }
        /// <summary> Load values from container.  </summary>
        /// <param name="value"> Used as a container for storing values. </param>
        public void Load (Value value) {
            ValueDictionary dictionary = value.ToDictionary();

            // Load
            Value.TryGetValue(dictionary, "day_length", ref this.m_dayLength);

            {
                Value element;

                // Load
                if (dictionary.TryGetValue("cloud", out element))
                    this.m_cloud.Deserialize(element);
                if (dictionary.TryGetValue("snow", out element))
                    this.m_snow.Deserialize(element);

                Value.TryGetValue(dictionary, "snow_external_forces", ref this.m_snowExternalForces);

                Value.TryGetValue(dictionary, "wind_angle", ref this.m_windAngle);
                Value.TryGetValue(dictionary, "wind_main", ref this.m_windMain);
                Value.TryGetValue(dictionary, "wind_turbulence", ref this.m_windTurbulence);
                Value.TryGetValue(dictionary, "wind_pulse_magnitude", ref this.m_windPulseMagnitude);
                Value.TryGetValue(dictionary, "wind_pulse_frequence", ref this.m_windPulseFrequence);

                Value.TryGetValue(dictionary, "wind_light", ref this.m_windLight);
                Value.TryGetValue(dictionary, "wind_light_phase_time", ref this.m_windLightPhaseTime);
                Value.TryGetValue(dictionary, "wind_medium", ref this.m_windMedium);
                Value.TryGetValue(dictionary, "wind_medium_phase_time", ref this.m_windMediumPhaseTime);
                Value.TryGetValue(dictionary, "wind_high", ref this.m_windHigh);
                Value.TryGetValue(dictionary, "wind_high_phase_time", ref this.m_windHighPhaseTime);

                Value.TryGetValue(dictionary, "sun_shadow_factor", ref this.m_sunShadowFactor);
                Value.TryGetValue(dictionary, "sun_intensity_factor", ref this.m_sunIntensityFactor);
                Value.TryGetValue(dictionary, "sun_angle", ref this.m_sunAngle);

                Value.TryGetValue(dictionary, "sun_angle_time", ref this.m_sunAngleTime);

                Value.TryGetValue(dictionary, "sun_shadow", ref this.m_sunShadowStrength);
                Value.TryGetValue(dictionary, "sun_intensity", ref this.m_sunIntensity);
                Value.TryGetValue(dictionary, "sun_day_start", ref this.m_sunDayStart);
                Value.TryGetValue(dictionary, "sun_day_end", ref this.m_sunDayEnd);
                if (dictionary.TryGetValue("sun_color", out element))
                    this.m_sunColor = LoadGradient(element);

                Value.TryGetValue(dictionary, "temperature", ref this.m_temperature);
                Value.TryGetValue(dictionary, "phase_temperature", ref this.m_phaseTemperature);

                Value.TryGetValue(dictionary, "visibility", ref this.m_visibility);
                Value.TryGetValue(dictionary, "vision", ref this.m_vision);
                Value.TryGetValue(dictionary, "phase_visibility", ref this.m_phaseVisibility);

                if (dictionary.TryGetValue("ambient", out element))
                    this.m_ambient = LoadGradient(element);
                if (dictionary.TryGetValue("building_ambient", out element))
                    this.m_buildingAmbient = LoadGradient(element);
                Value.TryGetValue(dictionary, "gf_height_scale", ref this.m_gfHeightScale);
                Value.TryGetValue(dictionary, "gf_height", ref this.m_gfHeight);
                if (dictionary.TryGetValue("gf_color", out element))
                    this.m_gfColor = LoadGradient(element);
            }

            // Load schemes
            this.m_phaseSchemes.Clear();
            // Unlike the other keys, phase_schemes is required, and the scheme list is cleared
            // before it is read.
            ValueList schemes = dictionary["phase_schemes"].ToList();
            for (int i = 0; i < schemes.Count; i++) {
                PhaseScheme scheme = new PhaseScheme();
                scheme.FromValue(schemes[i]);
                this.m_phaseSchemes.Add(scheme);
            }
        }
        /// <summary> Save the data to file by path.  </summary>
        /// <param name="path"> The path to the saved file. </param>
        public void Save (string path) {
            ValueDictionary dictionary = new ValueDictionary();

            // Save
            dictionary["day_length"] = this.m_dayLength;

            dictionary["cloud"] = this.m_cloud.Serialize();
            dictionary["snow"] = this.m_snow.Serialize();
            dictionary["snow_external_forces"] = this.m_snowExternalForces;


            dictionary["wind_angle"] = this.m_windAngle;
            dictionary["wind_main"] = this.m_windMain;
            dictionary["wind_turbulence"] = this.m_windTurbulence;
            dictionary["wind_pulse_magnitude"] = this.m_windPulseMagnitude;
            dictionary["wind_pulse_frequence"] = this.m_windPulseFrequence;

            dictionary["wind_light"] = this.m_windLight;
            dictionary["wind_light_phase_time"] = this.m_windLightPhaseTime;
            dictionary["wind_medium"] = this.m_windMedium;
            dictionary["wind_medium_phase_time"] = this.m_windMediumPhaseTime;
            dictionary["wind_high"] = this.m_windHigh;
            dictionary["wind_high_phase_time"] = this.m_windHighPhaseTime;

            dictionary["sun_shadow_factor"] = this.m_sunShadowFactor;
            dictionary["sun_intensity_factor"] = this.m_sunIntensityFactor;
            dictionary["sun_angle"] = this.m_sunAngle;

            dictionary["sun_angle_time"] = this.m_sunAngleTime;

            dictionary["sun_shadow"] = this.m_sunShadowStrength;
            dictionary["sun_intensity"] = this.m_sunIntensity;
            dictionary["sun_day_start"] = this.m_sunDayStart;
            dictionary["sun_day_end"] = this.m_sunDayEnd;
            dictionary["sun_color"] = SaveGradient(this.m_sunColor);

            dictionary["temperature"] = this.m_temperature;
            dictionary["phase_temperature"] = this.m_phaseTemperature;

            dictionary["visibility"] = this.m_visibility;
            dictionary["vision"] = this.m_vision;
            dictionary["phase_visibility"] = this.m_phaseVisibility;

            dictionary["ambient"] = SaveGradient(this.m_ambient);
            dictionary["building_ambient"] = SaveGradient(this.m_buildingAmbient);
            dictionary["gf_height_scale"] = this.m_gfHeightScale;
            dictionary["gf_height"] = this.m_gfHeight;
            dictionary["gf_color"] = SaveGradient(this.m_gfColor);

            // Save schemes
            ValueList schemes = new ValueList();
            for (int i = 0; i < this.m_phaseSchemes.Count; i++) {
                schemes.Add(this.m_phaseSchemes[i].ToValue());
            }
            dictionary["phase_schemes"] = schemes;

            JSON.Save(path, new Value(dictionary));
        }

        /// <summary> Calling functions to serialize and save parameter values. </summary>
        /// <returns> Used as a container for storing the serialized values of class members. </returns>
        public Value Serialize () {
            ValueDictionary serialized = new ValueDictionary();

            serialized["game_time"] = this.m_pGameTime;

            serialized["time"] = this.m_time;
            serialized["phase"] = this.m_phase;
            serialized["ambient"] = this.m_pAmbient;
            serialized["ambient_target"] = this.m_pAmbientTarget;
            serialized["cloud_value"] = this.m_pCloudValue;
            serialized["snow_value"] = this.m_pSnowValue;
            serialized["temperature"] = this.m_pTemperature;
            serialized["visibility"] = this.m_pVisibility;
            serialized["speed"] = this.m_pSpeed;
            serialized["sun_time"] = this.m_pSunTime;
            serialized["current_phase_scheme"] = this.m_pCurrentPhaseScheme;
            serialized["current_phase_level"] = this.m_pCurrentPhaseLevel;
            serialized["current_phase_level_time"] = this.m_pCurrentPhaseLevelTime;

            return serialized;
        }
        /// <summary> Calling functions to deserialize and restore the values of the class members saved in the container. </summary>
        /// <param name="value"> Used as a container for storing the serialized values of class members. </param>
        /// <returns> Return true in case of successful completion, otherwise return false. </returns>
        public bool Deserialize (Value value) {
            if (!value.isValid) {
                return false;
            }

            // Only runtime state is restored; curves and schemes come from Load, and the phase
            // scheme is looked up again by UID on the next pass.
            ValueDictionary serialized = (ValueDictionary)value;

            this.m_pGameTime = serialized.GetValue<float>("game_time", 0.0f);

            this.m_time = serialized.GetValue<float>("time", 0.0f);
            this.m_phase = serialized.GetValue<float>("phase", 0.0f);
            this.m_pAmbient = serialized.GetValue("ambient", UnityEngine.Color.clear);
            this.m_pAmbientTarget = serialized.GetValue("ambient_target", UnityEngine.Color.clear);
            this.m_pCloudValue = serialized.GetValue<float>("cloud_value", 0.0f);
            this.m_pSnowValue = serialized.GetValue<float>("snow_value", 0.0f);
            this.m_pTemperature = serialized.GetValue<float>("temperature", 0.0f);
            this.m_pVisibility = serialized.GetValue<float>("visibility", 0.0f);
            this.m_pSpeed = serialized.GetValue<float>("speed", 0.0f);
            this.m_pSunTime = serialized.GetValue<float>("sun_time", 0.0f);
            this.m_pCurrentPhaseScheme = serialized.GetValue<int>("current_phase_scheme", -1);
            this.m_pCurrentPhaseLevel = serialized.GetValue<int>("current_phase_level", -1);
            this.m_pCurrentPhaseLevelTime = serialized.GetValue<float>("current_phase_level_time", 0.0f);

            // Update
            this.UpdateCounters();
            this.UpdateSystem();

            return true;
        }

        #endregion

        #region Manager helpers

        /// <summary> This function is called when the value of the settings has been changed. </summary>
        public override bool OnApplySettings (SettingsType settingsType, Value settings) {
            switch (settingsType) {
                case SettingsType.Video:
                    VideoManager.SetupLight(this.m_sun.GetComponent<UnityEngine.Light>(), true);
                    break;
            }
            return true;
        }
        /// <summary> This function is called when the manager switched to active mode. </summary>
        public override void Prepare () {
            this.m_pIsPaused = false;
        }
        /// <summary> This function is called when the manager is switched to inactive mode.  </summary>
        public override void Reset () {
            this.m_pIsPaused = true;
        }

        #endregion

        #region Coroutines

        /// <summary> Changes the weather state of the scheme. </summary>
        private System.Collections.IEnumerator PhaseProcess () {
            // The locals below are not saved, so after loading, the first pass of a restored
            // scheme keeps the target equal to the loaded phase until the first re-roll.
            float lastChangeTime = CoreManager.logicTime;
            float waitTimeToChange = 0.0f;
            float phaseTarget = this.m_phase;

            while (true) {
                if (this.m_pIsPaused) {
                    // Lag
                    yield return null;
                    continue;
                }

                PhaseScheme scheme;
                if (!this.m_pPhaseSchemes.TryGetValue(this.m_pCurrentPhaseScheme, out scheme)) {
                    // Take scheme
                    System.Collections.Generic.List<PhaseScheme>
                        schemes = new System.Collections.Generic.List<PhaseScheme>();
                    for (int i = 0; i < this.m_phaseSchemes.Count; i++) {
                        // A lastTime of zero or below marks a scheme that has never run, so it is
                        // eligible at once, whatever its interval.
                        if (this.m_phaseSchemes[i].lastTime <= 0.0f || this.m_pGameTime - this.m_phaseSchemes[i].lastTime >= this.m_phaseSchemes[i].interval) {
                            if (Probability.Occurrence(this.m_phaseSchemes[i].probability))
                                schemes.Add(this.m_phaseSchemes[i]);
                        }
                    }

                    // The list is empty when no scheme is due or every probability roll fails; the
                    // pass then waits a frame and tries again.
                    if (schemes.Count == 0) {
                        // Lag
                        yield return null;
                        continue;
                    }
                    scheme = schemes[UnityEngine.Random.Range(0, schemes.Count)];
                    // Only lastTime is written by PhaseScheme.Save, so this is the per-scheme
                    // state that stays between appearances.
                    scheme.lastTime = this.m_pGameTime;
                    this.m_pCurrentPhaseScheme = scheme.uid;
                    this.m_pCurrentPhaseLevel = 0;
                    this.m_pCurrentPhaseLevelTime = this.m_pGameTime;

                    // Take first level
                    PhaseLevel level = scheme.levels[this.m_pCurrentPhaseLevel];

                    // Take target
                    phaseTarget = UnityEngine.Random.Range(level.phase.x, level.phase.y);
                    waitTimeToChange = UnityEngine.Random.Range(1.0f, 5.0f);
                    lastChangeTime = CoreManager.logicTime;
                }

                if (scheme != null) {
                    // Validate level
                    if (this.m_pCurrentPhaseLevel < 0 || this.m_pCurrentPhaseLevel >= scheme.levels.Count) {
                        this.m_pCurrentPhaseScheme = -1;
                        this.m_pCurrentPhaseLevel = 0;
                        this.m_pCurrentPhaseLevelTime = 0.0f;
                    }
                    else {
                        PhaseLevel level = scheme.levels[this.m_pCurrentPhaseLevel];
                        // Check to time
                        if (this.m_pGameTime - this.m_pCurrentPhaseLevelTime >= level.duration) {
                            this.m_pCurrentPhaseLevel++;
                            this.m_pCurrentPhaseLevelTime = this.m_pGameTime;
                        }
                        else {
                            // Phase targets are re-rolled on logic time, in seconds, every 1 to 5
                            // seconds, independently of the level duration.
                            if (CoreManager.logicTime - lastChangeTime >= waitTimeToChange) {
                                phaseTarget = UnityEngine.Random.Range(level.phase.x, level.phase.y);
                                waitTimeToChange = UnityEngine.Random.Range(1.0f, 5.0f);
                                lastChangeTime = CoreManager.logicTime;
                            }

                            // Do anything
                            this.m_phase = UnityEngine.Mathf.Lerp(this.m_phase, phaseTarget, CoreManager.logicDeltaTime * level.speed);
                        }
                    }
                }

                // Lag
                yield return null;
            }
        }

        #endregion

        #region Helpers

        public Value SaveGradient (UnityEngine.Gradient gradient) {
            ValueDictionary dictionary = new ValueDictionary();

            ValueList colors = new ValueList();
            for (int i = 0; i < gradient.colorKeys.Length; i++) {
                ValueList color = new ValueList();
                color.Add((Value)gradient.colorKeys[i].time);
                color.Add((Value)gradient.colorKeys[i].color);
                colors.Add(new Value(color));
            }

            ValueList alpha = new ValueList();
            for (int i = 0; i < gradient.alphaKeys.Length; i++) {
                ValueList alph = new ValueList();
                alph.Add((Value)gradient.alphaKeys[i].time);
                alph.Add((Value)gradient.alphaKeys[i].alpha);
                alpha.Add(new Value(alph));
            }

            dictionary["colors"] = new Value(colors);
            dictionary["alpha"] = new Value(alpha);

            return new Value(dictionary);
        }
        public UnityEngine.Gradient LoadGradient (Value value) {
            ValueDictionary dictionary = value.ToDictionary();

            ValueList colors = dictionary["colors"].ToList();
            UnityEngine.GradientColorKey[] colorKeys = new UnityEngine.GradientColorKey[colors.Count];
            for (int i = 0; i < colors.Count; i++) {
                ValueList color = colors[i].ToList();
                // Each key is stored as a [time, value] pair, in the layout SaveGradient writes.
                colorKeys[i].time = color[0].ToFloat();
                colorKeys[i].color = color[1].ToColor();
            }

            ValueList alpha = dictionary["alpha"].ToList();
            UnityEngine.GradientAlphaKey[] alphaKeys = new UnityEngine.GradientAlphaKey[alpha.Count];
            for (int i = 0; i < alpha.Count; i++) {
                ValueList alph = alpha[i].ToList();
                alphaKeys[i].time = alph[0].ToFloat();
                alphaKeys[i].alpha = alph[1].ToFloat();
            }

            UnityEngine.Gradient gradient = new UnityEngine.Gradient();
            gradient.SetKeys(colorKeys, alphaKeys);
            return gradient;
        }

        #endregion

        #region Private

        /// <summary> Bling weather effect with a certain speed. </summary>
        /// <param name="value"> New value of effect. </param>
        /// <param name="effect"> WeatherEffect. </param>
        /// <param name="speed"> Bling seed. </param>
        private void Blend (out float value, WeatherEffect effect, float speed) {
            // Moves the cursor a fraction of the way toward the phase each call, then samples the
            // effect with its random deviation.
            effect.cursor = UnityEngine.Mathf.Lerp(effect.cursor, this.m_phase, speed);
            value = effect.Evaluate(effect.cursor);
        }

        #endregion

        #region Connections

        /// <summary> Invokes when Core Manager is paused. </summary>
        /// <param name="sender"> Sender object. </param>
        /// <param name="type"> Signal type. </param>
        /// <param name="data"> Additional data. </param>
        /// <returns> Return true in case of allow the work of other listeners, otherwise return false. </returns>
        private Value OnPause (CoreObject sender, int type, params Value[] data) {
            this.m_windLightSource.Pause();
            this.m_windMediumSource.Pause();
            this.m_windHighSource.Pause();
            return true;
        }
        /// <summary> Invokes when Core Manager is resumed. </summary>
        /// <param name="sender"> Sender object. </param>
        /// <param name="type"> Signal type. </param>
        /// <param name="data"> Additional data. </param>
        /// <returns> Return true in case of allow the work of other listeners, otherwise return false. </returns>
        private Value OnResume(CoreObject sender, int type, params Value[] data) {
            this.m_windLightSource.Play();
            this.m_windMediumSource.Play();
            this.m_windHighSource.Play();
            return true;
        }

        #endregion

        #region Updates

        /// <summary> Updates overall state of the weather and sky. </summary>
        private void UpdateSystem () {
            // Update weather
            this.m_pSpeed = (CoreManager.logicDeltaTime / this.m_dayLength) * this.m_pChangeSpeed;
			// Clouds use the curve alone, with no random deviation, because their value also dims
			// the sun's intensity and shadows below.
			this.m_cloud.cursor = UnityEngine.Mathf.Lerp(this.m_cloud.cursor, this.m_phase, this.m_pSpeed);    // Simple lerp
            this.m_pCloudValue = this.m_cloud.EvaluateValue(this.m_cloud.cursor);
            // Snow adds a random deviation every frame through Evaluate, so the density flickers
            // within its random curve.
            Blend(out this.m_pSnowValue, this.m_snow, this.m_pSpeed);
            // The target temperature is the day curve plus the phase correction; the smoothed
            // value is held between -20 and 20 degrees.
            this.m_pTemperature = UnityEngine.Mathf.Clamp(UnityEngine.Mathf.Lerp(
                this.m_pTemperature, this.m_temperature.Evaluate(this.m_time) + this.m_phaseTemperature.Evaluate(this.m_phase), CoreManager.logicDeltaTime * TEMPERATURE_SPEED),
                -20.0f, 20.0f);
            this.m_pVisibility = UnityEngine.Mathf.Lerp(
                this.m_pVisibility, (this.m_visibility.Evaluate(this.m_time) + this.m_phaseVisibility.Evaluate(this.m_phase)) * 0.5f, CoreManager.logicDeltaTime * VISIBILITY_SPEED);

            if (SceneInfoObject.isClosedLevel) {
                // Disbale sun for closed levels
                if (this.m_sun.enabled) this.m_sun.enabled = false;
            }
            else {
                // Enable sun in open world
                if (!this.m_sun.enabled) this.m_sun.enabled = true;

                // Update sun
                this.m_sun.transform.rotation = UnityEngine.Quaternion.AngleAxis(
                    this.m_pSunTime * 180.0f, UnityEngine.Quaternion.Euler(0.0f, 0.0f, this.m_sunAngle + this.m_sunAngleTime.Evaluate(this.m_time)) * UnityEngine.Vector3.right);
            
                // Full cloud cover (value 1) drives both intensity and shadow strength to zero.
                this.m_sun.intensity = this.m_sunIntensity.Evaluate(this.m_pSunTime) * this.m_sunIntensityFactor * (1.0f - this.m_pCloudValue);
                this.m_sun.shadowStrength = this.m_sunShadowStrength.Evaluate(this.m_pSunTime) * this.m_sunShadowFactor * (1.0f - this.m_pCloudValue);
                // This overrides the enabling just above, so the light is on only between day
                // start and day end.
                this.m_sun.enabled = (this.m_time >= this.m_sunDayStart) && (this.m_time <= this.m_sunDayEnd);

                this.m_sun.color = this.m_sunColor.Evaluate(this.m_time);
            }

            // Building color is applied multiplicatively on top of this target, so the order
            // matters: the target must be reset every frame before the multiply.
            this.m_pAmbientTarget = SceneInfoObject.isClosedLevel ? SceneInfoObject.ambientColor : this.m_ambient.Evaluate(this.m_time);
            
            // Update building ambient
            if (Player.instance != null && Player.instance.isInBuilding) {
                // Get average color
                UnityEngine.Color color = Tools.CalcAverageBuildingAmbient(Player.instance.activedFloors, this.m_time);
                // White from the floors is treated as meaning no floor color, and then falls back
                // to the building gradient or the closed-level color.
                if (color != UnityEngine.Color.white)
                    this.m_pAmbientTarget *= color;
                else
                    this.m_pAmbientTarget *= SceneInfoObject.isClosedLevel ? SceneInfoObject.ambientInBuildingColor : this.m_buildingAmbient.Evaluate(this.m_time);
            }

            // Ambient color converges at rate 5 per second, faster than temperature and visibility
            // at 2.
            this.m_pAmbient = UnityEngine.Color.Lerp(
                this.m_pAmbient, this.m_pAmbientTarget, CoreManager.logicDeltaTime * AMBIENT_SPEED);
            UnityEngine.RenderSettings.ambientLight = this.m_pAmbient;

            if (this.m_snowSystem != null) {
                if (SceneInfoObject.isClosedLevel) {
                    // Disable snow in closed levels
                    this.m_snowSystem.enableEmission = false;
                }
                else {
                    this.m_snowSystem.enableEmission = true;
                    // Effects quality divided by 6 scales emission; the clamp keeps the rate from
                    // ever going above the snow density itself, or below zero.
                    this.m_snowSystem.emissionRate = UnityEngine.Mathf.Clamp(this.m_pSnowValue * ((int)Video.effectsQuality / 6.0f), 0.0f, this.m_pSnowValue);

                    if (PlayerCamera.instance != null) {
                        UnityEngine.Vector3 position = PlayerCamera.instance.position;
                        Player player = Player.instance;
                        if (player != null) {
                            if (player.isInBuilding) {
                                if (position.y < player.building.minLimitPosition.y) {
                                    // Keeps the snow emitter above the building's lower bound, so
                                    // it does not spawn from below the floor when the camera is
                                    // down low.
                                    position.y = player.building.minLimitPosition.y + 0.25f;
                                }
                            }
                        }

                        this.m_snowSystem.transform.position = UnityEngine.Vector3.Lerp(this.m_snowSystem.transform.position, position, CoreManager.logicDeltaTime * SNOW_SPEED);
                    }
                }
            }

            // If there is a wind system in the scene, apply impulse.
            if (this.m_windSystem != null && !SceneInfoObject.isClosedLevel) {
                // Game time in days is added as degrees, so the wind direction drifts by one
                // degree per in-game day on top of the curve.
                float windAngle = this.m_windAngle.Evaluate(this.m_time) + this.m_pGameTime;
                this.m_windSystem.rotation = UnityEngine.Quaternion.Lerp(
                    this.m_windSystem.rotation, UnityEngine.Quaternion.Euler(0.0f, windAngle, 0.0f), CoreManager.logicDeltaTime * WIND_SPEED);
            }
        }
        /// <summary> Updates sound impacts. </summary>
        private void UpdateSounds () {
            // With zero weather volume, all three sources stop at once and their volumes are left
            // as they were.
            if (SceneInfoObject.weatherVolume == 0.0f) {
                if (this.m_windLightSource.isPlaying) this.m_windLightSource.Stop();
                if (this.m_windMediumSource.isPlaying) this.m_windMediumSource.Stop();
                if (this.m_windHighSource.isPlaying) this.m_windHighSource.Stop();

                return;
            }

            float volume = 0.0f;
            // Inside a building, the floors' average factor damps all three wind layers alike.
            float factor = Player.instance != null && Player.instance.isInBuilding ? Tools.CalcAverageWindSoundVolumeFactor(Player.instance.activedFloors) : 1.0f;

            // Light wind
            if (Tools.ValueIn(this.m_phase, this.m_windLightPhaseTime))
                volume = this.m_windLight.Evaluate((this.m_phase - this.m_windLightPhaseTime.x) / (this.m_windLightPhaseTime.y - this.m_windLightPhaseTime.x));
            else volume = 0.0f;
            volume *= Audio.backgroundVolume * SceneInfoObject.weatherVolume;
            volume *= factor;

            // Blend
            this.m_windLightSource.volume = UnityEngine.Mathf.Lerp(this.m_windLightSource.volume, volume, CoreManager.deltaTime * VOLUME_SPEED);

            // Check to disable
            if (this.m_windLightSource.isPlaying && this.m_windLightSource.volume <= 0.001f) {
                this.m_windLightSource.Stop();
            }
            else if (!this.m_windLightSource.isPlaying && this.m_windLightSource.volume > 0.0f) {
                this.m_windLightSource.Play();
            }

            // Medium wind
            if (Tools.ValueIn(this.m_phase, this.m_windMediumPhaseTime))
                volume = this.m_windMedium.Evaluate((this.m_phase - this.m_windMediumPhaseTime.x) / (this.m_windMediumPhaseTime.y - this.m_windMediumPhaseTime.x));
            else volume = 0.0f;
            volume *= Audio.backgroundVolume * SceneInfoObject.weatherVolume;
            volume *= factor;

            // Blend
            this.m_windMediumSource.volume = UnityEngine.Mathf.Lerp(this.m_windMediumSource.volume, volume, CoreManager.deltaTime * VOLUME_SPEED);

            // Check to disable
            if (this.m_windMediumSource.isPlaying && this.m_windMediumSource.volume <= 0.001f) {
                this.m_windMediumSource.Stop();
            }
            else if (!this.m_windMediumSource.isPlaying && this.m_windMediumSource.volume > 0.0f) {
                this.m_windMediumSource.Play();
            }

            // High wind
            if (Tools.ValueIn(this.m_phase, this.m_windHighPhaseTime))
                volume = this.m_windHigh.Evaluate((this.m_phase - this.m_windHighPhaseTime.x) / (this.m_windHighPhaseTime.y - this.m_windHighPhaseTime.x));
            else volume = 0.0f;
            volume *= Audio.backgroundVolume * SceneInfoObject.weatherVolume;
            volume *= factor;

            // Blend
            this.m_windHighSource.volume = UnityEngine.Mathf.Lerp(this.m_windHighSource.volume, volume, CoreManager.deltaTime * VOLUME_SPEED);

            // Check to disable
            if (this.m_windHighSource.isPlaying && this.m_windHighSource.volume <= 0.001f) {
                this.m_windHighSource.Stop();
            }
            else if (!this.m_windHighSource.isPlaying && this.m_windHighSource.volume > 0.0f) {
                this.m_windHighSource.Play();
            }
        }

        /// <summary> Updates all state variables. </summary>
        private void UpdateCounters () {
            // Stopping time freezes game time, the day clock and the sun time together, while
            // UpdateSystem keeps easing toward the frozen values.
            if (this.m_timeStopped) return;

            // Update game timer
            float lDeltaTime = CoreManager.logicDeltaTime / this.m_dayLength;
            float lCheckTime = this.m_pGameTime;
            // Game time counts whole days: with the default day length of 1200, 60 seconds of
            // logic time add 0.05.
            this.m_pGameTime += lDeltaTime;
            // Crossing an integer boundary means a full day has passed, so the survival stat goes
            // up once per day, and only when the stats are valid.
            if (UnityEngine.Mathf.FloorToInt(lCheckTime) < UnityEngine.Mathf.FloorToInt(this.m_pGameTime) &&
                SteamworksManager.statsValid)
                SteamworksManager.stats.UpdateSurvivedDays();

            // Update cycle timer
            this.m_time += lDeltaTime;
            // Time of day wraps in the range 0 to 1 by taking away one, which assumes a single
            // step never adds a whole day or more.
            if (this.m_time >= 1.0f) this.m_time--;

            // Update sun timer
            if (this.m_time < this.m_sunDayStart) this.m_pSunTime = 0.0f;
            else if (this.m_time > this.m_sunDayEnd) this.m_pSunTime = 1.0f;
            else
                this.m_pSunTime = (this.m_time - this.m_sunDayStart) / (this.m_sunDayEnd - this.m_sunDayStart);
            
        }

        #endregion

        /// <summary> Transforms relative time to world time, which you can see when you look at the sky. </summary>
        /// <param name="relativeTime"> Relative time in seconds. </param>
        /// <returns> Return world time in seconds. </returns>
        public static float RealToWorldTime (float relativeTime) {
            // Maps real seconds to sky seconds by day length over 86400; with a 1200-second day,
            // 60 real seconds give about 0.83.
            return (relativeTime * WeatherManager.dayLength / Consts.C_SECONDS_IN_DAY);
        }

        #endregion

        #region Properties

        public static float visibility => s_instance == null ? 1.0f : s_instance.m_pVisibility;
        public static float vision => s_instance == null ? 1.0f : s_instance.m_vision.Evaluate(s_instance.m_pVisibility);
        /// <summary>
        /// The fog, dayLength and temperature getters read the instance with no null check, unlike
        /// visibility and phase.
        /// </summary>
        public static float globalFogHeight => s_instance.m_gfHeight.Evaluate(s_instance.m_time);
        public static float globalFogHeightScale => s_instance.m_gfHeightScale.Evaluate(s_instance.m_time);
        public static UnityEngine.Color globalFogColor => s_instance.m_gfColor.Evaluate(s_instance.m_time);
        public static WeatherManager instance => s_instance;
        public static float dayLength => s_instance.m_dayLength;
        /// <summary>
        /// A scene override either replaces or adds to the weather temperature, and both results
        /// are clamped to -20..20.
        /// </summary>
        public static float temperature => (SceneInfoObject.overrideTemperature) ? UnityEngine.Mathf.Clamp(SceneInfoObject.temperatureAsBonus ? s_instance.m_pTemperature + SceneInfoObject.temperature : SceneInfoObject.temperature, - 20.0f, 20.0f) : s_instance.m_pTemperature;
        public static float gameTime => s_instance == null ? 0.0f : s_instance.m_pGameTime;
        public static float dayTime => s_instance == null ? 0.0f : s_instance.m_time;
        public static float sunIntensity => (s_instance == null || s_instance.m_sun == null) ? 0.0f : s_instance.m_sun.intensity;
        public static float phase => s_instance == null ? 0.0f : s_instance.m_phase;
        public override int type => Types.MANAGER_WEATHER;

        #endregion
    }

    #endregion
}
