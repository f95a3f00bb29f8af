/*
 * Converts Value trees to and from indented JSON text and stores them as plain or password-sealed
 * files. Load, LoadResource and LoadSecure all end in Parse, which turns a Newtonsoft token tree
 * into Values through FromToken. FromToken asks TryTyped and Numbers to recognise single-key
 * objects that name an engine type. Save and SaveSecure start from ToText, whose WriteObject walks
 * Value.ToObject results and writes those same typed objects, so each supported type can be read
 * back. A secure file holds the magic bytes, salt, IV, ciphertext and finally an HMAC over
 * everything before it. Failures return Value.invalid or false, and parse and write errors are
 * logged.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using UnityEngine;

namespace fs
{
	/// <summary>
	/// Reads and writes Value trees as JSON text. Objects become ValueDictionary, arrays
	/// ValueList, numbers with a point or exponent float, other numbers int. The engine's types
	/// are written as an object with one key naming the type and an array of numbers:
	///   {"Vector2": [x, y]}, {"Vector2i": [x, y]}, {"Vector3": [x, y, z]}, {"Vector4": [x, y, z, w]},
	///   {"Color": [r, g, b, a]}, {"Rect": [x, y, width, height]},
	///   {"Bounds": [center x, y, z, size x, y, z]},
	///   {"AnimationCurve": [[time, value, inTangent, outTangent], ...]}.
	/// Secure files hold the same text encrypted with a key made from the caller's password
	/// (PBKDF2, AES-CBC) and sealed with an HMAC, so a wrong password or a damaged file reads as
	/// invalid.
	/// </summary>
	public static class JSON
	{
		#region Files

		/// <summary>
		/// Invalid when the file is missing or is not JSON.
		/// </summary>
		public static Value Load(string path)
		{
			// A missing file returns invalid without a log entry; a file that fails to parse is
			// logged by Parse under its path.
			if (!File.Exists(path))
				return Value.invalid;
			return Parse(File.ReadAllText(path, Encoding.UTF8), path);
		}

		/// <summary>
		/// Reads a text asset from Resources; invalid when it is missing.
		/// </summary>
		public static Value LoadResource(string name)
		{
			// The as cast yields null for a missing asset and for an asset that is not text, so
			// both cases log the same error.
			TextAsset asset = Resources.Load(name) as TextAsset;
			if (asset == null)
			{
				Log.Error("JSON resource \"" + name + "\" not found.");
				return Value.invalid;
			}
			return Parse(asset.text, name);
		}

		public static bool Save(string path, Value value)
		{
			return Write(path, Encoding.UTF8.GetBytes(ToText(value)));
		}

		public static bool SaveSecure(string path, Value value, string password)
		{
			// A fresh salt on every save gives different keys each time, even for the same
			// password.
			byte[] salt = RandomNumberGenerator.GetBytes(SALT_SIZE);
			byte[] encKey, macKey;
			DeriveKeys(password, salt, out encKey, out macKey);

			using (Aes aes = Aes.Create())
			{
				aes.Key = encKey;
				// Each save uses a new random 16-byte IV, which LoadSecure reads back using
				// IV_SIZE.
				aes.GenerateIV();
				byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(ToText(value)), aes.IV);

				using (MemoryStream ms = new MemoryStream())
				{
					ms.Write(MAGIC, 0, MAGIC.Length);
					ms.Write(salt, 0, salt.Length);
					ms.Write(aes.IV, 0, aes.IV.Length);
					ms.Write(cipher, 0, cipher.Length);
					// The body is copied before the MAC is appended, so the HMAC covers magic,
					// salt, IV and ciphertext. Layout: 4 + 16 + 16 + cipher + 32 bytes.
					byte[] body = ms.ToArray();
					byte[] mac = HMACSHA256.HashData(macKey, body);
					ms.Write(mac, 0, mac.Length);
					return Write(path, ms.ToArray());
				}
			}
		}

		/// <summary>
		/// Invalid when the file is missing, damaged or sealed with another password.
		/// </summary>
		public static Value LoadSecure(string path, string password)
		{
			if (!File.Exists(path))
				return Value.invalid;

			byte[] data = File.ReadAllBytes(path);
			// head is 4 + 16 + 16 = 36 bytes, so anything shorter than 68 bytes or without the
			// magic is rejected before any key work.
			int head = MAGIC.Length + SALT_SIZE + IV_SIZE;
			if (data.Length < head + MAC_SIZE || !data.AsSpan(0, MAGIC.Length).SequenceEqual(MAGIC))
				return Value.invalid;

			byte[] salt = data.AsSpan(MAGIC.Length, SALT_SIZE).ToArray();
			byte[] encKey, macKey;
			DeriveKeys(password, salt, out encKey, out macKey);

			// The MAC is the last 32 bytes and is checked before decrypting, so a wrong password
			// or altered byte fails here. FixedTimeEquals takes the same time wherever the bytes
			// differ.
			int bodyLength = data.Length - MAC_SIZE;
			byte[] mac = HMACSHA256.HashData(macKey, data.AsSpan(0, bodyLength));
			if (!CryptographicOperations.FixedTimeEquals(mac, data.AsSpan(bodyLength, MAC_SIZE)))
				return Value.invalid;

			try
			{
				using (Aes aes = Aes.Create())
				{
					aes.Key = encKey;
					// The ciphertext runs from head to the MAC, and the IV sits just after the
					// salt. Padding errors throw CryptographicException, which the catch turns
					// into invalid.
					byte[] text = aes.DecryptCbc(data.AsSpan(head, bodyLength - head), data.AsSpan(MAGIC.Length + SALT_SIZE, IV_SIZE));
					return Parse(Encoding.UTF8.GetString(text), path);
				}
			}
			catch (CryptographicException)
			{
				return Value.invalid;
			}
		}

		private static void DeriveKeys(string password, byte[] salt, out byte[] encKey, out byte[] macKey)
		{
			// 64 bytes of PBKDF2-SHA256 are split into a 32-byte AES key and a 32-byte HMAC key. A
			// null password counts as empty. Changing the iterations, sizes or split makes
			// existing secure files unreadable.
			byte[] keys = Rfc2898DeriveBytes.Pbkdf2(password ?? string.Empty, salt, KEY_ITERATIONS, HashAlgorithmName.SHA256, 64);
			encKey = keys.AsSpan(0, 32).ToArray();
			macKey = keys.AsSpan(32, 32).ToArray();
		}

		private static bool Write(string path, byte[] data)
		{
			try
			{
				// A bare file name has no directory part, so nothing is created. Any exception is
				// logged and reported as false.
				string dir = Path.GetDirectoryName(path);
				if (!string.IsNullOrEmpty(dir))
					Directory.CreateDirectory(dir);
				File.WriteAllBytes(path, data);
				return true;
			}
			catch (Exception e)
			{
				Log.Error("Can't write \"" + path + "\": " + e.Message);
				return false;
			}
		}

		#endregion

		#region Text

		public static Value Parse(string text, string source = "")
		{
			try
			{
				return FromToken(JToken.Parse(text));
			}
			catch (JsonException e)
			{
				Log.Error("JSON \"" + source + "\" can't be parsed: " + e.Message);
				return Value.invalid;
			}
		}

		public static string ToText(Value value)
		{
			// Invariant culture keeps decimal points in numbers whatever the system locale.
			using (StringWriter sw = new StringWriter(CultureInfo.InvariantCulture))
			using (JsonTextWriter w = new JsonTextWriter(sw))
			{
				w.Formatting = Formatting.Indented;
				WriteObject(w, value.ToObject());
				w.Flush();
				return sw.ToString();
			}
		}

		private static Value FromToken(JToken t)
		{
			switch (t.Type)
			{
				case JTokenType.Object:
					{
						JObject o = (JObject)t;
						Value typed;
						// Only one-property objects are tried as typed values. An unknown name or
						// a bad array falls through to a plain dictionary, so {"Vector2": [1]}
						// becomes a dictionary holding a list.
						if (o.Count == 1 && TryTyped(o.Properties().First(), out typed))
							return typed;

						ValueDictionary dict = new ValueDictionary();
						foreach (JProperty p in o.Properties())
							dict[p.Name] = FromToken(p.Value);
						return new Value(dict);
					}
				case JTokenType.Array:
					{
						ValueList list = new ValueList();
						foreach (JToken e in (JArray)t)
							list.Add(FromToken(e));
						return new Value(list);
					}
				case JTokenType.Integer:
					{
						// Integers outside the int range become floats, losing precision:
						// 3000000000 reads as roughly 3E+09.
						long l = t.Value<long>();
						if (l >= int.MinValue && l <= int.MaxValue)
							return new Value((int)l);
						return new Value((float)l);
					}
				case JTokenType.Float:
					return new Value(t.Value<float>());
				case JTokenType.Boolean:
					return new Value(t.Value<bool>());
				case JTokenType.String:
					return new Value(t.Value<string>());
				// JSON null and other token kinds become invalid; inside arrays they stay as
				// invalid entries.
				default:
					return Value.invalid;
			}
		}

		private static bool TryTyped(JProperty p, out Value value)
		{
			value = Value.invalid;
			JArray a = p.Value as JArray;
			if (a == null)
				return false;

			// Every key must be an array of exactly four numbers. One bad key rejects the whole
			// curve, and an empty array gives a curve with no keys.
			if (p.Name == "AnimationCurve")
			{
				Keyframe[] keys = new Keyframe[a.Count];
				for (int i = 0; i < a.Count; i++)
				{
					float[] k = Numbers(a[i] as JArray, 4);
					if (k == null)
						return false;
					keys[i] = new Keyframe(k[0], k[1], k[2], k[3]);
				}
				value = new Value(new AnimationCurve(keys));
				return true;
			}

			float[] n;
			switch (p.Name)
			{
				case "Vector2":
					if ((n = Numbers(a, 2)) == null) return false;
					value = new Value(new Vector2(n[0], n[1]));
					return true;
				case "Vector2i":
					if ((n = Numbers(a, 2)) == null) return false;
					// The int cast truncates toward zero: [1.7, -2.7] becomes (1, -2).
					value = new Value(new Vector2i((int)n[0], (int)n[1]));
					return true;
				case "Vector3":
					if ((n = Numbers(a, 3)) == null) return false;
					value = new Value(new Vector3(n[0], n[1], n[2]));
					return true;
				case "Vector4":
					if ((n = Numbers(a, 4)) == null) return false;
					value = new Value(new Vector4(n[0], n[1], n[2], n[3]));
					return true;
				case "Color":
					if ((n = Numbers(a, 4)) == null) return false;
					value = new Value(new Color(n[0], n[1], n[2], n[3]));
					return true;
				case "Rect":
					if ((n = Numbers(a, 4)) == null) return false;
					value = new Value(new Rect(n[0], n[1], n[2], n[3]));
					return true;
				case "Bounds":
					if ((n = Numbers(a, 6)) == null) return false;
					// Center then size, matching the order WriteObject writes them.
					value = new Value(new Bounds(new Vector3(n[0], n[1], n[2]), new Vector3(n[3], n[4], n[5])));
					return true;
			}
			return false;
		}

		private static float[] Numbers(JArray a, int count)
		{
			// The count must match exactly, and only Integer or Float tokens are accepted; a
			// string such as "1" rejects the array.
			if (a == null || a.Count != count)
				return null;
			float[] n = new float[count];
			for (int i = 0; i < count; i++)
			{
				if (a[i].Type != JTokenType.Integer && a[i].Type != JTokenType.Float)
					return null;
				n[i] = a[i].Value<float>();
			}
			return n;
		}

		private static void WriteObject(JsonWriter w, object o)
		{
			if (o == null)
			{
				w.WriteNull();
			}
			else if (o is Value)
			{
				WriteObject(w, ((Value)o).ToObject());
			}
			else if (o is ValueDictionary)
			{
				w.WriteStartObject();
				foreach (var kv in (ValueDictionary)o)
				{
					w.WritePropertyName(kv.Key);
					WriteObject(w, kv.Value.ToObject());
				}
				w.WriteEndObject();
			}
			else if (o is ValueList)
			{
				w.WriteStartArray();
				foreach (Value v in (ValueList)o)
					WriteObject(w, v.ToObject());
				w.WriteEndArray();
			}
			else if (o is string || o is bool || o is int || o is float)
			{
				// Only these four primitives are written as they are; other convertible numbers
				// are handled further down.
				w.WriteValue(o);
			}
			else if (o is Vector2)
			{
				Vector2 v = (Vector2)o;
				WriteTyped(w, "Vector2", v.x, v.y);
			}
			else if (o is Vector2i)
			{
				// Written as integers rather than through WriteTyped's floats, so they read back
				// as Integer tokens, which Numbers also accepts.
				Vector2i v = (Vector2i)o;
				w.WriteStartObject();
				w.WritePropertyName("Vector2i");
				w.WriteStartArray();
				w.WriteValue(v.x);
				w.WriteValue(v.y);
				w.WriteEndArray();
				w.WriteEndObject();
			}
			else if (o is Vector3)
			{
				Vector3 v = (Vector3)o;
				WriteTyped(w, "Vector3", v.x, v.y, v.z);
			}
			else if (o is Vector4)
			{
				Vector4 v = (Vector4)o;
				WriteTyped(w, "Vector4", v.x, v.y, v.z, v.w);
			}
			else if (o is Color)
			{
				Color c = (Color)o;
				WriteTyped(w, "Color", c.r, c.g, c.b, c.a);
			}
			else if (o is Rect)
			{
				Rect r = (Rect)o;
				WriteTyped(w, "Rect", r.x, r.y, r.width, r.height);
			}
			else if (o is Bounds)
			{
				Bounds b = (Bounds)o;
				WriteTyped(w, "Bounds", b.center.x, b.center.y, b.center.z, b.size.x, b.size.y, b.size.z);
			}
			else if (o is AnimationCurve)
			{
				w.WriteStartObject();
				w.WritePropertyName("AnimationCurve");
				w.WriteStartArray();
				// Only time, value and both tangents are written, so a reloaded curve has
				// keyframes built from those four alone.
				foreach (Keyframe k in ((AnimationCurve)o).keys)
				{
					w.WriteStartArray();
					w.WriteValue(k.time);
					w.WriteValue(k.value);
					w.WriteValue(k.inTangent);
					w.WriteValue(k.outTangent);
					w.WriteEndArray();
				}
				w.WriteEndArray();
				w.WriteEndObject();
			}
			else if (o is IConvertible)
			{
				// Other numbers (long, double...) are kept as a float.
				w.WriteValue(Convert.ToSingle(o, CultureInfo.InvariantCulture));
			}
			else
			{
				// Engine objects and other references have no text form.
				w.WriteNull();
			}
		}

		private static void WriteTyped(JsonWriter w, string name, params float[] n)
		{
			w.WriteStartObject();
			w.WritePropertyName(name);
			w.WriteStartArray();
			for (int i = 0; i < n.Length; i++)
				w.WriteValue(n[i]);
			w.WriteEndArray();
			w.WriteEndObject();
		}

		#endregion

		/// <summary>
		/// LoadSecure rejects files that do not begin with these bytes.
		/// </summary>
		private static readonly byte[] MAGIC = Encoding.ASCII.GetBytes("FSS1");
		private const int SALT_SIZE = 16;
		private const int IV_SIZE = 16;
		private const int MAC_SIZE = 32;
		private const int KEY_ITERATIONS = 10000;
	}
}
