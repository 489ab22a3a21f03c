// Stands in for Unity (UnityEngine): prefab assets. A prefab is described by a JSON file <Resources path>.prefab.json:
//   { "name": "Button", "active": true, "tag": "Untagged", "layer": 0,
//     "position": [0, 0, 0], "rotation": [0, 0, 0] (local Euler angles), "scale": [1, 1, 1],
//     "components": [ { "type": "UnityEngine.BoxCollider", "enabled": true, "fields": { "size": [1, 1, 0] } } ],
//     "children": [ { "name": "Label", ... } ] }
// Every key but "name" may be left out. "fields" sets fields or properties (public or not) by name: numbers, strings, booleans,
// enums (name or number), vectors/colours/rects as arrays of numbers (or objects of their fields), arrays and lists as arrays,
// other objects as objects; a reference to an engine object is a string: "#" (the prefab's root), "#Child/Grandchild"
// (an object of the prefab: the GameObject, or its component of the field's type), or else a Resources path; an engine
// asset owned by the prefab (a mixer with its groups, ...) may be given as an object of its fields.
// The GameObject built is an asset template (no Awake, not in the scene) that Instantiate copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
namespace UnityEngine
{
	internal static class Prefabs
	{
		static readonly Dictionary<string, GameObject> s_loaded = new Dictionary<string, GameObject>();
		static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		sealed class PendingRef
		{
			public object target;
			public MemberInfo member;
			public string path;
			public Type type;
		}

		internal static GameObject Load(string file, string assetName)
		{
			GameObject go;
			if (s_loaded.TryGetValue(file, out go) && go)
			{
				return go;
			}
			go = Parse(File.ReadAllText(file), assetName, file);
			if (go != null)
			{
				s_loaded[file] = go;
			}
			return go;
		}

		// a prefab description's text made into a prefab (from a file of Resources, or an entry of an asset bundle)
		internal static GameObject Parse(string json, string assetName, string source)
		{
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
				{
					List<PendingRef> refs = new List<PendingRef>();
					GameObject go = Build(doc.RootElement, null, assetName, refs);
					foreach (PendingRef r in refs)
					{
						SetMember(r.target, r.member, ResolveRef(go, r.path, r.type));
					}
					return go;
				}
			}
			catch (Exception e)
			{
				Debug.LogError("Resources: cannot read prefab " + source + ": " + e.Message);
				return null;
			}
		}

		internal static void Clear()
		{
			s_loaded.Clear();
		}

