// Stands in for the Unity engine: the transform hierarchy with local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{

	public partial class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		Vector3 m_localPosition, m_localScale = Vector3.one;
		Quaternion m_localRotation = Quaternion.identity;
		internal Transform() { }

		public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
		public Quaternion localRotation { get => m_localRotation; set => m_localRotation = value.normalized; }
		public Vector3 localScale { get => m_localScale; set => m_localScale = value; }
		public Vector3 localEulerAngles { get => m_localRotation.eulerAngles; set => m_localRotation = Quaternion.Euler(value); }
		public Vector3 position
		{
			get => m_parent is null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
			set => m_localPosition = m_parent is null ? value : m_parent.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => m_parent is null ? m_localRotation : m_parent.rotation * m_localRotation;
			set => localRotation = m_parent is null ? value : Quaternion.Inverse(m_parent.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => m_parent is null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);
		public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
		public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
		public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

		public Vector3 TransformPoint(Vector3 p)
		{
			var q = m_localRotation * Vector3.Scale(m_localScale, p) + m_localPosition;
			return m_parent is null ? q : m_parent.TransformPoint(q);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (!(m_parent is null)) p = m_parent.InverseTransformPoint(p);
			return Div(Quaternion.Inverse(m_localRotation) * (p - m_localPosition), m_localScale);
		}
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
		static Vector3 Div(Vector3 a, Vector3 s) => new Vector3(s.x == 0 ? 0 : a.x / s.x, s.y == 0 ? 0 : a.y / s.y, s.z == 0 ? 0 : a.z / s.z);

		public void Translate(Vector3 t) => position += TransformDirection(t);

		public Transform parent { get => m_parent; set => SetParent(value, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p is null ? m_parent is null : ReferenceEquals(p, m_parent)) return;
			for (var t = p; !(t is null); t = t.m_parent) if (ReferenceEquals(t, this)) return;
			Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
			bool was = gameObject.activeInHierarchy;
			m_parent?.m_children.Remove(this);
			m_parent = p is null || p.m_destroyed ? null : p;
			m_parent?.m_children.Add(this);
			if (worldPositionStays)
			{
				position = wp; rotation = wr;
				m_localScale = m_parent is null ? ws : Div(ws, m_parent.lossyScale);
			}
			if (was != gameObject.activeInHierarchy) EngineHost.Activate(gameObject, !was);
		}
		public Transform root { get { var t = this; while (!(t.m_parent is null)) t = t.m_parent; return t; } }
		public int childCount => m_children.Count;
		public Transform GetChild(int index) => m_children[index];
		// A path of child names separated by '/', searched among direct children at each step.
		public Transform Find(string name)
		{
			var t = this;
			foreach (var part in name.Split('/'))
			{
				t = part == ".." ? t.m_parent : t.m_children.Find(c => c.name == part);
				if (t is null) return null;
			}
			return t;
		}
		public Transform FindChild(string name) => Find(name);
		/// <summary>
		/// This enumerates a copy of the child list, so children that are reparented during a loop
		/// are still visited. Unity's enumerator reads the live children by index on each step.
		/// </summary>
		public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();
	}
}
