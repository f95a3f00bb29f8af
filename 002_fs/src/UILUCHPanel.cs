/*
 * Abstract base for the panels shown on the UILUCH screen. Each panel declares its side, whether
 * it covers one side or both, and its name. Static fields shared by all panels record which panel
 * is shown on each side, the last name shown per side and the one-sided panel last hidden per
 * side; ShowPanel and HidePanel keep these in step. A one-sided panel replaces only its own side,
 * and when it displaces a two-sided panel it shows again the one-sided panel last hidden on the
 * other side. A two-sided panel hides both sides. Open and Close of the base window also show and
 * hide the panel.
 */
using UnityEngine;

namespace fs
{
    public abstract class UILUCHPanel : UIEntityWindow
    {
        /// <summary>
        /// These are the values until a panel is shown; ShowPanel replaces them with the name of
        /// each panel shown.
        /// </summary>
        protected static string s_lastLeftPanelName = "Inventory";
        protected static string s_lastRightPanelName = "Info";

        protected static UILUCHPanel s_leftPanel;
        protected static UILUCHPanel s_rightPanel;

        /// <summary>
        /// HidePanel sets these only for one-sided panels, so that closing a two-sided page can
        /// bring back what was on the opposite side.
        /// </summary>
        protected static UILUCHPanel s_prevLeftPanel;
        protected static UILUCHPanel s_prevRightPanel;

        [SerializeField] protected UIPanelTab m_pTab = null;

        public static string lastLeftPanelName { get { return s_lastLeftPanelName; } }
        public static string lastRightPanelName { get { return s_lastRightPanelName; } }

        public static UILUCHPanel leftPanel { get { return s_leftPanel; } }
        public static UILUCHPanel rightPanel { get { return s_rightPanel; } }

        public UIPanelTab tab { get { return m_pTab; } }

        public bool active
        {
            // A two-sided panel is stored only in its own side's field, so only that side's field
            // can make it active.
            get { return side == PanelSide.Left ? s_leftPanel == this : s_rightPanel == this; }
        }

        public abstract PanelSide side { get; }
        public abstract bool oneSidePanel { get; }
        public abstract string panelName { get; }

        public void InitPanel()
        {
            if(m_pTab == null) Debug.LogError("Tab is not assigned for \"" + panelName + "\" panel!\n" + Tools.GetFullName(transform));
            else
            {
                // Each call adds another handler to the tab's onClick.
                m_pTab.button.onClick.Add( new EventDelegate(ShowPanel) );
            }
        }

        /// <summary>
        /// Some code / cleanup upon ordinar reset function.
        /// </summary>
        public virtual void Reset()
        {
        }

        public override void Open(Entity e)
        {
            // The base window opens first, then the panel takes its side through ShowPanel.
            base.Open(e);

            ShowPanel();
        }

        public override void Close()
        {
            base.Close();
            
            HidePanel();
        }

        public void ShowPanel()
        {
            tab.SetState(true);
            isVisible = true;

            if(oneSidePanel)
            {
                bool needOpenSecondPage = false;
                // Only one two-sided panel is hidden here, and the left side is checked before the
                // right.
                if(s_leftPanel != null && !s_leftPanel.oneSidePanel)
                {
                    s_leftPanel.HidePanel();
                    needOpenSecondPage = true;
                }
                else if(s_rightPanel != null && !s_rightPanel.oneSidePanel)
                {
                    s_rightPanel.HidePanel();
                    needOpenSecondPage = true;
                }

                if(side == PanelSide.Left)
                {
                    if(s_leftPanel != null && s_leftPanel != this) s_leftPanel.HidePanel();
                    s_leftPanel = this;
                    s_lastLeftPanelName = panelName;

                    // s_prevRightPanel is set by an earlier HidePanel; if none ran, it is null
                    // here.
                    if(needOpenSecondPage && s_prevRightPanel != null) s_prevRightPanel.ShowPanel();
                }
                else
                {
                    if(s_rightPanel != null && s_rightPanel != this) s_rightPanel.HidePanel();
                    s_rightPanel = this;
                    s_lastRightPanelName = panelName;

                    if(needOpenSecondPage && s_prevLeftPanel != null) s_prevLeftPanel.ShowPanel();
                }
            }
            else
            {
                // A two-sided panel clears both sides, but it takes only its own side's field.
                // HidePanel leaves the other side's field null.
                if(s_leftPanel != null && s_leftPanel != this) s_leftPanel.HidePanel();
                if(s_rightPanel != null && s_rightPanel != this) s_rightPanel.HidePanel();

                if(side == PanelSide.Left)
                {
                    s_leftPanel = this;
                    s_lastLeftPanelName = panelName;
                }
                else
                {
                    s_rightPanel = this;
                    s_lastRightPanelName = panelName;
                }
            }

            // Runs after the static state is updated.
            UpdateSlotsInfo();
        }

        public void HidePanel()
        {
            tab.SetState(false);
            ForceHide();

            if(side == PanelSide.Left)
            {
                s_leftPanel = null;
                // A two-sided panel is never recorded, so it is not shown again automatically.
                if(oneSidePanel) s_prevLeftPanel = this;
            }
            else
            {
                s_rightPanel = null;
                if(oneSidePanel) s_prevRightPanel = this;
            }
        }

        public void Enable()
        {
            // Enable only shows the tab. Disable hides both the tab and the panel's own object.
            if(!m_pTab.gameObject.activeSelf) NGUITools.SetActive(m_pTab.gameObject, true);
        }

        public void Disable()
        {
            if(m_pTab.gameObject.activeSelf) NGUITools.SetActive(m_pTab.gameObject, false);
            if(gameObject.activeSelf) NGUITools.SetActive(gameObject, false);
        }
    }

}
