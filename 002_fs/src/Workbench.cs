using UnityEngine;

namespace fs
{
	/// <summary>
	/// Using it opens the workbench panel (repair and upgrade of items).
	/// </summary>
	[AddComponentMenu("LansaRix Studio/Props/Workbench")]
	public class Workbench : Props
	{
		public override int subType { get { return Types.PROPS_WORKBENCH; } }
		public override bool canHighlight { get { return true; } }
		public override bool canUse { get { return true; } }
	}
}
