// Stands in for the Unity engine: the screen, its display modes and the quality settings, held as values.
namespace UnityEngine
{
	public enum AnisotropicFiltering { Disable, Enable, ForceEnable }
	public enum BlendWeights { OneBone = 1, TwoBones = 2, FourBones = 4 }
	public enum ShadowProjection { CloseFit, StableFit }

	public struct Resolution
	{
		public int width, height;
	}

	public static partial class Screen
	{
		static readonly Resolution s_desktop = new Resolution { width = 1920, height = 1080 };
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static bool fullScreen { get; set; } = true;

		// The display's modes, smallest first.
		public static Resolution[] resolutions
		{
			get
			{
				int[] m = { 800, 600, 1024, 768, 1280, 720, 1280, 1024, 1366, 768, 1600, 900, 1920, 1080 };
				Resolution[] r = new Resolution[m.Length / 2];
				for (int i = 0; i < r.Length; i++) r[i] = new Resolution { width = m[i * 2], height = m[i * 2 + 1] };
				return r;
			}
		}

		// In a window this is the desktop's mode; full screen, the mode that was set.
		public static Resolution currentResolution => fullScreen ? new Resolution { width = width, height = height } : s_desktop;

		/// <summary>
		/// Width, height and the mode change at once here. Unity applies a resolution switch only
		/// when the current frame ends.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	public static partial class QualitySettings
	{
		static int s_level = 5;
		public static AnisotropicFiltering anisotropicFiltering = AnisotropicFiltering.ForceEnable;
		public static int antiAliasing = 2;
		public static BlendWeights blendWeights = BlendWeights.FourBones;
		public static int masterTextureLimit;
		public static int particleRaycastBudget = 4096;
		public static int pixelLightCount = 4;
		public static int shadowCascades = 4;
		public static float shadowDistance = 150f;
		public static ShadowProjection shadowProjection = ShadowProjection.StableFit;
		public static bool softVegetation = true;
		public static int vSyncCount = 1;

		public static int GetQualityLevel() => s_level;
		public static void SetQualityLevel(int index) => s_level = Mathf.Clamp(index, 0, 5);
	}
}
