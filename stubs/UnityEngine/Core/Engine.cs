// Stands in for Unity (UnityEngine): the engine's own bookkeeping (not Unity API): the registry of live objects, messages called by reflection, activation, destruction and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
namespace UnityEngine
{
	internal static class Engine
	{
		static readonly List<GameObject> s_gameObjects = new List<GameObject>();
		static readonly List<Component> s_components = new List<Component>();
		static readonly List<KeyValuePair<Object, float>> s_pendingDestroy = new List<KeyValuePair<Object, float>>();
		static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
		static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
		static bool s_registryDirty;

		sealed class InvokeEntry
		{
			public MonoBehaviour owner;
			public string method;
			public float time;
		}

		internal static void Register(GameObject go)
		{
			s_gameObjects.Add(go);
		}

		internal static IEnumerable<GameObject> LiveGameObjects()
		{
			foreach (GameObject go in s_gameObjects.ToArray())
			{
				if (!go.m_destroyed)
				{
					yield return go;
				}
			}
		}

		internal static IEnumerable<Component> LiveComponents()
		{
			foreach (Component c in s_components.ToArray())
			{
				if (!c.m_destroyed)
				{
					yield return c;
				}
			}
		}

		// live objects of a type for FindObjectsOfType: components on active objects, active GameObjects
		internal static IEnumerable<Object> FindLive(Type type)
		{
			if (typeof(GameObject).IsAssignableFrom(type))
			{
				foreach (GameObject go in LiveGameObjects())
				{
					if (go.activeInHierarchy)
					{
						yield return go;
					}
				}
				yield break;
			}
			foreach (GameObject go in LiveGameObjects())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				foreach (Component c in go.m_components.ToArray())
				{
					if (!c.m_destroyed && type.IsInstanceOfType(c))
					{
						yield return c;
					}
				}
			}
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("AddComponent: '" + type + "' is not a component type that can be added.");
				return null;
			}
			if (go.m_destroyed)
			{
				throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
			}
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				// Only the first type named by RequireComponent is added in this stub, while
				// Unity's RequireComponent also carries a second and third type (m_Type1, m_Type2)
				// and adds each missing one.
				if (req.m_Type0 != null && (object)go.GetComponent(req.m_Type0) == null)
				{
					AddComponent(go, req.m_Type0);
				}
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			if (c is Transform)
			{
				Transform old = go.m_transform;
				if (old.GetType() == type)
				{
					return old;
				}
				((Transform)c).TakeOver(old);
				go.m_components[go.m_components.IndexOf(old)] = c;
				c.m_gameObject = go;
				go.m_transform = (Transform)c;
				old.m_destroyed = true;
				return c;
			}
			go.AttachComponent(c);
			(c as BoxCollider)?.FitToMesh();
			(c as BoxCollider2D)?.FitToMesh();
			if (go.m_isAsset)
			{
				return c;
			}
			s_components.Add(c);
			if (go.activeInHierarchy)
			{
				Activate(c);
			}
			return c;
		}

		// registers the objects and components of a tree built outside the scene (Instantiate) and wakes them up
		internal static void AddToScene(GameObject root)
		{
			List<GameObject> all = new List<GameObject>();
			CollectTree(root, all);
			foreach (GameObject go in all)
			{
				go.m_isAsset = false;
				s_gameObjects.Add(go);
				foreach (Component c in go.m_components)
				{
					if (!(c is Transform))
					{
						s_components.Add(c);
					}
				}
			}
			if (root.activeInHierarchy)
			{
				HierarchyActiveChanged(root, true);
			}
		}

		static void CollectTree(GameObject go, List<GameObject> all)
		{
			all.Add(go);
			foreach (Transform t in go.m_transform.m_children)
			{
				CollectTree(t.m_gameObject, all);
			}
		}

		static void Activate(Component c)
		{
			if (c.m_destroyed || c is Transform)
			{
				return;
			}
			if (!c.m_awoken)
			{
				c.m_awoken = true;
				Call(c, "Awake");
			}
			if (!c.m_destroyed && c.IsEnabled && !c.m_enableCalled && c.m_gameObject.activeInHierarchy)
			{
				c.m_enableCalled = true;
				Call(c, "OnEnable");
			}
		}

		static void Deactivate(Component c)
		{
			if (c.m_enableCalled)
			{
				c.m_enableCalled = false;
				Call(c, "OnDisable");
			}
		}

		internal static void HierarchyActiveChanged(GameObject go, bool active)
		{
			if (go.m_destroyed || go.m_isAsset)
			{
				return;
			}
			foreach (Component c in go.m_components.ToArray())
			{
				if (active)
				{
					if (go.activeInHierarchy)
					{
						Activate(c);
					}
				}
				else
				{
					Deactivate(c);
					if (c is MonoBehaviour)
					{
						Coroutines.StopAll((MonoBehaviour)c);
					}
				}
			}
			foreach (Transform child in go.m_transform.m_children.ToArray())
			{
				if (child.m_gameObject.m_activeSelf)
				{
					HierarchyActiveChanged(child.m_gameObject, active);
				}
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b.m_destroyed || (object)b.m_gameObject == null || !b.m_gameObject.activeInHierarchy || !b.m_awoken)
			{
				return;
			}
			if (b.IsEnabled)
			{
				Activate(b);
			}
			else
			{
				Deactivate(b);
			}
		}

		// ---- messages ----

		static MethodInfo FindMethod(Type type, string name, int argCount)
		{
			(Type, string, int) key = (type, name, argCount);
			MethodInfo found;
			if (s_methods.TryGetValue(key, out found))
			{
				return found;
			}
			for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition)
					{
						found = m;
						break;
					}
				}
				if (found != null)
				{
					break;
				}
			}
			s_methods[key] = found;
			return found;
		}

		internal static bool HasMethod(Component c, string name)
		{
			return FindMethod(c.GetType(), name, 0) != null;
		}

		// a message to a non-component (ScriptableObject's Awake/OnEnable)
		internal static bool CallOn(object target, string name)
		{
			MethodInfo m = FindMethod(target.GetType(), name, 0);
			if (m == null)
			{
				return false;
			}
			Invoke(target, m, null);
			return true;
		}

		// calls a message with no argument; an IEnumerator result runs as a coroutine (as Start may)
		internal static bool Call(Component c, string name)
		{
			MethodInfo m = FindMethod(c.GetType(), name, 0);
			if (m == null)
			{
				return false;
			}
			Invoke(c, m, null);
			return true;
		}

		// SendMessage: a method of that name with one parameter takes the value, else one with none
		internal static bool SendMessage(Component c, string name, object value)
		{
			MethodInfo m = FindMethod(c.GetType(), name, 1);
			if (m != null)
			{
				Invoke(c, m, new object[] { value });
				return true;
			}
			m = FindMethod(c.GetType(), name, 0);
			if (m != null)
			{
				Invoke(c, m, null);
				return true;
			}
			return false;
		}

		static void Invoke(object c, MethodInfo m, object[] args)
		{
			try
			{
				object result = m.Invoke(c, args);
				IEnumerator routine = result as IEnumerator;
				MonoBehaviour mb = c as MonoBehaviour;
				if (routine != null && (object)mb != null && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy)
				{
					Coroutines.Start(mb, routine);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e);
			}
		}

		// sends a message with an optional argument to every live behaviour of active objects (OnApplicationPause, ...)
		internal static void Broadcast(string name, object value, bool hasValue)
		{
			foreach (Component c in LiveComponents())
			{
				if (c is MonoBehaviour && c.m_gameObject.activeInHierarchy)
				{
					if (hasValue)
					{
						SendMessage(c, name, value);
					}
					else
					{
						Call(c, name);
					}
				}
			}
		}

		// ---- frame phases ----

		// Start of what a Start adds runs in the same pass, as Unity does (before the end-of-frame destroys)
		internal static void RunStarts()
		{
			for (bool started = true; started; )
			{
				started = false;
				foreach (Component c in LiveComponents())
				{
					if (!c.m_started && c.m_enableCalled && !c.m_destroyed && c.m_gameObject.activeInHierarchy)
					{
						c.m_started = started = true;
						Call(c, "Start");
					}
				}
			}
		}

		internal static void RunMessage(string name)
		{
			foreach (Component c in LiveComponents())
			{
				if (c.m_started && c.m_enableCalled && !c.m_destroyed && c.m_gameObject.activeInHierarchy)
				{
					Call(c, name);
				}
			}
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float time)
		{
			s_invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + time });
		}

		internal static void RunInvokes()
		{
			if (s_invokes.Count == 0)
			{
				return;
			}
			foreach (InvokeEntry e in s_invokes.ToArray())
			{
				if (e.owner.m_destroyed)
				{
					s_invokes.Remove(e);
				}
				else if (Time.time >= e.time)
				{
					s_invokes.Remove(e);
					if (!Call(e.owner, e.method))
					{
						Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
					}
				}
			}
		}

		// ---- destruction ----

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			s_pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		internal static void RunDestroys()
		{
			if (s_pendingDestroy.Count == 0)
			{
				return;
			}
			foreach (KeyValuePair<Object, float> p in s_pendingDestroy.ToArray())
			{
				if (p.Value <= Time.time)
				{
					s_pendingDestroy.Remove(p);
					DestroyNow(p.Key);
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.m_destroyed)
			{
				return;
			}
			GameObject go = obj as GameObject;
			if ((object)go != null)
			{
				DestroyGameObject(go);
				return;
			}
			Component c = obj as Component;
			if ((object)c != null)
			{
				if (c is Transform && (object)c.m_gameObject != null && !c.m_gameObject.m_destroyed)
				{
					Debug.LogError("Destroying the transform component is not allowed.");
					return;
				}
				DestroyComponent(c);
				return;
			}
			// An Object that is neither a GameObject nor a Component, such as a ScriptableObject,
			// is only marked destroyed here, with no OnDisable or OnDestroy message, whereas Unity
			// sends both to a destroyed ScriptableObject.
			obj.m_destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			bool live = !c.m_gameObject.m_isAsset;
			if (live)
			{
				Deactivate(c);
				if (c.m_awoken)
				{
					Call(c, "OnDestroy");
				}
			}
			Forget(c);
			c.m_gameObject.m_components.Remove(c);
		}

		static void Forget(Component c)
		{
			c.m_destroyed = true;
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb != null)
			{
				Coroutines.StopAll(mb);
			}
			s_registryDirty = true;
		}

		static void DestroyGameObject(GameObject go)
		{
			if (go.activeInHierarchy)
			{
				HierarchyActiveChanged(go, false);
			}
			SendOnDestroy(go);
			Transform parent = go.m_transform.m_parent;
			if ((object)parent != null)
			{
				parent.m_children.Remove(go.m_transform);
				go.m_transform.m_parent = null;
			}
			MarkDestroyed(go);
		}

		static void SendOnDestroy(GameObject go)
		{
			if (go.m_isAsset)
			{
				return;
			}
			foreach (Component c in go.m_components.ToArray())
			{
				if (!c.m_destroyed && c.m_awoken)
				{
					c.m_awoken = false;
					Call(c, "OnDestroy");
				}
			}
			foreach (Transform child in go.m_transform.m_children.ToArray())
			{
				SendOnDestroy(child.m_gameObject);
			}
		}

		static void MarkDestroyed(GameObject go)
		{
			go.m_destroyed = true;
			foreach (Component c in go.m_components)
			{
				Forget(c);
			}
			foreach (Transform child in go.m_transform.m_children)
			{
				MarkDestroyed(child.m_gameObject);
			}
			s_registryDirty = true;
		}

		internal static void Compact()
		{
			if (!s_registryDirty)
			{
				return;
			}
			s_registryDirty = false;
			s_gameObjects.RemoveAll(g => g.m_destroyed);
			s_components.RemoveAll(c => c.m_destroyed);
		}

		// destroys every scene object (FrameLoop.Reset), or those not kept by DontDestroyOnLoad (Application.LoadLevel)
		internal static void DestroySceneObjects(bool all)
		{
			foreach (GameObject go in LiveGameObjects())
			{
				if (!go.m_destroyed && (object)go.m_transform.m_parent == null && (all || !go.m_dontDestroyOnLoad))
				{
					DestroyNow(go);
				}
			}
			Compact();
		}

		internal static void Reset()
		{
			DestroySceneObjects(true);
			s_gameObjects.Clear();
			s_components.Clear();
			s_pendingDestroy.Clear();
			s_invokes.Clear();
			Coroutines.Clear();
		}
	}

	public partial class MissingReferenceException : Exception
	{
		public MissingReferenceException(string message) : base(message)
		{
		}
	}
}
