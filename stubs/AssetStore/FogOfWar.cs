// Stands in for the fog-of-war asset (FogOfWar): what its owner, the player, can see. A point is
// revealed (1) near the owner or inside its view cone, and hidden (0) elsewhere; nothing is drawn.
using UnityEngine;

public class FogOfWar : MonoBehaviour
{
	public static FogOfWar instance;

	public float viewDistance = 20f, viewAngle = 90f, nearViewRadius = 2f;
	/// <summary>Points revealed less than this count as not seen.</summary>
	public float revealedInvisibleFactor = 0.5f;

	void Awake() { instance = this; }

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	public float GetRevealed(Vector3 point)
	{
		Vector3 d = point - transform.position;
		d.y = 0;
		Vector3 fwd = transform.forward;
		fwd.y = 0;
		float dist = d.magnitude;
		if (dist <= nearViewRadius)
			return 1f;
		return dist <= viewDistance && Vector3.Angle(fwd, d) <= viewAngle / 2 ? 1f : 0f;
	}
}
