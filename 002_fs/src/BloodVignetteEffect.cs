/*
 * Drives a full-screen blood overlay from damage taken. Hits raise a damage value, a coroutine
 * drains it back to zero over time, and each rendered frame blits the screen through a material
 * fed with the current effect strength. Damage is mapped into the minBlood..maxBlood range, shaped
 * by m_effectCurve and clamped to 0..1 before it reaches the shader.
 */
using UnityEngine;
using System.Collections;

namespace fs
{
	[AddComponentMenu("Northwind Games/Image Effects/Blood Vignette")]
	public class BloodVignetteEffect : MonoBehaviour
	{
		public float					currentDamage;
		public float					maxDamage				= 60.0f;
		public float					minBlood				= 0.0f;
		public float					maxBlood				= 1.0f;
		/// <summary>
		/// Seconds needed to drain a full maxDamage to zero; with the defaults the drain is 60 / 10
		/// = 6 damage per second.
		/// </summary>
		public float					maxFadeTime				= 10.0f;
		public float					EdgeSharpness			= 1.0f;

		public float					seethroughness				= 0.2f;
		public float					distortion				= 0.1f;
		
		public Texture2D				Blood;
		public Texture2D				BloodNormals;
		public Shader					Shader;
		public AnimationCurve			m_effectCurve;

		private float					curEffectValue			= 0.0f;
		private Material				material				= null;
		
		void Awake()
		{
			material = new Material(Shader);
			material.SetTexture("_BlendTex", Blood);
			material.SetTexture("_BumpMap", BloodNormals);
		}
		
		// Postprocess the image
		void OnRenderImage (RenderTexture source, RenderTexture destination)
		{
			// Outside play mode the textures are re-applied every frame so inspector edits show
			// up, and sharpness is kept at 1 or above.
			if (!Application.isPlaying)
			{
				material.SetTexture("_BlendTex", Blood);
				material.SetTexture("_BumpMap", BloodNormals);
				EdgeSharpness = Mathf.Max(1.0f, EdgeSharpness);
			}
			
			material.SetFloat("_BlendAmount", curEffectValue);
			material.SetFloat("_EdgeSharpness", EdgeSharpness);
			material.SetFloat("_SeeThroughness", seethroughness);
			material.SetFloat("_Distortion", distortion);

			Graphics.Blit(source, destination, material);
		}

		public void OnPlayerHit(float damage)
		{
			// A nonzero value means the fade coroutine is already running, so new damage only tops
			// it up instead of starting a second fade. For example, 30 of 60 damage with the
			// default blood range evaluates the curve at 0.5.
			if (currentDamage > 0.0f)
			{
				currentDamage				= Mathf.Clamp(currentDamage + damage, 0, maxDamage);
				curEffectValue				= Mathf.Clamp01(m_effectCurve.Evaluate(Mathf.Clamp01(currentDamage / maxDamage * (maxBlood - minBlood) + minBlood)));
			}
			else
				StartCoroutine(UpdateFade(damage));
		}

		private IEnumerator UpdateFade(float damage)
		{
			if (currentDamage > 0.0f)
				yield break;

			currentDamage			= Mathf.Clamp(damage, 0, maxDamage);
			
			curEffectValue			= Mathf.Clamp01(m_effectCurve.Evaluate(Mathf.Clamp01(currentDamage / maxDamage * (maxBlood - minBlood) + minBlood)));

			while (currentDamage > 0.0f)
			{
				yield return null;
				currentDamage		= Mathf.Clamp(currentDamage - (CoreManager.deltaTime / maxFadeTime) * maxDamage, 0, maxDamage);
				curEffectValue		= Mathf.Clamp01(m_effectCurve.Evaluate(Mathf.Clamp01(currentDamage / maxDamage * (maxBlood - minBlood) + minBlood)));
			}

			curEffectValue		= 0.0f;
		}
	}
}
