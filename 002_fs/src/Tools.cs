using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

using UObject = UnityEngine.Object;

namespace fs
{
	/// <summary>
	/// Helpers shared by the whole game: files and folders, links and signals, objects, maths and
	/// random values.
	/// </summary>
	public static partial class Tools
	{
		/// <summary>
		/// Password of the scene save files.
		/// </summary>
		public const string FILE_SAVE_KEY = "SCENE_SAVE_KEY";

		#region Files

		/// <summary>
		/// The folder that holds the program and its data folder, ending with '/'.
		/// </summary>
		public static string ApplicationPath()
		{
			string dir = Path.GetDirectoryName(Application.dataPath.TrimEnd('/', '\\'));
			return string.IsNullOrEmpty(dir) ? string.Empty : dir.Replace('\\', '/') + "/";
		}

		/// <summary>
		/// The folder of a player profile, ending with '/'.
		/// </summary>
		public static string GetProfilePath(string uid)
		{
			return Application.persistentDataPath + "/profiles/" + uid + "/";
		}

		public static string SettingsFile()
		{
			return Application.persistentDataPath + "/settings.txt";
		}

		public static bool FileIsExists(string path)
		{
			return File.Exists(path);
		}

		public static void FileRemove(string path)
		{
			if (File.Exists(path))
				File.Delete(path);
		}

		public static bool DirIsExists(string path)
		{
			return Directory.Exists(path);
		}

		public static void DirRemove(string path)
		{
			if (Directory.Exists(path))
				Directory.Delete(path, true);
		}

		public static void MkDir(string path)
		{
			Directory.CreateDirectory(path);
		}

		/// <summary>
		/// The stored path graphs of a scene (Resources/paths/&lt;scene&gt;), or null.
		/// </summary>
		public static byte[] GetResourcePathData(string sceneName)
		{
			TextAsset asset = Resources.Load("paths/" + sceneName) as TextAsset;
			return asset == null ? null : asset.bytes;
		}

		#endregion

		#region Scenes

		public static string GetSceneName()
		{
			return Application.loadedLevelName;
		}

		public static SceneType GetSceneType()
		{
			string name = GetSceneName();
			if (string.IsNullOrEmpty(name))
				return SceneType.None;
			if (name == Consts.S_PRE_LOAD)
				return SceneType.PreLoad;
			if (name == Consts.S_MAIN)
				return SceneType.Main;
			if (name == Consts.S_INTRO || name == Consts.S_OUTRO)
				return SceneType.Intro;
			return SceneType.World;
		}

		#endregion

		#region Links and signals

		/// <summary>
		/// Links two objects from both sides.
		/// </summary>
		public static void CreateLink(ILinkable a, ILinkable b)
		{
			if (a == null || b == null || a == b)
				return;
			a.CreateLink(b);
			b.CreateLink(a);
		}

		public static void DestroyLink(ILinkable a, ILinkable b)
		{
			if (a == null || b == null)
				return;
			a.DestroyLink(b);
			b.DestroyLink(a);
		}

		public static bool ConnectSignal(ISignalable source, int signal, CoreObject obj, SignalDelegate method)
		{
			return source != null && source.ConnectSignal(signal, obj, method);
		}

		public static void DisconnectSignal(ISignalable source, int signal, CoreObject obj)
		{
			if (source != null)
				source.DisconnectSignal(signal, obj);
		}

		/// <summary>
		/// The index-th signal argument as T, or null.
		/// </summary>
		public static T GetOptionalAs<T>(int index, Value[] optional) where T : class
		{
			if (optional == null || index < 0 || index >= optional.Length)
				return null;
			return optional[index].ToObject() as T;
		}

		#endregion

		#region Objects

		public static void Destroy(UObject obj)
		{
			if (obj != null)
				UObject.Destroy(obj);
		}

		public static void DestroyObjects<T>(List<T> objects) where T : Component
		{
			for (int i = 0; i < objects.Count; i++)
			{
				if (objects[i] != null)
					UObject.Destroy(objects[i].gameObject);
			}
			objects.Clear();
		}

		public static void DestroyAllChilds(this Component parent)
		{
			if (parent == null)
				return;
			// NGUI takes each child off before destroying it, as the engine destroys at the end of
			// the frame and the callers count and fill the rows again at once.
			NGUITools.DestroyChildren(parent.transform);
		}

		public static void DestroyAllChilds(this GameObject parent)
		{
			if (parent != null)
				DestroyAllChilds(parent.transform);
		}

