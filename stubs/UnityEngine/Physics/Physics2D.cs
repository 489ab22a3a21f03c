// Stands in for Unity (UnityEngine): Physics2D, queries on the 2D colliders of the scene in the XY plane (a zero
// direction tests the point; a ray starting inside a shape hits it at distance 0, as in Unity), the ray of a camera
// against them for the mouse events, and the 2D trigger events (OnTriggerEnter2D/Stay2D/Exit2D).
using System;
using System.Collections.Generic;
namespace UnityEngine
{
	public static partial class Physics2D
	{
		static bool IsLive(Collider2D c, int layerMask)
		{
			return c != null && c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy
				&& (layerMask & (1 << c.gameObject.layer)) != 0;
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
		{
			RaycastHit2D best = default(RaycastHit2D);
			float len = (float)Math.Sqrt(direction.x * direction.x + direction.y * direction.y);
			Vector2 dir = len > 0f ? new Vector2(direction.x / len, direction.y / len) : Vector2.zero;
			foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
			{
				if (!IsLive(c, Physics.DefaultRaycastLayers))
					continue;
				float distance;
				Vector2 normal;
				if (c.ContainsPoint(origin))
				{
					distance = 0f;
					normal = new Vector2(-dir.x, -dir.y);
				}
				else if (len == 0f || !c.IntersectRay(origin, dir, out distance, out normal))
					continue;
				// at an equal distance, the collider nearest the camera (lowest z) first, as Unity sorts them
				if (best.collider == null || distance < best.distance
					|| (distance == best.distance && c.transform.position.z < best.collider.transform.position.z))
				{
					best = new RaycastHit2D();
					best.collider = c;
					best.distance = distance;
					best.point = new Vector2(origin.x + dir.x * distance, origin.y + dir.y * distance);
					best.normal = normal;
				}
			}
			return best;
		}

		// The nearest 2D collider that a 3D ray meets where it crosses the collider's plane (z of its object).
		internal static Collider2D GetRayIntersection(Ray ray, float maxDistance)
		{
			Collider2D best = null;
			float bestDistance = float.PositiveInfinity;
			if (Math.Abs(ray.direction.z) < 1e-9f)
				return null;
			foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
			{
				if (!IsLive(c, Physics.DefaultRaycastLayers))
					continue;
				float t = (c.transform.position.z - ray.origin.z) / ray.direction.z;
				if (t < 0f || t > maxDistance || t >= bestDistance)
					continue;
				Vector3 p = ray.origin + ray.direction * t;
				if (c.ContainsPoint(new Vector2(p.x, p.y)))
				{
					best = c;
					bestDistance = t;
				}
			}
			return best;
		}

		static HashSet<(Collider2D, Collider2D)> s_Touching = new HashSet<(Collider2D, Collider2D)>();

		static bool Overlap(Collider2D a, Collider2D b)
		{
			Bounds ba = a.bounds, bb = b.bounds;
			if (ba.min.x > bb.max.x || bb.min.x > ba.max.x || ba.min.y > bb.max.y || bb.min.y > ba.max.y)
				return false;
			return true;
		}

		// One physics step, as Physics.UpdateTriggers, for the 2D colliders (one of the pair a trigger, one with a Rigidbody2D;
		// the shapes meet when their boxes in the XY plane do).
		internal static void UpdateTriggers()
		{
			List<Collider2D> live = new List<Collider2D>();
			bool anyTrigger = false;
			foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
			{
				if (c != null && c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy)
				{
					live.Add(c);
					anyTrigger |= c.isTrigger;
				}
			}
			HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
			if (anyTrigger)
			{
				Rigidbody2D[] bodies = new Rigidbody2D[live.Count];
				for (int i = 0; i < live.Count; i++)
					bodies[i] = live[i].GetComponentInParent<Rigidbody2D>();
				for (int i = 0; i < live.Count; i++)
				{
					for (int j = i + 1; j < live.Count; j++)
					{
						if (!live[i].isTrigger && !live[j].isTrigger)
							continue;
						if (bodies[i] == null && bodies[j] == null || bodies[i] == bodies[j])
							continue;
						if (Overlap(live[i], live[j]))
							now.Add((live[i], live[j]));
					}
				}
			}
			ColliderMath.SendTriggerMessages(s_Touching, now, live, "2D");
			s_Touching = now;
		}

		internal static void ResetState()
		{
			s_Touching.Clear();
		}
	}
}
