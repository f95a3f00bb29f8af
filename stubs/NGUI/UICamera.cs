// Stands in for NGUI's UICamera: the hovered and selected objects, event messages sent to objects, and the ray under a screen point.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		public Vector2 pos;
		public GameObject current;
	}

	public delegate void OnScreenResize();

	public static List<UICamera> list = new List<UICamera>();
	public static MouseOrTouch controller = new MouseOrTouch();
	/// -1 is the left mouse button; NGUI's value outside any event is -100.
	public static int currentTouchID = -100;
	public static Vector2 lastEventPosition;
	public static OnScreenResize onScreenResize;

	public LayerMask eventReceiverMask = -1;

	static GameObject mHover;
	static GameObject mSelected;
	static int mWidth, mHeight;

	/// Setting it sends OnHover(false) to the old object and OnHover(true) to the new one.
	public static GameObject hoveredObject
	{
		get { return mHover; }
		set
		{
			if (mHover == value) return;
			GameObject old = mHover;
			mHover = value;
			Notify(old, "OnHover", false);
			Notify(value, "OnHover", true);
		}
	}

	/// Setting it sends OnSelect(false) to the old object and OnSelect(true) to the new one.
	public static GameObject selectedObject
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value) return;
			GameObject old = mSelected;
			mSelected = value;
			Notify(old, "OnSelect", false);
			Notify(value, "OnSelect", true);
		}
	}

	public Camera cachedCamera { get { return GetComponent<Camera>(); } }

	/// Sends the message to an active object.
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (NGUITools.GetActive(go)) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	/// Finds the object under the touch's position: of the colliders hit by the UI cameras' rays,
	/// the one whose widget is deepest.
	public static void Raycast(MouseOrTouch touch)
	{
		touch.current = null;
		lastEventPosition = touch.pos;
		int bestDepth = int.MinValue;
		foreach (UICamera uicam in list)
		{
			Camera cam = uicam.cachedCamera;
			if (cam == null || !uicam.enabled) continue;
			Ray ray = cam.ScreenPointToRay(touch.pos);
			int mask = cam.cullingMask & (int)uicam.eventReceiverMask;
			foreach (RaycastHit hit in Physics.RaycastAll(ray, float.PositiveInfinity, mask))
			{
				GameObject go = hit.collider.gameObject;
				UIWidget w = NGUITools.FindInParents<UIWidget>(go);
				int depth = w != null ? w.depth : int.MinValue + 1;
				if (depth > bestDepth) { bestDepth = depth; touch.current = go; }
			}
			if (touch.current != null) return;
		}
	}

	void OnEnable() { list.Add(this); }
	void OnDisable() { list.Remove(this); }

	/// Reports a change of the screen's size through onScreenResize.
	void Update()
	{
		if (mWidth == Screen.width && mHeight == Screen.height) return;
		mWidth = Screen.width;
		mHeight = Screen.height;
		if (onScreenResize != null) onScreenResize();
	}
}
