using alrato;
using UnityEngine;
using Xunit;

namespace fs.Tests
{
	public class InterfaceTests
	{
		[Fact]
		public void OptionEnumeratorsStepBothWays()
		{
			// A quality option limited to Low..High, starting at Medium.
			var quality = new PreferencesEnumerator(BothSideEnumAvailableEnums.QualityType, (int)QualityType.Low, (int)QualityType.High, (int)QualityType.Medium);
			// Both bounds are included: Low, Medium and High make three values.
			Assert.Equal(3, quality.Count);
			Assert.Equal((int)QualityType.Medium, quality.current);
			Assert.True(quality.MoveNext());
			Assert.Equal((int)QualityType.High, quality.current);
			// At the upper bound MoveNext fails and stays put, so two steps back from High reach
			// Low.
			Assert.False(quality.MoveNext());
			Assert.True(quality.MovePrevious());
			Assert.True(quality.MovePrevious());
			Assert.Equal((int)QualityType.Low, quality.current);
			Assert.Equal(0, quality.currentPos);
			Assert.False(quality.MovePrevious());

			// An int option over unsorted values steps through them in order.
			var ints = new IntBothSideEnumerator(new[] { 60, 30, 120 });
			// The values are sorted, so the option starts at the smallest, 30, not at the first
			// one given.
			Assert.Equal(30, ints.current);
			Assert.True(ints.MoveNext());
			Assert.True(ints.MoveNext());
			Assert.Equal(120, ints.current);
			Assert.False(ints.MoveNext());
			Assert.True(ints.MovePrevious());
			Assert.Equal(60, ints.current);
		}

		[Fact]
		public void MultipleAffectsClickAppliesItsLists()
		{
			UIWidget opened = Panel("opened", false);
			UIWidget closed = Panel("closed", true);
			var affects = new GameObject("tab").AddComponent<GUIMultipleAffects>();
			affects.m_button = affects.m_color = affects.m_opacity = true;
			affects.m_activationList = new[] { opened };
			affects.m_deactivationList = new[] { closed };
			affects.m_activationColor = Color.red;
			affects.m_deactivationColor = Color.blue;
			affects.m_deactivationOpacity = 0.5f;

			UICamera.Notify(affects.gameObject, "OnClick", null);

			Assert.True(opened.gameObject.activeSelf);
			Assert.False(closed.gameObject.activeSelf);
			Assert.True(opened.GetComponent<UIButton>().isEnabled);
			Assert.True(opened.GetComponent<Collider>().enabled);
			Assert.False(closed.GetComponent<Collider>().enabled);
			Assert.Equal(Color.red, opened.color);
			// The colour is blue with the deactivation opacity as its alpha: (0, 0, 1, 0.5).
			Assert.Equal(new Color(0f, 0f, 1f, 0.5f), closed.color);
		}

		private static UIWidget Panel(string name, bool on)
		{
			var go = new GameObject(name);
			var widget = go.AddComponent<UIWidget>();
			// The collider and the active state both follow on, so the click has to flip each of
			// them on both panels.
			go.AddComponent<BoxCollider>().enabled = on;
			go.AddComponent<UIButton>();
			go.SetActive(on);
			return widget;
		}
	}
}
