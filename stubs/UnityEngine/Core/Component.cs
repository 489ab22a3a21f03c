// Stands in for Unity (UnityEngine): Component and Behaviour: the link to their GameObject, its look-ups, and the enabled flag with OnEnable/OnDisable.
using System;
namespace UnityEngine
{
	public partial class Component : Object
	{
		internal GameObject m_gameObject;
		internal bool m_awoken;
		internal bool m_enableCalled;
		internal bool m_started;

		public GameObject gameObject
		{
			get { return m_gameObject; }
		}

		public Transform transform
		{
			// Gives null while the component is attached to no GameObject; in Unity every
			// component belongs to one, so its transform is never null there.
			get { return (object)m_gameObject == null ? null : m_gameObject.m_transform; }
		}

		internal override string GetName()
		{
			return (object)m_gameObject == null ? base.GetName() : m_gameObject.name;
		}

		internal override void SetName(string value)
		{
			if ((object)m_gameObject == null)
			{
				base.SetName(value);
			}
			else
			{
				m_gameObject.name = value;
			}
		}

		public string tag
		{
			get { return m_gameObject.tag; }
			set { m_gameObject.tag = value; }
		}

		public bool CompareTag(string tag)
		{
			return m_gameObject.CompareTag(tag);
		}

		// whether the engine treats it as enabled (Behaviour.enabled; other components always are)
		internal virtual bool IsEnabled
		{
			get { return true; }
		}

		public T GetComponent<T>()
		{
			return m_gameObject.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return m_gameObject.GetComponent(type);
		}

		public Component GetComponent(string type)
		{
			return m_gameObject.GetComponent(type);
		}

		public T GetComponentInChildren<T>()
		{
			return m_gameObject.GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return m_gameObject.GetComponentInChildren<T>(includeInactive);
		}

		public T[] GetComponents<T>()
		{
			return m_gameObject.GetComponents<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return m_gameObject.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return m_gameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return m_gameObject.GetComponentInParent<T>();
		}

	}

	public partial class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value)
				{
					return;
				}
				m_enabled = value;
				Engine.EnabledChanged(this);
			}
		}

		internal override bool IsEnabled
		{
			get { return m_enabled; }
		}

		public bool isActiveAndEnabled
		{
			get { return m_enabled && !m_destroyed && (object)m_gameObject != null && m_gameObject.activeInHierarchy; }
		}
	}
}
