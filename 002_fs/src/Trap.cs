using UnityEngine;

namespace fs
{
	/// <summary>
	/// A trap set in the world. Its damage values live in TrapData; it is not used by hand.
	/// </summary>
	[AddComponentMenu("LansaRix Studio/Props/Trap")]
	public class Trap : Props
	{
		public override int subType { get { return Types.PROPS_TRAP; } }
	}
}