		/// <summary>
		/// The object's path in the hierarchy, e.g. "UI/Panel/Label".
		/// </summary>
		public static string GetFullName(this Transform t)
		{
			if (t == null)
				return "null";
			string name = t.name;
			for (Transform p = t.parent; p != null; p = p.parent)
				name = p.name + "/" + name;
			return name;
		}

		/// <summary>
		/// Makes a copy of a prefab from Resources, named after the prefab unless a name is given.
		/// </summary>
		public static GameObject Instantiate(string path, string name = null)
		{
			GameObject prefab = Resources.Load(path) as GameObject;
			if (prefab == null)
			{
				Log.Error("Prefab \"" + path + "\" not found.");
				return null;
			}
			GameObject go = UObject.Instantiate(prefab) as GameObject;
			go.name = name ?? prefab.name;
			return go;
		}

		public static void SetAlpha(Material material, float alpha)
		{
			Color c = material.color;
			c.a = alpha;
			material.color = c;
		}

		/// <summary>
		/// Colliders whose bounds meet the box b placed at pos.
		/// </summary>
		public static Collider[] OverlapBounds(Vector3 pos, Bounds b)
		{
			Bounds box = new Bounds(pos + b.center, b.size);
			Collider[] near = Physics.OverlapSphere(box.center, b.extents.magnitude);
			List<Collider> ret = new List<Collider>(near.Length);
			for (int i = 0; i < near.Length; i++)
			{
				if (near[i].bounds.Intersects(box))
					ret.Add(near[i]);
			}
			return ret.ToArray();
		}

		/// <summary>
		/// Distance between two colliders' surfaces, measured from the side facing pos.
		/// </summary>
		public static float Distance(Vector3 pos, Collider a, Collider b)
		{
			Vector3 pb = b.ClosestPointOnBounds(pos);
			Vector3 pa = a.ClosestPointOnBounds(pb);
			return Vector3.Distance(pa, b.ClosestPointOnBounds(pa));
		}

		public static IEnumerator WaitForRealSeconds(float seconds)
		{
			float end = Time.realtimeSinceStartup + seconds;
			while (Time.realtimeSinceStartup < end)
				yield return null;
		}

		#endregion

		#region Maths

		public static bool EqualFloat(float a, float b)
		{
			return Mathf.Abs(a - b) < Consts.C_EPSILON;
		}

		/// <summary>
		/// Negative values become 0.
		/// </summary>
		public static float ClampNoneZero(float v)
		{
			return v < 0f ? 0f : v;
		}

		public static Vector3 ClampNoneZero(Vector3 v)
		{
			return new Vector3(ClampNoneZero(v.x), ClampNoneZero(v.y), ClampNoneZero(v.z));
		}

		/// <summary>
		/// Brings the angle into -180..180, then clamps it.
		/// </summary>
		public static float ClampAngle(float angle, float min, float max)
		{
			return Mathf.Clamp(Mathf.DeltaAngle(0f, angle), min, max);
		}

		public static bool ValueIn(float v, Vector2 range)
		{
			return v >= range.x && v <= range.y;
		}

		/// <summary>
		/// The change over deltaTime of a value that goes through max in time seconds.
		/// </summary>
		public static float DeltaValue(float max, float time, float deltaTime)
		{
			return time > 0f ? max * deltaTime / time : 0f;
		}

		public static float DeltaValue01(float time, float deltaTime)
		{
			return DeltaValue(1f, time, deltaTime);
		}

		public static float HoursToSeconds(float hours)
		{
			return hours * Consts.C_SECONDS_IN_HOUR;
		}

		public static float MStoKmH(float speed)
		{
			return speed * 3.6f;
		}

		/// <summary>
		/// The value of a range vector (value, near, far) at a distance: all of it up to near,
		/// nothing from far on.
		/// </summary>
		public static float CalcRangeHit(float distance, Vector3 v)
		{
			return v.x * (1f - Mathf.InverseLerp(v.y, v.z, distance));
		}

		/// <summary>
		/// As CalcRangeHit for a vector whose x is the time the whole effect takes: the share of
		/// it that time brings.
		/// </summary>
		public static float CalcRangeHitByTime(float time, float distance, Vector3 v)
		{
			return v.x > 0f ? time / v.x * (1f - Mathf.InverseLerp(v.y, v.z, distance)) : 0f;
		}

		public static float CalcRangeHitByTime(float distance, Vector3 v)
		{
			return CalcRangeHitByTime(1f, distance, v);
		}

