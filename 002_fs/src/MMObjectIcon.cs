using UnityEngine;

namespace fs
{
	/// <summary>
	/// An object's mark on the minimap. It registers with the MiniMapManager, which shows it
	/// (Enable) only while the map is being rendered and hides it (Disable) afterwards.
	/// </summary>
	public class MMObjectIcon : MonoBehaviour
	{
		private Renderer[] m_pRenderers = new Renderer[0];

		private void Start()
		{
			m_pRenderers = GetComponentsInChildren<Renderer>();
			Disable();
			if (MiniMapManager.instance != null)
				MiniMapManager.instance.RegisterObjectIcon(this);
		}

		private void OnDestroy()
		{
			if (MiniMapManager.instance != null)
				MiniMapManager.instance.UnregisterObjectIcon(this);
		}

		public void Enable()
		{
			SetVisible(true);
		}

		public void Disable()
		{
			SetVisible(false);
		}

		private void SetVisible(bool visible)
		{
			for (int i = 0; i < m_pRenderers.Length; i++)
			{
				if (m_pRenderers[i] != null)
					m_pRenderers[i].enabled = visible;
			}
		}
	}
}
