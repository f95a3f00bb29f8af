/*
 * Binds the options-screen widgets to the game, audio, video and control settings held in the
 * static Game, Audio, Video and Control classes. In Awake, each assigned slider and toggle gets
 * its stored value copied in and then an onChange handler. Each QualityOptionsDropDown and
 * CheckBox instead gets a getter delegate to pull the stored value and an onChange delegate to
 * push changes. The Set methods read the new value from their widget and return early when it
 * matches the stored setting; otherwise they write it and call that subsystem's Apply. Save hands
 * persistence to Settings.Save.
 */
#region Using

using System.Collections.Generic;
using UnityEngine;
using fs;

#endregion

namespace alrato
{
	public class PreferencesLayer : MonoBehaviour
	{
		/// <summary>
		/// Localization keys for each QualityType level, keyed by the enum's integer value; the
		/// tables here reuse one key for their disabled entry.
		/// </summary>
		public static Dictionary<int, string> m_qualityTypeNames = new Dictionary<int, string>
		{
			{ (int)QualityType.Disabled, "option.disabled" },
			{ (int)QualityType.VeryLow, "option.very_low" },
			{ (int)QualityType.Low, "option.low" },
			{ (int)QualityType.Medium, "option.medium" },
			{ (int)QualityType.High, "option.high" },
			{ (int)QualityType.VeryHigh, "option.very_high" },
			{ (int)QualityType.Maximum, "option.maximum" },
		};

		/// <summary>
		/// Localization keys for anti-aliasing modes, indexed by the integer value of
		/// AntiAliasingType.
		/// </summary>
		public static Dictionary<int, string> m_AATypeNames = new Dictionary<int, string>
		{
			{ (int)AntiAliasingType.NoAA, "option.disabled" },
			{ (int)AntiAliasingType.MSAA2, "option.msaa2" },
			{ (int)AntiAliasingType.MSAA4, "option.msaa4" },
			{ (int)AntiAliasingType.MSAA8, "option.msaa8" },
		};

		/// <summary>
		/// Localization keys for VSyncType values, keyed by integer value like the tables above,
		/// with the same shared key for the disabled entry.
		/// </summary>
		public static Dictionary<int, string> m_VSyncTypeNames = new Dictionary<int, string>
		{
			{ (int)VSyncType.Disabled, "option.disabled" },
			{ (int)VSyncType.EveryFrame, "option.every_frame" },
			{ (int)VSyncType.EverySecondFrame, "option.every_2nd_frame" },
		};

		#region Data

		// Interface
		[SerializeField] private QualityOptionsDropDown m_pDropDownDifficulty;  // Options menu difficulty dropDown
		/// <summary>
		/// Both difficulty drop-downs are bound to the same getter and setter in Awake, so either
		/// one changes the single shared Game.difficulty.
		/// </summary>
		[SerializeField] private QualityOptionsDropDown m_pDropDownDifficulty2; // Char select difficulty dropDown
		[SerializeField] private UIButton m_pLanguage;
		[SerializeField] private UIToggle m_pCheckboxAutoHints;
		[SerializeField] private UIToggle m_pCheckboxSkipIntro;
		// Sound
		[SerializeField] private UISlider m_pSliderVolume;
		[SerializeField] private UISlider m_pSliderVolumeEffects;
		[SerializeField] private UISlider m_pSliderVolumeFootsteps;
		[SerializeField] private UISlider m_pSliderVolumeAmbient;
		[SerializeField] private UISlider m_pSliderVolumeMusic;
		// Video
		[SerializeField] private UISlider m_pSliderBrightness;
		[SerializeField] private UISlider m_pSliderContrast;
		/// <summary>
		/// Unlike the other video toggles, this is a plain UIToggle bound to the fxaa property, not
		/// a CheckBox with getter and setter delegates.
		/// </summary>
		[SerializeField] private UIToggle m_pCheckboxAA;                        // fxaa
		[SerializeField] private QualityOptionsDropDown m_pDropDownEffects;
		[SerializeField] private QualityOptionsDropDown m_pDropDownTextures;
		[SerializeField] private QualityOptionsDropDown m_pDropDownShadowsQuality;
		[SerializeField] private QualityOptionsDropDown m_pDropDownShadowsResolution;
		[SerializeField] private QualityOptionsDropDown m_pDropDownShadowsFilter;
		[SerializeField] private QualityOptionsDropDown m_pDropDownLighting;
		[SerializeField] private QualityOptionsDropDown m_pDropDownAnimation;
		[SerializeField] private QualityOptionsDropDown m_pDropDownPhysics;
		/// <summary>
		/// CheckBox fields expose an integer state (intOn) that the setters below cast straight to
		/// the setting's enum.
		/// </summary>
		[SerializeField] private CheckBox m_pCheckboxSSAO;
		[SerializeField] private CheckBox m_pCheckboxVSync;
		[SerializeField] private CheckBox m_pCheckboxHDOF;
		// Control
		[SerializeField] private UISlider m_pSliderVCSpeed;
		[SerializeField] private UISlider m_pSliderVCScroll;
		[SerializeField] private UIToggle m_pGamepadHint;

