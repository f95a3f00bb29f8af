/*
 * Item component reporting the misc subtype; its Awake and Start only call the base versions.
 */
using UnityEngine;

namespace fs
{
	[AddComponentMenu("Contoso Games/Items/Misc")]
	public class MiscItem : Item
	{
		public MiscItem ()
		{
		}

		protected override void Awake ()
		{
			base.Awake ();
		}
		
		protected override void Start ()
		{
			base.Start ();
		}

		public override int subType
		{
			get
			{
				return Types.ITEM_MISC;
			}
		}
	}
}
