/*
 * Runs a single shared UI screen, played with its own audio source, that keeps a registry of
 * UILUCHPanel components keyed by name and split into left and right lists by each panel's side.
 * Init claims the static instance, wires the on/off button to SceneUIManager's close, registers
 * the panels set in the inspector and hides the object. Open activates the screen and opens every
 * registered panel with the player, leaving the requested left and right panels for last so that
 * they end up shown. Close starts a 0.25-second coroutine that finishes in CloseImmediately, and
 * an Open during that wait cancels it. With a joystick, Update pages through the tabs on one side
 * by sending the next tab an OnClick.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace fs
{
    [RequireComponent(typeof(AudioSource))]
    public class UILUCH : CoreObject
    {
        /// <summary>
        /// Set by the first Init that runs. A later object that calls Init logs an error and
        /// destroys itself. OnDestroy clears this only if it still points at the object being
        /// destroyed.
        /// </summary>
        private static UILUCH s_instance = null;

        [SerializeField] private UISprite m_pBtnOnOff = null;
        /// <summary>
        /// Panels registered by Init in array order; that order is also the joystick paging order
        /// inside the left and right lists.
        /// </summary>
        [SerializeField] private UILUCHPanel[] m_pInitPanels = null;

        private bool m_pInited = false;
        /// <summary>
        /// True while CloseLuchTimeout is waiting. Open clears it to cancel a pending close, and
        /// the coroutine reads it again after the wait.
        /// </summary>
        private bool m_pClosingRightNow = false;
        private bool m_pOpened = false;

        private AudioSource m_audio;

        /// <summary>
        /// Holds each panel name once; RegisterPanel rejects a second panel with the same name.
        /// </summary>
        private Dictionary<string, UILUCHPanel> m_pPanels = new Dictionary<string, UILUCHPanel>();
        /// <summary>
        /// The same panels split by side, in registration order. Any panel whose side is not Left
        /// goes into the right list.
        /// </summary>
        private List<UILUCHPanel> m_pPanelsLeft = new List<UILUCHPanel>();
        private List<UILUCHPanel> m_pPanelsRight = new List<UILUCHPanel>();

        public override int objectType
        {
            get { return 3; }
        }

        public static UILUCH instance { get { return s_instance; } }

        public UILUCHPanel[] registeredPanels
        {
            get
            {
                // Builds a new array on every call, so changing the result does not change the
                // registry.
                UILUCHPanel[] panels = new UILUCHPanel[m_pPanels.Count];
                m_pPanels.Values.CopyTo(panels, 0);
                return panels;
            }
        }

        public bool isOpened
        {
            get { return m_pOpened; }
        }

        public event EventDelegate.Callback OnClose;

        private AudioSource audio
        {
            get
            {
                // Fetched on first use and cached; RequireComponent keeps an AudioSource on the
                // object.
                if(m_audio == null) m_audio = GetComponent<AudioSource>();
                return m_audio;
            }
        }

        protected override void Awake()
        {
            // Init may already have been called by other code before Awake; the flag keeps it from
            // running twice.
            if(!m_pInited) Init();
        }

        protected override void OnDestroy()
        {
            if(s_instance == this) s_instance = null;
        }

        void Update()
        {
            // Paging only happens with a gamepad. If both page buttons are pressed in the same
            // frame, the left one wins.
            if(!Control.isJoystick) return;

            UILUCHPanel panelNext = null;
            if(Control.uiPageLeft && m_pPanelsLeft.Count > 0)
            {
                // Steps from the left panel now shown to the next one in the left list, wrapping
                // at the end.
                panelNext = GetNextPanel(m_pPanelsLeft, UILUCHPanel.leftPanel.panelName);
            }
            else if(Control.uiPageRight && m_pPanelsRight.Count > 0)
            {
                panelNext = GetNextPanel(m_pPanelsRight, UILUCHPanel.rightPanel.panelName);
            }

            if(panelNext != null)
            {
                // Switches tabs by faking a click, so the same onClick handlers run as for a mouse
                // click, including the ShowPanel that InitPanel added.
                UICamera.Notify(panelNext.tab.gameObject, "OnClick", null);
            }
        }

        public override bool OnApplySettings(SettingsType settingsType, Value settings)
        {
            // Only audio settings set up the background audio source again; the method returns
            // true for every settings type.
            if(settingsType == SettingsType.Audio) AudioManager.SetupAudioBackground(audio);

            return true;
        }

        /// <summary>
        /// UILUCH initialization.
        /// </summary>
        public void Init()
        {
            if(m_pInited) return;

            if(s_instance == null) s_instance = this;
            else
            {
                Debug.LogError("There must be only one UILUCH!!! This copy on gameObject:\n" + Tools.GetFullName(transform) + "\nwill be destroyed!");
                Destroy(this);
                return;
            }

            m_pInited = true;

            // A missing button is only logged; the rest of initialisation still runs.
            if(m_pBtnOnOff == null)
            {
                Debug.LogError("On/Off button gameObject is not set in inspector!\n" + Tools.GetFullName(transform));
            }
            else
            {
                UIButton onOff = m_pBtnOnOff.GetComponent<UIButton>();
                if(onOff == null) Debug.LogError("LUCH On/Off UIButton component is absent!");
                else
                {
                    // Removes any existing handlers so that the button only calls SceneUIManager's
                    // CloseLuch.
                    onOff.onClick.Clear();
                    onOff.onClick.Add(new EventDelegate(SceneUIManager.instance.CloseLuch));
                }
            }
            
            // The registry is emptied before the inspector panels are added, so each entry comes
            // from m_pInitPanels.
            m_pPanels.Clear();
            m_pPanelsLeft.Clear();
            m_pPanelsRight.Clear();
            for(int i = 0; i < m_pInitPanels.Length; i++)
            {
                RegisterPanel(m_pInitPanels[i]);
            }

            Tools.CreateLink(AudioManager.instance, this);

            // The screen starts hidden; Open activates it again.
            if(gameObject.activeSelf) NGUITools.SetActive(gameObject, false);
        }

        public bool RegisterPanel(UILUCHPanel panel)
        {
            if(panel == null) return false;

            // Hooks the panel's tab click to ShowPanel. This runs for every non-null panel passed
            // in.
            panel.InitPanel();

            if(m_pPanels.ContainsKey(panel.panelName))
            {
                Debug.LogError("UILUCHPanel \"" + panel.panelName + "\" already registered! "
                               + "Maybe several tabs reference to the same panel, or several panels has the same assigned component inherited from UILUCHPanel class."
                               + "\nRegistered panel's tab: " + Tools.GetFullName(m_pPanels[panel.panelName].tab.transform)
                               + "\nError emmiter tab: " + Tools.GetFullName(panel.tab.transform) + "\n");
                return false;
            }

            m_pPanels.Add(panel.panelName, panel);

            if(panel.side == PanelSide.Left) m_pPanelsLeft.Add(panel);
            else m_pPanelsRight.Add(panel);

            return true;
        }

        public void Reset()
        {
            for(int i = 0; i < m_pPanelsLeft.Count; i++)
                m_pPanelsLeft[i].Reset();

            for(int i = 0; i < m_pPanelsRight.Count; i++)
                m_pPanelsRight[i].Reset();
        }

        public bool Open(string left, string right)
        {
            // Needs at least one name. Each one is looked up with TryGetValue only when it is not
            // null.
            if(SceneUIManager.instance.player == null || (string.IsNullOrEmpty(left) && string.IsNullOrEmpty(right))) return false;

            // Every panel is opened with this same player instance.
            Player player = SceneUIManager.instance.player;

            m_pBtnOnOff.spriteName = "BtnOn";
            // Opening during the close delay stops the pending coroutine and clears the flag, so
            // the screen is not hidden under the new session.
            if(m_pClosingRightNow)
            {
                StopCoroutine("CloseLuchTimeout");
                m_pClosingRightNow = false;
            }
            if(!gameObject.activeSelf) NGUITools.SetActive(gameObject, true);

            // Panels other than the two requested are opened first. Each Open calls ShowPanel, so
            // the requested panels, opened last, become the shown pages.
            foreach(UILUCHPanel panel in m_pPanels.Values)
            {
                if(panel.panelName == left || panel.panelName == right) continue;
                panel.Open(player);
            }

            UILUCHPanel pLeft = null;
            UILUCHPanel pRight = null;
            if(left != null && !m_pPanels.TryGetValue(left, out pLeft)) Log.Error("Requested left LUCH panel \"" + left + "\" is not registered in UILUCH!");
            if(right != null && !m_pPanels.TryGetValue(right, out pRight)) Log.Error("Requested right LUCH panel \"" + right + "\" is not registered in UILUCH!");

            if(pLeft != null) pLeft.Open(player);
            if(pRight != null)
            {
                // A right panel is opened only if no left panel was found, or if the left one
                // covers a single side. A two-sided left panel already fills both pages, so the
                // right one is skipped.
                if(pLeft == null || pLeft.oneSidePanel) pRight.Open(player);
            }

            SceneUIManager.PlaySound("luch_on_off");
            // Plays on every open; CloseImmediately pauses it.
            audio.Play();

            m_pOpened = true;

            if(Control.isJoystick)
            {
                VirtualCursor.Show();
                VirtualCursor.ResetPos();

                UIManager.gamepadHint.Show(Tr.T("control.hint_luch"));
            }
            return true;
        }

        public void Close()
        {
            if(!isOpened) return;

            // Any amount selector and popups are closed before the screen starts to hide.
            if(AmountSelector.instance != null && AmountSelector.instance.isOpened) AmountSelector.instance.Close();
            UIPopupWindow.CloseAll(true);

            m_pBtnOnOff.spriteName = "BtnOff";
            // Coroutines cannot start on an inactive GameObject, so an inactive screen closes at
            // once without the delay.
            if(gameObject.activeSelf) StartCoroutine("CloseLuchTimeout");
            else CloseImmediately();
        }

        public void CloseImmediately()
        {
            // Every panel is closed first, then the screen is hidden and its state reset. OnClose
            // is raised last, when isOpened already reads false.
            foreach(UILUCHPanel panel in m_pPanels.Values)
                panel.Close();

            NGUITools.SetActive(gameObject, false);
            m_pClosingRightNow = false;
            audio.Pause();

            m_pOpened = false;

            if(Control.isJoystick)
            {
                VirtualCursor.Hide();
                UIManager.gamepadHint.HideImmediately();
            }

            if(OnClose != null) OnClose();
        }

        public UILUCHPanel GetPanelByName(string panelName)
        {
            // A null or empty name returns null without a lookup.
            if(string.IsNullOrEmpty(panelName)) return null;

            return m_pPanels.TryGetValue(panelName);
        }

        IEnumerator CloseLuchTimeout()
        {
            // If a close is already pending, a second start of this coroutine ends at once.
            if(m_pClosingRightNow) yield break;

            m_pClosingRightNow = true;
            SceneUIManager.PlaySound("luch_on_off");
            yield return StartCoroutine(Tools.WaitForRealSeconds(0.25f));

            // The flag is checked again because Open may have cleared it during the wait, which
            // cancels the close.
            if(m_pClosingRightNow) CloseImmediately();
        }

        /// <summary>
        /// Finds the current name and returns the entry after it, wrapping around. For example,
        /// with [A, B, C] and current C, idx becomes 3, which equals Count, so A is returned. An
        /// unknown name returns null.
        /// </summary>
        private UILUCHPanel GetNextPanel(List<UILUCHPanel> l, string current)
        {
            if(l == null || l.Count == 0 || string.IsNullOrEmpty(current)) return null;

            int idx = -1;
            for(int i = 0; i < l.Count; i++)
            {
                if(l[i].panelName == current)
                {
                    idx = i + 1;
                    if(idx == l.Count) idx = 0;
                    break;
                }
            }

            return idx > -1 ? l[idx] : null;
        }
    }

}