		#endregion

		#region UnityScript
		/// <summary>
		/// None of the setters below call Settings.Save, so saving is left to whoever invokes this
		/// method.
		/// </summary>
		public void Save()
		{
			Settings.Save();
		}
		#endregion

		#region Gameplay
		/* Difficulty */
		public int GetDifficulty()
		{
			return (int)Game.difficulty;
		}
		/// <summary>
		/// Shared by both difficulty drop-downs, so the value is read from whichever popup is
		/// firing (UIPopupList.current) rather than from a field. It runs from
		/// QualityOptionsDropDown's onChange, which fires inside the popup's own change event after
		/// currentPos has been updated, so current already holds the new selection.
		/// </summary>
		private void SetDifficulty()
		{
			var val = UIPopupList.current.GetComponent<QualityOptionsDropDown>().current;
			// Returning here keeps Game.Apply from running when the pick leaves the difficulty as
			// it was.
			if ((int)Game.difficulty == val)
			{
				return;
			}
			// The drop-down value is cast to Difficulty with no range check, so the drop-down's
			// enumerator must only offer valid Difficulty numbers.
			Game.difficulty = (Difficulty)val;

			Game.Apply();
		}

		/// <summary>
		/// Unlike fullscreen, fxaa or showGamepadHint, the language, autoHints and skipIntro
		/// properties only store the new value and call no Apply method.
		/// </summary>
		public static string language
		{
			get { return Game.language; }
			set
			{
				if (Game.language != value)
				{
					Game.language = value;
				}
			}
		}

		public static bool autoHints
		{
			get { return Game.autoHints; }
			set
			{
				if (Game.autoHints != value)
				{
					Game.autoHints = value;
				}
			}
		}

		public static bool skipIntro
		{
			get { return Game.skipIntro; }
			set
			{
				if (Game.skipIntro != value)
				{
					Game.skipIntro = value;
				}
			}
		}
		#endregion
		#region Audio
		/* VolumeMaster */
		public float GetVolumeMaster()
		{
			return Audio.volume;
		}

		/// <summary>
		/// Called from the slider's onChange, so UIProgressBar.current is the slider that just
		/// moved; every float setter below uses the same pattern.
		/// </summary>
		public void SetVolumeMaster()
		{
			float val = UIProgressBar.current.value;
			// Tools.EqualFloat decides equality here instead of ==; a value it reports as equal
			// skips the write and Audio.Apply.
			if (Tools.EqualFloat(val, Audio.volume)) return;

			Audio.volume = val;
			Audio.Apply();
		}

		/* VolumeEffects */
		public float GetVolumeEffects()
		{
			return Audio.effectsVolume;
		}

