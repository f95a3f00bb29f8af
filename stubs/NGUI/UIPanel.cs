// Stands in for NGUI's UIPanel and UIRoot: a panel holds its depth and clip softness; nothing is drawn.
using UnityEngine;

public class UIPanel : UIRect
{
	[SerializeField] int mDepth = 0;

	public Vector2 clipSoftness = Vector2.zero;

	public int depth { get { return mDepth; } set { mDepth = value; } }

	public float width { get { return GetViewSize().x; } }
	public float height { get { return GetViewSize().y; } }

	public static int CompareFunc(UIPanel a, UIPanel b)
	{
		if (a == b) return 0;
		if (a == null) return 1;
		if (b == null) return -1;
		return a.mDepth.CompareTo(b.mDepth);
	}

	/// The screen's size: no panel clips.
	public Vector2 GetViewSize()
	{
		return new Vector2(Screen.width, Screen.height);
	}
}

public class UIRoot : MonoBehaviour { }
