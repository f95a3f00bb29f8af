using System;
using System.Collections.Generic;

using UObject = UnityEngine.Object;

namespace fs
{
	public static class Extensions
	{
		public static bool IsEmpty(this string s)
		{
			return string.IsNullOrEmpty(s);
		}

		/// <summary>
		/// A null collection counts as empty.
		/// </summary>
		public static bool IsEmpty<T>(this ICollection<T> c)
		{
			return c == null || c.Count == 0;
		}

		/// <summary>
		/// Plain reference test; a destroyed engine object is not null here (see IsReallyNull).
		/// </summary>
		public static bool IsNull(this object o)
		{
			return ReferenceEquals(o, null);
		}

		/// <summary>
		/// Null also when the engine object has been destroyed.
		/// </summary>
		public static bool IsReallyNull(this UObject o)
		{
			return o == null;
		}

		/// <summary>
		/// Adds the item when the list does not hold it yet; true when added.
		/// </summary>
		public static bool AddUnique<T>(this List<T> list, T item)
		{
			if (list.Contains(item))
				return false;
			list.Add(item);
			return true;
		}

		public static bool Contains<T>(this T[] array, T item)
		{
			return Array.IndexOf(array, item) >= 0;
		}

		/// <summary>
		/// The value under the key, or the type's default when there is none.
		/// </summary>
		public static V TryGetValue<K, V>(this Dictionary<K, V> dict, K key)
		{
			V v;
			dict.TryGetValue(key, out v);
			return v;
		}
	}
}