		public void SetVolumeEffects()
		{
			float val = UIProgressBar.current.value;
			if (Tools.EqualFloat(val, Audio.effectsVolume)) return;

			Audio.effectsVolume = val;
			Audio.Apply();
		}

		/* VolumeFootsteps */
		public float GetVolumeFootsteps()
		{
			return Audio.footStepsVolume;
		}

		public void SetVolumeFootsteps()
		{
			float val = UIProgressBar.current.value;
			if (Tools.EqualFloat(val, Audio.footStepsVolume)) return;

			Audio.footStepsVolume = val;
			Audio.Apply();
		}

		/* VolumeAmbient */
		public float GetVolumeAmbient()
		{
			return Audio.backgroundVolume;
		}

		public void SetVolumeAmbient()
		{
			float val = UIProgressBar.current.value;
			if (Tools.EqualFloat(val, Audio.backgroundVolume)) return;

			Audio.backgroundVolume = val;
			Audio.Apply();
		}

		/* VolumeMusic */
		public float GetVolumeMusic()
		{
			return Audio.musicVolume;
		}

		public void SetVolumeMusic()
		{
			float val = UIProgressBar.current.value;
			if (Tools.EqualFloat(val, Audio.musicVolume)) return;

			Audio.musicVolume = val;
			Audio.Apply();
		}
		#endregion
		#region Video
		/* Fullscreen */
		public static bool fullscreen
		{
			get { return Video.fullscreen; }
			set
			{
				// Returning when unchanged keeps Video.Apply from running for a no-op assignment.
				if (Video.fullscreen == value) return;

				Video.fullscreen = value;
				Video.Apply();
			}
		}

		/// <summary>
		/// Converts between Unity's Resolution struct and the Vector2i stored in Video.resolution;
		/// the getter fills only width and height, leaving other Resolution fields at their
		/// defaults. Example: assigning 1920x1080 while Video.resolution is (1920, 1080) returns
		/// without calling Video.Apply.
		/// </summary>
		public static Resolution resolution
		{
			get { return new Resolution() { width = Video.resolution.x, height = Video.resolution.y }; }
			set
			{
				if (Video.resolution.x == value.width && Video.resolution.y == value.height) return;

				Video.resolution = new Vector2i(value.width, value.height);
				Video.Apply();
			}
		}

		/* Brightness */
		public float GetBrightness()
		{
			return Video.brightness;
		}

		public void SetBrightness()
		{
			float val = UIProgressBar.current.value;
			if (Tools.EqualFloat(val, Video.brightness)) return;

			Video.brightness = val;
			Video.Apply();
		}

		/* Contrast */
		public float GetContrast()
		{
			return Video.contrast;
		}

		public void SetContrast()
		{
			float val = UIProgressBar.current.value;
			if (Tools.EqualFloat(val, Video.contrast)) return;

			Video.contrast = val;
			Video.Apply();
		}

		/* ShadowQuality */
		public int GetShadowQuality()
		{
			return (int)Video.shadowQuality;
		}

		/// <summary>
		/// Reads the field's drop-down rather than UIPopupList.current because only
		/// m_pDropDownShadowsQuality is bound to this setter; the drop-down has already updated its
		/// position before onChange fires.
		/// </summary>
		private void SetShadowQuality()
		{
			int val = m_pDropDownShadowsQuality.current;
			if ((int)Video.shadowQuality == val) return;

			// The drop-down's current value is cast straight to QualityType, so its enumerator
			// must offer valid QualityType numbers.
			Video.shadowQuality = (QualityType)val;
			Video.Apply();
		}

		/* ShadowResolution */
		public int GetShadowResolution()
		{
			return (int)Video.shadowResolution;
		}

		private void SetShadowResolution()
		{
			int val = m_pDropDownShadowsResolution.current;
			if ((int)Video.shadowResolution == val) return;

			Video.shadowResolution = (QualityType)val;
			Video.Apply();
		}

