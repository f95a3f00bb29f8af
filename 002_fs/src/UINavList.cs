using UnityEngine;
using System.Collections.Generic;

namespace fs
{
  /// <summary>
  /// Navigate through a list of items with the joystick
  /// </summary>
  public class UINavList : MonoBehaviour
  {
    /// <summary>
    /// Direction used to go through the list
    /// </summary>
    public UINavListType m_type;
    /// <summary>
    /// Send a click to the item when it is reached
    /// </summary>
    public bool m_doClick;
    /// <summary>
    /// Select the list when it starts
    /// </summary>
    public bool m_startSelected;

    private bool m_pStarted;
    private int m_pIndex;

    [SerializeField]
    private List<GameObject> m_pItems = new List<GameObject>();

    /// <summary>
    /// Go back to the other end of the list when an end is reached
    /// </summary>
    public bool m_cycle = true;

    private static UINavList s_current = null;

    /// <summary>
    /// Copy of the items of the list
    /// </summary>
    public GameObject[] items
    {
      get { return m_pItems.ToArray(); }
    }

    void OnEnable()
    {
      if (m_pStarted)
      {
        Start();
      }
    }

    void OnDisable()
    {
      if (s_current == this)
      {
        s_current = null;
      }
    }

    void Awake()
    {
      m_pItems.RemoveAll(item => item == null);
    }

    void Start()
    {
      m_pStarted = true;

      if (Control.isJoystick && m_startSelected)
      {
        UICamera.selectedObject = gameObject;
      }
    }

    /// <summary>
    /// Only the list last selected (s_current) reacts, and only while it is still the selected
    /// object, so two lists never step on the same input.
    /// </summary>
    void Update()
    {
      if (!Control.isJoystick ||
          s_current != this ||
          UIManager.lastNavFrame == CoreManager.frame ||
          UICamera.selectedObject != gameObject ||
          m_pItems.Count == 0)
      {
        return;
      }

      GameObject go = null;

      if (m_type == UINavListType.Vertical)
      {
        if (Control.uiUp)
        {
          go = GetPrev();
        }

        if (null == go && Control.uiDown)
        {
          go = GetNext();
        }
      }
      else
      {
        if (Control.uiLeft)
        {
          go = GetPrev();
        }

        if (null == go && Control.uiRight)
        {
          go = GetNext();
        }
      }

      if (go != null)
      {
        UICamera.hoveredObject = go;

        if (m_doClick)
        {
          UICamera.Notify(go, "OnClick", null);
        }
      }
      else if (Control.uiConfirm)
      {
        // Confirm with no move clicks the current item; m_pIndex is assumed to be in range, which
        // the Count check above guards.
        UICamera.Notify(m_pItems[m_pIndex], "OnClick", null);
      }

      UIManager.lastNavFrame = CoreManager.frame;
    }

    /// <summary>
    /// Move to the next active item
    /// </summary>
    public GameObject GetNext()
    {
      // Walks forward from the item after m_pIndex and stops when it comes back round to it, so
      // the current item itself is never returned. With one item, or none other active, the result
      // is null.
      for (int i = m_pIndex + 1; i != m_pIndex; i++)
      {
        if (i == m_pItems.Count)
        {
          if (!m_cycle)
          {
            return null;
          }

          // Wraps to the start; the check below stops a full circle when m_pIndex is 0.
          i = 0;

          if (i == m_pIndex)
          {
            break;
          }
        }

        if (m_pItems[i].activeInHierarchy)
        {
          m_pIndex = i;
          return m_pItems[m_pIndex];
        }
      }

      return null;
    }

    /// <summary>
    /// Move to the previous active item
    /// </summary>
    public GameObject GetPrev()
    {
      // Mirror of GetNext: walks backward and wraps to the last item, stopping before it reaches
      // m_pIndex again.
      for (int i = m_pIndex - 1; i != m_pIndex; i--)
      {
        if (i == -1)
        {
          if (!m_cycle)
          {
            return null;
          }

          i = m_pItems.Count - 1;

          if (i == m_pIndex)
          {
            break;
          }
        }

        if (m_pItems[i].activeInHierarchy)
        {
          m_pIndex = i;
          return m_pItems[m_pIndex];
        }
      }

      return null;
    }

    public void OnClick()
    {
      if (m_pItems.Count > 0)
      {
        UICamera.Notify(m_pItems[m_pIndex], "OnClick", null);
      }
    }

    public void OnSelect(bool selected)
    {
      if (!selected)
      {
        return;
      }

      s_current = this;

      if (Control.isJoystick && m_pItems.Count > 0)
      {
        UIManager.lastNavFrame = CoreManager.frame;

        // If the current item is inactive, GetNext moves m_pIndex to the next active one so that
        // NavigateOn below uses it.
        GameObject go = m_pItems[m_pIndex].activeInHierarchy ? m_pItems[m_pIndex] : GetNext();

        if (go != null)
        {
          NavigateOn(m_pIndex);
        }
      }
    }

    /// <summary>
    /// Add an item to the list
    /// </summary>
    /// <returns>False if the item is null or already in the list</returns>
    public bool Add(GameObject go)
    {
      if (null == go || m_pItems.Contains(go))
      {
        return false;
      }

      m_pItems.Add(go);

      // The first item added becomes the current one.
      if (m_pItems.Count == 1)
      {
        m_pIndex = 0;
      }

      return true;
    }

    /// <summary>
    /// Remove an item from the list
    /// </summary>
    /// <returns>True if the item was removed</returns>
    public bool Remove(GameObject go)
    {
      if (null == go)
      {
        return false;
      }

      bool removed = m_pItems.Remove(go);

      // The index is reset to 0 only when the removed item was at or past the end of the new list.
      // For example, with 3 items and m_pIndex 2, removing any item leaves Count 2 <= 3, so the
      // index becomes 0.
      if (removed && m_pItems.Count <= m_pIndex + 1)
      {
        m_pIndex = 0;

        if (UICamera.hoveredObject == go)
        {
          UICamera.hoveredObject = m_pItems.Count > 0 ? m_pItems[0] : null;

          if (UICamera.hoveredObject != null && m_doClick)
          {
            UICamera.Notify(UICamera.hoveredObject, "OnClick", null);
          }
        }
      }

      return removed;
    }

    /// <summary>
    /// Empty the list
    /// </summary>
    /// <param name="destroy">Also destroy the items</param>
    public void Clear(bool destroy = false)
    {
      if (m_pItems.Contains(UICamera.hoveredObject))
      {
        UICamera.hoveredObject = null;
      }

      if (destroy)
      {
        foreach (GameObject item in m_pItems)
        {
          // Detached before Destroy, which only takes effect at the end of the frame, so the
          // parent no longer lists the item in the meantime.
          item.transform.parent = null;
          Destroy(item);
        }
      }

      m_pItems.Clear();
      m_pIndex = 0;
    }

    /// <summary>
    /// Go to the item at the given index
    /// </summary>
    public void NavigateOn(int index)
    {
      // Out-of-range indexes are ignored, so an empty list never changes m_pIndex.
      if (index < 0 || m_pItems.Count < index + 1)
      {
        return;
      }

      m_pIndex = index;

      if (s_current == this)
      {
        UICamera.hoveredObject = m_pItems[m_pIndex];

        if (m_doClick)
        {
          UICamera.Notify(UICamera.hoveredObject, "OnClick", null);
        }
      }
    }
  }
}
