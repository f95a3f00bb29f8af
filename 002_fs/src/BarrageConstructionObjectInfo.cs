/*
 * Passes id and parameters to ConstructionObjectInfo unchanged, and its Prepare only defers to the
 * base.
 */
namespace fs
{
	public class BarrageConstructionObjectInfo : ConstructionObjectInfo
	{
		public BarrageConstructionObjectInfo(int id, ValueDictionary parameters) : base(id, parameters)
		{
		}

		public override void Prepare()
		{
			base.Prepare();
		}
	}

}
