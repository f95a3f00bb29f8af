using UnityEngine;

namespace fs
{
  /// <summary>
  /// This class is used to emulate a virtual cursor (for joysticks)
  /// </summary>
  public class VirtualCursor : MonoBehaviour
  {
    /// <summary>
    /// Get the virtual cursor instance
    /// </summary>
    public static VirtualCursor instance
    {
      get { return s_instance; }
    }

    /// <summary>
    /// Gives the last key pressed
    /// </summary>
    public static int lastKey
    {
      get { return s_lastKey; }
    }

    /// <summary>
    /// Get the current cursor pos
    /// </summary>
    public static Vector3 position
    {
      get { return s_instance != null ? s_instance.transform.localPosition : Vector3.zero; }
    }

    /// <summary>
    /// Give the state of the Virtual Cursor (if is activated)
    /// </summary>
    public static bool isEnabled
    {
      get { return s_instance != null && s_instance.isActiveAndEnabled; }
    }

    private const int c_confirmKey = -1;
    private const int c_cancelKey = -2;

    private bool m_pDragStarted;
    private Vector3 m_pDragStartPos = Vector3.zero;

    private static VirtualCursor s_instance = null;
    private static float s_width;
    private static float s_heigth;
    private static int s_lastKey;
    private GameObject s_lastPressed;

    void Awake()
    {
      if (s_instance != null)
      {
        // Only the first cursor is kept; later ones remove their component.
        Destroy(this);
        return;
      }

      s_instance = this;

      // Sets the bounds before the first clamp and centres the cursor.
      OnScreenResize();

      UICamera.onScreenResize += OnScreenResize;

      m_pDragStartPos = UITools.GetRealScreenPosFromNGUI(transform.localPosition);

      Hide();
    }
	
	  void Update ()
    {
      if (!Control.isJoystick)
      {
        gameObject.SetActive(false);
        return;
      }
      
      Vector3 pos = transform.localPosition;

      // Moves by stick speed times the real delta time and clamps to the NGUI screen size. Y is
      // subtracted, so a positive stick Y moves the cursor down in local space.
      transform.localPosition = new Vector3(Mathf.Clamp(pos.x + Control.uiCursorX * CoreManager.realDeltaTime, 0f, s_width),
                                            Mathf.Clamp(pos.y - Control.uiCursorY * CoreManager.realDeltaTime, 0f, s_heigth),
                                            0);

      pos = UITools.GetRealScreenPosFromNGUI(transform.localPosition);

      UICamera.controller.pos = new Vector2(pos.x, pos.y);
      
      // A manual raycast at the cursor picks the hovered object in place of the mouse.
      UICamera.Raycast(UICamera.controller);
      UICamera.hoveredObject = UICamera.controller.current;

      if (Control.uiConfirmHold)
      {
        //We call drag functions
        if (m_pDragStarted)
        {
          if (s_lastPressed != null && s_lastPressed.activeInHierarchy)
          {
            // The delta runs from the last frame's position to the current one.
            UICamera.Notify(s_lastPressed, "OnDrag", (Vector2)(pos - m_pDragStartPos));
            m_pDragStartPos = pos;
          }
          else
          {
            m_pDragStarted = false;
          }
        }
        else if (s_lastPressed != null && s_lastPressed.activeInHierarchy)
        {
          // Dragging starts only after moving more than 10 screen units from the press point (the
          // squared distance is compared with 100).
          if ((m_pDragStartPos - pos).sqrMagnitude > 100f)
          {
            m_pDragStarted = true;
            UICamera.Notify(s_lastPressed, "OnDragStart", null);
          }
        }
      }

      //If no object found under the cursor
      if (UICamera.hoveredObject == null)
      {
        if (s_lastPressed != null)
        {
          s_lastPressed = null;
        }
        // Leaving every widget forgets the pressed object, so a later release sends no
        // OnPress(false) and no click.
        return;
      }

      //If one of the buttons are pressed or unpressed
      if (Control.uiConfirm)
      {
        // The drag origin is recorded at each confirm press.
        m_pDragStartPos = pos;
        DoPress(c_confirmKey);
      }
      else if (Control.uiCancel)
      {
        DoPress(c_cancelKey);
      }
      else if (Control.uiConfirmUp)
      {
        if (m_pDragStarted)
        {
          m_pDragStarted = false;
          UICamera.Notify(s_lastPressed, "OnDragEnd", null);
        }
        // The release ends a drag first, then sends OnPress(false); a click follows only if the
        // release is over the pressed object.
        DoClick(c_confirmKey);
      }
      else if (Control.uiCancelUp)
      {
        DoClick(c_cancelKey);
      }

      //Check scroll
      float scroll = (Control.uiScrollX - Control.uiScrollY) / 2f;

      if (scroll != 0)
      {
        UICamera.Notify(UICamera.hoveredObject, "OnScroll", scroll);
      }
    }

    /// <summary>
    /// Put the cursor to it's default position
    /// </summary>
    public static void ResetPos()
    {
      if (s_instance != null)
      {
        s_instance.CenterOn(null);
      }
    }

    /// <summary>
    /// Show the cursor
    /// </summary>
    public static void Show()
    {
      if (Control.isJoystick && s_instance != null && !s_instance.gameObject.activeSelf)
      {
        s_instance.gameObject.SetActive(true);
      }
    }

    /// <summary>
    /// Hide the cursor
    /// </summary>
    public static void Hide()
    {
      if (s_instance != null && s_instance.gameObject.activeSelf)
      {
        s_instance.gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Place the cursor relative to an UIWidget
    /// </summary>
    /// <param name="widget">Null to put it in the center of the screen</param>
    public void CenterOn(UIWidget widget)
    {
      if (widget)
      {
        // Offsets the local centre by the pivot times the size.
        transform.localPosition = widget.localCenter
                                + new Vector3(widget.localSize.x * widget.pivotOffset.x,
                                              widget.localSize.y * widget.pivotOffset.y, 0f);
      }
      else
      {
        // The default position is the middle of the NGUI area.
        transform.localPosition = new Vector3(s_width / 2f, s_heigth / 2f, 0f);
      }
    }

    private void OnScreenResize()
    {
      s_width = UIManager.nguiWidth;
      s_heigth = UIManager.nguiHeight;

      ResetPos();
    }

    private void DoPress(int key)
    {
      s_lastKey = key;
      s_lastPressed = UICamera.hoveredObject;
      UICamera.Notify(s_lastPressed, "OnPress", true);
    }

    private void DoClick(int key)
    {
      s_lastKey = key;

      if (s_lastPressed)
      {
        UICamera.Notify(s_lastPressed, "OnPress", false);

        if (s_lastPressed == UICamera.hoveredObject)
        {
          UICamera.Notify(UICamera.hoveredObject, "OnClick", null);
        }
      }
    }
  }
}
