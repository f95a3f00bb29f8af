/*
 * Shows a zoomable, scrollable map. The texture either comes from MiniMapManager.RenderMiniMap,
 * using the zoom and the two scroll bar values as a center, or arrives ready-made through the
 * MapUpdated signal, which is connected once Start links the panel to the manager. The plus and
 * minus buttons step an index through m_pZoomList. The index setter starts a coroutine that
 * animates from the old zoom to the new one, resizing the scroll bars and re-rendering every
 * frame. Dragging moves the scroll bars, and their change callbacks re-render at the current
 * animated zoom.
 */
using UnityEngine;

namespace fs
{
	public class UIPanelMap : UILUCHPanel
	{
		#region Interface
		public override PanelSide side { get { return PanelSide.Left; } }
		public override bool oneSidePanel { get { return true; } }
		public override string panelName { get { return "Map"; } }
		#endregion

		#region Variables
		private const float DRAG_MULTIPLIER = 1.5f;

		[SerializeField]
		private UILabel			m_pLblLocationName;
		[SerializeField]
		private UITexture		m_pMapTexture;
		[SerializeField]
		private UIButton		m_pBtnMinus;
		[SerializeField]
		private UIButton		m_pBtnPlus;
		[SerializeField]
		private UIScrollBar		m_pScrollBarX;
		[SerializeField]
		private UIScrollBar		m_pScrollBarY;
		[SerializeField]
		private float[]			m_pZoomList;
				
		private RenderTexture	m_pRenderTexture;

		private int m_pPreviousZoomPosition = -1;
		private int m_pCurrentZoomPosition = -1;
		/// <summary>
		/// Out-of-range or unchanged values are ignored, so the index never leaves m_pZoomList. On
		/// the first assignment the previous index of -1 is recorded as 0, so setting 0 in Awake
		/// starts no animation.
		/// </summary>
		private int currentZoomPosition
		{
			get { return m_pCurrentZoomPosition; }
			set
			{
				if (m_pZoomList == null || m_pCurrentZoomPosition == value || value < 0 || value >= m_pZoomList.Length) return;

				m_pPreviousZoomPosition = m_pCurrentZoomPosition;
				if (m_pPreviousZoomPosition == -1) m_pPreviousZoomPosition = 0;
				m_pCurrentZoomPosition = value;
				UpdateButtons();

				// The animation runs only while the panel is active. When it is inactive the index
				// and the buttons still change, but the displayed zoom does not.
				if (m_pPreviousZoomPosition != m_pCurrentZoomPosition && NGUITools.GetActive(this))
					StartCoroutine(Zoom());
			}
		}

		private MiniMapRenderData m_pRenderData = new MiniMapRenderData();

		private bool m_pZoomingNow;
		private float m_pPassedTime;
		[SerializeField]
		private AnimationCurve m_pAnimationCurve = new AnimationCurve(new Keyframe(0, 0, 0, 1), new Keyframe(1, 1, 1, 0));
		[SerializeField]
		private float m_pDuration = 0.3f;
		private float m_pFromZoom = 1;
		private float m_pToZoom = 1;
		private float m_pCurrentZoom = 1;
		#endregion

		#region Core
		protected override void Awake()
		{
			base.Awake();

			if (m_pLblLocationName == null) Debug.LogError("\"Location name\" label is not set in inspector!\n" + Tools.GetFullName(transform));
			if (m_pMapTexture == null) Debug.LogError("\"Map\" UITexture is not set in inspector!\n" + Tools.GetFullName(transform));
			if (m_pBtnMinus == null) Debug.LogError("\"Minus\" button is not set in inspector!\n" + Tools.GetFullName(transform));
			else m_pBtnMinus.onClick.Add(new EventDelegate(ZoomOut));
			if (m_pBtnPlus == null) Debug.LogError("\"Plus\" button is not set in inspector!\n" + Tools.GetFullName(transform));
			else m_pBtnPlus.onClick.Add(new EventDelegate(ZoomIn));
			if (m_pScrollBarX == null) Debug.LogError("Horizontal ScrollBar is not set in inspector!\n" + Tools.GetFullName(transform));
			else m_pScrollBarX.onChange.Add(new EventDelegate(OnScrollChanged));
			if (m_pScrollBarY == null) Debug.LogError("Vertical ScrollBar is not set in inspector!\n" + Tools.GetFullName(transform));
			else m_pScrollBarY.onChange.Add(new EventDelegate(OnScrollChanged));
            if (m_pZoomList != null && m_pZoomList.Length > 0) currentZoomPosition = 0;
            else
            {
                Debug.LogError("Zoom list is not set in inspector!\n" + Tools.GetFullName(transform));
                UpdateButtons();
            }

			Tools.CreateLink(UIManager.instance, this);
		}

