namespace fs
{
	/// <summary>
	/// Info of an enemy (type 3). The subtype (Types.ENEMY_*) picks the kind; InfoManager builds
	/// the kind's own info class where one is read.
	/// </summary>
	public class EnemyInfo : NPCInfo
	{
		public EnemyInfo(int id, ValueDictionary parameters) : base(id, parameters)
		{
		}
	}

	public class GauntInfo : EnemyInfo
	{
		public GauntInfo(int id, ValueDictionary parameters) : base(id, parameters) { }
	}

	public class PiercerInfo : EnemyInfo
	{
		public PiercerInfo(int id, ValueDictionary parameters) : base(id, parameters) { }
	}

	public class JackalJumperInfo : EnemyInfo
	{
		public JackalJumperInfo(int id, ValueDictionary parameters) : base(id, parameters) { }
	}

	public class HatefulInfo : EnemyInfo
	{
		public HatefulInfo(int id, ValueDictionary parameters) : base(id, parameters) { }
	}

	public class StepDaughterInfo : EnemyInfo
	{
		public StepDaughterInfo(int id, ValueDictionary parameters) : base(id, parameters) { }
	}

	public class SpineCruncherInfo : EnemyInfo
	{
		public SpineCruncherInfo(int id, ValueDictionary parameters) : base(id, parameters) { }
	}

	public class WidowInfo : EnemyInfo
	{
		public WidowInfo(int id, ValueDictionary parameters) : base(id, parameters) { }
	}
}
