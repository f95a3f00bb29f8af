using UnityEngine;

namespace fs
{
	/// <summary>
	/// Colours and offsets shared by the scene's interface.
	/// </summary>
	public static class SceneUIConsts
	{
		// Status icon colours: 1 is good, 2 is a warning, anything else is bad.
		public static readonly Color C_GREEN = Color.green;
		public static readonly Color C_YELLOW = Color.yellow;
		public static readonly Color C_RED = Color.red;

		public struct Offset
		{
			public int left, bottom, right, top;
		}

		/// <summary>
		/// Pixel offsets of the selector's edges from the selected list item's edges; all zero, so
		/// the selector covers the item exactly.
		/// </summary>
		public static readonly Offset ITEM_LIST_SELECTOR_OFFSET = new Offset();
	}
}
