using UnityEngine;

namespace fs
{
  /// <summary>
  /// Keep navigation infos for the virtual cursor
  /// </summary>
  public class UINavigation : UIKeyNavigation
  {
    /// <summary>
    /// Widget to navigate through we press the left shoulder
    /// </summary>
    public GameObject onPageLeft;
    /// <summary>
    /// Widget to navigate through we press the right shoulder
    /// </summary>
    public GameObject onPageRight;

    /// <summary>
    /// Disable from the base
    /// </summary>
    public override void OnNavigate(KeyCode key) { }
    /// <summary>
    /// Disable from the base
    /// </summary>
    public override void OnKey(KeyCode key) { }

    /// <summary>
    /// Runs only on the hovered widget and at most once per frame, so a move made here is not
    /// re-handled this frame by the newly hovered widget.
    /// </summary>
    void Update()
    {
      if (UIManager.lastNavFrame == CoreManager.frame ||
          UICamera.hoveredObject != gameObject)
      {
        return;
      }

      GameObject go = null;

      // Directions are tried in a fixed order and the first non-null neighbour wins; page buttons
      // are only tried when no direction gives one.
      if (Control.uiUp)
      {
        go = GetUp();
      }

      if (null == go && Control.uiDown)
      {
        go = GetDown();
      }

      if (null == go && Control.uiLeft)
      {
        go = GetLeft();
      }

      if (null == go && Control.uiRight)
      {
        go = GetRight();
      }

      if (null == go && Control.uiPageLeft)
      {
        go = GetPageLeft();
      }

      if (null == go && Control.uiPageRight)
      {
        go = GetPageRight();
      }

      if (go != null)
      {
        UICamera.hoveredObject = go;
      }

      // Stamped even when nothing moved, which blocks other navigators for the rest of this frame.
      UIManager.lastNavFrame = CoreManager.frame;
    }

    public GameObject GetPageLeft()
    {
      return IsActive(onPageLeft) ? onPageLeft : null;
    }

    public GameObject GetPageRight()
    {
      return IsActive(onPageRight) ? onPageRight : null;
    }
  }
}
