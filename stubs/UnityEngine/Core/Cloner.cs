// Stands in for Unity (UnityEngine): Object.Instantiate's copy: a GameObject tree with its components and their fields (references inside the tree point to the copies), or a loose object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
namespace UnityEngine
{
	internal static class Cloner
	{
		sealed class RefComparer : IEqualityComparer<object>
		{
			public new bool Equals(object a, object b)
			{
				return ReferenceEquals(a, b);
			}

			public int GetHashCode(object o)
			{
				return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
			}
		}

		static readonly Assembly s_engineAssembly = typeof(Object).Assembly;
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if ((object)original == null || original.m_destroyed)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject srcGo = original as GameObject;
			if ((object)srcGo == null && original is Component)
			{
				srcGo = ((Component)original).gameObject;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(new RefComparer());
			if ((object)srcGo == null)
			{
				Object copy = original.ShallowCopy();
				map[original] = copy;
				CopyCollections(copy, map);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject clone = CloneTree(srcGo, map, pairs);
			foreach (KeyValuePair<Component, Component> p in pairs)
			{
				CopyFields(p.Key, p.Value, p.Key.GetType(), map);
			}
			clone.name = srcGo.name + "(Clone)";
			Transform t = clone.transform;
			if (position.HasValue)
			{
				t.SetParent(parent, false);
				t.position = position.Value;
				t.rotation = rotation.Value;
			}
			else if ((object)parent == null || worldSpace)
			{
				t.localPosition = srcGo.transform.position;
				t.localRotation = srcGo.transform.rotation;
				t.localScale = srcGo.transform.lossyScale;
				t.SetParent(parent, true);
			}
			else
			{
				t.SetParent(parent, false);
			}
			Engine.AddToScene(clone);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject dst = new GameObject(src.name, true);
			map[src] = dst;
			dst.m_activeSelf = src.m_activeSelf;
			dst.tag = src.tag;
			dst.layer = src.layer;
			dst.hideFlags = src.hideFlags;
			foreach (Component c in src.m_components)
			{
				if (c.m_destroyed)
				{
					continue;
				}
				Component copy = Engine.AddComponent(dst, c.GetType());
				map[c] = copy;
				if (c is Transform)
				{
					Transform st = (Transform)c;
					Transform dt = (Transform)copy;
					dt.localPosition = st.localPosition;
					dt.localRotation = st.localRotation;
					dt.localScale = st.localScale;
				}
				else if (c is Behaviour)
				{
					((Behaviour)copy).m_enabled = ((Behaviour)c).m_enabled;
				}
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (Transform child in src.m_transform.m_children)
			{
				GameObject cc = CloneTree(child.m_gameObject, map, pairs);
				cc.m_transform.m_parent = dst.m_transform;
				dst.m_transform.m_children.Add(cc.m_transform);
			}
			return dst;
		}

		static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map)
		{
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(ScriptableObject))
				{
					break;
				}
				bool engineType = t.Assembly == s_engineAssembly;
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsLiteral || !(engineType || IsSerializedField(f)))
					{
						continue;
					}
					f.SetValue(dst, CopyValue(f.GetValue(src), map));
				}
			}
		}

		// Unity copies (serializes) public or [SerializeField] fields of serializable types of the app's scripts
		static bool IsSerializedField(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
			{
				return false;
			}
			if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
			{
				return false;
			}
			return IsSerializableType(f.FieldType, 0);
		}

		static bool IsSerializableType(Type t, int depth)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			if (depth > 0 && (t.IsArray || IsList(t)))
			{
				return false;
			}
			if (t.IsArray)
			{
				return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), depth + 1);
			}
			if (IsList(t))
			{
				return IsSerializableType(t.GetGenericArguments()[0], depth + 1);
			}
			if (t.Namespace != null && t.Namespace.StartsWith("System"))
			{
				return false;
			}
			if (t.IsValueType)
			{
				return t.Assembly == s_engineAssembly || IsMarkedSerializable(t);
			}
			return (IsMarkedSerializable(t) || t.Assembly == s_engineAssembly) && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t);
		}

		static bool IsMarkedSerializable(Type t)
		{
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		static bool IsList(Type t)
		{
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
		}

		/// <summary>
		/// Unity's serializer gives a null [Serializable] field a new instance and copies a shared
		/// instance once per field that holds it. This copy keeps null as null and, through map,
		/// keeps shared references (and cycles) shared.
		/// </summary>
		static object CopyValue(object v, Dictionary<object, object> map)
		{
			if (v == null)
			{
				return null;
			}
			Type t = v.GetType();
			if (t.IsValueType || v is string || v is Delegate)
			{
				return v;
			}
			object mapped;
			if (map.TryGetValue(v, out mapped))
			{
				return mapped;
			}
			if (v is Object)
			{
				return v;
			}
			if (t.IsArray)
			{
				Array a = (Array)v;
				if (a.Rank != 1)
				{
					return a.Clone();
				}
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				map[v] = copy;
				for (int i = 0; i < a.Length; i++)
				{
					copy.SetValue(CopyValue(a.GetValue(i), map), i);
				}
				return copy;
			}
			if (v is IList && t.IsGenericType && t.GetConstructor(Type.EmptyTypes) != null)
			{
				IList copy = (IList)Activator.CreateInstance(t);
				map[v] = copy;
				foreach (object o in (IList)v)
				{
					copy.Add(CopyValue(o, map));
				}
				return copy;
			}
			if (v is IDictionary && t.GetConstructor(Type.EmptyTypes) != null)
			{
				IDictionary copy = (IDictionary)Activator.CreateInstance(t);
				map[v] = copy;
				foreach (DictionaryEntry e in (IDictionary)v)
				{
					copy[e.Key] = CopyValue(e.Value, map);
				}
				return copy;
			}
			// an object the component owns: the engine's own (an event, a curve, a skeleton, ...) or a [Serializable] one of the app's
			bool owned = t.Assembly == s_engineAssembly || IsMarkedSerializable(t) && (t.Namespace == null || !t.Namespace.StartsWith("System"));
			if (owned)
			{
				object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(t, true)
					: System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
				map[v] = copy;
				CopyFields(v, copy, t, map);
				return copy;
			}
			return v;
		}

		// a loose object (material, texture, scriptable object): its fields, with its lists and arrays copied
		static void CopyCollections(Object copy, Dictionary<object, object> map)
		{
			for (Type t = copy.GetType(); t != null && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsLiteral)
					{
						continue;
					}
					object v = f.GetValue(copy);
					if (v is Array || v is IList || v is IDictionary)
					{
						f.SetValue(copy, CopyValue(v, map));
					}
				}
			}
		}
	}
}
