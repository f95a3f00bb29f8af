// Stands in for NGUI's UIPanel and UIRoot: a panel holds its depth, alpha and clip region; nothing is drawn.
using UnityEngine;

public class UIPanel : UIRect
{
	public enum Clipping { None }

	[SerializeField] int mDepth = 0;

	public Clipping clipping = Clipping.None;
	/// Centre (x, y) and size (z, w) of the clip region.
	public Vector4 baseClipRegion = Vector4.zero;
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

	/// The clip region's size, or the screen's when the panel does not clip.
	public Vector2 GetViewSize()
	{
		if (clipping != Clipping.None) return new Vector2(baseClipRegion.z, baseClipRegion.w);
		return new Vector2(Screen.width, Screen.height);
	}
}

public class UIRoot : MonoBehaviour { }
