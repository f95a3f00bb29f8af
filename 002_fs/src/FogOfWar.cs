using UnityEngine;

namespace fs
{
	/// <summary>
	/// The player's field of view: a near circle plus a sector of viewAngle degrees up to
	/// viewDistance in front. The player sets the three values every frame; creatures outside the
	/// revealed area are not drawn (AI.UpdateVisibility).
	/// </summary>
	[AddComponentMenu("CyroZo/Player/Fog Of War")]
	public class FogOfWar : MonoBehaviour
	{
		public float viewDistance = 20f;
		public float viewAngle = 90f;
		public float nearViewRadius = 2f;
		public float revealedInvisibleFactor = 0.5f;

		private static FogOfWar s_instance = null;

		private void Awake()
		{
			s_instance = this;
		}

		private void OnDestroy()
		{
			if (s_instance == this)
				s_instance = null;
		}

		/// <summary>
		/// 1 inside the near circle or the view sector, 0 elsewhere; heights are ignored.
		/// </summary>
		public float GetRevealed(Vector3 pos)
		{
			Vector3 d = pos - transform.position;
			d.y = 0f;

			float distance = d.magnitude;
			if (distance <= nearViewRadius)
				return 1f;

			if (distance > viewDistance)
				return 0f;

			Vector3 forward = transform.forward;
			forward.y = 0f;

			return Vector3.Angle(forward, d) <= viewAngle * 0.5f ? 1f : 0f;
		}

		public static FogOfWar instance { get { return s_instance; } }
	}
}
