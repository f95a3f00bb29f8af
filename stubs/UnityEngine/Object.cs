// Stands in for the Unity engine: objects, game objects, components and behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public partial class Object
	{
		static int s_ids;
		readonly int m_id = ++s_ids;
		string m_name = "";
		internal bool m_destroyed, m_dying;
		public virtual string name { get => m_name; set => m_name = value; }
		public int GetInstanceID() => m_id;
		public override int GetHashCode() => m_id;
		public override bool Equals(object o) => o is Object x ? this == x : o is null && !this;
		public override string ToString() => name + " (" + GetType().FullName + ")";
		static bool Dead(Object o) => o is null || o.m_destroyed;
		public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !Dead(o);

		public static void Destroy(Object obj) => Destroy(obj, 0);
		public static void Destroy(Object obj, float t) { if (!Dead(obj)) EngineHost.s_pendingDestroy.Add((obj, Time.s_time + t)); }
		public static void DestroyImmediate(Object obj) => EngineHost.DestroyNow(obj);
		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			// A child object here marks its root as kept, unlike Unity, which keeps only root
			// objects and gives a warning, keeping nothing, when called on a child.
			if (go) go.transform.root.gameObject.m_kept = true;
		}

		public static Object Instantiate(Object original) => EngineHost.Clone(original, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => EngineHost.Clone(original, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);

		public static Object[] FindObjectsOfType(Type type)
		{
			var r = new List<Object>();
			foreach (var go in EngineHost.s_objects.ToArray())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) r.Add(go);
				foreach (var c in go.m_components) if (type.IsInstanceOfType(c)) r.Add(c);
			}
			return r.ToArray();
		}
		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
	}

	public partial class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_active = true, m_kept;
		readonly Transform m_transform;
		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			m_transform = new Transform { m_gameObject = this, m_awoken = true };
			m_components.Add(m_transform);
			EngineHost.s_objects.Add(this);
			foreach (var t in components) AddComponent(t);
		}
		public Transform transform => m_transform;
		public GameObject gameObject => this;
		/// <summary>
		/// Any string is accepted as a tag in this stub, unlike Unity, which throws when a tag not
		/// defined in the project is set.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any value is stored here, unlike Unity, which reports an error for a layer outside 0 to
		/// 31.
		/// </summary>
		public int layer { get; set; }
		public bool activeSelf => m_active;
		public bool activeInHierarchy => m_active && !m_destroyed && (m_transform.parent is null || m_transform.parent.gameObject.activeInHierarchy);
		public void SetActive(bool value)
		{
			if (m_active == value || m_destroyed) return;
			bool was = activeInHierarchy;
			m_active = value;
			if (was != activeInHierarchy) EngineHost.Activate(this, !was);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform)) return null;
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var t in new[] { r.m_Type0, r.m_Type1 })
					if (t != null && GetComponent(t) is null && !t.IsAbstract) AddComponent(t);
			var c = (Component)EngineHost.Create(type);
			c.m_gameObject = this;
			m_components.Add(c);
			if (c is MonoBehaviour b) EngineHost.s_behaviours.Add(b);
			if (activeInHierarchy) EngineHost.Wake(c);
			return c;
		}

		public Component GetComponent(Type type) => m_components.FirstOrDefault(type.IsInstanceOfType);
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public T[] GetComponents<T>() => m_components.OfType<T>().ToArray();

		IEnumerable<GameObject> Tree(bool inactive)
		{
			if (!inactive && !activeInHierarchy) yield break;
			yield return this;
			foreach (var t in m_transform.m_children.ToArray())
				foreach (var g in t.gameObject.Tree(inactive)) yield return g;
		}
		internal IEnumerable<GameObject> Tree() => Tree(true);
		public Component GetComponentInChildren(Type type, bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.m_components).FirstOrDefault(type.IsInstanceOfType);
		public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.m_components).OfType<T>().ToArray();

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => EngineHost.Send(new[] { this }, methodName, value, options);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

		// A name with '/' is a path from a root object; otherwise the first active object of that name.
		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (var r in EngineHost.s_objects.ToArray())
					if (r.transform.parent is null && r.name == parts[0] && r.activeInHierarchy)
					{
						var t = r.transform.Find(parts[1]);
						if (t && t.gameObject.activeInHierarchy) return t.gameObject;
					}
				return null;
			}
			return EngineHost.s_objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}
		public static GameObject FindGameObjectWithTag(string tag) => EngineHost.s_objects.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
		public static GameObject[] FindGameObjectsWithTag(string tag) => EngineHost.s_objects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
	}

	public partial class Component : Object
	{
		internal GameObject m_gameObject;
		internal bool m_awoken;
		public GameObject gameObject => m_gameObject;
		public Transform transform => m_gameObject?.transform;
		public override string name { get => m_gameObject?.name; set { if (!(m_gameObject is null)) m_gameObject.name = value; } }
		/// <summary>
		/// An undefined tag simply compares false in this stub, unlike Unity, which reports an
		/// error for a tag not defined in the project.
		/// </summary>
		public bool CompareTag(string t) => m_gameObject.tag == t;
		internal virtual bool enabledSelf => true;
		public T GetComponent<T>() => m_gameObject.GetComponent<T>();
		public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
		public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
		public void SendMessage(string methodName, object value = null) => m_gameObject.SendMessage(methodName, value);
		public void SendMessage(string methodName, SendMessageOptions options) => m_gameObject.SendMessage(methodName, options);
	}

	public partial class Behaviour : Component
	{
		bool m_enabled = true;
		internal override bool enabledSelf => m_enabled;
		public bool enabled
		{
			get => m_enabled;
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				if (m_awoken && !m_destroyed && m_gameObject.activeInHierarchy) EngineHost.Call(this, value ? "OnEnable" : "OnDisable");
			}
		}
		public bool isActiveAndEnabled => m_enabled && !m_destroyed && m_gameObject.activeInHierarchy;
	}

	public partial class MonoBehaviour : Behaviour
	{
		internal bool m_started;
		public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine, null);
		public Coroutine StartCoroutine(string methodName)
		{
			var m = EngineHost.FindMethod(GetType(), methodName);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!", this); return null; }
			return EngineHost.StartCoroutine(this, (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[1]), methodName);
		}
		public void StopCoroutine(string methodName) => EngineHost.StopCoroutines(c => c.m_owner == this && c.m_method == methodName);
		public void StopAllCoroutines() => EngineHost.StopCoroutines(c => c.m_owner == this);
	}

	public partial class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			var o = (ScriptableObject)EngineHost.Create(type);
			EngineHost.Call(o, "Awake"); EngineHost.Call(o, "OnEnable");
			return o;
		}
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
	}

	public partial class TextAsset : Object
	{
		byte[] m_bytes;
		public TextAsset() { m_bytes = new byte[0]; }
		internal TextAsset(byte[] bytes) { m_bytes = bytes; }
		public byte[] bytes => m_bytes;
		public string text => System.Text.Encoding.UTF8.GetString(m_bytes).TrimStart('\uFEFF');
		public override string ToString() => text;
	}

	public partial class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	// Pixels are kept bottom row first, as in Unity.
	public partial class Texture2D : Texture
	{
		internal Color32[] m_pixels;
		public Texture2D(int width, int height) { this.width = width; this.height = height; m_pixels = new Color32[width * height]; }
	}

	public partial class Font : Object
	{
		public Font() { }
		public Font(string name) { this.name = name; }
	}
}
