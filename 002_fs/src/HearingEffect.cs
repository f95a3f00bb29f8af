using UnityEngine;

namespace fs
{
	/// <summary>
	/// The camera effect of hearing mode; factor runs from 0 (off) to 1 (full) and the camera
	/// switches the effect off below 0.001.
	/// </summary>
	[AddComponentMenu("CyroZo/Camera/Hearing Effect")]
	public class HearingEffect : MonoBehaviour
	{
		public float factor;
	}
}
