// Stands in for camera image effects: Unity's Standard Assets (UnityStandardAssets.ImageEffects)
// and, outside that namespace, the frost and height depth-of-field effect assets. Nothing is
// drawn; each effect keeps its settings.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class Antialiasing : MonoBehaviour { }

	public class GlobalFog : MonoBehaviour { }

	public class ScreenSpaceAmbientObscurance : MonoBehaviour
	{
		public float intensity = 0.5f, radius = 0.2f, blurFilterDistance = 1.25f;
		public int blurIterations = 1, downsample = 0;
	}

	public class VignetteAndChromaticAberration : MonoBehaviour
	{
		public enum AberrationMode { Simple }

		public AberrationMode mode = AberrationMode.Simple;
		public float intensity = 0.375f, blur, blurSpread = 0.75f, chromaticAberration = 0.2f;
	}
}

public class FrostEffect : MonoBehaviour
{
	public float FrostAmount = 0.5f, EdgeSharpness = 1f, minFrost, maxFrost = 1f, seethroughness = 0.2f, distortion = 0.1f;
}

public enum Dofm_resolution { High = 2, Medium = 3, Low = 4 }

public class HeightDepthOfField : MonoBehaviour
{
	public Dofm_resolution resolution = Dofm_resolution.Low;
}
