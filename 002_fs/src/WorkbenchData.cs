/*
 * Links a workbench to its WorkbenchInfo; saving and loading pass straight through to PropsData
 * with nothing added.
 */
using UnityEngine;

namespace fs
{
	public class WorkbenchData : PropsData
	{
		public WorkbenchInfo workbenchInfo { get { return entityInfo as WorkbenchInfo; } }

		public WorkbenchData(WorkbenchInfo info) : base(info)
		{
		}

		public override Value Serialize()
		{
			var res = base.Serialize();

			return res;
		}

		public override bool Deserialize(Value value)
		{
			return base.Deserialize(value);
		}
	}
}
