/*
 * A tab whose sprite switches between "TabActive" and "TabInactive". Its button is disabled while
 * the tab is active, so an active tab can't be pressed again.
 */
using UnityEngine;

namespace fs
{
	[RequireComponent(typeof(UISprite), typeof(UIButton))]
	public class UIPanelTab : MonoBehaviour
	{
		public UIButton button { get { return m_pButton; } }
		[SerializeField]
		private UIButton m_pButton;

		private UISprite m_pSprite;

		private void Awake()
		{
			// Falls back to the UIButton on this object when none is assigned. The sprite is then
			// taken from that button's object and starts out inactive.
			if (m_pButton == null) m_pButton = GetComponent<UIButton>();
			if (m_pButton == null) Debug.LogWarning("UIButton component not found for UIPanelTab: " + Tools.GetFullName(transform));
			if (m_pButton == null || (m_pSprite = m_pButton.GetComponent<UISprite>()) == null) Debug.LogWarning("UISprite component not found for UIPanelTab: " + Tools.GetFullName(transform));
			else m_pSprite.spriteName = "TabInactive";
		}
		
		public void SetState(bool activated)
		{
			m_pSprite.spriteName = activated ? "TabActive" : "TabInactive";
			m_pButton.isEnabled = !activated;
		}
	}
}
