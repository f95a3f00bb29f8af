/*
 * Base component for usable items: reports the usable subtype and hides its model while equipped.
 */
using UnityEngine;

namespace fs
{
	[AddComponentMenu("Contoso Games/Items/Usable/Usable")]
	public class UsableItem : Item
	{
		public UsableItem ()
		{
		}

		protected override void Prepare ()
		{
			base.Prepare ();

			SetVisible (!isEquiped);
		}

		public override int subType
		{
			get
			{
				return Types.ITEM_USABLE;
			}
		}
	}
}
