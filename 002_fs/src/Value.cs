/*
 * Value is a tagged box. Its constructor stores any object and records a type code by matching the
 * object's exact runtime type, while ValueList and ValueDictionary nest Values into arrays and
 * string-keyed maps. Reading back uses casts or as-conversions, paired with implicit operators in
 * both directions, so a Value can be assigned to and from common primitive and Unity types
 * directly. Typed lookups in lists and dictionaries go through Convert.ChangeType, which converts
 * between numeric types instead of needing an exact match.
 */
using System;
using System.Collections.Generic;

using UObject = UnityEngine.Object;

using UnityEngine;

namespace fs
{
	/// <summary>
	/// As a struct, default(Value) has a null payload and TYPE_INVALID, which is exactly what
	/// invalid returns.
	/// </summary>
	public struct Value
	{
		public const int TYPE_INVALID = 0;
		public const int TYPE_OBJECT = 1;
		public const int TYPE_BOOL = 2;
		public const int TYPE_INTEGER = 3;
		public const int TYPE_STRING = 4;
		public const int TYPE_FLOAT = 5;
		public const int TYPE_DICTIONARY = 6;
		public const int TYPE_ARRAY = 7;
		public const int TYPE_VECTOR2 = 8;
		public const int TYPE_VECTOR3 = 9;
		public const int TYPE_VECTOR4 = 10;
		public const int TYPE_COLOR = 11;
		public const int TYPE_CURVE = 12;
		public const int TYPE_RECT = 13;
		public const int TYPE_VECTOR2I = 14;
		public const int TYPE_UNITY_OBJECT = 15;
		public const int TYPE_BOUNDS = 16;

		/// <summary>
		/// Names for the tags that item data uses: a number is exact, a pair is a range.
		/// </summary>
		public static class Type
		{
			public const int Int = TYPE_INTEGER;
			public const int Float = TYPE_FLOAT;
			public const int IntRange = TYPE_VECTOR2I;
			public const int FloatRange = TYPE_VECTOR2;
		}
		
		/// <summary>
		/// Both fields are set only by the constructor. The payload is held as object, so value
		/// types such as Vector3 are boxed.
		/// </summary>
		int m_pType;
		object m_pData;
		
		public Value(object obj)
		{
			m_pData = obj;
			
			if (obj == null)
			{
				m_pType = TYPE_INVALID;
				return;
			}
			
			// Matching is on the exact type. A subclass of ValueDictionary or ValueList, or a
			// concrete UnityEngine.Object such as a GameObject, gets TYPE_OBJECT, and so do long
			// or double payloads.
			System.Type t = obj.GetType();
			
			if (t == typeof(int))
				m_pType = TYPE_INTEGER;
			else if (t == typeof(float))
				m_pType = TYPE_FLOAT;
			else if (t == typeof(bool))
				m_pType = TYPE_BOOL;
			else if (t == typeof(Rect))
				m_pType = TYPE_RECT;
			else if (t == typeof(AnimationCurve))
				m_pType = TYPE_CURVE;
			else if (t == typeof(Color))
				m_pType = TYPE_COLOR;
			else if (t == typeof(Vector3))
				m_pType = TYPE_VECTOR3;
			else if (t == typeof(Vector4))
				m_pType = TYPE_VECTOR4;
			else if (t == typeof(Vector2))
				m_pType = TYPE_VECTOR2;
			else if (t == typeof(Vector2i))
				m_pType = TYPE_VECTOR2I;
			else if (t == typeof(ValueList))
				m_pType = TYPE_ARRAY;
			else if (t == typeof(ValueDictionary))
				m_pType = TYPE_DICTIONARY;
			else if (t == typeof(string))
				m_pType = TYPE_STRING;
			else if (t == typeof(UObject))
				m_pType = TYPE_UNITY_OBJECT;
			else if (t == typeof(Bounds))
				m_pType = TYPE_BOUNDS;
			else
				m_pType = TYPE_OBJECT;
		}
		
		/// <summary>
		/// Unboxing casts need the payload to be exactly that type, so a boxed int read through
		/// ToFloat throws InvalidCastException. The as-based accessors return null on a mismatch
		/// instead.
		/// </summary>
		public bool ToBool()
		{
			return (bool)m_pData;
		}
		
		public int ToInt()
		{
			return (int)m_pData;
		}
		
		/// <summary>
		/// Unlike object.ToString, this returns null for any payload that is not a string, numbers
		/// included.
		/// </summary>
		public override string ToString()
		{
			return m_pData as string;
		}
		
		public float ToFloat()
		{
			return (float)m_pData;
		}
		
