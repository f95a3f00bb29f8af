namespace fs
{
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;

	[AddComponentMenu("Contoso Games/Effects/Fade Effect")]
	public sealed class FadeEffect : Controller
	{
		// Signals
		public const int ON_ACTIVATE = 1;
		public const int ON_FADE_COMPLETED = 2;

		private float m_pFadingTime = 0f;
		private float m_pTimePassed = 0f;
		[SerializeField] private UIWidget m_pFadeScreen;
		[SerializeField] private UIWidget m_pContainer;
		[SerializeField] private UIWidget m_pPrefabStringContainer;
		[SerializeField] private UILabel m_pPrefabLabel;
		[SerializeField] private UITexture m_pPrefabTexture;
		[SerializeField] private int m_pPadding = 10;
		private FadeEffectType m_pFadeType = FadeEffectType.None;


		private static FadeEffect s_instance = null;

		protected override void Awake()
		{
			if (s_instance != null)
			{
				Log.Error("Fade effect already exists!\n" + Tools.GetFullName(transform) + "\nOriginal is " + Tools.GetFullName(s_instance.transform));
				Destroy(this);
				return;
			}

			base.Awake();

			s_instance = this;

			if (m_pFadeScreen == null)
			{
				Log.Error("Fade screen is not set in inspector!\n" + Tools.GetFullName(transform));
			}
			else
			{
				NGUITools.SetActive(gameObject, false);
			}

			// Container
			if (m_pContainer == null)
			{
				Debug.LogError("Container widget is not set in inspector!\n" + Tools.GetFullName(transform));
			}

			// String container
			if (m_pPrefabStringContainer == null)
			{
				Debug.LogError("String Container Prefab is not set in inspector!\n" + Tools.GetFullName(transform));
			}

			// Label
			if (m_pPrefabLabel == null)
			{
				Debug.LogError("Label Prefab is not set in inspector!\n" + Tools.GetFullName(transform));
			}

			// Texture
			if (m_pPrefabTexture == null)
			{
				Debug.LogError("Texture Prefab is not set in inspector!\n" + Tools.GetFullName(transform));
			}
		}


		/// <summary>
		/// Start fading effect and set its type.
		/// </summary>
		public bool ActivateFade(bool v, float time)
		{
			if (time <= 0f)
			{
				return ActivateFadeImmediately(v);
			}

			// If no widget is assigned, there is nothing to fade
			if (m_pFadeScreen == null)
			{
				return false;
			}

			// Check if fade effect is even enabled
			if (!gameObject.activeSelf)
			{
				NGUITools.SetActive(gameObject, true);
			}

			FadeEffectType prevFadeType = m_pFadeType;
			if (isFading)
			{
				StopCoroutine("Fading");
			}

			m_pFadeType = v ? FadeEffectType.Out : FadeEffectType.In;
			m_pFadingTime = time;
			// Calculate the time point for animation progress
			if (prevFadeType == FadeEffectType.None)
			{
				m_pTimePassed = 0f;
			}
			else
			{
				m_pTimePassed = (m_pFadeType == FadeEffectType.Out) ? time * m_pFadeScreen.alpha : (1f - m_pFadeScreen.alpha) * time;
			}
			StartCoroutine("Fading");

			EmitSignal(ON_ACTIVATE, v);

			return true;
		}

		/// <summary>
		/// Immediately set fade effect.
		/// </summary>
		public bool ActivateFadeImmediately(bool v)
		{
			if (m_pFadeScreen == null)
			{
				return false;
			}

			Stop();

			if (gameObject.activeSelf != v)
			{
				NGUITools.SetActive(gameObject, v);
			}

			m_pFadeScreen.alpha = v ? 1f : 0f;

			EmitSignal(ON_ACTIVATE, v);

			return true;
		}

		/// <summary>
		/// Destroy all rows currently stored in the container.
		/// </summary>
		public void ClearText()
		{
			Tools.DestroyAllChilds(m_pContainer);
		}

		/// <summary>
		/// Instantiate and show all rows passed in the string array.
		/// </summary>
		public void ShowText(List<string> sArr)
		{
			if (m_pContainer == null || m_pPrefabStringContainer == null || m_pPrefabLabel == null || m_pPrefabTexture == null)
			{
				return;
			}

			ClearText();

			if (sArr == null || sArr.Count == 0)
			{
				NGUITools.SetActive(m_pContainer.gameObject, false);
				return;
			}

			NGUITools.SetActive(m_pContainer.gameObject, true);

			int yPos = m_pPrefabStringContainer.height / 2;
			int sz = 0;
			bool foundEnd = false;

			for (int i = sArr.Count - 1; i >= 0; --i)
			{
				string s = sArr[i];

				if (!foundEnd)
				{
					if (string.IsNullOrEmpty(s))
					{
						continue;
					}
					else
					{
						foundEnd = true;
						sz = (i + 1) * m_pPrefabStringContainer.height / 2;
					}
				}

				GameObject go = NGUITools.AddChild(m_pContainer.gameObject, m_pPrefabStringContainer.gameObject);
				go.transform.localPosition = new Vector3(0f, yPos - sz, 0f);
				go.name = "row" + UITools.AddZeroes(i, 2);
				yPos += m_pPrefabStringContainer.height;

				if (string.IsNullOrEmpty(s))
				{
					continue;
				}

				List<Pair<string, int>> tags;
				s = StringTools.ReplaceTags(s, out tags);

				int prevPos = 0;
				int xPos = 0;

				for (int p = 0; p < tags.Count; ++p)
				{
					Pair<string, int> pair = tags[p];

					if (pair.second > prevPos)
					{
						xPos = AddString(go, xPos, s.Substring(prevPos, pair.second - prevPos));
					}

					xPos = AddImage(go, xPos, pair.first);

					prevPos = pair.second;
				}

				if (prevPos < s.Length)
				{
					xPos = AddString(go, xPos, s.Substring(prevPos));
				}

				if (xPos > 0)
				{
					int diff = xPos / 2;

					for (int c = 0; c < go.transform.childCount; ++c)
					{
						Transform child = go.transform.GetChild(c).transform;
						child.localPosition = new Vector3(child.localPosition.x - diff, 0f, 0f);
					}
				}
			}
		}


		private int AddString(GameObject go, int xPos, string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return xPos;
			}

			go = NGUITools.AddChild(go, m_pPrefabLabel.gameObject);
			UILabel label = go.GetComponent<UILabel>();

			if (xPos != 0) xPos += m_pPadding;
			label.name = xPos + "_label";
			label.text = text;
			label.transform.localPosition = new Vector3(xPos, 0f, 0f);
			xPos += label.width;

			return xPos;
		}

		private int AddImage(GameObject go, int xPos, string tPath)
		{
			if (string.IsNullOrEmpty(tPath))
			{
				return xPos;
			}

			Texture tex = Resources.Load(tPath) as Texture;

			if (tex == null)
			{
				return xPos;
			}

			go = NGUITools.AddChild(go.gameObject, m_pPrefabTexture.gameObject);
			UITexture uiTex = go.GetComponent<UITexture>();

			if (xPos != 0) xPos += m_pPadding;
			uiTex.name = xPos + "_texture";
			uiTex.mainTexture = tex;
			uiTex.transform.localPosition = new Vector3(xPos, 0f, 0f);
			xPos += uiTex.width;

			return xPos;
		}

		private IEnumerator Fading()
		{
			if (m_pFadeType == FadeEffectType.None || m_pFadeScreen == null)
			{
				yield break;
			}

			while (m_pTimePassed < m_pFadingTime)
			{
				if (m_pFadeType == FadeEffectType.Out)
				{
					m_pFadeScreen.alpha = m_pTimePassed / m_pFadingTime;
				}
				else
				{
					m_pFadeScreen.alpha = 1f - m_pTimePassed / m_pFadingTime;
				}

				yield return null;

				m_pTimePassed += CoreManager.realDeltaTime;
			}

			if (m_pFadeType == FadeEffectType.Out)
			{
				m_pFadeScreen.alpha = 1f;
			}
			else
			{
				m_pFadeScreen.alpha = 0f;
				NGUITools.SetActive(gameObject, false);
			}

			// Trigger "fade completed" signal
			EmitSignal(ON_FADE_COMPLETED, (int)m_pFadeType);

			m_pFadeType = FadeEffectType.None;
		}


		/// <summary>
		/// Stop currently playing fading animation.
		/// </summary>
		public void Stop()
		{
			if (isFading)
			{
				StopCoroutine("Fading");
				m_pFadeType = FadeEffectType.None;
			}
		}

		/// <summary>
		/// Get this controller's type.
		/// </summary>
		public override int type
		{
			get
			{
				return Types.CONTROLLER_FADE_EFFECT;
			}
		}

		/// <summary>
		/// Is fade effect currently playing?
		/// </summary>
		public bool isFading
		{
			get
			{
				return (m_pFadeType != FadeEffectType.None);
			}
		}

		/// <summary>
		/// Fade effect instance.
		/// </summary>
		public static FadeEffect instance
		{
			get
			{
				return s_instance;
			}
		}
	}
}