		protected override void Start()
		{
			base.Start();
			Tools.CreateLink(MiniMapManager.instance, this);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			// A disabled object stops its coroutines, so a running animation settles at the target zoom.
			if (!m_pZoomingNow) return;
			m_pZoomingNow = false;
			m_pCurrentZoom = m_pToZoom;
			UpdateMapPosition(m_pCurrentZoom);
		}

		private void OnApplicationFocus(bool focus)
		{
			if (focus)
				UpdateMapTexture(m_pZoomList[currentZoomPosition]);
		}

		public override void OnCreateLink(ILinkable another)
		{
			base.OnCreateLink(another);

			if (another is MiniMapManager)
				Tools.ConnectSignal(another as MiniMapManager, (int)MMEvents.MapUpdated, this, OnMinimapChange);
		}

		public override void UpdateSlotsInfo()
		{
			base.UpdateSlotsInfo();

			if (WorldData.instance == null) return;

			// This renders at the listed zoom for the current index, not at the animated value.
			UpdateMapTexture(m_pZoomList[currentZoomPosition]);
			UpdateLang();
		}

		protected override void OnVisibilityChange()
		{
			base.OnVisibilityChange();

			// A hidden panel jumps straight to the target zoom, so scroll renders don't use an
			// in-between value.
			if (!isVisible) m_pCurrentZoom = m_pToZoom;
		}
		#endregion

		#region UpdateLang
		public override void UpdateLang()
		{
			if (m_pLblLocationName != null) m_pLblLocationName.text = Tr.T("scene." + WorldData.instance.GetCurrentMapElement(false).sceneId);
		}
		#endregion

		public void Drag(Vector2 delta)
		{
			// The drag is turned into a fraction of the screen resolution and scaled. A 192-pixel
			// horizontal drag on a 1920-wide screen moves the bar by 0.1 × 1.5 = 0.15. X is
			// subtracted and Y added, so the two axes react in opposite senses to positive deltas.
			float xPer = delta.x / Screen.currentResolution.width * DRAG_MULTIPLIER;
			float yPer = delta.y / Screen.currentResolution.height * DRAG_MULTIPLIER;

			if (m_pScrollBarX) m_pScrollBarX.value -= xPer;
			if (m_pScrollBarY) m_pScrollBarY.value += yPer;
		}

		#region Handling minimap
		private Value OnMinimapChange(CoreObject sender, int signal, Value[] optional)
		{
			// The signal must carry the texture as its first value; with no values it logs an
			// error and returns false.
			if (optional == null || optional.Length == 0)
			{
				Debug.LogError("Not enough params!");
				return false;
			}

			Texture minimap = optional[0].ToObject() as Texture;
			if (minimap != null && m_pMapTexture != null) m_pMapTexture.mainTexture = minimap;

			return true;
		}

