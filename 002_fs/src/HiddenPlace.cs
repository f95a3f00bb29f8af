/*
 * Marks a prop as a hidden place: it highlights with the hidden-place constant, reports its own
 * subtype, and always allows highlighting and use.
 */
using UnityEngine;

namespace fs {
	[AddComponentMenu("LansaRix Studio/Props/Hidden Place")]
	public class HiddenPlace : Props {

		public override void Highlight() {
			base.Highlight(Consts.HC_HIDDEN_PLACE);
		}

#region BaseEntity

		public HiddenPlaceData hiddenPlaceData {
			// This is null when entityData is not a HiddenPlaceData.
			get { return this.entityData as HiddenPlaceData; }
		}

		public override int subType {
			get {
				return Types.PROPS_HIDDEN_PLACE;
			}
		}

		public override bool canHighlight {
			get {
				return true;
			}
		}

		public override bool canUse {
			get {
				return true;
			}
		}

#endregion
	}

}
