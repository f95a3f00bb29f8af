using UnityEngine;

namespace fs
{
	/// <summary>
	/// Base of the world's props: containers, campfires, light sources, hiding and resting places,
	/// resource sources, radios, workbenches and traps. The subtype tells them apart.
	/// </summary>
	[AddComponentMenu("LansaRix Studio/Props/Props")]
	public class Props : Entity
	{
		public override void Highlight()
		{
			base.Highlight(Consts.HC_PROPS);
		}

		public override int type { get { return Types.ENTITY_PROPS; } }
		// Props can be aimed at and used; kinds with a condition (a spent torch) override these.
		public override bool canHighlight { get { return true; } }
		public override bool canUse { get { return true; } }
	}
}
