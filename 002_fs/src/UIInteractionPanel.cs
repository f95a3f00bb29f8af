/*
 * Single-instance side panel that slides in from the left to show a named top panel for a target
 * entity beside the player's inventory. Awake registers every UIIPTopPanel child by panelName,
 * parks the panel off-screen at x = -width and deactivates it. Open picks the registered panel and
 * starts OpenCoroutine. Close, reached from the exit button, from Update or from a repeated Open,
 * starts CloseCoroutine, which ends in CloseImmediately resetting position, target and UI state.
 * Both coroutines share m_pTimePassed, keeping it non-zero while they animate and resetting it
 * when done, so either can take over the other's elapsed time.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace fs
{
    public class UIInteractionPanel : MonoBehaviour
    {
        [SerializeField]
        private float                   m_pOpenCloseTime        = 0.45f;
        [SerializeField]
        private UIWidget                m_pTopPanelsContainer   = null;
        [SerializeField]
        private UIIPPlayerInventory     m_pPlayerInventoryWindow= null;
        [SerializeField]
        private UIButton                m_pBtnExit              = null;

        /// <summary>
        /// Top panels keyed by panelName, filled in Awake.
        /// </summary>
        private Dictionary<string, UIIPTopPanel> m_pTopPanels    = new Dictionary<string, UIIPTopPanel>();
        private bool                    m_pIsOpened             = false;
        private Entity                  m_pTarget               = null;
        private UIWidget                m_pWidget               = null;
        private float                   m_pTimePassed           = 0f;
        /// <summary>
        /// True while CloseCoroutine is animating; it also stops a second CloseCoroutine from
        /// running.
        /// </summary>
        private bool                    m_pClosingRightNow      = false;
        /// <summary>
        /// Set by an action press seen while open; a later release can then close the panel.
        /// </summary>
        private bool                    m_pAfterActionDown      = false;

        private UIIPTopPanel            m_pActiveTopPanel       = null;

        void Awake()
        {
            // A second instance destroys only its own component and leaves the first as the
            // instance.
            if (s_instance == null)
            {
                s_instance = this;
            }
            else
            {
                Debug.LogError("There must be only one UIInteractionPanel instance in the scene! This copy will be destroyed: "
                    + Tools.GetFullName(transform) + "\nThe first instance is on: " + Tools.GetFullName(s_instance.transform));
                Destroy(this);
                return;
            }

            if (m_pPlayerInventoryWindow == null)
            {
                Debug.LogError("Player inventory window is not set in " + Tools.GetFullName(transform) + ". Interaction panel will not work correctly!");
            }

            if (m_pBtnExit == null)
            {
                Debug.LogError("Exit button is not set in " + Tools.GetFullName(transform) + ". Interaction panel will not work correctly!");
            }
            else
            {
                m_pBtnExit.onClick.Add(new EventDelegate(SceneUIManager.instance.CloseInteractionPanel));
            }

            m_pWidget = GetComponent<UIWidget>();
            if (m_pWidget == null)
            {
                Debug.LogError("UIInteractionPanel must be attached to the gameObject with UIWidget component! Interaction panel will not work!\n"
                    + Tools.GetFullName(transform));
                // Without a widget no instance is kept, so the static accessors report the panel
                // as absent.
                s_instance = null;
                return;
            }
            // Starts one widget width to the left, the closed position that the slides start from
            // or end at.
            transform.localPosition = new Vector3(-m_pWidget.width, 0.0f, transform.localPosition.z);

            if (m_pTopPanelsContainer == null)
            {
                Debug.LogError("Top panels container of UIInteractionPanel is not set! Interaction panel will not work!\n"
                    + Tools.GetFullName(transform));
            }
            else
            {
                UIIPTopPanel panel;
                for (int i = 0; i < m_pTopPanelsContainer.transform.childCount; ++i)
                {
                    panel = m_pTopPanelsContainer.transform.GetChild(i).GetComponent<UIIPTopPanel>();
                    // A child without a UIIPTopPanel yields null, which RegisterPanel ignores; on
                    // a duplicate name the first panel is kept.
                    RegisterPanel(panel);

                    if (panel != null && panel.isVisible) 
                    {
                        // Panels start closed so that only the one chosen in Open is shown.
                        panel.Close();
                    }
                }
            }

            NGUITools.SetActive(gameObject, false);
        }

        void Update()
        {
            // The checks below run only while open or opening, not during the closing slide.
            if (m_pClosingRightNow || m_pTarget == null || !m_pIsOpened)
            {
                return;
            }

            // Open clears this flag, so only a press seen after opening arms close-on-release.
            if (Control.actionDown && !m_pAfterActionDown)
            {
                m_pAfterActionDown = true;
            }

            // Closes on a release unless using a target succeeded this frame, or as soon as the
            // target is out of use distance.
            if ((Control.actionUp && m_pAfterActionDown && SceneUIManager.instance != null && !SceneUIManager.instance.useTargetSuccessThisFrame)
                || !UITools.CheckInUseDistance(m_pTarget))
            {
                Close();
            }
        }

        void OnDisable()
        {
            // Stopping the coroutines here would leave m_pClosingRightNow stuck true, and every
            // later CloseCoroutine would exit at once, so the flag is cleared.
            StopAllCoroutines();
            if (m_pClosingRightNow)
            {
                m_pClosingRightNow = false;
            }
        }

        void OnDestroy()
        {
            if (s_instance == this)
            {
                s_instance = null;
            }
        }

        public void Open(string windowType, Entity target)
        {
            // With no player or no target, the panel is closed instead.
            if (Player.instance == null || target == null)
            {
                Close();
                return;
            }

            // Opening the same panel for the same target again acts as a toggle and closes it.
            if (m_pTarget == target && m_pActiveTopPanel != null && m_pActiveTopPanel.panelName == windowType)
            {
                Close();
                return;
            }

            if (!m_pTopPanels.ContainsKey(windowType))
            {
                Debug.LogError("Panel \"" + windowType + "\" is not registered in UIInteractionPanel!\n" + Tools.GetFullName(transform));
                return;
            }

            if (m_pAfterActionDown)
            {
                m_pAfterActionDown = false;
            }

            m_pTarget = target;
            
            // When a top panel is already shown, the side panel stays in place and only the top
            // panel is swapped. If it was sliding out, the elapsed time is mirrored and the slide
            // reverses into OpenCoroutine.
            if (m_pActiveTopPanel != null)
            {
                m_pActiveTopPanel.Close();

                if (m_pClosingRightNow)
                {
                    // Mirroring turns 0.15 s into a 0.45 s close into 0.30 s into the opening, so
                    // the opening takes the 0.15 s already spent.
                    m_pTimePassed = m_pOpenCloseTime - m_pTimePassed;
                    StopCoroutine("CloseCoroutine");
                    m_pClosingRightNow = false;
                    if (enabled)
                    {
                        StartCoroutine("OpenCoroutine");
                    }
                }
            }
            else
            {
                // From the closed state the object is activated first, because Unity cannot start
                // a coroutine on an inactive GameObject.
                NGUITools.SetActive(gameObject, true);

                StartCoroutine("OpenCoroutine");
            }

            m_pActiveTopPanel = m_pTopPanels[windowType];

            if (m_pPlayerInventoryWindow != null)
            {
                m_pPlayerInventoryWindow.Open(Player.instance);
            }
            
            m_pActiveTopPanel.Open(m_pTarget);
            
            m_pIsOpened = true;

            // Marks the UI as in side-panel mode; CloseImmediately reverts this only if the mode
            // is unchanged.
            SceneUIManager.state = UIState.SidePanel;
            if (Control.isJoystick)
            {
                UIManager.gamepadHint.Show(Tr.T("control.hint_side_panel"));
            }
        }

        public void Close()
        {
            // Does nothing if disabled or already closed. A repeated call while sliding out starts
            // another CloseCoroutine, which exits at once.
            if (!enabled || !m_pIsOpened)
            {
                return;
            }

            if (AmountSelector.instance != null && AmountSelector.instance.isOpened)
            {
                AmountSelector.instance.Close();
            }

            UIPopupWindow.CloseAll(true);

            // If the opening slide is still running, its elapsed time is mirrored so the close
            // lasts as long as the opening had run: with 0.45 s and 0.1 s elapsed, the close
            // starts at 0.35 s.
            if (!m_pClosingRightNow && m_pTimePassed != 0f)
            {
                m_pTimePassed = m_pOpenCloseTime - m_pTimePassed;
                StopCoroutine("OpenCoroutine");
            }
            StartCoroutine("CloseCoroutine");
        }

        public void CloseImmediately()
        {
            // A non-zero time means one of the two slides is running, so that coroutine is stopped
            // first.
            if (m_pTimePassed != 0f)
            {
                m_pTimePassed = 0.0f;
                if (m_pClosingRightNow)
                {
                    StopCoroutine("CloseCoroutine");
                    m_pClosingRightNow = false;
                }
                else
                {
                    StopCoroutine("OpenCoroutine");   
                }
            }

            if (m_pPlayerInventoryWindow != null)
            {
                m_pPlayerInventoryWindow.Close();
            }

            m_pActiveTopPanel.Close();
            m_pActiveTopPanel = null;

            NGUITools.SetActive(gameObject, false);
            if (m_pClosingRightNow)
            {
                m_pClosingRightNow = false;
            }

            m_pIsOpened = false;
            m_pTarget = null;

            transform.localPosition = new Vector3(-m_pWidget.width, 0.0f, transform.localPosition.z);

            // Other states, such as a full-screen menu, are left as they are.
            if (SceneUIManager.state == UIState.SidePanel)
            {
                SceneUIManager.state = UIState.InGame;
            }

            if (Control.isJoystick && SceneUIManager.state != UIState.FullScreenMenu)
            {
                VirtualCursor.Hide();
                UIManager.gamepadHint.HideImmediately();
            }
        }

        public void UpdateAllSlots()
        {
            if (m_pActiveTopPanel != null)
            {
                m_pActiveTopPanel.UpdateSlotsInfo();
            }

            if (m_pPlayerInventoryWindow != null)
            {
                m_pPlayerInventoryWindow.UpdateSlotsInfo();
            }
        }

        /// <summary>
        /// Enables or disables colliders under parent, so the panel accepts input while sliding in
        /// and ignores it while sliding out. Recursion descends only through children without a
        /// Collider; a child that has one is set, and its own children are left untouched.
        /// </summary>
        private void UpdateCollidersState(Transform parent, bool colliderState)
        {
            for (int i = 0; i < parent.childCount; ++i)
            {
                Transform child = parent.GetChild(i);
                if (child.GetComponent<Collider>() == null)
                {
                    UpdateCollidersState(child, colliderState);
                }
                else if (child.GetComponent<Collider>().enabled != colliderState)
                {
                    child.GetComponent<Collider>().enabled = colliderState;
                }
            }
        }

        private bool RegisterPanel(UIIPTopPanel panel)
        {
            if (panel == null)
            {
                return false;
            }

            if (m_pTopPanels.ContainsKey(panel.panelName))
            {
                Debug.LogError("UIIPTopPanel \"" + panel.panelName + "\" already registered! Maybe something wrong with UI structure and panels was duplicated." +
                    "\nRegistered panel's gameObject: " + Tools.GetFullName(m_pTopPanels[panel.panelName].transform) + "\nError emmiter gameObject: " + Tools.GetFullName(panel.transform) + "\n");
                return false;
            }

            m_pTopPanels.Add(panel.panelName, panel);
            return true;
        }

        /// <summary>
        /// Square-root easing moves fast at first and slows near the end; at a quarter of the time,
        /// the panel has moved half its width.
        /// </summary>
        private float MoveFunction(float x)
        {
            return Mathf.Sqrt(x);
        }

        private IEnumerator OpenCoroutine()
        {
            UpdateCollidersState(transform, true);
            // Seeding with one frame's delta keeps m_pTimePassed non-zero during the slide, which
            // Open, Close and CloseImmediately read as animating. A mirrored time is kept as it
            // is.
            if (m_pTimePassed == 0f)
            {
                m_pTimePassed = CoreManager.deltaTime;
            }
            while (m_pTimePassed < m_pOpenCloseTime)
            {
                // x runs from -width to 0 along the easing curve; with width 400 and half the time
                // elapsed, it is about -117.
                transform.localPosition = new Vector3(
                    -m_pWidget.width + m_pWidget.width * MoveFunction(m_pTimePassed / m_pOpenCloseTime),
                    0.0f,
                    transform.localPosition.z
                );
                
                yield return null;
                m_pTimePassed += CoreManager.deltaTime;
            }

            // Snaps to the exact open position and resets the time to mark the slide as finished.
            transform.localPosition = new Vector3(0.0f, 0.0f, transform.localPosition.z);
            m_pTimePassed = 0.0f;

            VirtualCursor.Show();
            VirtualCursor.instance.CenterOn(m_pWidget);
        }

        private IEnumerator CloseCoroutine()
        {
            // A second start while a close is running exits at once.
            if (m_pClosingRightNow)
            {
                yield break;
            }
            m_pClosingRightNow = true;

            UpdateCollidersState(transform, false);
            if (m_pTimePassed == 0f)
            {
                m_pTimePassed = CoreManager.deltaTime;
            }
            while (m_pTimePassed < m_pOpenCloseTime)
            {
                // Mirror of the opening slide: x runs from 0 to -width with the same easing.
                transform.localPosition = new Vector3(
                    -m_pWidget.width * MoveFunction(m_pTimePassed / m_pOpenCloseTime),
                    0.0f,
                    transform.localPosition.z
                );
                yield return null;
                m_pTimePassed += CoreManager.deltaTime;
            }
            // The slide ends by performing the full close.
            CloseImmediately();
        }

        public static UIInteractionPanel instance
        {
            get
            {
                return s_instance;
            }
        }

        public static float usedScreenSpace
        {
            get
            {
                // Width the panel currently covers from the left edge: 0 when closed at x = -width
                // and the full width when open; with width 400 at x = -150, it is 250.
                return s_instance == null ? 0.0f : s_instance.transform.localPosition.x + s_instance.m_pWidget.width;
            }
        }

        public static bool isOpened
        {
            get
            {
                return s_instance != null && s_instance.m_pIsOpened;
            }
        }

        public static UIIPTopPanel activeTopPanel
        {
            get
            {
                return s_instance.m_pActiveTopPanel;
            }
        }

        public UIIPPlayerInventory panelInventory
        {
            get
            {
                return m_pPlayerInventoryWindow;
            }
        }

        private static UIInteractionPanel s_instance = null;
    }
}
