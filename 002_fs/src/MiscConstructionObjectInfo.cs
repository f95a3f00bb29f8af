/*
 * Forwards id and parameters to ConstructionObjectInfo; Prepare does nothing beyond the base
 * version.
 */
namespace fs
{
	public class MiscConstructionObjectInfo : ConstructionObjectInfo
	{
		public MiscConstructionObjectInfo(int id, ValueDictionary parameters) : base(id, parameters)
		{
		}

		public override void Prepare()
		{
			base.Prepare();
		}
	}
}
