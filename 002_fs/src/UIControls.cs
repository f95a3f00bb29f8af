/*
 * Builds and maintains the controls options screen. On start it picks keyboard/mouse or gamepad
 * from Control.type, activates that scheme and fills the grid with one UIControlItem per action
 * name in m_pControls. Switching the scheme selector activates the new scheme, swaps the keyboard
 * and gamepad blocks and rebuilds the list. Closing the rebind window, Reset and SetDefaults only
 * refresh the labels of existing rows. UpdateLang pushes the translated none text to UIControlItem
 * before refreshing each row, because rows compare their slot text against it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
    public class UIControls : Translatable
    {
        [SerializeField]
        private UIControlItem m_pItemPrefab;

        [SerializeField]
        private UIGrid m_pGrid;

        [SerializeField]
        private UIScrollView m_pScrollView;

        [SerializeField]
        private UILabel m_pLblControlType;

        [SerializeField]
        private UILRSelector m_pControlTypeSelector;

        [SerializeField]
        private GameObject m_pMouseKeyboard;

        [SerializeField]
        private GameObject m_pGamepad;

        [SerializeField]
        private UIRebinding m_pRebindWindow;

        private UIWidget m_pWidget;
        /// <summary>
        /// Rows created by the rebuild path; the label-only refresh and UpdateLang walk this list.
        /// </summary>
        private List<UIControlItem> m_pItems = new List<UIControlItem>();
        /// <summary>
        /// Action names per scheme: index 0 (41 names) is used for keyboard and mouse, and index 1
        /// when Control.isJoystick is true.
        /// </summary>
        private string[][] m_pControls = new string[2][]
        {
            new string[]
            { "aim_right_primary", "aim_forward_primary", "camera", "camera_up", "camera_down", "camera_toggle", "camera_rotation_primary", 
                "camera_movement", "move_right_primary", "move_right_secondary", "move_forward_secondary", "move_forward_primary", "crouch", "jump", "run", "run_toggle", 
                "fire1", "unarmed", "weapon1", "weapon2", "item1", "item2", 
                "action", "use_item", "use_item_confirm", "hearing", "cancel_under_construction", "rotation", "reload", "flashlight", 
                "vehicle_engine_toggle", "ui_luch", "ui_open_menu", "ui_luch_inventory", "ui_luch_skills", 
                "ui_luch_map", "ui_luch_manual", "ui_luch_info", "ui_luch_crafting", "ui_luch_journal", "ui_luch_building" },
            new string[] { }
        };

        protected override void Awake()
        {
            base.Awake();

            if (m_pItemPrefab == null)
                Debug.LogError("Control Item prefab is not set in inspector!");

            if (m_pGrid == null)
                Debug.LogError("UIGrid component is not set in inspector!");

            if (m_pScrollView == null)
                Debug.LogError("UIScrollView component is not set in inspector!");

            if (m_pRebindWindow == null)
                Debug.LogError("UIRebinding component is not set in inspector!");

            if (m_pMouseKeyboard == null)
                Debug.LogError("Mouse/Keyboard block is not set in inspector!");

            if (m_pGamepad == null)
                Debug.LogError("Gamepad block is not set in inspector!");

            if (m_pControlTypeSelector == null)
                Debug.LogError("Contorl Type Selector is not set in inspector!");

            // With no joystick names reported, the previous and next arrows are hidden, so the
            // selector arrows cannot switch away from the current scheme.
            if (Input.GetJoystickNames().Length == 0)
            {
                m_pControlTypeSelector.btnPrevious.gameObject.SetActive(false);
                m_pControlTypeSelector.btnNext.gameObject.SetActive(false);
            }

        }

        protected override void Start()
        {
            base.Start();
            // This widget's height is set to fit all rows in the rebuild path.
            m_pWidget = m_pGrid.GetComponent<UIWidget>();
            // Maps the current type to selector index 0 when its numeric value is 0 and to 1
            // otherwise; OnControlTypeChange casts the index back to ControlType.
            m_pControlTypeSelector.current = (int)Control.type == 0 ? 0 : 1;
            m_pControlTypeSelector.OnChange += OnControlTypeChange;
            // Called directly to build the list for the starting scheme.
            OnControlTypeChange();
            // Closing the rebind window refreshes the labels, since a binding may have changed;
            // the handler is removed in OnDestroy.
            m_pRebindWindow.CloseCallback += UpdateControlsList;
            UpdateLang();
            Tools.CreateLink(UIManager.instance, this);
        }

        protected override void OnDestroy()
        {
            m_pRebindWindow.CloseCallback -= UpdateControlsList;
            base.OnDestroy();
        }

		public override void UpdateLang()
		{
            // Set before the rows refresh because UpdateButtonValue compares slot text against it.
            UIControlItem.noneText = InfoManager.GetControlString("None");
            UpdateControlTypeLang();

            for (int i = 0; i < m_pItems.Count; i++)
                m_pItems[i].UpdateLang();
		}

        public void Reset()
        {
            Control.ResetInputs();
            // Rows are kept; only their binding labels are refreshed.
            UpdateControlsList(false);
        }

        public void SetDefaults()
        {
            Control.ResetToDefaults();
            UpdateControlsList(false);
        }

        private void OnControlTypeChange()
        {
            // The scheme is activated and applied before the blocks are toggled, so
            // Control.isJoystick already reflects the new choice.
            Control.instance.Activate((ControlType)m_pControlTypeSelector.current);
            Control.Apply();

            m_pGamepad.gameObject.SetActive(Control.isJoystick);
            m_pMouseKeyboard.gameObject.SetActive(!Control.isJoystick);

            UpdateControlTypeLang();
            // A scheme change needs a full rebuild, since each scheme has its own action list.
            UpdateControlsList(true);
        }

        private void UpdateControlTypeLang()
        {
            if (m_pLblControlType != null)
            {
                switch (Control.type)
                {
                    case ControlType.MouseKeyboard:
                        m_pLblControlType.text = Tr.T("ui.main.keyb_mouse");
                        break;
                    case ControlType.None:
                        m_pLblControlType.text = Tr.T("ui.main.xbox360");
                        break;
                    case ControlType.JoystickXBoxOne:
                        m_pLblControlType.text = Tr.T("ui.main.xbox_one");
                        break;
                }
            }
        }

        /// <summary>
        /// Parameterless overload matching the rebind window's CloseCallback.
        /// </summary>
        private void UpdateControlsList()
        {
            UpdateControlsList(false);
        }

        private void UpdateControlsList(bool reset)
        {
            if (m_pItemPrefab == null || m_pGrid == null || m_pScrollView == null)
                return;

            if (reset)
            {
                m_pGrid.transform.DestroyAllChilds();
                // Old rows are destroyed first, and the action list follows the active scheme.
                string[] controls = m_pControls[Control.isJoystick ? 1 : 0];

                for (int i = 0; i < controls.Length; i++)
                {
                    GameObject item = NGUITools.AddChild(m_pGrid.gameObject, m_pItemPrefab.gameObject);
                    // Row names combine the index, passed through UITools.AddZeroes, with the
                    // action name.
                    item.name = string.Format("{0}_{1}", UITools.AddZeroes(i, 2), controls[i]);
                    UIControlItem script = item.GetComponent<UIControlItem>();
                    script.Init(controls[i]);

                    UIWidget tempWidget = script.GetComponent<UIWidget>();
                    if (tempWidget != null)
                    {
                        // Anchoring the left side to the grid's left edge and the right side to
                        // its right edge stretches each row to the grid width.
                        tempWidget.leftAnchor.Set(m_pGrid.transform, 0f, 0f);
                        tempWidget.rightAnchor.Set(m_pGrid.transform, 1f, 0f);
                    }

                    m_pItems.Add(script);
                }

                // Height is the row count times the prefab height, so 41 rows of 40 give 1640; the
                // grid is then laid out and the scroll view moved back to its start.
                m_pWidget.height = controls.Length * m_pItemPrefab.GetComponent<UIWidget>().height;
                m_pGrid.Reposition();
                m_pScrollView.ResetPosition();
            }
            else
            {
                for (int i = 0; i < m_pItems.Count; i++)
                    m_pItems[i].UpdateButtonValue();
            }
        }

        public override int objectType
        {
            get { return Types.UI_COMPONENT; }
        }
    }
}
