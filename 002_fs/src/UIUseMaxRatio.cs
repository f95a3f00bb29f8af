/*
 * Scales its UIWidget uniformly by xScale / yScale when UIManager's horizontal scale exceeds the
 * vertical one, and by 1 otherwise. It applies this once in Start and again on each UIManager
 * resolution change. It also runs in edit mode, where the Execute context menu triggers it by
 * hand.
 */
using UnityEngine;

namespace fs
{
    [ExecuteInEditMode]
    public class UIUseMaxRatio : MonoBehaviour
    {
        private UIWidget m_pWidget;

        
        private void Awake()
        {
            if (m_pWidget == null)
                m_pWidget = transform.GetComponent<UIWidget>();

            if (m_pWidget == null)
            {
                Destroy(this);
                return;
            }

            if (UIManager.instance)
                UIManager.instance.ResolutionChanged += OnResolutionChanged;
        }

        private void Start()
        {
            OnResolutionChanged();
        }
        
        private void OnDestroy()
        {
            if (UIManager.instance)
                UIManager.instance.ResolutionChanged -= OnResolutionChanged;
        }

        [UnityEngine.ContextMenu("Execute")]
        private void OnResolutionChanged()
        {
            if (m_pWidget == null)
                return;

            float xScale = UIManager.xScale;
            float yScale = UIManager.yScale;

            // xScale 1.5 with yScale 1.2 gives 1.25; xScale 1.0 with yScale 1.2 gives 1.
            float scale = xScale > yScale ? xScale / yScale : 1f;

            m_pWidget.transform.localScale = new Vector3(scale, scale, 1f);
        }
    }
}
