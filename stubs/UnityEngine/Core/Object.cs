// Stands in for Unity (UnityEngine): Object, the base of every engine object: name, instance id, the "destroyed object equals null" rule, Destroy, Instantiate, FindObjectsOfType.
using System;
using System.Collections.Generic;
namespace UnityEngine
{
	public partial class Object
	{
		static int s_nextInstanceId;
		int m_instanceId;
		string m_name = "";
		internal bool m_destroyed;

		public Object()
		{
			m_instanceId = ++s_nextInstanceId;
		}

		// a field-by-field copy with its own instance id (Instantiate of a loose object)
		internal Object ShallowCopy()
		{
			Object copy = (Object)MemberwiseClone();
			copy.m_instanceId = ++s_nextInstanceId;
			return copy;
		}

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName()
		{
			return m_name;
		}

		internal virtual void SetName(string value)
		{
			m_name = value ?? "";
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID()
		{
			return m_instanceId;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public override int GetHashCode()
		{
			return m_instanceId;
		}

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
			{
				return false;
			}
			return CompareObjects(this, other as Object);
		}

		static bool CompareObjects(Object a, Object b)
		{
			bool aNull = (object)a == null || a.m_destroyed;
			bool bNull = (object)b == null || b.m_destroyed;
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator ==(Object x, Object y)
		{
			return CompareObjects(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !CompareObjects(x, y);
		}

		public static implicit operator bool(Object exists)
		{
			return (object)exists != null && !exists.m_destroyed;
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if ((object)obj == null || obj.m_destroyed)
			{
				return;
			}
			Engine.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			Engine.DestroyNow(obj);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			// The allowDestroyingAssets flag is ignored in this stub, whereas Unity refuses to
			// destroy an asset unless it is true.
			Engine.DestroyNow(obj);
		}

		// kept when Application.LoadLevel clears the scene
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if ((object)go == null && target is Component)
			{
				go = ((Component)target).gameObject;
			}
			if ((object)go != null)
			{
				// In this stub the root of the target's hierarchy is kept even when the target is
				// a child, whereas Unity applies DontDestroyOnLoad only to root GameObjects and
				// warns about the others.
				go.transform.root.gameObject.m_dontDestroyOnLoad = true;
			}
		}

		public static Object Instantiate(Object original)
		{
			return Cloner.Instantiate(original, null, false, null, null);
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return Cloner.Instantiate(original, parent, false, null, null);
		}

		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
		{
			return Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Instantiate(original, null, false, position, rotation);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			return Cloner.Instantiate(original, parent, false, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Instantiate(original, null, false, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Cloner.Instantiate(original, parent, false, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Cloner.Instantiate(original, null, false, position, rotation);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Cloner.Instantiate(original, parent, false, position, rotation);
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach (Object o in Engine.FindLive(typeof(T)))
			{
				found.Add((T)o);
			}
			return found.ToArray();
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (Object o in Engine.FindLive(typeof(T)))
			{
				return (T)o;
			}
			return null;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return new List<Object>(Engine.FindLive(type)).ToArray();
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in Engine.FindLive(type))
			{
				return o;
			}
			return null;
		}
	}
}
