/*
 * Scene component that turns the stored video options into Unity screen and QualitySettings state,
 * and passes settings changes on to linked objects. The first instance to wake becomes the static
 * instance that Video.Apply calls. OnApplySettings clamps and applies the resolution and picks a
 * quality level. It then overrides the shadow, texture, vegetation, skinning and particle values
 * from the separate options, logs the result and forwards the call to each linked CoreObject.
 * SetupLight lets lights choose their shadow type from the same shadow option, and OnCreateLink
 * sends video settings to each newly linked object.
 */
using UnityEngine;

namespace fs
{
	[AddComponentMenu("CyroZo/Managers/Video Manager")]
	public sealed class VideoManager : Manager
	{
        public static VideoManager instance
        {
            get { return s_instance; }
        }

        public override int type
        {
            get { return Types.MANAGER_VIDEO; }
        }

		protected override void Awake()
		{
            // A second copy destroys only this component and returns before base.Awake, so it
            // never registers or replaces the existing instance.
            if(s_instance != null)
            {
				Destroy(this);
                return;
            }
            
            base.Awake();
            s_instance = this;
		}

		protected override void Start()
		{
			base.Start();
		}

		void Update()
		{
		    
		}

        public override bool OnApplySettings(SettingsType settingsType, Value settings)
        {
            // Only the video type touches the screen; every type, video or not, is still forwarded
            // to the links below.
            if (settingsType == SettingsType.Video)
            {
                var resolution = Video.resolution;
                // Any nonzero dimension counts as an explicit choice and is bounded below. For
                // example, 1024x500 fails the height check and both dimensions become 800x600.
                // Only 0x0 means use the desktop's current resolution.
                if (resolution.x != 0 || resolution.y != 0)
                {
                    if (resolution.x < 800 || resolution.y < 600)
                    {
                        resolution = new Vector2i(800, 600);
                    }
                }
                else
                {
                    resolution.x = Screen.currentResolution.width;
                    resolution.y = Screen.currentResolution.height;
                }

                // The resolution is changed only when size or fullscreen actually differ, which
                // avoids a needless mode switch each time settings are applied.
                if (Screen.width != resolution.x || Screen.height != resolution.y || Screen.fullScreen != Video.fullscreen)
                {
                    Screen.SetResolution(resolution.x, resolution.y, Video.fullscreen);
                }

                // The shadow option also selects the QualitySettings level by its integer value.
                // SetQualityLevel loads that level's whole preset, so the individual settings
                // below must come after it or they would be overwritten.
                QualitySettings.SetQualityLevel((int)Video.shadowQuality);
                // Values outside the named levels take the Disabled branch: no cascades and a
                // shadow distance of 30.
                switch (Video.shadowQuality)
                {
                    case QualityType.Disabled:
                    default:
                        QualitySettings.shadowCascades = 0;
                        QualitySettings.shadowDistance = 30.0f;
                        break;

                    case QualityType.VeryLow:
                        QualitySettings.shadowCascades = 0;
                        QualitySettings.shadowDistance = 30.0f;
                        break;

                    case QualityType.Low:
                        QualitySettings.shadowCascades = 0;
                        QualitySettings.shadowDistance = 40.0f;
                        break;

                    case QualityType.Medium:
                        QualitySettings.shadowCascades = 2;
                        QualitySettings.shadowDistance = 40.0f;
                        break;

                    case QualityType.High:
                        QualitySettings.shadowCascades = 2;
                        QualitySettings.shadowDistance = 45.0f;
                        break;

                    case QualityType.VeryHigh:
                        QualitySettings.shadowCascades = 2;
                        QualitySettings.shadowDistance = 50.0f;
                        break;

                    case QualityType.Maximum:
                        QualitySettings.shadowCascades = 4;
                        QualitySettings.shadowDistance = 60.0f;
                        break;
                }
                // Projection and anti-aliasing are fixed regardless of the options; vsync and
                // pixel light count reuse the enum integers directly.
                QualitySettings.shadowProjection = ShadowProjection.CloseFit;
                QualitySettings.antiAliasing = 0;
                QualitySettings.vSyncCount = (int)Video.vsync;
                QualitySettings.pixelLightCount = (int)Video.lightQuality;

                // masterTextureLimit drops that many top mip levels, so 2 loads textures at a
                // quarter of full resolution, 1 at half and 0 at full. This switch has no default,
                // so an unlisted value keeps whatever the quality level set.
                switch (Video.textureQuality)
                {
                    case QualityType.Disabled:
                    case QualityType.VeryLow:
                    case QualityType.Low:
                        QualitySettings.anisotropicFiltering = AnisotropicFiltering.Disable;
                        QualitySettings.masterTextureLimit = 2;
                        break;
                     case QualityType.Medium:
                        QualitySettings.masterTextureLimit = 2;
                        QualitySettings.anisotropicFiltering = AnisotropicFiltering.Enable;
                        break;
                    case QualityType.High:
                    case QualityType.VeryHigh:
                        QualitySettings.masterTextureLimit = 1;
                        QualitySettings.anisotropicFiltering = AnisotropicFiltering.ForceEnable;
                        break;
                     case QualityType.Maximum:
                        QualitySettings.masterTextureLimit = 0;
                        QualitySettings.anisotropicFiltering = AnisotropicFiltering.ForceEnable;
                        break;
                }

                // Soft vegetation is enabled from High upward; unlisted values leave it off.
                switch (Video.effectsQuality)
                {
                    case QualityType.Disabled:
                    case QualityType.VeryLow:
                    case QualityType.Low:
                    case QualityType.Medium:
                    default:
                         QualitySettings.softVegetation = false;
                        break;

                    case QualityType.High:
                    case QualityType.VeryHigh:
                    case QualityType.Maximum:
                        QualitySettings.softVegetation = true;
                        break;
                }

                // Bones per vertex grow with the option: one up to Low, two for Medium and High,
                // and four above that.
                switch (Video.animationQuality)
                {
                    case QualityType.Disabled:
                    case QualityType.VeryLow:
                    case QualityType.Low:
                    default:
                        QualitySettings.blendWeights = BlendWeights.OneBone;
                        break;

                    case QualityType.Medium:
                    case QualityType.High:
                        QualitySettings.blendWeights = BlendWeights.TwoBones;
                        break;

                    case QualityType.VeryHigh:
                    case QualityType.Maximum:
                        QualitySettings.blendWeights = BlendWeights.FourBones;
                        break;
                }

                // Disabled and unlisted values both take the default and get 128 raycasts. Each
                // named level above raises the budget, up to 4096 at Maximum.
                switch (Video.physicsQuality)
                {
                    default:
                        QualitySettings.particleRaycastBudget = 128;
                        break;

                    case QualityType.VeryLow:
                        QualitySettings.particleRaycastBudget = 256;
                        break;

                    case QualityType.Low:
                        QualitySettings.particleRaycastBudget = 512;
                        break;

                    case QualityType.Medium:
                        QualitySettings.particleRaycastBudget = 1024;
                        break;

                    case QualityType.High:
                        QualitySettings.particleRaycastBudget = 1536;
                        break;

                    case QualityType.VeryHigh:
                        QualitySettings.particleRaycastBudget = 2048;
                        break;

                    case QualityType.Maximum:
                        QualitySettings.particleRaycastBudget = 4096;
                        break;
                }

                // Reads the values back from QualitySettings and Screen, so the log shows them as
                // Unity reports them after applying.
                string settingsOutput =
                    "Video settings applied. " +
                    ", Quality level: " + QualitySettings.GetQualityLevel() +
                    ", particle raycast budget: " + QualitySettings.particleRaycastBudget +
                    ", lend weights: " + QualitySettings.blendWeights +
                    ", soft vegetation: " + QualitySettings.softVegetation +
                    ", anisotropic filtering: " + QualitySettings.anisotropicFiltering +
                    ", master texture limit: " + QualitySettings.masterTextureLimit +
                    ", pixel light count: " + QualitySettings.pixelLightCount +
                    ", vsync count: " + QualitySettings.vSyncCount +
                    ", anti aliasing: " + QualitySettings.antiAliasing +
                    ", shadow projection: " + QualitySettings.shadowProjection +
                    ", shadow cascades: " + QualitySettings.shadowCascades +
                    ", shadow distance: " + QualitySettings.shadowDistance +
                    ", fullScreen: " + Screen.fullScreen +
                    ", resolution: (" + Screen.currentResolution.width + ", " + Screen.currentResolution.height + ")";
                Log.Info(settingsOutput);
            }

            // Links are inherited from Manager; links that are not CoreObjects are skipped.
            ILinkable[] links = this.links;

            foreach (var link in links)
            {
                var obj = link as CoreObject;
                if (obj != null)
                {
                    obj.OnApplySettings(settingsType, settings);
                }
            }

            // Always true; results from linked objects are ignored.
            return true;
        }

