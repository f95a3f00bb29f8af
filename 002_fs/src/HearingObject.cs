using UnityEngine;

namespace fs
{
	/// <summary>
	/// The sector that shows where a creature can be heard. It lives on the hearing layer, which
	/// only the hearing camera draws, so it appears in hearing mode alone.
	/// </summary>
	[AddComponentMenu("CyroZo/AI/Hearing Object")]
	public class HearingObject : Controller
	{
		public void UpdateSector()
		{
			foreach (Renderer r in GetComponentsInChildren<Renderer>())
				r.gameObject.layer = Consts.L_HEARING;
		}

		public override int type { get { return Types.CONTROLLER_HEARING_OBJECT; } }
	}
}
