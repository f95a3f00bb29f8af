// Stands in for NGUI's UIKeyNavigation: the neighbour to move to in each direction, set explicitly or the nearest one that way.
using System.Collections.Generic;
using UnityEngine;

public class UIKeyNavigation : MonoBehaviour
{
	public enum Constraint { None, Vertical, Horizontal, Explicit }

	public static List<UIKeyNavigation> list = new List<UIKeyNavigation>();

	public Constraint constraint = Constraint.None;
	public GameObject onUp;
	public GameObject onDown;
	public GameObject onLeft;
	public GameObject onRight;

	protected virtual void OnEnable() { list.Add(this); }
	protected virtual void OnDisable() { list.Remove(this); }

	protected static bool IsActive(GameObject go)
	{
		if (go == null || !go.activeInHierarchy) return false;
		Collider c = go.GetComponent<Collider>();
		return c == null || c.enabled;
	}

	public GameObject GetLeft() { return IsActive(onLeft) ? onLeft : (constraint == Constraint.Vertical || constraint == Constraint.Explicit) ? null : Get(Vector3.left, 1f, 2f); }
	public GameObject GetRight() { return IsActive(onRight) ? onRight : (constraint == Constraint.Vertical || constraint == Constraint.Explicit) ? null : Get(Vector3.right, 1f, 2f); }
	public GameObject GetUp() { return IsActive(onUp) ? onUp : (constraint == Constraint.Horizontal || constraint == Constraint.Explicit) ? null : Get(Vector3.up, 2f, 1f); }
	public GameObject GetDown() { return IsActive(onDown) ? onDown : (constraint == Constraint.Horizontal || constraint == Constraint.Explicit) ? null : Get(Vector3.down, 2f, 1f); }

	/// The nearest active navigation target within 45 degrees of the direction; distance across
	/// the direction weighs x or y times more.
	protected GameObject Get(Vector3 myDir, float x, float y)
	{
		Transform t = transform;
		myDir = t.TransformDirection(myDir);
		float min = float.MaxValue;
		GameObject go = null;
		foreach (UIKeyNavigation nav in list)
		{
			if (nav == this || nav.constraint == Constraint.Explicit || !IsActive(nav.gameObject)) continue;
			Vector3 dir = nav.transform.position - t.position;
			if (Vector3.Dot(myDir, dir.normalized) < 0.707f) continue;
			dir = t.InverseTransformDirection(dir);
			dir.x *= x;
			dir.y *= y;
			if (dir.sqrMagnitude > min) continue;
			go = nav.gameObject;
			min = dir.sqrMagnitude;
		}
		return go;
	}

	/// Moves the hover to the neighbour in the arrow's direction.
	public virtual void OnKey(KeyCode key)
	{
		if (!NGUITools.GetActive(this)) return;
		GameObject go = null;
		if (key == KeyCode.LeftArrow) go = GetLeft();
		else if (key == KeyCode.RightArrow) go = GetRight();
		else if (key == KeyCode.UpArrow) go = GetUp();
		else if (key == KeyCode.DownArrow) go = GetDown();
		if (go != null) UICamera.hoveredObject = go;
	}

	public virtual void OnNavigate(KeyCode key) { OnKey(key); }
}
