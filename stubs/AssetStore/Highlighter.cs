// Stands in for the Highlighting System asset (HighlightingSystem.Highlighter): the outline
// highlight of an object. Nothing is drawn, and nothing reads back what it was asked to show.
using UnityEngine;

namespace HighlightingSystem
{
	public class Highlighter : MonoBehaviour
	{
		public void On(Color color) { }

		public void ConstantOn(Color color, float time) { }

		public void ConstantOff(float time) { }

		/// <summary>The asset rebuilds its renderer cache here; there are no outline materials to rebuild.</summary>
		public void ReinitMaterials() { }
	}
}
