namespace fs
{
	/// <summary>
	/// Info of a non-player character (type 2); enemies (type 3) and animals share it.
	/// </summary>
	public class NPCInfo : AIInfo
	{
		public NPCInfo(int id, ValueDictionary parameters) : base(id, parameters)
		{
		}
	}
}
