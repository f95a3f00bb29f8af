/*
 * Links a resting place to its RestingPlaceInfo and saves and loads nothing beyond what PropsData
 * already handles.
 */
using UnityEngine;

namespace fs
{
	public class RestingPlaceData : PropsData
	{
		public RestingPlaceInfo restingPlaceInfo { get { return entityInfo as RestingPlaceInfo; } }

		public RestingPlaceData(RestingPlaceInfo info) : base(info)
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
