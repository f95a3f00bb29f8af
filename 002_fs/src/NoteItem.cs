/*
 * Note item component with no behavior beyond the base Item.
 */
using UnityEngine;

namespace fs
{
	[AddComponentMenu("Contoso Games/Items/Note")]
	public class NoteItem : Item
	{
		public NoteItem ()
		{
		}
	}
}