		/* ShadowFilter */
		public int GetShadowFilter()
		{
			return (int)Video.shadowFilter;
		}

		private void SetShadowFilter()
		{
			int val = m_pDropDownShadowsFilter.current;
			if ((int)Video.shadowFilter == val) return;

			Video.shadowFilter = (QualityType)val;
			Video.Apply();
		}

		/* SSAO */
		public int GetSSAO()
		{
			return (int)Video.ssao;
		}

		/// <summary>
		/// SSAO is stored as a QualityType but driven by a CheckBox: the checkbox's intOn integer
		/// becomes the QualityType with that number, and GetSSAO hands the enum's number back
		/// through the CheckBox getter.
		/// </summary>
		private void SetSSAO()
		{
			int val = m_pCheckboxSSAO.intOn;
			if ((int)Video.ssao == val) return;

			Video.ssao = (QualityType)val;
			Video.Apply();
		}

		/* HDOF */
		public int GetHDOF()
		{
			return (int)Video.hdof;
		}

		/// <summary>
		/// Same CheckBox-to-QualityType mapping as SetSSAO, applied to the hdof setting.
		/// </summary>
		private void SetHDOF()
		{
			int val = m_pCheckboxHDOF.intOn;
			if ((int)Video.hdof == val) return;

			Video.hdof = (QualityType)val;
			Video.Apply();
		}

		/* AA */
		public static bool fxaa
		{
			get { return Video.fxaa; }
			set
			{
				if (Video.fxaa == value) return;
				Video.fxaa = value;
				Video.Apply();
			}
		}

		/// <summary>
		/// Handler for the FXAA UIToggle; it writes through the fxaa property so Video.Apply runs.
		/// The comparison first skips the write when the toggle already matches the stored value,
		/// and the null check covers a handler call with no toggle assigned.
		/// </summary>
		void OnChangeFXAA()
		{
			if (m_pCheckboxAA != null && m_pCheckboxAA.value != fxaa) { fxaa = m_pCheckboxAA.value; }
		}

		/* VSync */
		public int GetVSync()
		{
			return (int)Video.vsync;
		}

		/// <summary>
		/// intOn is cast to VSyncType, so the checkbox selects among VSyncType values by number;
		/// m_VSyncTypeNames lists the defined ones.
		/// </summary>
		private void SetVSync()
		{
			int val = m_pCheckboxVSync.intOn;
			if ((int)Video.vsync == val) return;

			Video.vsync = (VSyncType)val;
			Video.Apply();
		}

		/* TexturesQuality */
		public int GetTextureQuality()
		{
			return (int)Video.textureQuality;
		}

		/// <summary>
		/// The texture, light, effects, physics and animation setters follow the shadow-setter
		/// pattern: each reads its own drop-down field and calls Video.Apply only on a change.
		/// </summary>
		private void SetTextureQuality()
		{
			int val = m_pDropDownTextures.current;
			if ((int)Video.textureQuality == val) return;

			Video.textureQuality = (QualityType)val;
			Video.Apply();
		}

		/* LightQuality */
		public int GetLightQuality()
		{
			return (int)Video.lightQuality;
		}

		private void SetLightQuality()
		{
			int val = m_pDropDownLighting.current;
			if ((int)Video.lightQuality == val) return;

			Video.lightQuality = (QualityType)val;
			Video.Apply();
		}

		/* EffectQuality */
		public int GetEffectsQuality()
		{
			return (int)Video.effectsQuality;
		}

		private void SetEffectsQuality()
		{
			int val = m_pDropDownEffects.current;
			if ((int)Video.effectsQuality == val) return;

			Video.effectsQuality = (QualityType)val;
			Video.Apply();
		}

		/* PhysicsQuality */
		public int GetPhysicsQuality()
		{
			return (int)Video.physicsQuality;
		}

		private void SetPhysicsQuality()
		{
			int val = m_pDropDownPhysics.current;
			if ((int)Video.physicsQuality == val) return;

			Video.physicsQuality = (QualityType)val;
			Video.Apply();
		}

