namespace fs
{
	using UnityEngine;
	using System.Collections;

	public class UIZoomable : MonoBehaviour
	{
		[SerializeField] private AnimationCurve m_pAnimationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
		[SerializeField] private float m_pDuration = 1f;
		[SerializeField] private UIButton m_pBtnMinus;
		[SerializeField] private UIButton m_pBtnPlus;
		[SerializeField] private UIScrollView m_pScrollView;
		[SerializeField] private UIWidget m_pZoomWidget;
		[SerializeField] private float[] m_pZoomList;
		private Transform m_pCachedTransform;
		private bool m_pZoomingNow = false;
		private float m_pPassedTime = 0f;
		private int m_pCurrentZoom = -1;
		private bool m_pZoomingIn = false;
		private Vector3 m_pFromScale = Vector3.one;
		private Vector3 m_pToScale = Vector3.one;


		private void Start()
		{
			if (m_pBtnMinus == null)
			{
				Debug.LogError("\"Minus\" button is not set in inspector!\n" + Tools.GetFullName(transform));
			}
			else
			{
				m_pBtnMinus.onClick.Add(new EventDelegate(ZoomOut));
			}

			if (m_pBtnPlus == null)
			{
				Debug.LogError("\"Plus\" button is not set in inspector!\n" + Tools.GetFullName(transform));
			}
			else
			{
				m_pBtnPlus.onClick.Add(new EventDelegate(ZoomIn));
			}

			if (m_pScrollView == null)
			{
				Debug.LogError("UIScrollView is not set in inspector!\n" + Tools.GetFullName(transform));
			}

			if (m_pZoomWidget == null)
			{
				Debug.LogError("\"Zoomable\" UIWidget is not set in inspector!\n" + Tools.GetFullName(transform));
			}
			else
			{
				m_pCachedTransform = m_pZoomWidget.transform;

				if (m_pScrollView != null)
				{
					/* Allow zoomable to be scrolled by initializing it as drag scroll view */
					NGUITools.AddWidgetCollider(m_pZoomWidget.gameObject);
					UIDragScrollView dsv = m_pZoomWidget.gameObject.AddComponent<UIDragScrollView>();
					dsv.scrollView = m_pScrollView;
				}
			}

			if (m_pZoomList != null && m_pZoomList.Length > 0)
			{
				currentZoom = 0;
			}
			else
			{
				Debug.LogError("Zoom list is not set in inspector!\n" + Tools.GetFullName(transform));
				UpdateButtons();
			}
		}

		private void ZoomOut()
		{
			if (m_pZoomList == null || m_pZoomList.Length < 2)
			{
				return;
			}

			currentZoom--;
		}

		private void ZoomIn()
		{
			if (m_pZoomList == null || m_pZoomList.Length < 2)
			{
				return;
			}

			currentZoom++;
		}

		private void UpdateButtons()
		{
			if (m_pBtnMinus != null)
			{
				m_pBtnMinus.isEnabled = (currentZoom > 0);
			}

			if (m_pBtnPlus != null)
			{
				m_pBtnPlus.isEnabled = (m_pZoomList != null && m_pZoomList.Length > 1 && currentZoom < m_pZoomList.Length - 1);
			}
		}


		private IEnumerator Zoom()
		{
			if (!m_pCachedTransform || m_pDuration < 0f || m_pAnimationCurve == null)
			{
				yield break;
			}

			m_pPassedTime = CoreManager.realDeltaTime;
			m_pFromScale = m_pCachedTransform.localScale;
			m_pToScale = new Vector3(m_pZoomList[m_pCurrentZoom], m_pZoomList[m_pCurrentZoom], 1f);
			m_pZoomingIn = m_pFromScale.x < m_pToScale.x;

			if (m_pZoomingNow)
			{
				yield break;
			}

			m_pZoomingNow = true;

			while (m_pPassedTime < m_pDuration)
			{
				float v = m_pAnimationCurve.Evaluate(m_pPassedTime / m_pDuration);
				m_pCachedTransform.localScale = Vector3.Lerp(m_pFromScale, m_pToScale, v);

				if (m_pScrollView && m_pZoomingIn)
				{
					m_pScrollView.UpdateScrollbars();
				}

				yield return null;

				m_pPassedTime += CoreManager.realDeltaTime;
			}

			if (m_pScrollView && !m_pZoomingIn)
			{
				m_pScrollView.Press(false);
			}

			m_pZoomingNow = false;
		}

		private int currentZoom
		{
			get
			{
				return m_pCurrentZoom;
			}

			set
			{
				if (m_pZoomList == null || m_pCurrentZoom == value || value < 0 || value >= m_pZoomList.Length)
				{
					return;
				}

				m_pCurrentZoom = value;
				UpdateButtons();

				StartCoroutine(Zoom());
			}
		}
	}
}
