/*
 * Window shown while a key binding is captured. Each frame it closes itself once InputManager is
 * no longer scanning, and its label shows the action name in quotes above the translated rebind
 * prompt.
 */
using UnityEngine;

namespace fs
{
    public class UIRebinding : UIWindow
    {
        [SerializeField]
        private UILabel m_pLblText;

        private string m_pActionName = string.Empty;
        
		protected override void Awake()
		{
			base.Awake();

			Tools.CreateLink(UIManager.instance, this);
		}

        protected override void Update()
        {
			if (!InputManager.scanning)
                Close();
		}

        public override void UpdateLang()
        {
            if (m_pLblText != null)
                m_pLblText.text = string.Format("\"{0}\"\n{1}", m_pActionName, Tr.T("ui.message.rebind_key"));
        }

        #region Properties
        /// <summary>
        /// Read by UpdateLang to build the label text.
        /// </summary>
        public string actionName
        {
            get { return m_pActionName; }
            set { m_pActionName = value; }
        }
        #endregion
    }
}