		static GameObject Build(JsonElement e, Transform parent, string defaultName, List<PendingRef> refs)
		{
			JsonElement v;
			string name = e.TryGetProperty("name", out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultName;
			GameObject go = new GameObject(name, true);
			if (e.TryGetProperty("active", out v))
			{
				go.m_activeSelf = v.GetBoolean();
			}
			if (e.TryGetProperty("tag", out v))
			{
				go.tag = v.GetString();
			}
			if (e.TryGetProperty("layer", out v))
			{
				go.layer = v.GetInt32();
			}
			if ((object)parent != null)
			{
				go.m_transform.m_parent = parent;
				parent.m_children.Add(go.m_transform);
			}
			if (e.TryGetProperty("components", out v))
			{
				foreach (JsonElement ce in v.EnumerateArray())
				{
					AddComponent(go, ce, refs);
				}
			}
			Transform t = go.transform;
			if (e.TryGetProperty("position", out v))
			{
				t.localPosition = (Vector3)Convert(v, typeof(Vector3), null, null, refs);
			}
			if (e.TryGetProperty("rotation", out v))
			{
				t.localRotation = Quaternion.Euler((Vector3)Convert(v, typeof(Vector3), null, null, refs));
			}
			if (e.TryGetProperty("scale", out v))
			{
				t.localScale = (Vector3)Convert(v, typeof(Vector3), null, null, refs);
			}
			if (e.TryGetProperty("children", out v))
			{
				foreach (JsonElement child in v.EnumerateArray())
				{
					Build(child, t, "GameObject", refs);
				}
			}
			return go;
		}

		static void AddComponent(GameObject go, JsonElement ce, List<PendingRef> refs)
		{
			JsonElement v;
			string typeName = ce.GetProperty("type").GetString();
			Type type = FindType(typeName);
			if (type == null)
			{
				throw new InvalidDataException("unknown component type " + typeName);
			}
			Component c = typeof(Transform).IsAssignableFrom(type) ? go.m_transform.GetType() == type ? go.m_transform : go.AddComponent(type) : go.AddComponent(type);
			if (c is Behaviour && ce.TryGetProperty("enabled", out v))
			{
				((Behaviour)c).m_enabled = v.GetBoolean();
			}
			else if (c is Collider && ce.TryGetProperty("enabled", out v))
			{
				((Collider)c).enabled = v.GetBoolean();
			}
			if (ce.TryGetProperty("fields", out v))
			{
				SetFields(c, v, refs);
			}
		}

		static void SetFields(object target, JsonElement fields, List<PendingRef> refs)
		{
			foreach (JsonProperty p in fields.EnumerateObject())
			{
				MemberInfo m = FindMember(target.GetType(), p.Name);
				if (m == null)
				{
					throw new InvalidDataException(target.GetType().Name + " has no field " + p.Name);
				}
				SetMember(target, m, Convert(p.Value, MemberType(m), target, m, refs));
			}
		}

		static MemberInfo FindMember(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, Members | BindingFlags.DeclaredOnly);
				if (f != null)
				{
					return f;
				}
				PropertyInfo p = t.GetProperty(name, Members | BindingFlags.DeclaredOnly);
				if (p != null && p.CanWrite)
				{
					return p;
				}
			}
			return null;
		}

		static Type MemberType(MemberInfo m)
		{
			return m is FieldInfo ? ((FieldInfo)m).FieldType : ((PropertyInfo)m).PropertyType;
		}

		static void SetMember(object target, MemberInfo m, object value)
		{
			if (m is FieldInfo)
			{
				((FieldInfo)m).SetValue(target, value);
			}
			else
			{
				((PropertyInfo)m).SetValue(target, value);
			}
		}

		// converts a JSON value to a value of the type; references inside the prefab are set once the tree is built
		static object Convert(JsonElement v, Type type, object target, MemberInfo member, List<PendingRef> refs)
		{
			if (v.ValueKind == JsonValueKind.Null)
			{
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			}
			if (typeof(Object).IsAssignableFrom(type) && v.ValueKind == JsonValueKind.String)
			{
				string path = v.GetString();
				if (path.StartsWith("#"))
				{
					if (target != null)
					{
						refs.Add(new PendingRef { target = target, member = member, path = path, type = type });
					}
					return null;
				}
				return Resources.Load(path, type);
			}
			if (type == typeof(string))
			{
				return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
			}
			if (type == typeof(bool))
			{
				return v.GetBoolean();
			}
			if (type.IsEnum)
			{
				return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString(), true) : Enum.ToObject(type, v.GetInt64());
			}
			if (type.IsPrimitive || type == typeof(decimal))
			{
				return System.Convert.ChangeType(v.GetDouble(), type, System.Globalization.CultureInfo.InvariantCulture);
			}
			if (type.IsArray)
			{
				Type et = type.GetElementType();
				Array a = Array.CreateInstance(et, v.GetArrayLength());
				int i = 0;
				foreach (JsonElement item in v.EnumerateArray())
				{
					a.SetValue(Convert(item, et, null, null, refs), i++);
				}
				return a;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type et = type.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(type);
				foreach (JsonElement item in v.EnumerateArray())
				{
					list.Add(Convert(item, et, null, null, refs));
				}
				return list;
			}
			if (v.ValueKind == JsonValueKind.Array)
			{
				// a vector, colour or rect: the constructor taking that many numbers
				int n = v.GetArrayLength();
				foreach (ConstructorInfo ctor in type.GetConstructors())
				{
					ParameterInfo[] ps = ctor.GetParameters();
					if (ps.Length != n)
					{
						continue;
					}
					object[] args = new object[n];
					int i = 0;
					foreach (JsonElement item in v.EnumerateArray())
					{
						args[i] = System.Convert.ChangeType(item.GetDouble(), ps[i].ParameterType, System.Globalization.CultureInfo.InvariantCulture);
						i++;
					}
					return ctor.Invoke(args);
				}
				throw new InvalidDataException(type.Name + " has no constructor of " + n + " numbers");
			}
			object o = Activator.CreateInstance(type, true);
			SetFields(o, v, refs);
			return o;
		}

		static Object ResolveRef(GameObject root, string path, Type type)
		{
			Transform t = path.Length <= 1 ? root.transform : root.transform.Find(path.Substring(1));
			if ((object)t == null)
			{
				throw new InvalidDataException("no object " + path + " in prefab " + root.name);
			}
			if (type.IsAssignableFrom(typeof(GameObject)))
			{
				return t.gameObject;
			}
			return t.gameObject.GetComponent(type);
		}

		internal static Type FindType(string name)
		{
			Type found;
			if (s_types.TryGetValue(name, out found))
			{
				return found;
			}
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (Assembly a in assemblies)
			{
				found = a.GetType(name);
				if (found != null)
				{
					break;
				}
			}
			if (found == null)
			{
				foreach (Assembly a in assemblies)
				{
					Type[] types;
					try
					{
						types = a.GetTypes();
					}
					catch (ReflectionTypeLoadException e)
					{
						types = e.Types;
					}
					foreach (Type t in types)
					{
						if (t != null && t.Name == name && typeof(Component).IsAssignableFrom(t))
						{
							found = t;
							break;
						}
					}
					if (found != null)
					{
						break;
					}
				}
			}
			s_types[name] = found;
			return found;
		}
	}
}
