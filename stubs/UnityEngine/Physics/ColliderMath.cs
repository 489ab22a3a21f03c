// Stands in for Unity (UnityEngine): what the collider stand-ins share (oriented boxes, world bounds, trigger messages); not Unity API.
using System;
using System.Collections.Generic;
namespace UnityEngine
{
	internal static class ColliderMath
	{
		// the trigger messages of one physics step (suffix "" for 3D, "2D" for 2D): OnTriggerExit for the pairs that parted
		// while both stay live, then OnTriggerEnter or OnTriggerStay for the pairs touching now, sent to both objects
		internal static void SendTriggerMessages<T>(HashSet<(T, T)> before, HashSet<(T, T)> now, List<T> live, string suffix) where T : Component
		{
			HashSet<T> liveSet = new HashSet<T>(live);
			foreach ((T, T) pair in before)
			{
				if (!now.Contains(pair) && liveSet.Contains(pair.Item1) && liveSet.Contains(pair.Item2))
					Send(pair, "OnTriggerExit" + suffix);
			}
			foreach ((T, T) pair in now)
				Send(pair, (before.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter") + suffix);
		}

		static void Send<T>((T, T) pair, string message) where T : Component
		{
			if (pair.Item1 != null && pair.Item2 != null)
				pair.Item1.gameObject.SendMessage(message, pair.Item2, SendMessageOptions.DontRequireReceiver);
			if (pair.Item1 != null && pair.Item2 != null)
				pair.Item2.gameObject.SendMessage(message, pair.Item1, SendMessageOptions.DontRequireReceiver);
		}

		internal static float Get(Vector3 v, int i)
		{
			return i == 0 ? v.x : (i == 1 ? v.y : v.z);
		}

		internal static Vector3 Axis(int i, float value)
		{
			return new Vector3(i == 0 ? value : 0f, i == 1 ? value : 0f, i == 2 ? value : 0f);
		}

		internal static bool HasZeroScale(Transform t)
		{
			Vector3 s = t.lossyScale;
			return s.x == 0f || s.y == 0f || s.z == 0f;
		}

		// World axis-aligned bounds of a local box (center, size) under the transform.
		internal static Bounds WorldBounds(Transform t, Vector3 center, Vector3 size)
		{
			Vector3 half = size * 0.5f;
			Vector3 min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
			Vector3 max = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = new Vector3(
					center.x + ((i & 1) == 0 ? -half.x : half.x),
					center.y + ((i & 2) == 0 ? -half.y : half.y),
					center.z + ((i & 4) == 0 ? -half.z : half.z));
				Vector3 w = t.TransformPoint(corner);
				min = new Vector3(Math.Min(min.x, w.x), Math.Min(min.y, w.y), Math.Min(min.z, w.z));
				max = new Vector3(Math.Max(max.x, w.x), Math.Max(max.y, w.y), Math.Max(max.z, w.z));
			}
			return new Bounds((min + max) * 0.5f, max - min);
		}

		// A world vector (a direction with its length) in the transform's space: turned and scaled back, not moved (taking
		// it as the difference of two far points would lose its digits)
		static Vector3 LocalVector(Transform t, Vector3 v)
		{
			if (t.parent != null)
				v = LocalVector(t.parent, v);
			v = Quaternion.Inverse(t.localRotation) * v;
			Vector3 s = t.localScale;
			return new Vector3(v.x / s.x, v.y / s.y, v.z / s.z);
		}

		// Ray against a local box (center, size) turned, moved and scaled by the transform: the ray is taken into the
		// box's local space, where the distance along it is kept (affine map), and clipped against the three slabs.
		internal static bool RaycastOrientedBox(Transform t, Vector3 center, Vector3 size, Ray ray, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			if (HasZeroScale(t))
				return false;
			Vector3 lo = t.InverseTransformPoint(ray.origin);
			Vector3 ld = LocalVector(t, ray.direction);
			float tMin = float.NegativeInfinity;
			float tMax = float.PositiveInfinity;
			int hitAxis = -1;
			float hitSign = 0f;
			const float eps = 1e-5f;
			for (int i = 0; i < 3; i++)
			{
				float o = Get(lo, i);
				float d = Get(ld, i);
				float half = Math.Abs(Get(size, i)) * 0.5f;
				float mn = Get(center, i) - half;
				float mx = Get(center, i) + half;
				if (Math.Abs(d) < 1e-12f)
				{
					if (o < mn - eps || o > mx + eps)
						return false;
					continue;
				}
				float t1 = (mn - o) / d;
				float t2 = (mx - o) / d;
				float sign = -1f;
				if (t1 > t2)
				{
					float tmp = t1;
					t1 = t2;
					t2 = tmp;
					sign = 1f;
				}
				if (t1 > tMin)
				{
					tMin = t1;
					hitAxis = i;
					hitSign = sign;
				}
				if (t2 < tMax)
					tMax = t2;
				if (tMin > tMax + eps)
					return false;
			}
			if (hitAxis < 0 || tMin < 0f)
				return false;
			distance = tMin;
			float scaleOnAxis = Get(t.lossyScale, hitAxis);
			normal = t.TransformDirection(Axis(hitAxis, hitSign * Math.Sign(scaleOnAxis))).normalized;
			return true;
		}
	}
}
