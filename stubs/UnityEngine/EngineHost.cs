// Stands in for the Unity engine: the player loop. The host (the start or a test) runs frames here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static partial class EngineHost
	{
		internal static readonly List<GameObject> s_objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		internal static readonly List<(Object obj, double at)> s_pendingDestroy = new List<(Object, double)>();
		internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		internal static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
		internal static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
		internal static readonly List<AsyncOperation> s_levelLoads = new List<AsyncOperation>();
		internal static readonly Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();
		internal static int s_phase;
		static float s_fixedAccumulator;
		static bool s_quitSent;

		public static bool quitRequested { get; internal set; }
		public static Vector3 mousePosition { get; set; }
		public static string[] joystickNames { get; set; } = new string[0];
		static string s_persistent, s_data;
		public static string persistentDataPath { get => s_persistent ?? PathFrom("FS_PERSISTENT_DATA_PATH", "persistent"); set => s_persistent = value; }
		public static string dataPath { get => s_data ?? PathFrom("FS_DATA_PATH", "data"); set => s_data = value; }
		public static string resourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
		static string PathFrom(string env, string sub) => Environment.GetEnvironmentVariable(env) is string s && s != "" ? s : Path.Combine(Path.GetTempPath(), "fs-unity", sub);

		public static void SetKey(KeyCode key, bool down) { if (down) s_keys.Add(key); else s_keys.Remove(key); }
		public static void SetAxis(string name, float value) => s_axes[name] = value;
		public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);

		// Puts a prefab into the assets at a Resources path; it leaves the scene (build it inactive to keep its Awake from running), its copies are active.
		public static void SetPrefab(string path, GameObject prefab) { prefab.SetActive(false); prefab.m_kept = true; s_prefabs[path] = prefab; }

		public static void RunFrame()
		{
			// Each frame advances simulated time by exactly fixedDeltaTime, scaled by timeScale
			// for Time.time, so at timeScale 1 each frame runs one FixedUpdate; Unity instead
			// takes each frame's delta from the real clock.
			float step = Time.fixedDeltaTime;
			Time.frameCount++;
			Time.unscaledDeltaTime = step;
			Time.deltaTime = step * Time.timeScale;
			Time.s_time += Time.deltaTime;
			Time.s_unscaled += step;
			s_phase = 0;
			CallStarts();
			s_fixedAccumulator += Time.deltaTime;
			float dt = Time.deltaTime;
			while (s_fixedAccumulator >= step * 0.9999f && step > 0)
			{
				s_fixedAccumulator -= step;
				Time.deltaTime = step;
				s_phase = 1;
				Each("FixedUpdate");
				Resume(1);
			}
			Time.deltaTime = dt;
			CallStarts();
			s_phase = 2;
			Each("Update");
			Resume(2);
			s_phase = 3;
			Each("LateUpdate");
			s_phase = 4;
			Resume(4);
			foreach (var d in s_pendingDestroy.ToArray())
				if (d.at <= Time.s_time + 1e-6) { s_pendingDestroy.Remove(d); DestroyNow(d.obj); }
			foreach (var op in s_levelLoads.ToArray()) { s_levelLoads.Remove(op); LoadLevelNow(op); }
			if (quitRequested && !s_quitSent) { s_quitSent = true; Each("OnApplicationQuit", true); }
		}

		public static void Reset()
		{
			foreach (var go in s_objects.ToArray()) if (go.transform.parent is null) DestroyNow(go);
			s_objects.Clear(); s_behaviours.Clear(); s_pendingDestroy.Clear(); s_coroutines.Clear(); s_levelLoads.Clear(); s_prefabs.Clear();
			s_keys.Clear(); s_axes.Clear();
			mousePosition = Vector3.zero; joystickNames = new string[0];
			quitRequested = s_quitSent = false;
			Time.s_time = Time.s_unscaled = Time.deltaTime = Time.unscaledDeltaTime = 0;
			Time.frameCount = 0; Time.timeScale = 1; Time.fixedDeltaTime = 0.02f; s_fixedAccumulator = 0;
			Application.s_levels.RemoveRange(1, Application.s_levels.Count - 1);
			Application.loadedLevel = 0;
			Resources.s_cache.Clear();
			Random.seed = 0;
		}

		static void CallStarts()
		{
			foreach (var b in s_behaviours.ToArray())
				if (!b.m_started && b.m_awoken && b.isActiveAndEnabled) { b.m_started = true; Call(b, "Start"); }
		}

		static void Each(string method, bool all = false)
		{
			foreach (var b in s_behaviours.ToArray())
				if (all ? (bool)b : b.m_started && b.isActiveAndEnabled) Call(b, method);
		}

		#region Callbacks
		static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
		internal static MethodInfo FindMethod(Type type, string name)
		{
			if (s_methods.TryGetValue((type, name), out var m)) return m;
			for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.ContainsGenericParameters).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
			return s_methods[(type, name)] = m;
		}

		// Calls a game method by name as the engine does; an exception is logged and the frame goes on.
		internal static bool Call(Object target, string name, object arg = null)
		{
			var m = FindMethod(target.GetType(), name);
			if (m == null) return false;
			try
			{
				var ps = m.GetParameters();
				object a = ps.Length == 0 ? null : arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null);
				var r = m.Invoke(target, ps.Length == 0 ? null : new[] { a });
				if (r is IEnumerator e && target is MonoBehaviour b) StartCoroutine(b, e, name);
			}
			catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, target); }
			catch (ArgumentException ex) { Debug.LogException(ex, target); }
			return true;
		}

		internal static void Send(IEnumerable<GameObject> objects, string name, object value, SendMessageOptions options)
		{
			bool any = false;
			foreach (var go in objects.ToArray())
				foreach (var c in go.m_components.ToArray())
					if (c is MonoBehaviour && c) any |= Call(c, name, value);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		internal static void Wake(Component c)
		{
			if (c.m_destroyed) return;
			if (!c.m_awoken) { c.m_awoken = true; Call(c, "Awake"); }
			if (c.enabledSelf && !c.m_destroyed && c.gameObject.activeInHierarchy) Call(c, "OnEnable");
		}

		// The object's activeInHierarchy changed: wake or enable (or disable) it and its active children.
		internal static void Activate(GameObject go, bool active)
		{
			foreach (var c in go.m_components.ToArray())
			{
				if (go.activeInHierarchy != active) return;
				if (active) Wake(c);
				else
				{
					if (c.m_awoken && c.enabledSelf) Call(c, "OnDisable");
					if (c is MonoBehaviour b) b.StopAllCoroutines();
				}
			}
			foreach (var t in go.transform.m_children.ToArray())
				if (t.gameObject.m_active && !t.m_destroyed) Activate(t.gameObject, active);
		}
		#endregion

		#region Destroy
		internal static void DestroyNow(Object obj)
		{
			if (obj is null || obj.m_destroyed || obj.m_dying) return;
			obj.m_dying = true;
			if (obj is GameObject go)
			{
				var tree = go.Tree().ToList();
				foreach (var g in tree)
					if (g.activeInHierarchy)
						foreach (var c in g.m_components.ToArray()) if (c.m_awoken && c.enabledSelf && !c.m_destroyed) Call(c, "OnDisable");
				foreach (var g in tree)
					foreach (var c in g.m_components.ToArray()) if (c.m_awoken && !c.m_destroyed) Call(c, "OnDestroy");
				go.transform.m_parent?.m_children.Remove(go.transform);
				go.transform.m_parent = null;
				foreach (var g in tree)
				{
					g.m_destroyed = true;
					s_objects.Remove(g);
					foreach (var c in g.m_components) Forget(c);
				}
			}
			else if (obj is Component c)
			{
				if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
				if (c.m_awoken && c.enabledSelf && c.gameObject.activeInHierarchy) Call(c, "OnDisable");
				if (c.m_awoken) Call(c, "OnDestroy");
				c.gameObject.m_components.Remove(c);
				Forget(c);
			}
			else { Call(obj, "OnDisable"); Call(obj, "OnDestroy"); obj.m_destroyed = true; }
		}

		static void Forget(Component c)
		{
			c.m_destroyed = true;
			if (c is MonoBehaviour b)
			{
				s_behaviours.Remove(b);
				StopCoroutines(x => x.m_owner == b);
			}
		}
		#endregion

		#region Coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!", owner);
				return null;
			}
			var c = new Coroutine { m_owner = owner, m_method = method };
			c.m_stack.Push(routine);
			s_coroutines.Add(c);
			c.Step();
			return c;
		}

		internal static void StopCoroutines(Predicate<Coroutine> match)
		{
			foreach (var c in s_coroutines.FindAll(match)) c.m_done = true;
			s_coroutines.RemoveAll(match);
		}

		static void Resume(int phase)
		{
			foreach (var c in s_coroutines.ToArray()) if (!c.m_done && c.Due(phase)) c.Step();
		}
		#endregion

		#region Instantiate
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			var go = (original as GameObject) ?? (original as Component)?.gameObject;
			if (go is null)
			{
				var copy = (Object)CloneObject(original, null);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var root = CloneTree(go, map);
			root.name = go.name + "(Clone)";
			if (s_prefabs.ContainsValue(go)) root.m_active = true;
			foreach (var pair in map.ToArray())
				if (pair.Key is Component src && !(src is Transform)) CopyFields(src, pair.Value, map);
			var t = root.transform;
			if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
			foreach (var g in root.Tree().ToList())
				if (g.activeInHierarchy) foreach (var c in g.m_components.ToArray()) Wake(c);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			var go = new GameObject(src.name) { tag = src.tag, layer = src.layer, m_active = src.m_active };
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			foreach (var c in src.m_components)
			{
				if (c is Transform) continue;
				var n = (Component)Create(c.GetType());
				n.m_gameObject = go;
				go.m_components.Add(n);
				if (n is MonoBehaviour b) s_behaviours.Add(b);
				if (c is Behaviour cb) ((Behaviour)n).enabled = cb.enabled;
				map[c] = n;
			}
			foreach (var child in src.transform.m_children)
			{
				var cg = CloneTree(child.gameObject, map);
				cg.transform.m_parent = go.transform;
				go.transform.m_children.Add(cg.transform);
			}
			return go;
		}

		// As after the engine's deserialization, a script's serialized fields hold no null string, list, array or serializable class.
		internal static object Create(Type type)
		{
			var o = Activator.CreateInstance(type, true);
			Fill(o, 0);
			return o;
		}

		static bool IsSerializable(Type t) => t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false)
			&& t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;

		static void Fill(object o, int depth)
		{
			// Nested serializable objects are filled with defaults only down to depth 6 here,
			// whereas Unity's serializer goes down to its depth limit of 10.
			if (depth > 6 || o.GetType().Assembly == typeof(Object).Assembly) return;
			foreach (var f in Fields(o.GetType()))
			{
				var t = f.FieldType;
				var v = f.GetValue(o);
				if (v is null)
				{
					if (t == typeof(string)) v = "";
					else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
					else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) || IsSerializable(t)) v = Activator.CreateInstance(t, true);
					else continue;
					f.SetValue(o, v);
				}
				if (IsSerializable(v.GetType())) Fill(v, depth + 1);
			}
		}

		// Game scripts copy their public and [SerializeField] fields; the engine's own components copy all their fields.
		static IEnumerable<FieldInfo> Fields(Type type)
		{
			bool engine = type.Assembly == typeof(Object).Assembly;
			for (var t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsNotSerialized && (engine || f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
						yield return f;
		}

		// Values the engine's serializer keeps are copied (references into the copied hierarchy remapped); others keep the copy's own value.
		static readonly object s_skip = new object();
		static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth = 0)
		{
			foreach (var f in Fields(src.GetType()))
			{
				var v = CopyValue(f.GetValue(src), map, depth);
				if (v != s_skip) f.SetValue(dst, v);
			}
		}

		static object CloneObject(object src, Dictionary<object, object> map)
		{
			var dst = Create(src.GetType());
			CopyFields(src, dst, map ?? new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
			return dst;
		}

		static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v is null || v is string || v.GetType().IsValueType) return v;
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : v;
			var type = v.GetType();
			if (v is Array a)
			{
				var n = Array.CreateInstance(type.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) { var e = CopyValue(a.GetValue(i), map, depth + 1); n.SetValue(e == s_skip ? null : e, i); }
				return n;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var n = (IList)Activator.CreateInstance(type);
				foreach (var e in (IList)v) { var c = CopyValue(e, map, depth + 1); n.Add(c == s_skip ? null : c); }
				return n;
			}
			// Nested serializable objects are copied only while depth is below 7; deeper ones keep
			// the copy's own value here, whereas Unity copies down to its serialization depth
			// limit of 10.
			if (depth < 7 && IsSerializable(type))
			{
				var n = Activator.CreateInstance(type, true);
				CopyFields(v, n, map, depth + 1);
				return n;
			}
			return s_skip;
		}
		#endregion

		#region Levels
		static void LoadLevelNow(AsyncOperation op)
		{
			foreach (var go in s_objects.ToArray())
				if (go.transform.parent is null && !go.m_kept) DestroyNow(go);
			Application.loadedLevel = op.m_level;
			op.m_done = true;
			foreach (var b in s_behaviours.ToArray()) if (b) Call(b, "OnLevelWasLoaded", op.m_level);
		}
		#endregion
	}

	public partial class YieldInstruction { }
	public sealed partial class WaitForEndOfFrame : YieldInstruction { }
	public sealed partial class WaitForFixedUpdate : YieldInstruction { }
	public sealed partial class WaitForSeconds : YieldInstruction
	{
		internal float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	public partial class AsyncOperation : YieldInstruction
	{
		internal bool m_done;
		internal int m_level;
		public bool isDone => m_done;
	}

	public sealed partial class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal string m_method;
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal object m_wait;
		internal int m_frame, m_phase;
		internal double m_until;
		internal bool m_done;
		internal Coroutine() { }

		internal bool Due(int phase)
		{
			bool later = m_frame < Time.frameCount;
			switch (m_wait)
			{
				case WaitForEndOfFrame _: return phase == 4 && (later || m_phase < 4);
				case WaitForFixedUpdate _: return phase == 1 && (later || m_phase < 1);
				case Coroutine c: return phase == 2 && c.m_done;
				case AsyncOperation a: return phase == 2 && a.isDone;
				default: return phase == 2 && later && Time.s_time >= m_until;
			}
		}

		// Runs to the next yield; a yielded IEnumerator runs nested, and its end resumes the caller at once.
		internal void Step()
		{
			while (!m_done)
			{
				var top = m_stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e, m_owner); more = false; m_stack.Clear(); }
				if (!more)
				{
					if (m_stack.Count > 0) m_stack.Pop();
					if (m_stack.Count == 0)
					{
						m_done = true;
						EngineHost.s_coroutines.Remove(this);
						foreach (var x in EngineHost.s_coroutines.ToArray()) if (x.m_wait == this && !x.m_done) x.Step();
					}
					continue;
				}
				var cur = top.Current;
				if (cur is IEnumerator e2) { m_stack.Push(e2); continue; }
				m_until = cur is WaitForSeconds w ? Time.s_time + w.m_seconds - 1e-6 : 0;
				m_wait = cur; m_frame = Time.frameCount; m_phase = EngineHost.s_phase;
				if (cur is Coroutine c && c.m_done) continue;
				return;
			}
		}
	}
}