		private void UpdateMapTexture(float zoom)
		{
			if (m_pMapTexture == null) return;
			if (MiniMapManager.instance == null)
			{
				Debug.LogError("Can't get map data: MiniMapManager.instance == null");
				return;
			}

			m_pRenderData.zoom = zoom;
			m_pRenderData.posX = m_pScrollBarX ? m_pScrollBarX.value : 0.5f;
			// The vertical value is flipped, so posY runs opposite to the bar. A missing bar
			// defaults its axis to the center, 0.5.
			m_pRenderData.posY = m_pScrollBarY ? 1 - m_pScrollBarY.value : 0.5f;

			MiniMapResultData map = MiniMapManager.instance.RenderMiniMap(m_pRenderData);

			// When rendering fails, the previous texture stays on screen.
			if (map == null || !map.success)
			{
				Debug.LogError("Can't get map data: Minimap render failed!");
				return;
			}

			m_pMapTexture.mainTexture = map.texture;
		}
		#endregion

		#region Zoom
		private void ZoomOut()
		{
			// A list with fewer than two entries has nothing to step between.
			if (m_pZoomList == null || m_pZoomList.Length < 2) return;

			currentZoomPosition--;
		}

		private void ZoomIn()
		{
			if (m_pZoomList == null || m_pZoomList.Length < 2) return;

			currentZoomPosition++;
		}

		private void UpdateButtons()
		{
			if (m_pBtnMinus != null) m_pBtnMinus.isEnabled = currentZoomPosition > 0;
			// Plus needs at least two levels and an index below the last. Minus needs an index
			// above 0, so with no list the index stays -1 and both buttons stay disabled.
			if (m_pBtnPlus != null) m_pBtnPlus.isEnabled = m_pZoomList != null && m_pZoomList.Length > 1 && currentZoomPosition < m_pZoomList.Length - 1;
		}

		#region Scroll bars
		private void UpdateMapPosition(float curScale)
		{
			if (curScale == 0) return;

			// The visible fraction is the inverse of the zoom. Zoom 2 gives bars half the track;
			// zoom 1 gives full-size bars that are recentered at 0.5.
			float size = 1 / curScale;

			if (m_pScrollBarX != null)
			{
				m_pScrollBarX.barSize = size;
				if (size == 1) m_pScrollBarX.value = 0.5f;
			}

			if (m_pScrollBarY)
			{
				m_pScrollBarY.barSize = size;
				if (size == 1) m_pScrollBarY.value = 0.5f;
			}

			UpdateMapTexture(curScale);
		}

		private void OnScrollChanged()
		{
			// Scrolling during an animation renders at the in-between zoom rather than the target.
			UpdateMapTexture(m_pCurrentZoom);
		}
		#endregion

		private System.Collections.IEnumerator Zoom()
		{
			// A negative duration or a missing curve means the shown zoom never changes.
			if (m_pDuration < 0 || m_pAnimationCurve == null) yield break;

			// The timer is reset before the early exit below. A request that arrives mid-animation
			// restarts the timing, and the loop already running reads the from and to fields each
			// frame, so it carries on from the current zoom toward the new target.
			m_pPassedTime = CoreManager.realDeltaTime;
			// Mid-animation, the start point is the zoom currently shown rather than the previous
			// list entry.
			m_pFromZoom = m_pZoomingNow ? m_pCurrentZoom : m_pZoomList[m_pPreviousZoomPosition];
			m_pToZoom = m_pZoomList[m_pCurrentZoomPosition];

			if (Mathf.Approximately(m_pFromZoom, m_pToZoom) || m_pZoomingNow) yield break;

			m_pZoomingNow = true;

			while (m_pPassedTime < m_pDuration)
			{
				// The curve turns elapsed/duration into a blend factor. With a factor of 0.5, a
				// zoom from 1 to 2 shows 1.5.
				m_pCurrentZoom = Mathf.Lerp(m_pFromZoom, m_pToZoom, m_pAnimationCurve.Evaluate(m_pPassedTime / m_pDuration));
				UpdateMapPosition(m_pCurrentZoom);

				yield return null;

				m_pPassedTime += CoreManager.realDeltaTime;
			}
			// The end snaps exactly to the target, because the last loop step can stop short of
			// it.
			m_pCurrentZoom = m_pToZoom;
			UpdateMapPosition(m_pCurrentZoom);

			m_pZoomingNow = false;
		}
		#endregion
	}
}
