// Stand-in for UnityEngine.JsonUtility (Unity engine): Unity's serialization rules (fields only) over System.Text.Json.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
	// What Unity serializes: public fields and [SerializeField] non-public ones (base class fields first), not readonly, const or
	// [NonSerialized], of type bool, integer, float, double, string, enum, a [Serializable] class or struct (or a Unity struct such as
	// Vector3), or an array / List<T> of one of those. Properties, dictionaries, interfaces and abstract types are skipped.
	// Null strings are written "", null lists []; null class fields as a default object (ten levels deep at most).
	public static class JsonUtility
	{
		private const int MaxDepth = 10;
		private static readonly ConcurrentDictionary<Type, FieldInfo[]> s_fields = new ConcurrentDictionary<Type, FieldInfo[]>();
		private static readonly JsonWriterOptions s_compact = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		private static readonly JsonWriterOptions s_pretty = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, Indented = true };
		private static readonly JsonDocumentOptions s_read = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

		public static string ToJson(object obj)
		{
			return ToJson(obj, false);
		}

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null)
			{
				return "";
			}
			Type type = obj.GetType();
			if (type.IsPrimitive || type.IsEnum || obj is string || IsSequence(type, out _))
			{
				return "{}";
			}
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, prettyPrint ? s_pretty : s_compact))
				{
					WriteObject(writer, obj, type, 0);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		public static T FromJson<T>(string json)
		{
			return (T)FromJson(json, typeof(T));
		}

		public static object FromJson(string json, Type type)
		{
			if (type == null)
			{
				throw new ArgumentNullException(nameof(type));
			}
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			}
			object result = NewInstance(type);
			FromJsonOverwrite(json, result);
			return result;
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (objectToOverwrite == null)
			{
				throw new ArgumentNullException(nameof(objectToOverwrite));
			}
			if (string.IsNullOrEmpty(json))
			{
				return;
			}
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json, s_read))
				{
					if (doc.RootElement.ValueKind != JsonValueKind.Object)
					{
						throw new ArgumentException("JSON must represent an object type.");
					}
					ReadObject(doc.RootElement, objectToOverwrite);
				}
			}
			catch (JsonException e)
			{
				throw new ArgumentException("JSON parse error: " + e.Message, e);
			}
		}

		// ---- writing

		private static void WriteObject(Utf8JsonWriter w, object obj, Type type, int depth)
		{
			w.WriteStartObject();
			foreach (FieldInfo f in Fields(type))
			{
				if (depth >= MaxDepth && IsComposite(f.FieldType))
				{
					continue;
				}
				w.WritePropertyName(f.Name);
				WriteValue(w, f.GetValue(obj), f.FieldType, depth);
			}
			w.WriteEndObject();
		}

		private static void WriteValue(Utf8JsonWriter w, object value, Type type, int depth)
		{
			if (type == typeof(string))
			{
				w.WriteStringValue((string)value ?? "");
			}
			else if (type == typeof(bool))
			{
				w.WriteBooleanValue((bool)value);
			}
			else if (type == typeof(float))
			{
				w.WriteNumberValue((float)value);
			}
			else if (type == typeof(double))
			{
				w.WriteNumberValue((double)value);
			}
			else if (type == typeof(ulong))
			{
				w.WriteNumberValue((ulong)value);
			}
			else if (type.IsEnum || type.IsPrimitive)
			{
				w.WriteNumberValue(Convert.ToInt64(value));
			}
			else if (IsSequence(type, out Type element))
			{
				w.WriteStartArray();
				if (value != null)
				{
					foreach (object item in (IEnumerable)value)
					{
						WriteValue(w, item, element, depth);
					}
				}
				w.WriteEndArray();
			}
			else
			{
				WriteObject(w, value ?? NewInstance(type), type, depth + 1);
			}
		}

		// ---- reading

		private static void ReadObject(JsonElement json, object target)
		{
			foreach (FieldInfo f in Fields(target.GetType()))
			{
				if (json.TryGetProperty(f.Name, out JsonElement value))
				{
					f.SetValue(target, ReadValue(value, f.FieldType, f.GetValue(target)));
				}
			}
		}

		private static object ReadValue(JsonElement json, Type type, object existing)
		{
			switch (json.ValueKind)
			{
				case JsonValueKind.String:
					if (type == typeof(string))
					{
						return json.GetString();
					}
					// A string is also read into an enum field by its name here; Unity's
					// JsonUtility writes and reads enums only as numbers.
					if (type.IsEnum && Enum.TryParse(type, json.GetString(), out object named))
					{
						return named;
					}
					return existing;
				case JsonValueKind.Number:
					if (type == typeof(string))
					{
						return json.GetRawText();
					}
					if (type == typeof(bool))
					{
						return json.GetDouble() != 0;
					}
					if (type == typeof(float) || type == typeof(double))
					{
						return Convert.ChangeType(json.GetDouble(), type);
					}
					if (type.IsEnum || type.IsPrimitive)
					{
						object n = json.TryGetInt64(out long l) ? (object)l : Math.Round(json.GetDouble());
						return type.IsEnum ? Enum.ToObject(type, Convert.ToInt64(n)) : Convert.ChangeType(n, type);
					}
					return existing;
				case JsonValueKind.True:
				case JsonValueKind.False:
					return type == typeof(bool) ? json.GetBoolean() : existing;
				case JsonValueKind.Array:
					if (!IsSequence(type, out Type element))
					{
						return existing;
					}
					IList items = type.IsArray ? new ArrayList() : (IList)Activator.CreateInstance(type);
					foreach (JsonElement item in json.EnumerateArray())
					{
						items.Add(ReadValue(item, element, IsComposite(element) ? null : NewInstance(element)));
					}
					if (!type.IsArray)
					{
						return items;
					}
					Array array = Array.CreateInstance(element, items.Count);
					items.CopyTo(array, 0);
					return array;
				case JsonValueKind.Object:
					if (!IsComposite(type) || IsSequence(type, out _))
					{
						return existing;
					}
					object target = existing ?? NewInstance(type);
					ReadObject(json, target);
					return target;
				default:
					return existing;
			}
		}

		// ---- Unity's rules

		private static FieldInfo[] Fields(Type type)
		{
			return s_fields.GetOrAdd(type, t =>
			{
				List<Type> chain = new List<Type>();
				for (Type b = t; b != null && b != typeof(object) && b != typeof(Object) && b != typeof(ValueType); b = b.BaseType)
				{
					chain.Insert(0, b);
				}
				List<FieldInfo> result = new List<FieldInfo>();
				foreach (Type b in chain)
				{
					foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)))
						{
							continue;
						}
						if (IsSimple(f.FieldType) || IsSerializableComposite(f.FieldType)
							|| (IsSequence(f.FieldType, out Type e) && (IsSimple(e) || IsSerializableComposite(e))))
						{
							result.Add(f);
						}
					}
				}
				return result.ToArray();
			});
		}

		private static bool IsSimple(Type t)
		{
			return t == typeof(string) || t.IsEnum || (t.IsPrimitive && t != typeof(IntPtr) && t != typeof(UIntPtr) && t != typeof(char));
		}

		private static bool IsComposite(Type t)
		{
			return !IsSimple(t) && !IsSequence(t, out _);
		}

		private static bool IsSerializableComposite(Type t)
		{
			if (IsSimple(t) || t.IsAbstract || t.IsInterface || t.IsArray || t.ContainsGenericParameters || typeof(Object).IsAssignableFrom(t)
				|| typeof(Delegate).IsAssignableFrom(t) || (t.Namespace ?? "").StartsWith("System"))
			{
				return false;
			}
			bool unityStruct = t.IsValueType && t.Namespace == "UnityEngine" && t.Assembly == typeof(Object).Assembly;
			return unityStruct || t.IsDefined(typeof(SerializableAttribute), false);
		}

		private static bool IsSequence(Type t, out Type element)
		{
			if (t.IsArray && t.GetArrayRank() == 1)
			{
				element = t.GetElementType();
			}
			else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				element = t.GetGenericArguments()[0];
			}
			else
			{
				element = null;
				return false;
			}
			// Unity does not serialize lists of lists.
			return !IsSequence(element, out _);
		}

		private static object NewInstance(Type t)
		{
			if (t == typeof(string))
			{
				return "";
			}
			if (t.IsValueType)
			{
				return Activator.CreateInstance(t);
			}
			return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true)
				: RuntimeHelpers.GetUninitializedObject(t);
		}
	}
}
