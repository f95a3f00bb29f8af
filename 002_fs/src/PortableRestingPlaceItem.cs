/*
 * Portable resting place component adding nothing to UsableItem's behavior.
 */
using UnityEngine;

namespace fs
{
	[AddComponentMenu("Contoso Games/Items/Usable/Portable Resting Place")]
	public class PortableRestingPlaceItem : UsableItem
	{
		public PortableRestingPlaceItem ()
		{
		}
	}
}
