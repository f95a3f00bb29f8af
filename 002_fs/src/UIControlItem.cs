/*
 * Drives one row of the control rebinding list: it shows the translated action name and its
 * current bindings, and on click starts rebinding that action and opens the rebind window.
 * UIControls calls Init once right after instantiating the row, then calls UpdateButtonValue or
 * UpdateLang to refresh it. m_pPrimary alternates with each click and picks the flag passed to
 * Control.StartBinding. UpdateButtonValue resets it when the action has only one distinct binding.
 */
using UnityEngine;

namespace fs
{
    public class UIControlItem : MonoBehaviour
    {
        [SerializeField]
        private UILabel m_pLabelName;

        [SerializeField]
        private UILabel m_pLabelButton;

        [SerializeField]
        private UIRebinding m_pRebindWindow;

        [SerializeField]
        private UIButtonColor m_pValueButtonColor;

        [SerializeField]
        private Color m_pColorDefault;

        [SerializeField]
        private Color m_pColorEmpty;

        private string m_pActionName = string.Empty;
        private bool m_pReadOnly;
        private bool m_pPrimary;

        /// <summary>
        /// Text marking an unbound slot, shared by every row; empty assignments are ignored, so the
        /// previous value survives.
        /// </summary>
        public static string noneText
        {
            get { return s_noneText; }
            set
            {
                if (!value.IsEmpty())
                    s_noneText = value;
            }
        }
        private static string s_noneText = string.Empty;

        /// <summary>
        /// Start runs after the Init call made right after instantiation, so the first
        /// UpdateButtonValue uses the serialized default colour.
        /// </summary>
        private void Start()
        {
            if (m_pValueButtonColor != null)
                m_pColorDefault = m_pValueButtonColor.defaultColor;
        }

        public void Init(string actionName)
        {
            if (string.IsNullOrEmpty(actionName))
            {
                Debug.LogError("Control name is null or empty!");
                return;
            }

            m_pActionName = actionName;

            var item = Control.instance.GetInputItemByName(m_pActionName);
            // Read-only actions disable the row's collider so clicks do not reach it, and both
            // labels take the disabled colour.
            if (item != null && item.readOnly)
            {
                m_pReadOnly = true;
                var col = GetComponent<BoxCollider>();
                if (col != null)
                    col.enabled = false;
                m_pLabelName.color = m_pValueButtonColor.disabledColor;
                m_pLabelButton.color = m_pValueButtonColor.disabledColor;
            }

            if (m_pLabelName == null)
                Debug.Log("\"Name\" Label is not set in inspector!");
            else
                m_pLabelName.text = Tr.T("control." + m_pActionName);

            if (m_pLabelButton == null)
                Debug.Log("\"Button\" Label is not set in inspector!");
            else
                UpdateButtonValue();

            if (m_pValueButtonColor == null)
                Debug.Log("\"UIButtonColor\" component is not set in inspector!");
        }

        public void UpdateButtonValue()
        {
            if (m_pLabelButton == null || string.IsNullOrEmpty(m_pActionName))
                return;

            string first = Control.GetText(m_pActionName, 1);
            string second = Control.GetText(m_pActionName, 2);
            // Slots "W" and "Up" show "W/Up". "W" with an empty or none-text second slot, or "W"
            // twice, shows only "W" and resets m_pPrimary, so the next click passes true to
            // StartBinding.
            if (!first.IsEmpty() && first != s_noneText && (second.IsEmpty() || second == s_noneText || first == second))
            {
                second = string.Empty;
                m_pPrimary = false;
            }
            // A first slot equal to the none text shows as empty, and "/" is added only when both
            // parts are present.
            m_pLabelButton.text = (first.IsEmpty() || first == s_noneText ? string.Empty : first);
            m_pLabelButton.text += (second.IsEmpty() ? string.Empty : (m_pLabelButton.text.IsEmpty() ? string.Empty : "/") + second);

            if (m_pValueButtonColor != null)
            {
                // With no binding text at all, the row gets the empty colour and the "None"
                // control string.
                if (m_pLabelButton.text.IsEmpty())
                {
                    m_pValueButtonColor.defaultColor = m_pColorEmpty;
                    m_pLabelButton.text = InfoManager.GetControlString("None");
                }
                else
                    m_pValueButtonColor.defaultColor = m_pReadOnly ? m_pValueButtonColor.disabledColor : m_pColorDefault;
            }
        }

        public void UpdateLang()
        {
            if (m_pLabelName != null)
                m_pLabelName.text = Tr.T("control." + m_pActionName);

            UpdateButtonValue();
        }

        public void OnClick()
        {
            // NGUI reports the left mouse button as touch id -1, so other buttons are ignored.
            // Clicks are also ignored when the rebind window is missing or already open.
            if ((Control.isJoystick ? VirtualCursor.lastKey : UICamera.currentTouchID) != -1 || m_pRebindWindow == null || m_pRebindWindow.isOpened)
                return;

            Control.StartBinding(m_pActionName, !m_pPrimary);
            m_pPrimary = !m_pPrimary;

            if (m_pLabelName != null)
                m_pRebindWindow.actionName = m_pLabelName.text;
            m_pRebindWindow.Open();
        }
    }
}
