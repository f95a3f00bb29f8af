/*
 * Med item component that adds nothing to UsableItem's behavior.
 */
using UnityEngine;

namespace fs
{
	[AddComponentMenu("Contoso Games/Items/Usable/Med")]
	public class MedItem : UsableItem
	{	
		public MedItem ()
		{
		}
	}
}
