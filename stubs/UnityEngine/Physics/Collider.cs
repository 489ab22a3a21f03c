// Stands in for Unity (UnityEngine): Collider, the base of the 3D colliders: enabled, isTrigger, attachedRigidbody, world bounds and the ray test Physics uses.
using System;
namespace UnityEngine
{
	public partial class Collider : Component
	{
		bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public bool isTrigger { get; set; }

		public Rigidbody attachedRigidbody
		{
			get { return GetComponentInParent<Rigidbody>(); }
		}

		// Axis-aligned box in world space around the collider.
		public Bounds bounds
		{
			get
			{
				Vector3 center, size;
				if (!GetLocalBox(out center, out size))
					return new Bounds(transform.position, Vector3.zero);
				return ColliderMath.WorldBounds(transform, center, size);
			}
		}

		// The collider's box in its own (local) space; the box, mesh and character colliders have one.
		internal virtual bool GetLocalBox(out Vector3 center, out Vector3 size)
		{
			center = Vector3.zero;
			size = Vector3.zero;
			return false;
		}

		// Ray test in world space: the ray must enter the collider from outside (as in Unity, a ray starting inside does not hit it).
		internal virtual bool IntersectRay(Ray ray, out float distance, out Vector3 normal)
		{
			Vector3 center, size;
			if (!GetLocalBox(out center, out size))
			{
				distance = 0f;
				normal = Vector3.zero;
				return false;
			}
			return ColliderMath.RaycastOrientedBox(transform, center, size, ray, out distance, out normal);
		}

		// Texture coordinate at a world point on the collider (only mesh colliders have one).
		internal virtual Vector2 TextureCoordAt(Vector3 worldPoint)
		{
			return Vector2.zero;
		}
	}
}
