/*
 * Runs a single rest popup with an hours slider. Open(p) stores the resting place and opens the
 * window. While the window is open, Update closes it once the player leaves use distance of that
 * place, and steps the slider on held ui_left/ui_right through HoldClicker. The Rest button passes
 * only the slider value to SceneManager.StartResting and closes; Cancel just closes, and Close
 * clears the stored place.
 */
using System;
using UnityEngine;

namespace fs
{
    public class PopupRest
        : UIPopupWindow
    {
        /// <summary>
        /// Single instance of PopupRest.
        /// </summary>
        private static PopupRest s_instance = null;

        [SerializeField]
        private UILabel m_pLabelCaption = null;             // Label with 'Rest' string
        [SerializeField]
        private UIFloatSlider m_pSlider = null;             // Time slider (how much player wants to rest)
        [SerializeField]
        private UILabel m_pLabelHours = null;               // Label with 'hours' measure
        [SerializeField]
        private UIButton m_pBtnRest = null;                 // Rest button
        [SerializeField]
        private UILabel m_pLabelRest = null;                // Rest button label
        [SerializeField]
        private UIButton m_pBtnCancel = null;               // Cancel button
        [SerializeField]
        private UILabel m_pLabelCancel = null;              // Cancel button label

        /// <summary>
        /// Resting place in which player wants to rest.
        /// </summary>
        private RestingPlace m_pRestingPlace;
        /// <summary>
        /// Slider value changer.
        /// </summary>
        private HoldClicker m_pHoldClicker = new HoldClicker();

        /// <summary>
        /// Get single instance of PopupRest.
        /// </summary>
        public static PopupRest instance { get { return s_instance; } }

        protected override void Awake()
        {
            // A duplicate only reports itself; the static stays on the first PopupRest and the
            // duplicate keeps running.
            if (s_instance == null)
                s_instance = this;
            else
                Debug.LogError("This instance of PopupRest is ecxess and must be destroyed: " +
                               Tools.GetFullName(this.transform) + "\n" +
                               "First one here: " + Tools.GetFullName(s_instance.transform));

            if (m_pSlider == null)
                Debug.LogError("UIFloatSlider is not set in inspector for PopupRest, script will not work: " + Tools.GetFullName(this.transform));
            else
            {
                // The range is 0.5 to 12, starting at 6, twice the fishing range; the Open
                // override puts steps back to 24 on each opening.
                m_pSlider.precision = 1;
                m_pSlider.steps = 24;
                m_pSlider.min = 0.5f;
                m_pSlider.max = 12f;
                m_pSlider.currentValue = 6f;
            }
            if (m_pBtnRest == null)
                Debug.LogError("Button \"Rest\" is not set in inspector for PopupRest, popup will work incorrectly: " + Tools.GetFullName(transform));
            else
                m_pBtnRest.onClick.Add(new EventDelegate(Rest));
            if (m_pBtnCancel == null)
                Debug.LogError("Button \"Cancel\" is not set in inspector for PopupRest, popup will work incorrectly: " + Tools.GetFullName(transform));
            else
                m_pBtnCancel.onClick.Add(new EventDelegate(Close));

            base.Awake();
            Tools.CreateLink(UIManager.instance, this);
        }

        protected override void Update()
        {
            base.Update();

            if (!isOpened)
                return;

            // The distance is checked against the place stored by Open(p); Close nulls that place
            // after hiding the window.
            if (!UITools.CheckInUseDistance(m_pRestingPlace))
            {
                this.Close();
            }

            // With neither direction held, a started HoldClicker is reset so the next hold begins
            // again from its start.
            if (Control.GetButton("ui_left"))
            {
                // Held ui_left takes the Click step off and clamps. For example, 1.0 minus a step
                // of 0.75 is 0.25, which is clamped to 0.5.
                if (m_pSlider.currentValue > m_pSlider.min)
                    m_pSlider.currentValue = Mathf.Clamp(m_pSlider.currentValue - m_pHoldClicker.Click(), m_pSlider.min, m_pSlider.max);
            }
            else if (Control.GetButton("ui_right"))
            {
                // Held ui_right adds the step and clamps, so 11.8 plus 0.5 stops at 12.
                if (m_pSlider.currentValue < m_pSlider.max)
                    m_pSlider.currentValue = Mathf.Clamp(m_pSlider.currentValue + m_pHoldClicker.Click(), m_pSlider.min, m_pSlider.max);
            }
            else if (m_pHoldClicker.isStarted)
                m_pHoldClicker.Reset();
        }

        /// <summary>
        /// Open window for player for specified resting place.
        /// </summary>
        /// <param name="p">Resting place to rest in.</param>
        public void Open(RestingPlace p)
        {
            // A null place is ignored without opening the window.
            if (p == null)
                return;

            // The place is stored before Open and stays stored even when the base Open leaves the
            // window closed.
            m_pRestingPlace = p;
            this.Open();
        }

        /// <summary>
        /// Every opening path, Open(p) included, resets steps to 24 before the base Open runs.
        /// </summary>
        public override void Open()
        {
            if (m_pSlider != null)
                m_pSlider.steps = 24;
            base.Open();
        }

        public override void Close()
        {
            base.Close();
            this.m_pRestingPlace = null;
        }

        /// <summary>
        /// Rest on GameScene.
        /// </summary>
        private void Rest()
        {
            // Rest does not use the resting place; RestingData gets only the slider value in
            // hours.
            if (m_pSlider == null)
                return;
            SceneManager.instance.StartResting(new RestingData(m_pSlider.currentValue));
            Close();
        }

        public override void UpdateLang()
        {
            if (m_pLabelCaption != null)
                m_pLabelCaption.text = Tr.T("ui.action.rest");
            if (m_pLabelHours != null)
                m_pLabelHours.text = Tr.T("string.h");
            // On a joystick, the labels get the pad prefix (A) or (B); the Rest button reuses the
            // caption's key ui.action.rest.
            if (m_pLabelRest != null)
                m_pLabelRest.text = (Control.isJoystick ? "(A) " : String.Empty) + Tr.T("ui.action.rest");
            if (m_pLabelCancel != null)
                m_pLabelCancel.text = (Control.isJoystick ? "(B) " : String.Empty) + Tr.T("ui.action.cancel");
        }

        #region Non-inherited Properties

        public override bool isImportant
        {
            get { return true; }
        }

        public override bool blockBackgroundActions
        {
            get { return true; }
        }

        public override bool isOpenedOnlyWhilePlayerAlive
        {
            get { return true; }
        }
        #endregion
    }
}
