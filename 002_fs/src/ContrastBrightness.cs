/*
 * Post-process that blits the screen through a contrast and brightness shader, with both settings
 * clamped to 0..1 by their setters.
 */
using UnityEngine;

namespace fs
{
	[ExecuteInEditMode]
	[AddComponentMenu("Northwind Games/Image Effects/Contrast Brightness")]
	public class ContrastBrightness : MonoBehaviour
	{
		public Shader					m_shader;

		private Material				m_pMaterial;
		private float					m_pContrast				= 0.5f;
		private float					m_pBrightness			= 0.5f;

		public float					contrast				{ get { return m_pContrast; } set { m_pContrast = Mathf.Clamp01(value); } }
		public float					brightness				{ get { return m_pBrightness; } set { m_pBrightness = Mathf.Clamp01(value); } }
		
		void Awake()
		{
			m_pMaterial				= new Material(m_shader);
		}
		
		// Postprocess the image
		void OnRenderImage (RenderTexture source, RenderTexture destination)
		{
			// Maps 0..1 to brightness -0.15..0.15 and contrast 0.9..1.1, so the default 0.5 gives
			// 0 and 1.0.
			float b				= -0.15f + 0.3f * m_pBrightness;
			float c				= 0.9f + 0.2f * m_pContrast;
			
			m_pMaterial.SetFloat("_Contrast", c);
			m_pMaterial.SetFloat("_Brightness", b);
			Graphics.Blit (source, destination, m_pMaterial);
		}
	}
}