		public ValueDictionary ToDictionary()
		{
			return m_pData as ValueDictionary;
		}
		
		public ValueList ToList()
		{
			return m_pData as ValueList;
		}
		
		/// <summary>
		/// Each element goes through Convert.ChangeType, so a list of int Values can be read as
		/// List&lt;float&gt;. A Value with no list payload throws NullReferenceException when the
		/// static overload enumerates it.
		/// </summary>
		public List<T> ToList<T>()
		{
			return ToList<T>(ToList());

		}

		public T[] ToArray<T>()
		{
			return ToList<T>().ToArray();
		}

		public Vector2 ToVector2()
		{
			return (Vector2)m_pData;
		}

		public Vector2i ToVector2i()
		{
			return (Vector2i)m_pData;
		}

		public Vector3 ToVector3()
		{
			return (Vector3)m_pData;
		}
		
		public Vector4 ToVector4()
		{
			return (Vector4)m_pData;
		}
		
		public Color ToColor()
		{
			return (Color)m_pData;
		}

		public AnimationCurve ToCurve()
		{
			return m_pData as AnimationCurve;
		}

		public Rect ToRect()
		{
			return (Rect)m_pData;
		}
		
		public Bounds ToBounds()
		{
			return (Bounds)m_pData;
		}
		
		public object ToObject()
		{
			return m_pData;
		}
		
		public UObject ToUnityObject()
		{
			return m_pData as UObject;
		}

		public bool Contains(string name) {
			// Returns false instead of throwing when the payload is not a dictionary.
			return ToDictionary() != null && Contains(ToDictionary(), name);
		}

		public T GetValue<T>(string name, T d)
		{
			ValueDictionary dict = ToDictionary();
			// Without a dictionary this returns the fallback d.
			if (dict == null) return d;
			return dict.GetValue<T>(name, d);
		}
		
