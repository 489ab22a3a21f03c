// Stands in for Unity (UnityEngine): JsonUtility.ToJson: the object's public and [SerializeField] fields (not properties), as Unity writes them.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
namespace UnityEngine
{
	public static partial class JsonUtility
	{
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
			using (MemoryStream ms = new MemoryStream())
			{
				using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint }))
				{
					WriteObject(w, obj);
				}
				return Encoding.UTF8.GetString(ms.ToArray());
			}
		}

		static void WriteObject(Utf8JsonWriter w, object obj)
		{
			w.WriteStartObject();
			foreach (FieldInfo f in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if ((f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly)
				{
					w.WritePropertyName(f.Name);
					WriteValue(w, f.GetValue(obj));
				}
			}
			w.WriteEndObject();
		}

		static void WriteValue(Utf8JsonWriter w, object v)
		{
			if (v == null)
			{
				// A null field is written as JSON null here, whereas Unity's serializer writes a
				// null string as an empty string.
				w.WriteNullValue();
			}
			else if (v is string)
			{
				w.WriteStringValue((string)v);
			}
			else if (v is bool)
			{
				w.WriteBooleanValue((bool)v);
			}
			else if (v is Enum)
			{
				w.WriteNumberValue(Convert.ToInt64(v));
			}
			else if (v is float || v is double || v is decimal)
			{
				w.WriteNumberValue(Convert.ToDouble(v));
			}
			else if (v.GetType().IsPrimitive)
			{
				w.WriteNumberValue(Convert.ToInt64(v));
			}
			else if (v is Object)
			{
				w.WriteStartObject();
				w.WriteNumber("instanceID", ((Object)v).GetInstanceID());
				w.WriteEndObject();
			}
			else if (v is IList)
			{
				w.WriteStartArray();
				foreach (object item in (IList)v)
				{
					WriteValue(w, item);
				}
				w.WriteEndArray();
			}
			else
			{
				// Any other value is written field by field here, whereas Unity writes a nested
				// class only if it is marked [Serializable].
				WriteObject(w, v);
			}
		}
	}
}