		/// <summary>
		/// Radius of the circle through the three corners of an isosceles triangle with the
		/// given legs and base.
		/// </summary>
		public static float CircleRadiusIsoTriangle(float side, float baseLength)
		{
			float d = 4f * side * side - baseLength * baseLength;
			return d > 0f ? side * side / Mathf.Sqrt(d) : side;
		}

		/// <summary>
		/// Signed angle from a to b around the axis, in degrees.
		/// </summary>
		public static float AngleAroundAxis(Vector3 a, Vector3 b, Vector3 axis)
		{
			a = a - Vector3.Project(a, axis);
			b = b - Vector3.Project(b, axis);
			float angle = Vector3.Angle(a, b);
			return angle * (Vector3.Dot(axis, Vector3.Cross(a, b)) < 0f ? -1f : 1f);
		}

		/// <summary>
		/// Turn of the direction around the up axis, in degrees (0 along z).
		/// </summary>
		public static float HorizontalAngle(this Vector3 v)
		{
			return Mathf.Atan2(v.x, v.z) * Mathf.Rad2Deg;
		}

		public static Vector3 HorizontalNormalize(this Vector3 v)
		{
			return new Vector3(v.x, 0f, v.z).normalized;
		}

		public static Vector3 HorizontalPosition(this Vector3 v)
		{
			return new Vector3(v.x, 0f, v.z);
		}

		public static float XZSqrMagnitude(Vector3 a, Vector3 b)
		{
			float x = a.x - b.x, z = a.z - b.z;
			return x * x + z * z;
		}

		public static float SquaredDistance(Vector3 a, Vector3 b)
		{
			return (a - b).sqrMagnitude;
		}

		public static float MaxXZ(Bounds b)
		{
			return Mathf.Max(b.extents.x, b.extents.z);
		}

		public static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Quaternion rotation)
		{
			return rotation * (point - pivot) + pivot;
		}

		/// <summary>
		/// How far the point lies off the direction, as its horizontal angle over minAngle times
		/// scale: 1 or less is inside the sector.
		/// </summary>
		public static float PointInSectorValue(Vector3 origin, Vector3 point, Vector3 direction, float scale, float minAngle)
		{
			float angle = Vector3.Angle(HorizontalPosition(direction), HorizontalPosition(point - origin));
			return angle / minAngle * scale;
		}

		/// <summary>
		/// The point under a screen position on the plane, or zero when the view misses it.
		/// </summary>
		public static Vector3 ScreenPointToWorldPointOnPlane(Vector3 screenPoint, Plane plane, Camera camera)
		{
			Ray ray = camera.ScreenPointToRay(screenPoint);
			float d = Vector3.Dot(plane.normal, ray.direction);
			if (Mathf.Abs(d) < Mathf.Epsilon)
				return Vector3.zero;
			float t = -(Vector3.Dot(plane.normal, ray.origin) + plane.distance) / d;
			return ray.origin + ray.direction * t;
		}

		#endregion

		#region Random

		/// <summary>
		/// A value between min and max, moved by up to deviation either way.
		/// </summary>
		public static float RandomRangeDeviation(float min, float max, float deviation = 0f)
		{
			return Random.Range(min, max) + Random.Range(-deviation, deviation);
		}

		public static float RandomSignRange(float min, float max)
		{
			return Random.Range(min, max) * (Random.value < 0.5f ? -1f : 1f);
		}

		/// <summary>
		/// A random number written with digits.x to digits.y digits, as a string; it starts with
		/// 0 only when zeroFirst allows.
		/// </summary>
		public static Value RandomInt(Vector2i digits, bool zeroFirst)
		{
			int count = Random.Range(digits.x, digits.y + 1);
			char[] s = new char[count];
			for (int i = 0; i < count; i++)
				s[i] = (char)('0' + Random.Range(i == 0 && !zeroFirst ? 1 : 0, 10));
			return new Value(new string(s));
		}

		#endregion

		#region Colors

		/// <summary>
		/// The colour of a temperature from Consts.TEMPERATURE_COLORS, spread over
		/// Consts.C_TEMPERATURE_RANGE (cold blue, 0 white, hot orange).
		/// </summary>
		public static Color TemperatureColor(float temperature)
		{
			Color32[] colors = Consts.TEMPERATURE_COLORS;
			float t = Mathf.InverseLerp(Consts.C_TEMPERATURE_RANGE.x, Consts.C_TEMPERATURE_RANGE.y, temperature);
			return colors[Mathf.RoundToInt(t * (colors.Length - 1))];
		}

		#endregion
	}
}
