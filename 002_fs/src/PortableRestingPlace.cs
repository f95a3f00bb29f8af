/*
 * Specializes the resting place for portable use. It highlights with the resting-place constant,
 * reports its own subtype, and exposes its data cast from entityData.
 */
using UnityEngine;

namespace fs {
	[AddComponentMenu("LansaRix Studio/Props/Portable Resting Place")]
	public class PortableRestingPlace : RestingPlace {

		public override void Highlight() {
			base.Highlight(Consts.HC_RESTING_PLACE);
		}

#region BaseEntity

		/// <summary>
		/// The PortableRestingPlaceData of this entity.
		/// </summary>
		public PortableRestingPlaceData portableRestingPlaceData {
			// This is null when entityData holds another data type.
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
