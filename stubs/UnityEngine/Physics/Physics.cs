// Stands in for Unity (UnityEngine): Physics, ray queries against the colliders of the scene (enabled colliders on
// active objects, in world space; the "Ignore Raycast" layer is left out unless a layer mask asks for it), gravity,
// and the trigger events (OnTriggerEnter/Stay/Exit) between overlapping colliders when one is a trigger and one has a Rigidbody.
using System;
using System.Collections.Generic;
namespace UnityEngine
{
	public static partial class Physics
	{
		internal const int IgnoreRaycastLayer = 1 << 2;
		internal const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = default(RaycastHit);
			bool found = false;
			foreach (RaycastHit hit in Cast(ray, maxDistance, layerMask))
			{
				if (!found || Nearer(hit, hitInfo))
				{
					hitInfo = hit;
					found = true;
				}
			}
			return found;
		}

		// The nearer of two hits; at one distance a child (a button on its panel) lies over its parent, as it is drawn over it
		static bool Nearer(RaycastHit hit, RaycastHit than)
		{
			Transform a = hit.collider.transform, b = than.collider.transform;
			if (Math.Abs(hit.distance - than.distance) <= 1e-3f && (IsBelow(a, b) || IsBelow(b, a)))
				return IsBelow(a, b);
			return hit.distance < than.distance;
		}

		static bool IsBelow(Transform child, Transform parent)
		{
			for (Transform t = child.parent; t != null; t = t.parent)
			{
				if (t == parent)
					return true;
			}
			return false;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
		}

		// Every collider along the ray, in no particular order (as Unity: here the order of the scene).
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(ray, maxDistance, layerMask).ToArray();
		}

		static bool IsLive(Collider c)
		{
			return c != null && c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy;
		}

		static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			Vector3 d = ray.direction;
			if (d.x == 0f && d.y == 0f && d.z == 0f)
				return hits;
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				if (!IsLive(c) || (layerMask & (1 << c.gameObject.layer)) == 0)
					continue;
				float distance;
				Vector3 normal;
				if (!c.IntersectRay(ray, out distance, out normal) || distance > maxDistance)
					continue;
				RaycastHit hit = new RaycastHit();
				hit.collider = c;
				hit.distance = distance;
				hit.point = ray.origin + ray.direction * distance;
				hit.normal = normal;
				hit.textureCoord = c.TextureCoordAt(hit.point);
				hits.Add(hit);
			}
			return hits;
		}

		// Pairs (first, second) that touched at the last step; the trigger events go from their changes.
		static HashSet<(Collider, Collider)> s_Touching = new HashSet<(Collider, Collider)>();

		static bool Overlap(Bounds a, Bounds b)
		{
			Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
			return amin.x <= bmax.x && bmin.x <= amax.x && amin.y <= bmax.y && bmin.y <= amax.y && amin.z <= bmax.z && bmin.z <= amax.z;
		}

		// One physics step: OnTriggerEnter for pairs that begin to overlap, OnTriggerStay while they do, OnTriggerExit
		// when they part (not when one is disabled or destroyed, as in Unity). Sent to both objects.
		internal static void UpdateTriggers()
		{
			List<Collider> live = new List<Collider>();
			bool anyTrigger = false;
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				if (IsLive(c))
				{
					live.Add(c);
					anyTrigger |= c.isTrigger;
				}
			}
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			if (anyTrigger)
			{
				Rigidbody[] bodies = new Rigidbody[live.Count];
				Bounds[] boxes = new Bounds[live.Count];
				for (int i = 0; i < live.Count; i++)
				{
					bodies[i] = live[i].attachedRigidbody;
					boxes[i] = live[i].bounds;
				}
				for (int i = 0; i < live.Count; i++)
				{
					for (int j = i + 1; j < live.Count; j++)
					{
						if (!live[i].isTrigger && !live[j].isTrigger)
							continue;
						if (bodies[i] == null && bodies[j] == null || bodies[i] == bodies[j])
							continue;
						if (Overlap(boxes[i], boxes[j]))
							now.Add((live[i], live[j]));
					}
				}
			}
			ColliderMath.SendTriggerMessages(s_Touching, now, live, "");
			s_Touching = now;
		}

		internal static void ResetState()
		{
			s_Touching.Clear();
		}
	}
}
