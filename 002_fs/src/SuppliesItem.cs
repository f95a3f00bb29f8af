/*
 * Supplies item component that adds nothing to UsableItem's behavior.
 */
using UnityEngine;

namespace fs
{
	[AddComponentMenu("Contoso Games/Items/Usable/Supplies")]
	public class SuppliesItem : UsableItem
	{
		public SuppliesItem ()
		{
		}
	}
}
