/*
 * Generic info, message or confirm popup built on UIPopupWindow. Awake looks up missing text and
 * button references by child name, wires OK to set the result flag and then close, and wires
 * Cancel to close only. Close reports that flag through BoolClose, so callers see true only when
 * the window closed via OK; cancelling or closing by any other path reports false. The text
 * property lets callers, such as the countdown in ResolutionSelector, rewrite the message while
 * the window is open.
 */
using UnityEngine;
 
namespace fs
{
    public class WindowMenuPopup : UIPopupWindow
    {
        public enum WindowType
        {
            Info,
            Message,
            Confirm
        };
 
        public delegate void BoolParamDelegate(WindowMenuPopup source, bool state);

        public WindowType m_windowType;

        public UILabel m_text;

        [SerializeField]
        private UILabel m_pLblOk;

        [SerializeField]
        private UILabel m_pLblCancel;

        public event BoolParamDelegate BoolClose;

        private bool m_pState;

        protected override void Awake()
        {
            base.Awake();

            if (m_text == null)
            {
                // Info windows keep their text under 01_Content; the other types keep it directly
                // in 01_Text.
                Transform temp = transform.FindChild(m_windowType == WindowType.Info ? "01_Content/Text" : "01_Text");
                if (temp != null)
                    m_text = temp.GetComponent<UILabel>();
            }
            if (btnOk == null)
            {
                Transform temp = transform.FindChild("02_OkButton");
                if (temp != null)
                    btnOk = temp.GetComponent<UIButton>();
            }
            // Only Confirm windows look up a Cancel button by name, but an inspector-assigned one
            // is wired for any type.
            if (m_windowType == WindowType.Confirm && btnCancel == null)
            {
                Transform temp = transform.FindChild("03_CancelButton");
                if (temp != null)
                    btnCancel = temp.GetComponent<UIButton>();
            }

            if (btnOk != null)
            {
				// SetStateTrue is added before Close so the flag is already true when Close raises
				// BoolClose.
				btnOk.onClick.Add(new EventDelegate(SetStateTrue));
                btnOk.onClick.Add(new EventDelegate(Close));
            }

            if (btnCancel != null)
			{
                btnCancel.onClick.Add(new EventDelegate(Close));
            }

			Tools.CreateLink(UIManager.instance, this);
            UpdateLang();
        }

        public override void UpdateLang()
        {
            // With a joystick active, the labels carry the (A) and (B) button hints.
            if (m_pLblOk != null)
                m_pLblOk.text = (Control.isJoystick ? "(A) " : string.Empty) + Tr.T("ui.main.ok");
            
            if (m_pLblCancel != null)
                m_pLblCancel.text = (Control.isJoystick ? "(B) " : string.Empty) + Tr.T("ui.action.cancel");
        }
 
		private void SetStateTrue()
        {
            m_pState = true;
        }

        /// <summary>
        /// Handlers are called once and then removed, so each Open needs a new subscription.
        /// </summary>
        public override void Close()
        {
            base.Close();

            // The flag is reset after reporting so the next opening starts from false.
            if (BoolClose != null)
            {
                BoolClose(this, m_pState);
                BoolClose = null;
            }
            m_pState = false;
        }

        #region Properties
        public string text
        {
            get
            {
                // Without a label, the getter returns an empty string and the setter does nothing.
                if (m_text == null)
                    return string.Empty;
                return m_text.text;
            }
			set
			{
                if (m_text == null)
                    return;
                m_text.text = value;
			}
        }

        public override bool isImportant
        {
            get { return true; }
        }

        public override bool isOpenedOnlyWhilePlayerAlive
        {
            get { return false; }
        }

        public override bool blockBackgroundActions
        {
            get { return true; }
        }
        #endregion
    }
}