		/* AnimationQuality */
		public int GetAnimationQuality()
		{
			return (int)Video.animationQuality;
		}

		private void SetAnimationQuality()
		{
			int val = m_pDropDownAnimation.current;
			if ((int)Video.animationQuality == val) return;

			Video.animationQuality = (QualityType)val;
			Video.Apply();
		}
		#endregion
		#region Control
		/* VCSpeed */
		public float GetVCSpeed()
		{
			return Control.vCursorSpeed;
		}

		/// <summary>
		/// Same flow as the audio sliders, but the value goes to Control and triggers
		/// Control.Apply.
		/// </summary>
		public void SetVCSpeed()
		{
			float val = UIProgressBar.current.value;
			if (Tools.EqualFloat(val, Control.vCursorSpeed)) return;

			Control.vCursorSpeed = val;
			Control.Apply();
		}

		/* VCScroll */
		public float GetVCScroll()
		{
			return Control.vCursorScrollSpeed;
		}

		public void SetVCScroll()
		{
			float val = UIProgressBar.current.value;
			if (Tools.EqualFloat(val, Control.vCursorScrollSpeed)) return;

			Control.vCursorScrollSpeed = val;
			Control.Apply();
		}

		/* GamepadHint */
		public static bool showGamepadHint
		{
			get { return Control.showGamepadHint; }
			set
			{
				// Control.Apply runs only when the value actually changes.
				if (Control.showGamepadHint == value) return;

				Control.showGamepadHint = value;
				Control.Apply();
			}
		}
		#endregion
		#region Unity
		/// <summary>
		/// Wires every inspector-assigned control; a missing reference is logged with the object's
		/// full path and skipped, so the remaining controls are still bound. For sliders and
		/// toggles, the current value is assigned before the onChange handler is added, so that
		/// initial assignment cannot reach a setter and trigger Apply.
		/// </summary>
		void Awake()
		{
			if (m_pDropDownDifficulty != null)
			{
				// Drop-downs get no value here; they pull it through getter whenever they run
				// GetValue (in their Awake and OnEnable) and report user picks through onChange.
				m_pDropDownDifficulty.getter += this.GetDifficulty;
				m_pDropDownDifficulty.onChange += this.SetDifficulty;
			}
			else { Debug.LogError("Difficulty dropDown is not assigned in inspector for " + Tools.GetFullName(transform)); }

			if (m_pDropDownDifficulty2 != null)
			{
				m_pDropDownDifficulty2.getter += this.GetDifficulty;
				m_pDropDownDifficulty2.onChange += this.SetDifficulty;
			}
			else { Debug.LogError("Second Difficulty dropDown (on char selection screen) is not assigned in inspector for " + Tools.GetFullName(transform)); }

			if (m_pCheckboxAutoHints != null)
			{
				m_pCheckboxAutoHints.value = PreferencesLayer.autoHints;
				// The anonymous delegate reads the toggle's value at call time and writes it
				// through the static property, which ignores unchanged values.
				m_pCheckboxAutoHints.onChange.Add(new EventDelegate(delegate() { PreferencesLayer.autoHints = m_pCheckboxAutoHints.value; }));
			}
			else { Debug.LogError("Auto-Hints checkbox is not assigned in inspector for " + Tools.GetFullName(transform)); }

			if (m_pCheckboxSkipIntro != null)
			{
				m_pCheckboxSkipIntro.value = PreferencesLayer.skipIntro;
				m_pCheckboxSkipIntro.onChange.Add(new EventDelegate(delegate() { PreferencesLayer.skipIntro = m_pCheckboxSkipIntro.value; }));
			}
			else { Debug.LogError("Skip Intro checkbox is not assigned in inspector for " + Tools.GetFullName(transform)); }

			if (m_pSliderVolume != null)
			{
				m_pSliderVolume.value = GetVolumeMaster();
				m_pSliderVolume.onChange.Add(new EventDelegate(SetVolumeMaster));
			}
			else { Debug.LogError("Master volume slider is not assigned in inspector for " + Tools.GetFullName(transform)); }

			if (m_pSliderVolumeEffects != null)
			{
				m_pSliderVolumeEffects.value = GetVolumeEffects();
				m_pSliderVolumeEffects.onChange.Add(new EventDelegate(SetVolumeEffects));
			}
			else { Debug.LogError("Effects volume slider is not assigned in inspector for " + Tools.GetFullName(transform)); }

			if (m_pSliderVolumeFootsteps != null)
			{
				m_pSliderVolumeFootsteps.value = GetVolumeFootsteps();
				m_pSliderVolumeFootsteps.onChange.Add(new EventDelegate(SetVolumeFootsteps));
			}
			else { Debug.LogError("Effects volume slider is not assigned in inspector for " + Tools.GetFullName(transform)); }

			if (m_pSliderVolumeAmbient != null)
			{
				m_pSliderVolumeAmbient.value = GetVolumeAmbient();
				m_pSliderVolumeAmbient.onChange.Add(new EventDelegate(SetVolumeAmbient));
			}
			else { Debug.LogError("Effects volume slider is not assigned in inspector for " + Tools.GetFullName(transform)); }

			if (m_pSliderVolumeMusic != null)
			{
				m_pSliderVolumeMusic.value = GetVolumeMusic();
				m_pSliderVolumeMusic.onChange.Add(new EventDelegate(SetVolumeMusic));
			}
			else { Debug.LogError("Music volume slider is not assigned in inspector for " + Tools.GetFullName(transform)); }

			if (m_pSliderBrightness != null)
			{
				m_pSliderBrightness.value = GetBrightness();
				m_pSliderBrightness.onChange.Add(new EventDelegate(SetBrightness));
			}
			else { Debug.LogError("Brightness slider is not assigned in inspector for " + Tools.GetFullName(transform)); }

			if (m_pSliderContrast != null)
			{
				m_pSliderContrast.value = GetContrast();
				m_pSliderContrast.onChange.Add(new EventDelegate(SetContrast));
			}
			else { Debug.LogError("Contrast slider is not assigned in inspector for " + Tools.GetFullName(transform)); }

			if (m_pCheckboxAA != null)
			{
				m_pCheckboxAA.value = PreferencesLayer.fxaa;
				// Routed through OnChangeFXAA, which re-checks the toggle against the stored fxaa
				// before writing.
				m_pCheckboxAA.onChange.Add(new EventDelegate(OnChangeFXAA));
			}
			else { Debug.LogError("Fullscreen checkbox is not assigned in inspector for " + Tools.GetFullName(transform)); }

			if (m_pDropDownEffects != null)
			{
				m_pDropDownEffects.getter += this.GetEffectsQuality;
				m_pDropDownEffects.onChange += this.SetEffectsQuality;
			}
			else { Debug.LogError("Effects quality dropDown is not assigned in inspector for " + Tools.GetFullName(transform)); }

			if (m_pDropDownTextures != null)
			{
				m_pDropDownTextures.getter += this.GetTextureQuality;
				m_pDropDownTextures.onChange += this.SetTextureQuality;
			}
			else { Debug.LogError("Textures quality dropDown is not assigned in inspector for " + Tools.GetFullName(transform)); }

			if (m_pDropDownShadowsQuality != null)
			{
				m_pDropDownShadowsQuality.getter += this.GetShadowQuality;
				m_pDropDownShadowsQuality.onChange += this.SetShadowQuality;
			}
			else { Debug.LogError("Shadows Quality dropDown is not assigned in inspector for " + Tools.GetFullName(transform)); }

			if (m_pDropDownShadowsResolution != null)
			{
				m_pDropDownShadowsResolution.getter += this.GetShadowResolution;
				m_pDropDownShadowsResolution.onChange += this.SetShadowResolution;
			}
			else { Debug.LogError("Shadows Resolution dropDown is not assigned in inspector for " + Tools.GetFullName(transform)); }

			if (m_pDropDownShadowsFilter != null)
			{
				m_pDropDownShadowsFilter.getter += this.GetShadowFilter;
				m_pDropDownShadowsFilter.onChange += this.SetShadowFilter;
			}
			else { Debug.LogError("Shadows Filter dropDown is not assigned in inspector for " + Tools.GetFullName(transform)); }

			if (m_pDropDownLighting != null)
			{
				m_pDropDownLighting.getter += this.GetLightQuality;
				m_pDropDownLighting.onChange += this.SetLightQuality;
			}
			else { Debug.LogError("Lighting quality dropDown is not assigned in inspector for " + Tools.GetFullName(transform)); }

			if (m_pDropDownAnimation != null)
			{
				m_pDropDownAnimation.getter += this.GetAnimationQuality;
				m_pDropDownAnimation.onChange += this.SetAnimationQuality;
			}
			else { Debug.LogError("Animation quality dropDown is not assigned in inspector for " + Tools.GetFullName(transform)); }

			if (m_pDropDownPhysics != null)
			{
				m_pDropDownPhysics.getter += this.GetPhysicsQuality;
				m_pDropDownPhysics.onChange += this.SetPhysicsQuality;
			}
			else { Debug.LogError("Physics quality dropDown is not assigned in inspector for " + Tools.GetFullName(transform)); }

			if (m_pCheckboxSSAO != null)
			{
				m_pCheckboxSSAO.getter += this.GetSSAO;
				// CheckBox widgets follow the drop-down pattern: getter supplies the stored int,
				// and onChange reports the user's change.
				m_pCheckboxSSAO.onChange += this.SetSSAO;
			}
			else { Debug.LogError("SSAO checkbox is not assigned in inspector for " + Tools.GetFullName(transform)); }

			if (m_pCheckboxVSync != null)
			{
				m_pCheckboxVSync.getter += this.GetVSync;
				m_pCheckboxVSync.onChange += this.SetVSync;
			}
			else { Debug.LogError("VSync checkbox is not assigned in inspector for " + Tools.GetFullName(transform)); }

			if (m_pCheckboxHDOF != null)
			{
				m_pCheckboxHDOF.getter += this.GetHDOF;
				m_pCheckboxHDOF.onChange += this.SetHDOF;
			}
			else { Debug.LogError("HDOF checkbox is not assigned in inspector for " + Tools.GetFullName(transform)); }

			if (m_pSliderVCSpeed != null)
			{
				m_pSliderVCSpeed.value = GetVCSpeed();
				m_pSliderVCSpeed.onChange.Add(new EventDelegate(SetVCSpeed));
			}
			else { Debug.LogError("Virtual Cursor Speed slider is not assigned in inspector for " + Tools.GetFullName(transform)); }

			if (m_pSliderVCScroll != null)
			{
				m_pSliderVCScroll.value = GetVCScroll();
				m_pSliderVCScroll.onChange.Add(new EventDelegate(SetVCScroll));
			}
			else { Debug.LogError("Virtual Cursor Scroll Speed slider is not assigned in inspector for " + Tools.GetFullName(transform)); }

			if (m_pGamepadHint != null)
			{
				m_pGamepadHint.value = PreferencesLayer.showGamepadHint;
				// Written through showGamepadHint so that Control.Apply runs, unlike the
				// auto-hints and skip-intro toggles, whose properties call no Apply.
				m_pGamepadHint.onChange.Add(new EventDelegate(delegate() { PreferencesLayer.showGamepadHint = m_pGamepadHint.value; }));
			}
			else { Debug.LogError("Gamepad Hints checkbox is not assigned in inspector for " + Tools.GetFullName(transform)); }
		}
		#endregion
	}
}
