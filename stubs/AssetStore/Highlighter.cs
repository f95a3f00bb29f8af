// Stands in for the Highlighting System asset (HighlightingSystem.Highlighter): the outline
// highlight of an object. Nothing is drawn; the component keeps what it was asked to show.
using UnityEngine;

namespace HighlightingSystem
{
	public class Highlighter : MonoBehaviour
	{
		/// <summary>Colour asked for this frame by On, cleared after the frame.</summary>
		protected Color? m_onceColor;
		protected Color? m_constantColor;
		protected float m_fadeTime;

		/// <summary>Highlights for this frame only, as the asset does.</summary>
		public void On(Color color) => m_onceColor = color;

		public void ConstantOn(Color color, float time) { m_constantColor = color; m_fadeTime = time; }

		public void ConstantOff(float time) { m_constantColor = null; m_fadeTime = time; }

		/// <summary>The asset rebuilds its renderer cache here; there are no outline materials to rebuild.</summary>
		public void ReinitMaterials() { }

		protected virtual void LateUpdate() => m_onceColor = null;
	}
}