        /// <summary>
        /// Passes Disabled as the minimum level and -1, so the light's culling mask is left as it
        /// is.
        /// </summary>
        public static void SetupLight(Light light, bool shadows)
        {
            SetupLight(light, shadows, QualityType.Disabled, -1);
        }

        public static void SetupLight(Light light, bool shadows, QualityType shadowsMinLevel, int layers)
        {
            if (shadows)
            {
                // -1 means leave cullingMask alone, and the mask is applied only when shadows are
                // requested.
                if (layers != -1)
                {
                    light.cullingMask = layers;
                }

                QualityType level = Video.shadowQuality;
                // The comparison uses the enum's underlying integers. A light that asks for a
                // higher minimum than the current shadow option gets no shadows at all rather than
                // a weaker type.
                if (level < shadowsMinLevel)
                {
                    level = QualityType.Disabled;
                }

                // VeryLow through Medium give hard shadows and High and above give soft ones;
                // Disabled and unlisted values give none.
                switch (level)
                {
                    case QualityType.Disabled:
                    default:
                        light.shadows = LightShadows.None;
                        break;

                    case QualityType.VeryLow:
                        light.shadows = LightShadows.Hard;
                        break;

                    case QualityType.Low:
                        light.shadows = LightShadows.Hard;
                        break;

                    case QualityType.Medium:
                        light.shadows = LightShadows.Hard;
                        break;

                    case QualityType.High:
                    case QualityType.VeryHigh:
                        light.shadows = LightShadows.Soft;
                        break;

                    case QualityType.Maximum:
                        light.shadows = LightShadows.Soft;
                        break;
                }
            }
            else
            {
                light.shadows = LightShadows.None;
            }
        }

        public override void OnCreateLink(ILinkable another)
        {
            // A newly linked CoreObject gets the current video settings at once instead of waiting
            // for the next Apply; other link types are ignored.
            var obj = another as CoreObject;
            if (obj != null)
            {
                obj.OnApplySettings(SettingsType.Video, Value.invalid);
            }
        }

        private static VideoManager s_instance = null;
    }
}
