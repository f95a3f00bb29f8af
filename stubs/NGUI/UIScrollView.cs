// Stands in for NGUI's UIScrollView and UIDragScrollView: moves its content inside its panel's view and reports the position to its scroll bars.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical }

	public Movement movement = Movement.Horizontal;
	public float scrollWheelFactor = 0.25f;
	public UIProgressBar horizontalScrollBar;
	public UIProgressBar verticalScrollBar;

	UIPanel mPanel;
	Vector3 mStartPos;
	bool mStarted;
	bool mIgnoreCallbacks;

	public UIPanel panel { get { if (mPanel == null) mPanel = GetComponent<UIPanel>(); return mPanel; } }
	Vector2 viewSize => panel != null ? panel.GetViewSize() : Vector2.zero;

	void Awake() { mStartPos = transform.localPosition; mStarted = true; }

	void Start()
	{
		if (horizontalScrollBar != null) horizontalScrollBar.onChange.Add(new EventDelegate(OnScrollBar));
		if (verticalScrollBar != null) verticalScrollBar.onChange.Add(new EventDelegate(OnScrollBar));
		UpdateScrollbars();
	}

	/// A scroll bar moved: the content follows it through its range.
	void OnScrollBar()
	{
		if (mIgnoreCallbacks) return;
		Bounds b = bounds;
		Vector3 pos = transform.localPosition;
		if (horizontalScrollBar != null) pos.x = mStartPos.x - horizontalScrollBar.value * Mathf.Max(0f, b.size.x - viewSize.x);
		if (verticalScrollBar != null) pos.y = mStartPos.y + verticalScrollBar.value * Mathf.Max(0f, b.size.y - viewSize.y);
		transform.localPosition = pos;
	}

	/// The content's bounds in the panel's space.
	public Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); } }

	bool canMoveHorizontally { get { return movement != Movement.Vertical; } }
	bool canMoveVertically { get { return movement != Movement.Horizontal; } }

	/// Brings the content back to where it started.
	public void ResetPosition()
	{
		if (mStarted) transform.localPosition = mStartPos;
		UpdateScrollbars();
	}

	/// Moves the content by a wheel step, then keeps it inside the view.
	public void Scroll(float delta)
	{
		if (!NGUITools.GetActive(this) || delta == 0f) return;
		float step = delta * scrollWheelFactor * 100f;
		transform.localPosition += canMoveVertically ? new Vector3(0f, -step, 0f) : new Vector3(step, 0f, 0f);
		UpdatePosition();
	}

	public void Press(bool pressed)
	{
		if (!pressed) UpdatePosition();
	}

	/// Keeps the content inside the view and updates the scroll bars.
	public void UpdatePosition()
	{
		Bounds b = bounds;
		Vector3 pos = transform.localPosition;
		if (canMoveHorizontally) pos.x = Constrain(pos.x, mStartPos.x, b.size.x - viewSize.x, -1f);
		if (canMoveVertically) pos.y = Constrain(pos.y, mStartPos.y, b.size.y - viewSize.y, 1f);
		transform.localPosition = pos;
		UpdateScrollbars();
	}

	static float Constrain(float pos, float start, float range, float sign)
	{
		if (range <= 0f) return start;
		float offset = Mathf.Clamp((pos - start) * sign, 0f, range);
		return start + offset * sign;
	}

	/// Sets each scroll bar's value to how far the content is moved through its range, and its
	/// size to the part of the content that is in view.
	public void UpdateScrollbars()
	{
		Bounds b = bounds;
		Vector3 pos = transform.localPosition;
		mIgnoreCallbacks = true;
		SetBar(horizontalScrollBar, mStartPos.x - pos.x, b.size.x, viewSize.x);
		SetBar(verticalScrollBar, pos.y - mStartPos.y, b.size.y, viewSize.y);
		mIgnoreCallbacks = false;
	}

	static void SetBar(UIProgressBar bar, float offset, float content, float view)
	{
		if (bar == null) return;
		float range = content - view;
		bar.value = range > 0f ? offset / range : 0f;
		UIScrollBar sb = bar as UIScrollBar;
		if (sb != null) sb.barSize = content > 0f ? Mathf.Clamp01(view / content) : 1f;
	}
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;
}
