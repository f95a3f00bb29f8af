using UnityEngine;

namespace fs {
	[AddComponentMenu("LansaRix Studio/Props/Portable Resting Place")]
	public class PortableRestingPlace : RestingPlace {

		public override void Highlight() {
			base.Highlight(Consts.HC_RESTING_PLACE);
		}

#region BaseEntity

		/// <summary>
		/// Despite its name, this gives the PortableRestingPlaceData of this entity.
		/// </summary>
		public PortableRestingPlaceData hiddenPlaceData {
			get { return this.entityData as PortableRestingPlaceData; }
		}

		public override int subType {
			get {
				return Types.PROPS_PORTABLE_RESTING_PLACE;
			}
		}

#endregion

	}

}
