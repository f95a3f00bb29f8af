/*
 * Forwards pointer drags, and scroll input when a joystick is in use, to the map panel. The panel
 * comes from the inspector or, failing that, is found among this object's parents in Start.
 */
using UnityEngine;

namespace fs
{
    public class UIDragMiniMap : MonoBehaviour
    {
        #region Fields

        [SerializeField] private UIPanelMap m_pMapPanel;

        #endregion // Fields

        #region MonoBehaviour

        void Start()
        {
            if (m_pMapPanel == null)
            {
                if ((m_pMapPanel = UITools.FindComponentUpwards<UIPanelMap>(transform)) == null)
                    Debug.LogError("\"Map\" LUCH panel is not assigned in inspector and not founded upwards!\n" + Tools.GetFullName(transform));
            }
        }

        void OnDrag(Vector2 delta)
        {
            if (m_pMapPanel)
                m_pMapPanel.Drag(delta);
        }

        void OnScroll(float delta)
        {
            if (Control.isJoystick && m_pMapPanel)
                m_pMapPanel.Drag(new Vector2(-Control.uiScrollX, Control.uiScrollY) * 400);
        }

        #endregion // MonoBehaviour
    }
}
