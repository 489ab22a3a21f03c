// Stands in for Unity (UnityEngine): GameObject: its Transform and components, name, tag, layer, active flags, component look-ups, Find, SendMessage, CreatePrimitive.
using System;
using System.Collections.Generic;
namespace UnityEngine
{
	public partial class GameObject : Object
	{
		internal Transform m_transform;
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_isAsset;
		internal bool m_dontDestroyOnLoad;
		string m_tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			if (components != null)
			{
				foreach (Type t in components)
				{
					AddComponent(t);
				}
			}
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			m_isAsset = asset;
			m_transform = Transform.Create();
			AttachComponent(m_transform);
			if (!asset)
			{
				Engine.Register(this);
			}
		}

		internal void AttachComponent(Component c)
		{
			c.m_gameObject = this;
			m_components.Add(c);
		}

		public Transform transform
		{
			get { return m_transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public string tag
		{
			get { return m_tag; }
			// Any string is kept here; Unity throws when the tag is not defined in its tag list.
			set { m_tag = value; }
		}

		public int layer { get; set; }

		public bool activeSelf
		{
			get { return m_activeSelf; }
		}

		public bool activeInHierarchy
		{
			get { return !m_isAsset && ActiveChain; }
		}

		// activeSelf of this object and of all its parents (prefab templates included)
		internal bool ActiveChain
		{
			get
			{
				for (Transform t = m_transform; (object)t != null; t = t.m_parent)
				{
					if (!t.m_gameObject.m_activeSelf)
					{
						return false;
					}
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (m_destroyed || m_activeSelf == value)
			{
				return;
			}
			bool was = activeInHierarchy;
			m_activeSelf = value;
			bool now = activeInHierarchy;
			if (was != now)
			{
				Engine.HierarchyActiveChanged(this, now);
			}
		}

		public bool CompareTag(string tag)
		{
			return m_tag == tag;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			return Engine.AddComponent(this, componentType);
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
			{
				if (!c.m_destroyed && type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		// the component whose class has that name
		public Component GetComponent(string type)
		{
			foreach (Component c in m_components)
			{
				if (!c.m_destroyed && c.GetType().Name == type)
				{
					return c;
				}
			}
			return null;
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		internal Component GetComponentInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !ActiveChain)
			{
				return null;
			}
			return FindInChildren(this, type, includeInactive);
		}

		static Component FindInChildren(GameObject go, Type type, bool includeInactive)
		{
			Component c = go.GetComponent(type);
			if ((object)c != null)
			{
				return c;
			}
			foreach (Transform child in go.m_transform.m_children)
			{
				if (includeInactive || child.m_gameObject.m_activeSelf)
				{
					c = FindInChildren(child.m_gameObject, type, includeInactive);
					if ((object)c != null)
					{
						return c;
					}
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in m_components)
			{
				if (!c.m_destroyed && c is T)
				{
					list.Add((T)(object)c);
				}
			}
			return list.ToArray();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			foreach (Component c in ComponentsInChildren(typeof(T), includeInactive))
			{
				list.Add((T)(object)c);
			}
			return list.ToArray();
		}

		List<Component> ComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			if (includeInactive || ActiveChain)
			{
				CollectInChildren(this, type, includeInactive, list);
			}
			return list;
		}

		static void CollectInChildren(GameObject go, Type type, bool includeInactive, List<Component> list)
		{
			foreach (Component c in go.m_components)
			{
				if (!c.m_destroyed && type.IsInstanceOfType(c))
				{
					list.Add(c);
				}
			}
			foreach (Transform child in go.m_transform.m_children)
			{
				if (includeInactive || child.m_gameObject.m_activeSelf)
				{
					CollectInChildren(child.m_gameObject, type, includeInactive, list);
				}
			}
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		/// <summary>
		/// Walks up from this object without looking at active flags, so it can return a component
		/// on an inactive object; Unity's GetComponentInParent returns only components on active
		/// GameObjects.
		/// </summary>
		internal Component GetComponentInParent(Type type)
		{
			for (Transform t = m_transform; (object)t != null; t = t.m_parent)
			{
				Component c = t.m_gameObject.GetComponent(type);
				if ((object)c != null)
				{
					return c;
				}
			}
			return null;
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			if (activeInHierarchy)
			{
				foreach (Component c in m_components.ToArray())
				{
					if (!c.m_destroyed && c is MonoBehaviour && Engine.SendMessage(c, methodName, value))
					{
						received = true;
					}
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public static GameObject Find(string name)
		{
			if (name == null)
			{
				return null;
			}
			string[] parts = name.Split('/');
			bool rooted = name.StartsWith("/");
			List<string> names = new List<string>();
			foreach (string p in parts)
			{
				if (p.Length > 0)
				{
					names.Add(p);
				}
			}
			if (names.Count == 0)
			{
				return null;
			}
			foreach (GameObject go in Engine.LiveGameObjects())
			{
				if (go.activeInHierarchy && MatchesPath(go, names, rooted))
				{
					return go;
				}
			}
			return null;
		}

		static bool MatchesPath(GameObject go, List<string> names, bool rooted)
		{
			Transform t = go.m_transform;
			for (int i = names.Count - 1; i >= 0; i--)
			{
				if ((object)t == null || t.m_gameObject.name != names[i])
				{
					return false;
				}
				t = t.m_parent;
			}
			return !rooted || (object)t == null;
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectWithTag(tag);
		}

		/// <summary>
		/// A tag that is not defined gives null here, like any tag no active object has, unlike
		/// Unity, which throws for a tag that is not defined.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in Engine.LiveGameObjects())
			{
				if (go.activeInHierarchy && go.m_tag == tag)
				{
					return go;
				}
			}
			return null;
		}

		// As Unity makes a primitive: a mesh of its size (the cylinder 1 across, 2 high), its renderer and a collider
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			Mesh mesh = new Mesh();
			mesh.name = type.ToString();
			// Only the bounds are set on this mesh and no vertices are assigned here, unlike
			// Unity's built-in primitive meshes.
			mesh.bounds = new Bounds(Vector3.zero, new Vector3(1f, 2f, 1f));
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			go.AddComponent<MeshRenderer>();
			// Every primitive gets a BoxCollider here; Unity gives its cylinder a CapsuleCollider.
			go.AddComponent<BoxCollider>();
			return go;
		}
	}
}
