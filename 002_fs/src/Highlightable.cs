/*
 * Thin wrapper over the highlighting library's Highlighter. It offers one-shot highlights in a
 * default or given color, a constant highlight fading with 0.25 whose state isConstantly reports,
 * and a material reinit.
 */
using UnityEngine;

namespace fs
{
    [AddComponentMenu("CyroZo/Effects/Highlightable Object")]
    public class Highlightable : HighlightingSystem.Highlighter
    {
        public Color m_highlightColor = Color.green;

        private bool m_pIsConstantly;

        public bool isConstantly
        {
            get { return m_pIsConstantly; }
        }

        public void Highlight()
        {
            On(m_highlightColor);
        }

        public void Highlight(Color color)
        {
            On(color);
        }

        public void ConstantHighlight(bool on, Color color)
        {
            // The flag is stored before switching, so isConstantly reflects the latest request.
            m_pIsConstantly = on;
            if (m_pIsConstantly) {
                ConstantOn(color, 0.25f);
            }
            else {
                ConstantOff(0.25f);
            }
        }

        public void Reinit()
        {
            ReinitMaterials();
        }
    }
}
