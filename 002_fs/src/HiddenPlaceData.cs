/*
 * Links a hidden place to its HiddenPlaceInfo; saving and loading add nothing beyond what
 * PropsData stores.
 */
using UnityEngine;

namespace fs
{
	public class HiddenPlaceData : PropsData
	{
		public HiddenPlaceInfo hiddenPlaceInfo { get { return entityInfo as HiddenPlaceInfo; } }

		public HiddenPlaceData(HiddenPlaceInfo info) : base(info)
		{
		}

		public override Value Serialize()
		{
			return base.Serialize();
		}

		public override bool Deserialize(Value value)
		{
			return base.Deserialize(value);
		}
	}
}
