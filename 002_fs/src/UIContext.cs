using System.Collections.Generic;

namespace fs
{
	/// <summary>
	/// The actions a context menu offers, in the order they were added. Subclasses fill the list
	/// in their constructor; ContextMenu.OpenMenu makes one button per action.
	/// </summary>
	public abstract class UIContext
	{
		public struct Action
		{
			public string labelText;
			/// <summary>
			/// May be null: the button then only closes the menu (if closeContextMenu is set).
			/// </summary>
			public EventDelegate.Callback callback;
			public bool closeContextMenu;
		}

		private List<Action> m_pActions = new List<Action>();

		public Action[] actions { get { return m_pActions.ToArray(); } }

		protected void AddAction(string labelText, EventDelegate.Callback callback, bool closeContextMenu)
		{
			m_pActions.Add(new Action { labelText = labelText, callback = callback, closeContextMenu = closeContextMenu });
		}
	}
}
