// Stands in for Unity (UnityEngine): Transform: the hierarchy (parent, children, sibling order, Find) and local/world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
	public partial class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		Vector3 m_localPosition;
		Quaternion m_localRotation = Quaternion.identity;
		Vector3 m_localScale = Vector3.one;

		protected Transform()
		{
		}

		internal static Transform Create()
		{
			return new Transform();
		}

		// takes over the place of another transform (AddComponent of a RectTransform replaces the plain Transform)
		internal void TakeOver(Transform old)
		{
			m_localPosition = old.m_localPosition;
			m_localRotation = old.m_localRotation;
			m_localScale = old.m_localScale;
			m_parent = old.m_parent;
			if ((object)m_parent != null)
			{
				int i = m_parent.m_children.IndexOf(old);
				m_parent.m_children[i] = this;
			}
			foreach (Transform c in old.m_children)
			{
				c.m_parent = this;
				m_children.Add(c);
			}
			old.m_children.Clear();
			old.m_parent = null;
		}

		public Vector3 localPosition
		{
			get { return m_localPosition; }
			set { m_localPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return m_localRotation; }
			set { m_localRotation = value; }
		}

		public Vector3 localScale
		{
			get { return m_localScale; }
			set { m_localScale = value; }
		}

		public Vector3 position
		{
			get { return (object)m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { m_localPosition = (object)m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return (object)m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = (object)m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 localEulerAngles
		{
			get { return m_localRotation.eulerAngles; }
			set { m_localRotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get { return (object)m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, position);
			return (object)m_parent == null ? p : m_parent.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 p = (object)m_parent == null ? position : m_parent.InverseTransformPoint(position);
			return Vector3.Scale(Inverse(m_localScale), Quaternion.Inverse(m_localRotation) * (p - m_localPosition));
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
		}

		static Vector3 Inverse(Vector3 s)
		{
			return new Vector3(s.x == 0f ? 0f : 1f / s.x, s.y == 0f ? 0f : 1f / s.y, s.z == 0f ? 0f : 1f / s.z);
		}

		public void Translate(float x, float y, float z)
		{
			Translate(x, y, z, Space.Self);
		}

		public void Translate(float x, float y, float z, Space relativeTo)
		{
			Vector3 move = new Vector3(x, y, z);
			position = position + (relativeTo == Space.Self ? TransformDirection(move) : move);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			m_localRotation = m_localRotation * Quaternion.Euler(new Vector3(xAngle, yAngle, zAngle));
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			// the app parents a quad built on a transform to that transform itself: nothing to do
			if ((object)parent == (object)m_parent || (object)parent == this)
			{
				return;
			}
			for (Transform t = parent; (object)t != null; t = t.m_parent)
			{
				if ((object)t == this)
				{
					Debug.LogError("Cannot make '" + name + "' a child of itself or of its descendant.");
					return;
				}
			}
			Vector3 worldPos = position;
			Quaternion worldRot = rotation;
			Vector3 worldScale = lossyScale;
			bool wasActive = m_gameObject.activeInHierarchy;
			if ((object)m_parent != null)
			{
				m_parent.m_children.Remove(this);
			}
			m_parent = parent;
			if ((object)parent != null)
			{
				parent.m_children.Add(this);
			}
			if (worldPositionStays)
			{
				position = worldPos;
				rotation = worldRot;
				m_localScale = (object)parent == null ? worldScale : Vector3.Scale(worldScale, Inverse(parent.lossyScale));
			}
			bool nowActive = m_gameObject.activeInHierarchy;
			if (wasActive != nowActive)
			{
				Engine.HierarchyActiveChanged(m_gameObject, nowActive);
			}
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while ((object)t.m_parent != null)
				{
					t = t.m_parent;
				}
				return t;
			}
		}

		public int childCount
		{
			get { return m_children.Count; }
		}

		public Transform GetChild(int index)
		{
			if (index < 0 || index >= m_children.Count)
			{
				throw new UnityException("Transform child out of bounds");
			}
			return m_children[index];
		}

		public void SetAsFirstSibling()
		{
			// A transform without a parent stays where it is in this stub, while Unity moves a
			// root object to the front of its scene's root list.
			if ((object)m_parent != null)
			{
				m_parent.m_children.Remove(this);
				m_parent.m_children.Insert(0, this);
			}
		}

		public void SetAsLastSibling()
		{
			// A transform without a parent stays where it is in this stub, while Unity moves a
			// root object to the end of its scene's root list.
			if ((object)m_parent != null)
			{
				m_parent.m_children.Remove(this);
				m_parent.m_children.Add(this);
			}
		}

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.m_children)
				{
					if (c.m_gameObject.name == part)
					{
						next = c;
						break;
					}
				}
				if ((object)next == null)
				{
					return null;
				}
				t = next;
			}
			return t;
		}

		public IEnumerator GetEnumerator()
		{
			return m_children.ToArray().GetEnumerator();
		}
	}

	public partial class UnityException : Exception
	{
		public UnityException(string message) : base(message)
		{
		}
	}
}
