/*
 * An item kind that differs from Item only by reporting the armor subtype.
 */
namespace fs
{
	public class ArmorItem : Item
	{
		public override int subType { get { return Types.ITEM_ARMOR; } }
	}
}