		/// <summary>
		/// value is left untouched when there is no dictionary or no such key. For example, a
		/// stored int 3 read with T as float sets value to 3f.
		/// </summary>
		public bool TryGetValue<T>(string name, ref T value) {
			ValueDictionary dict = ToDictionary();
			if (dict == null) return false;
			Value v;
			if (dict.TryGetValue(name, out v)) {
				value = (T) Convert.ChangeType(v.ToObject(), typeof(T));
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Unlike GetValue, this throws when the payload is not a dictionary, and on get also when
		/// the key is missing. Because the dictionary is a reference, setting through a copied
		/// Value changes the one dictionary all copies share.
		/// </summary>
		public Value this[string key] {
			get {
				return ToDictionary()[key];
			}
			set {
				ToDictionary()[key] = value;
			}
		}
		
		/// <summary>
		/// These outgoing conversions are implicit but can throw exactly as the To methods they
		/// call.
		/// </summary>
		public static implicit operator bool(Value v)
		{
			return v.ToBool();
		}
		
		public static implicit operator int(Value v)
		{
			return v.ToInt();
		}
		
		public static implicit operator string(Value v)
		{
			return v.ToString();
		}
		
		public static implicit operator float(Value v)
		{
			return v.ToFloat();
		}
		
		public static implicit operator ValueDictionary(Value v)
		{
			return v.ToDictionary();
		}
		
		public static implicit operator ValueList(Value v)
		{
			return v.ToList();
		}
		
		public static implicit operator Vector2(Value v)
		{
			return v.ToVector2();
		}
		
		public static implicit operator Vector2i(Value v)
		{
			return v.ToVector2i();
		}
		
		public static implicit operator Vector3(Value v)
		{
			return v.ToVector3();
		}
		
		public static implicit operator Vector4(Value v)
		{
			return v.ToVector4();
		}
		
		public static implicit operator Color(Value v)
		{
			return v.ToColor();
		}

		public static implicit operator AnimationCurve(Value v)
		{
			return v.ToCurve();
		}
		
		public static implicit operator Rect(Value v)
		{
			return v.ToRect();
		}
		
		public static implicit operator Bounds(Value v)
		{
			return v.ToBounds();
		}
		
		public static implicit operator UObject(Value v)
		{
			return v.ToUnityObject();
		}
		
		/// <summary>
		/// Every incoming conversion goes through the constructor, so the type code always comes
		/// from the runtime type of the argument.
		/// </summary>
		public static implicit operator Value(bool v)
		{
			return new Value(v);
		}
		
		public static implicit operator Value(int v)
		{
			return new Value(v);
		}
		
		public static implicit operator Value(string v)
		{
			return new Value(v);
		}
		
		public static implicit operator Value(float v)
		{
			return new Value(v);
		}
		
		public static implicit operator Value(ValueDictionary v)
		{
			return new Value(v);
		}
		
		public static implicit operator Value(ValueList v)
		{
			return new Value(v);
		}
		
		public static implicit operator Value(Vector2 v)
		{
			return new Value(v);
		}
		
		public static implicit operator Value(Vector2i v)
		{
			return new Value(v);
		}

		public static implicit operator Value(Vector3 v)
		{
			return new Value(v);
		}
		
		public static implicit operator Value(Vector4 v)
		{
			return new Value(v);
		}
		
		public static implicit operator Value(Color v)
		{
			return new Value(v);
		}

		public static implicit operator Value(AnimationCurve v)
		{
			return new Value(v);
		}
		
		public static implicit operator Value(Rect v)
		{
			return new Value(v);
		}
		
		public static implicit operator Value(Bounds v)
		{
			return new Value(v);
		}
		
		public static implicit operator Value(UObject v)
		{
			return new Value(v);
		}

		/// <summary>
		/// Converting an element to a different type needs the payload to implement IConvertible,
		/// as numbers, strings and bool do.
		/// </summary>
		public static List<T> ToList<T>(IEnumerable<Value> d) {
			List<T> ret = new List<T>();
			foreach (var v in d)
				ret.Add((T) Convert.ChangeType(v.ToObject(), typeof(T)));
			return ret;
		}

		public static HashSet<T> ToHashSet<T>(IEnumerable<Value> d) {
			HashSet<T> ret = new HashSet<T>();
			foreach (var v in d)
				ret.Add((T) Convert.ChangeType(v.ToObject(), typeof(T)));
			return ret;
		}

		/// <summary>
		/// Each element is passed through ChangeType to T and wrapped, so the type code follows the
		/// element's runtime type; for example, a List&lt;int&gt; yields TYPE_INTEGER entries.
		/// </summary>
		public static ValueList ToValueList<T>(IEnumerable<T> d) {
			ValueList ret = new ValueList();
			foreach (var v in d)
				ret.Add(new Value(Convert.ChangeType(v, typeof(T))));
			return ret;
		}
		
		public static bool Contains(ValueDictionary dict, string name) { 
			if (dict.ContainsKey(name))
				return true;
			return false;
		}
		
		/// <summary>
		/// d is both the fallback and the result. If the key exists but its payload cannot be
		/// converted, the exception propagates instead of d being returned.
		/// </summary>
		public static T GetValue<T>(ValueDictionary dict, string name, T d) {
			Value v;
			if (dict.TryGetValue(name, out v))
				d = (T) Convert.ChangeType(v.ToObject(), typeof(T));
			return d;
		}
		
		public static bool TryGetValue<T>(ValueDictionary dict, string name, ref T value) {
			Value v;
			if (dict.TryGetValue(name, out v)) {
				value = (T) Convert.ChangeType(v.ToObject(), typeof(T));
				return true;
			}
			return false;
		}
		
		public bool isValid {
			get {
				// Every code above TYPE_INVALID counts as valid, including TYPE_OBJECT for
				// payloads of unrecognised types.
				return m_pType > TYPE_INVALID;
			}
		}
		
		public int type {
			get {
				return m_pType;
			}
		}
		
		public static Value invalid {
			get {
				return new Value();
			}
		}
	}
	
	/// <summary>
	/// List of Values; ToValue wraps it as a TYPE_ARRAY Value, and ToList&lt;T&gt; converts each
	/// element.
	/// </summary>
	public class ValueList : List<Value>
	{
		public ValueList()
		{
			
		}

		public Value ToValue()
		{
			return new Value(this);
		}
             
		public List<T> ToList<T>()
		{
			return Value.ToList<T>(this);
		}
	}
	
	/// <summary>
	/// String-keyed map of Values. ToDictionary&lt;T&gt; converts every entry and stops with an
	/// exception at the first one that cannot be converted.
	/// </summary>
	public class ValueDictionary : Dictionary<string,Value>
	{
		public ValueDictionary()
		{
			
		}
		
		public T GetValue<T>(string name, T d) {
			return Value.GetValue<T>(this, name, d);
		}
		
		public Value ToValue()
		{
			return new Value(this);
		}

		public Dictionary<string, T> ToDictionary<T>() {
			Dictionary<string, T> ret = new Dictionary<string, T>();
			foreach (string s in Keys)
				ret[s] = (T) Convert.ChangeType(this[s].ToObject(), typeof(T));
			return ret;
		}
	}
}
