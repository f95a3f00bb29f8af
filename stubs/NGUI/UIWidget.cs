// Stands in for NGUI's UIWidget: a rectangle of a given size, pivot, colour and depth; nothing is drawn.
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, Bottom, BottomRight }

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;

	public Color color { get { return mColor; } set { mColor = value; } }

	public float alpha { get { return mColor.a; } set { mColor.a = value; } }

	public virtual int minWidth { get { return 2; } }
	public virtual int minHeight { get { return 2; } }

	public int width { get { return mWidth; } set { mWidth = Mathf.Max(value, minWidth); } }
	public int height { get { return mHeight; } set { mHeight = Mathf.Max(value, minHeight); } }
	public int depth { get { return mDepth; } set { mDepth = value; } }

	/// The pivot as a fraction of the size, (0,0) bottom-left to (1,1) top-right.
	public Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(mPivot); } }

	public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

	/// The centre of the rectangle in the widget's own space.
	public Vector3 localCenter
	{
		get
		{
			Vector2 po = pivotOffset;
			return new Vector3((0.5f - po.x) * mWidth, (0.5f - po.y) * mHeight, 0f);
		}
	}

	public void SetDimensions(int w, int h)
	{
		width = w;
		height = h;
		MarkAsChanged();
	}

	/// Places the widget so that its rectangle starts at (x, y) (bottom-left, parent space).
	public void SetRect(float x, float y, float width, float height)
	{
		Vector2 po = pivotOffset;
		Vector3 pos = transform.localPosition;
		pos.x = Mathf.Floor(Mathf.Lerp(x, x + width, po.x) + 0.5f);
		pos.y = Mathf.Floor(Mathf.Lerp(y, y + height, po.y) + 0.5f);
		transform.localPosition = pos;
		this.width = Mathf.FloorToInt(width + 0.5f);
		this.height = Mathf.FloorToInt(height + 0.5f);
	}

	public virtual void MarkAsChanged() { }
}

public class UIWidgetContainer : MonoBehaviour { }
