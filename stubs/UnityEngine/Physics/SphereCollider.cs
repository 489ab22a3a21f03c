// Stands in for Unity (UnityEngine): SphereCollider, a sphere (center, radius) in the object's space, the radius scaled by the largest axis of the scale.
using System;
namespace UnityEngine
{
	public partial class SphereCollider : Collider
	{
		public Vector3 center { get; set; }

		public float radius { get; set; } = 0.5f;

		Vector3 WorldCenter
		{
			get { return transform.TransformPoint(center); }
		}

		float WorldRadius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return Math.Abs(radius) * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			}
		}

		internal override bool GetLocalBox(out Vector3 center, out Vector3 size)
		{
			center = this.center;
			float d = radius * 2f;
			size = new Vector3(d, d, d);
			return true;
		}

		internal override bool IntersectRay(Ray ray, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			Vector3 c = WorldCenter;
			float r = WorldRadius;
			Vector3 oc = ray.origin - c;
			float b = Vector3.Dot(oc, ray.direction);
			float cc = Vector3.Dot(oc, oc) - r * r;
			if (cc < 0f)
				return false; // the ray starts inside
			float disc = b * b - cc;
			if (disc < 0f)
				return false;
			float t = -b - (float)Math.Sqrt(disc);
			if (t < 0f)
				return false;
			distance = t;
			Vector3 p = ray.origin + ray.direction * t;
			normal = r > 0f ? (p - c) / r : Vector3.zero;
			return true;
		}
	}
}
