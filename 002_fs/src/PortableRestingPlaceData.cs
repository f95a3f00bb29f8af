/*
 * Adds pick-up support and an empty save section to a resting place that can be carried. It can be
 * picked up only when its info names a transform-on-use target, and CreateOnUseData returns the
 * base result typed as PortableRestingPlaceItemData.
 */
using UnityEngine;

namespace fs
{
	public class PortableRestingPlaceData : PropsData
	{
		protected float m_pResource;
		protected bool m_pActivated;
		protected bool m_pDead;
		protected float m_pTime;
		protected int m_pCurrentClip = -1;

		public PortableRestingPlace portableRestingPlace { get { return entity as PortableRestingPlace; } }
		public PortableRestingPlaceInfo portableRestingPlaceInfo { get { return entityInfo as PortableRestingPlaceInfo; } }
		public override bool canPickup { get { return entityInfo.transformOnUseId != -1; } }

		public PortableRestingPlaceData(PortableRestingPlaceInfo info) : base(info)
		{
		}

		public override Value Serialize()
		{
			var res = base.Serialize().ToDictionary();

			var s = new ValueDictionary();
			res["portable_resting_place"] = s;
			return res;
		}

		public override bool Deserialize(Value value)
		{
			base.Deserialize(value);
			return true;
		}

		public override BaseEntityData CreateOnUseData()
		{
			// The as cast yields null when the base result is of another type.
			return base.CreateOnUseData() as PortableRestingPlaceItemData;
		}
	}
}
