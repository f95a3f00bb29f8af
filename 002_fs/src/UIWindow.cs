/*
 * Base for windows that open and close by toggling visibility, with optional OK and Cancel buttons
 * that Control's confirm and cancel input also fire. Windows selected in turn form a chain through
 * m_pPreviousWin, so closing one hands UI selection back to the nearest earlier window still open.
 * Opening and closing fire the public callbacks. With a joystick, the virtual cursor and
 * gamepad-only objects are shown or hidden to match.
 */
using UnityEngine;
using alrato;

namespace fs
{
[RequireComponent(typeof(UIRect))]
public abstract class UIWindow : UIObject
{
    public UIButton btnOk;
    public UIButton btnCancel;
    public bool blockCursor;

    protected UIWindow m_pPreviousWin;

    /// <summary>
    /// Shared by all windows: the most recently selected window, at the head of the chain.
    /// </summary>
    protected static UIWindow m_pLastSelected = null;

    protected bool m_pOpened;

    public event EventDelegate.Callback OpenCallback;
    public event EventDelegate.Callback CloseCallback;

    #region mono

    protected override void Awake()
    {
        base.Awake();

        if (btnOk != null)
            btnOk.onClick.Add(new EventDelegate(OnOkButton));

        if (btnCancel != null)
            btnCancel.onClick.Add(new EventDelegate(OnCancelButton));

        Tools.CreateLink(InputManager.instance, this);
        Tools.CreateLink(UIManager.instance, this);
    }

    protected override void Start()
    {
        base.Start();

        UpdateLang();

        UpdateGamepadHints();

        // A window not opened before Start is hidden, so an Open call made earlier keeps it
        // visible.
        if (!m_pOpened)
            isVisible = false;
    }

    protected virtual void Update()
    {
        if (btnOk != null && Control.uiConfirmUp)
            btnOk.SendMessage("OnClick");
        if (btnCancel != null && Control.uiCancelUp)
            btnCancel.SendMessage("OnClick");
    }

    public override bool OnApplySettings(SettingsType settingsType, Value settings)
    {
        // Only control settings that contain an "active" entry refresh hints and text; the result
        // is always true.
        if (settingsType == SettingsType.Control && settings.Contains("active"))
        {
            UpdateGamepadHints();
            UpdateLang();
        }

        return true;
    }

    #endregion

    public virtual void Open()
    {
        // Repeated Open or Close calls are ignored, so the callbacks fire once per real change.
        if (m_pOpened)
            return;

        m_pOpened = true;
        isVisible = true;
        OnOpen();
    }

    public virtual void Close()
    {
        if (!m_pOpened)
            return;

        isVisible = false;
        m_pOpened = false;
        OnClose();
    }

    #region button handlers

    protected virtual void OnOkButton()
    {
    }

    protected virtual void OnCancelButton()
    {
    }

    #endregion

    #region virtuals

    protected virtual void OnOpen()
    {
        if (OpenCallback != null)
            OpenCallback();

        if (Control.isJoystick && blockCursor)
            VirtualCursor.Hide();
    }

    protected virtual void OnClose()
    {
        if (CloseCallback != null)
            CloseCallback();

        if (m_pLastSelected == this)
            m_pLastSelected = null;

        // Walks back through earlier selected windows, skipping closed ones, and selects the first
        // open one. This window's own link is cleared first so it drops out of the chain.
        UIWindow firstOpened = previousWin;
        m_pPreviousWin = null;
        while (firstOpened != null)
        {
            if (!firstOpened.isOpened)
                firstOpened = firstOpened.previousWin;
            else
            {
                UICamera.selectedObject = firstOpened.gameObject;
                break;
            }
        }

        // With a joystick, the cursor stays visible only while one of these panels or the main
        // menu is active.
        if (Control.isJoystick)
        {
            if ((UILUCH.instance != null && UILUCH.instance.isOpened)
                || (UIInteractionPanel.instance != null && UIInteractionPanel.isOpened) || (MainMenuManager.instance != null && MainMenuManager.instance.isActiveAndEnabled))
            {
                VirtualCursor.Show();
            }
            else
                VirtualCursor.Hide();
        }
    }

    /// <summary>
    /// NGUI sends this when the object gains or loses selection. On gain, the previously selected
    /// window is remembered so OnClose can return to it. Unless blockCursor is set, the joystick
    /// cursor is also centred on the window.
    /// </summary>
    protected virtual void OnSelect(bool selected)
    {
        if (selected)
        {
            m_pPreviousWin = m_pLastSelected;
            m_pLastSelected = this;
            if (Control.isJoystick && !blockCursor)
            {
                VirtualCursor.Show();
                VirtualCursor.instance.CenterOn(widget);
            }
        }
    }

    #endregion

    #region gamepad hints

    /// <summary>
    /// Objects that are active only while a joystick is in use. UpdateGamepadHints applies this on
    /// Start and when control settings change.
    /// </summary>
    public GameObject[] m_enableOnGamepad = new GameObject[0];

    public void ClearOpenCallback()
    {
        OpenCallback = null;
    }

    public void ClearCloseCallback()
    {
        CloseCallback = null;
    }

    #endregion

    #region updates

    /// <summary>
    /// Empty hook for subclasses to redraw slot contents; UIEntityWindow calls it on every entity
    /// change.
    /// </summary>
    public virtual void UpdateSlotsInfo()
    {

    }

    protected void UpdateGamepadHints()
    {
        for (int i = 0; i < m_enableOnGamepad.Length; ++i)
        {
            if (m_enableOnGamepad[i] != null)
                m_enableOnGamepad[i].SetActive(Control.isJoystick);
        }
    }

    #endregion

    #region getters/setters

    public override int objectType
    {
        get { return Types.UI_WINDOW; }
    }

    public bool isOpened
    {
        get { return m_pOpened; }
    }

    public UIWindow previousWin
    {
        get { return m_pPreviousWin; }
    }

    #endregion
}
}
