using UnityEngine;

namespace fs
{
	/// <summary>
	/// A place to rest at; using it opens the rest popup.
	/// </summary>
	[AddComponentMenu("LansaRix Studio/Props/Resting Place")]
	public class RestingPlace : Props
	{
		public override void Highlight()
		{
			base.Highlight(Consts.HC_RESTING_PLACE);
		}

		public override int subType { get { return Types.PROPS_RESTING_PLACE; } }
		public override bool canHighlight { get { return true; } }
		public override bool canUse { get { return true; } }
	}
}
