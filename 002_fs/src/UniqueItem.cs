/*
 * Item component whose only behavior is reporting the unique item subtype.
 */
using UnityEngine;

namespace fs
{
	[AddComponentMenu("Contoso Games/Items/Unique")]
	public class UniqueItem : Item
	{	
		public UniqueItem ()
		{
		}

		public override int subType
		{
			get
			{
				return Types.ITEM_UNIQUE;
			}
		}
	}
}
