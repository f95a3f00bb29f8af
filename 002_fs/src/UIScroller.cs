/*
 * Forwards scroll deltas received by this object to a UIScrollView, taken from the inspector or
 * else from the nearest one found upward from this transform.
 */
using UnityEngine;

namespace fs
{
    public class UIScroller : MonoBehaviour
    {
        [SerializeField] public UIScrollView m_targetScrollView;

        void Awake()
        {
            if (m_targetScrollView == null)
                m_targetScrollView = UITools.FindComponentUpwards<UIScrollView>(transform);
        }

        void OnScroll(float delta)
        {
            if(m_targetScrollView != null)
            {
                m_targetScrollView.Scroll(delta);
            }
        }
    }
}
