using UnityEngine;

namespace fs
{
	/// <summary>
	/// A flashlight carried by a human NPC: a light and its halo. The NPC turns it on at dusk and
	/// fades the halo with its own visibility.
	/// </summary>
	[AddComponentMenu("CyroZo/NPC/Enemy Flashlight")]
	public class EnemyFlashlight : MonoBehaviour
	{
		public Light m_light;
		public Renderer m_halo;

		public void SetHaloTransparency(float alpha)
		{
			if (m_halo != null)
				Tools.SetAlpha(m_halo.material, alpha);
		}

		public bool lightIsOn
		{
			get { return m_light != null && m_light.enabled; }
			set
			{
				if (m_light != null) m_light.enabled = value;
				if (m_halo != null) m_halo.enabled = value;
			}
		}
	}
}
