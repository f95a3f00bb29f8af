using UnityEngine;

namespace fs
{
	/// <summary>
	/// Enemy kinds that add no behaviour of their own to Enemy; each is told apart by its subtype.
	/// </summary>
	[AddComponentMenu("CyroZo/Enemy/Piercer")]
	public class Piercer : Enemy
	{
		public override int subType { get { return Types.ENEMY_PIERCER; } }
	}

	[AddComponentMenu("CyroZo/Enemy/Jackal Jumper")]
	public class JackalJumper : Enemy
	{
		public override int subType { get { return Types.ENEMY_JACKAL_JUMPER; } }
	}

	[AddComponentMenu("CyroZo/Enemy/Step Daughter")]
	public class StepDaughter : Enemy
	{
		public override int subType { get { return Types.ENEMY_STEP_DAUGHTER; } }
	}

	[AddComponentMenu("CyroZo/Enemy/Spine Cruncher")]
	public class SpineCruncher : Enemy
	{
		public override int subType { get { return Types.ENEMY_SPINE_CRUNCHER; } }
	}

	[AddComponentMenu("CyroZo/Enemy/Widow")]
	public class Widow : Enemy
	{
		public override int subType { get { return Types.ENEMY_WIDOW; } }
	}
}

namespace AI { }
