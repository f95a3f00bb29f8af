// Stands in for the Unity engine: application, log, resources, time, random and cursor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }
	public enum CursorMode { Auto }

	public static partial class Application
	{
		internal static readonly List<string> s_levels = new List<string> { "pre_load" };
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		internal static void Logged(string c, string s, LogType t) => logMessageReceived?.Invoke(c, s, t);
		/// <summary>
		/// Fixed at true here; Unity gives false in the editor outside play mode.
		/// </summary>
		public static bool isPlaying => true;
		public static string persistentDataPath => Dir(EngineHost.persistentDataPath);
		public static string dataPath => Dir(EngineHost.dataPath);
		static string Dir(string p) { Directory.CreateDirectory(p); return p.Replace('\\', '/'); }
		public static int loadedLevel { get; internal set; }
		public static string loadedLevelName => s_levels[loadedLevel];
		/// <summary>
		/// Only sets EngineHost.quitRequested, where Unity closes the player.
		/// </summary>
		public static void Quit() => EngineHost.quitRequested = true;
		static int Level(string name) { if (!s_levels.Contains(name)) s_levels.Add(name); return s_levels.IndexOf(name); }
		// The scene's file is not written, so loading (at the end of this frame) only clears the scene's objects.
		static AsyncOperation Load(int level) { var op = new AsyncOperation { m_level = level }; EngineHost.s_levelLoads.Add(op); return op; }
		public static void LoadLevel(string name) => Load(Level(name));
		public static AsyncOperation LoadLevelAsync(string name) => Load(Level(name));
	}

	public static partial class Debug
	{
		static void Write(LogType type, object message, string trace = "")
		{
			string text = message?.ToString() ?? "Null";
			Console.WriteLine(type == LogType.Log ? text : type + ": " + text + (type == LogType.Exception ? "\n" + trace : ""));
			Application.Logged(text, trace, type);
		}
		public static void Log(object message) => Write(LogType.Log, message);
		/// <summary>
		/// The context object is ignored here; in the Unity editor it marks the object the message
		/// belongs to.
		/// </summary>
		public static void Log(object message, Object context) => Write(LogType.Log, message);
		public static void LogWarning(object message) => Write(LogType.Warning, message);
		public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
		public static void LogError(object message) => Write(LogType.Error, message);
		public static void LogError(object message, Object context) => Write(LogType.Error, message);
		public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
		public static void LogException(Exception exception, Object context) => LogException(exception);
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0) { }
	}

	public static partial class Resources
	{
		internal static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
		static readonly string[] s_text = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml" }, s_images = { ".png", ".jpg", ".jpeg" };

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		// Reads Resources/ beside the program: text files as TextAsset, images as Texture2D; a missing asset is null.
		public static Object Load(string path, Type type)
		{
			string key = type.FullName + ":" + path;
			if (s_cache.TryGetValue(key, out var hit) && hit) return hit;
			if (EngineHost.s_prefabs.TryGetValue(path, out var pf)) return type.IsAssignableFrom(typeof(GameObject)) ? pf : typeof(Component).IsAssignableFrom(type) ? pf.GetComponent(type) : null;
			var dir = Path.GetDirectoryName(Path.Combine(EngineHost.resourcesPath, path));
			if (!Directory.Exists(dir)) return null;
			var stem = Path.GetFileName(path);
			foreach (var f in Directory.GetFiles(dir).Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), stem, StringComparison.OrdinalIgnoreCase) && !f.EndsWith(".meta"))
				.OrderBy(f => Path.GetFileNameWithoutExtension(f) != stem).ThenBy(f => f, StringComparer.Ordinal))
			{
				var o = FromFile(f, type);
				if (o != null) { o.name = stem; return s_cache[key] = o; }
			}
			return null;
		}

		static Object FromFile(string file, Type type)
		{
			string ext = Path.GetExtension(file).ToLowerInvariant();
			if (s_text.Contains(ext) && type.IsAssignableFrom(typeof(TextAsset))) return new TextAsset(File.ReadAllBytes(file));
			if (s_images.Contains(ext) && type.IsAssignableFrom(typeof(Texture2D)))
			{
				var img = StbImageSharp.ImageResult.FromMemory(File.ReadAllBytes(file), StbImageSharp.ColorComponents.RedGreenBlueAlpha);
				var tex = new Texture2D(img.Width, img.Height);
				for (int y = 0; y < img.Height; y++)
					for (int x = 0; x < img.Width; x++)
					{
						int i = ((img.Height - 1 - y) * img.Width + x) * 4;
						tex.m_pixels[y * img.Width + x] = new Color32(img.Data[i], img.Data[i + 1], img.Data[i + 2], img.Data[i + 3]);
					}
				return tex;
			}
			if (ext == ".wav" && type.IsAssignableFrom(typeof(AudioClip)))
			{
				// A plain PCM header: channels at 22, rate at 24, block size at 32, data size at 40.
				var b = File.ReadAllBytes(file);
				return AudioClip.Create("", BitConverter.ToInt32(b, 40) / Math.Max(1, (int)BitConverter.ToInt16(b, 32)), BitConverter.ToInt16(b, 22), BitConverter.ToInt32(b, 24), false);
			}
			// Other assets (shaders and the like) are blank placeholders of the asked type; prefabs and scenes are not written.
			if (type != typeof(Object) && !type.IsAbstract && !typeof(GameObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && !typeof(TextAsset).IsAssignableFrom(type) && !typeof(Texture).IsAssignableFrom(type)
				&& type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return (Object)Activator.CreateInstance(type, true);
			return null;
		}

		/// <summary>
		/// Only Font is made here, by file name; every other built-in resource gives null, where
		/// Unity returns its built-in asset.
		/// </summary>
		public static Object GetBuiltinResource(Type type, string path) => type == typeof(Font) ? new Font(Path.GetFileNameWithoutExtension(path)) : null;
		public static void UnloadAsset(Object asset) { foreach (var k in s_cache.Where(p => ReferenceEquals(p.Value, asset)).Select(p => p.Key).ToList()) s_cache.Remove(k); }
		/// <summary>
		/// Unloads nothing and returns an operation already done, where Unity frees the assets no
		/// longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { m_done = true };
	}

	public static partial class Time
	{
		// Sums are kept in double so that whole numbers of steps land on exact times.
		internal static double s_time, s_unscaled;
		public static float time => (float)s_time;
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float realtimeSinceStartup => (float)s_unscaled;
		public static int frameCount { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1;
	}

	public static partial class Random
	{
		/// <summary>
		/// Seeded with 0, so every run repeats the same numbers until seed is set, where Unity
		/// picks a different seed at startup.
		/// </summary>
		static System.Random s_random = new System.Random(0);
		public static int seed { set => s_random = new System.Random(value); }
		public static float value => (float)s_random.NextDouble();
		/// <summary>
		/// NextDouble never reaches 1, so max is never returned here, while Unity's float Range can
		/// return max.
		/// </summary>
		public static float Range(float min, float max) => min + (max - min) * value;
		public static int Range(int min, int max) => max <= min ? min : s_random.Next(min, max);
		public static Vector2 insideUnitCircle { get { Vector2 v; do v = new Vector2(Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1); return v; } }
		public static Vector3 insideUnitSphere { get { Vector3 v; do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1); return v; } }
	}

	public static partial class Cursor
	{
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
	}

	public partial struct LayerMask
	{
		// The project's layer table is not in the source: built-in layers keep Unity's numbers, other names get the next free user layer.
		static readonly string[] s_names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };
		static readonly List<string> s_layers = new List<string>(s_names.Concat(new string[24]));
		int m_Mask;
		public static implicit operator int(LayerMask m) => m.m_Mask;
		public static implicit operator LayerMask(int i) => new LayerMask { m_Mask = i };
		public static int NameToLayer(string name)
		{
			if (string.IsNullOrEmpty(name)) return -1;
			int i = s_layers.IndexOf(name);
			// Unity returns -1 for a name missing from the layer table; here -1 comes only when
			// all 24 user layers are taken.
			if (i < 0) { i = s_layers.FindIndex(8, n => n == null); if (i >= 0) s_layers[i] = name; }
			return i;
		}
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed partial class SerializeField : Attribute { }
		[AttributeUsage(AttributeTargets.Class)] public sealed partial class ExecuteInEditMode : Attribute { }
		[AttributeUsage(AttributeTargets.Field)] public sealed partial class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)] public sealed partial class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed partial class AddComponentMenu : Attribute { public AddComponentMenu(string menuName, int order = 0) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed partial class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1;
		public RequireComponent(Type requiredComponent, Type requiredComponent2 = null) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
	}
}
