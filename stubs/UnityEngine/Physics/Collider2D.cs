// Stands in for Unity (UnityEngine): Collider2D and its shapes (BoxCollider2D, CircleCollider2D, PolygonCollider2D), laid
// in the XY plane of their object (offset, size, radius, points in the object's space, moved, turned and scaled by the transform).
using System;
using System.Collections.Generic;
namespace UnityEngine
{
	public partial class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }

		public Vector2 offset { get; set; }

		// Axis-aligned box in world space around the shape (z at the object's depth, no thickness).
		public Bounds bounds
		{
			get
			{
				float z = transform.position.z;
				List<Vector2[]> paths = WorldPaths();
				float minX = float.PositiveInfinity, minY = float.PositiveInfinity;
				float maxX = float.NegativeInfinity, maxY = float.NegativeInfinity;
				foreach (Vector2[] path in paths)
				{
					foreach (Vector2 p in path)
					{
						minX = Math.Min(minX, p.x);
						minY = Math.Min(minY, p.y);
						maxX = Math.Max(maxX, p.x);
						maxY = Math.Max(maxY, p.y);
					}
				}
				if (minX > maxX)
					return new Bounds(transform.position, Vector3.zero);
				return new Bounds(new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, z), new Vector3(maxX - minX, maxY - minY, 0f));
			}
		}

		// The outline(s) of the shape in world XY.
		internal virtual List<Vector2[]> WorldPaths()
		{
			return new List<Vector2[]>();
		}

		internal List<Vector2[]> ToWorld(IEnumerable<Vector2[]> localPaths)
		{
			List<Vector2[]> result = new List<Vector2[]>();
			foreach (Vector2[] path in localPaths)
			{
				if (path == null)
					continue;
				Vector2[] w = new Vector2[path.Length];
				for (int i = 0; i < path.Length; i++)
					w[i] = transform.TransformPoint(new Vector3(path[i].x + offset.x, path[i].y + offset.y, 0f));
				result.Add(w);
			}
			return result;
		}

		// Whether the world point (x, y) lies inside the shape (even-odd rule over the outlines).
		internal virtual bool ContainsPoint(Vector2 p)
		{
			bool inside = false;
			foreach (Vector2[] path in WorldPaths())
			{
				for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
				{
					Vector2 a = path[i], b = path[j];
					if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)
						inside = !inside;
				}
			}
			return inside;
		}

		// Ray in the XY plane from outside: distance to the nearest outline crossing.
		internal virtual bool IntersectRay(Vector2 origin, Vector2 direction, out float distance, out Vector2 normal)
		{
			distance = float.PositiveInfinity;
			normal = Vector2.zero;
			foreach (Vector2[] path in WorldPaths())
			{
				for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
				{
					Vector2 a = path[j], b = path[i];
					Vector2 e = new Vector2(b.x - a.x, b.y - a.y);
					float den = direction.x * e.y - direction.y * e.x;
					if (Math.Abs(den) < 1e-12f)
						continue;
					Vector2 ao = new Vector2(a.x - origin.x, a.y - origin.y);
					float t = (ao.x * e.y - ao.y * e.x) / den;
					float s = (ao.x * direction.y - ao.y * direction.x) / den;
					if (t < 0f || s < 0f || s > 1f || t >= distance)
						continue;
					distance = t;
					float len = (float)Math.Sqrt(e.x * e.x + e.y * e.y);
					normal = new Vector2(e.y / len, -e.x / len);
					if (normal.x * direction.x + normal.y * direction.y > 0f)
						normal = new Vector2(-normal.x, -normal.y);
				}
			}
			return !float.IsPositiveInfinity(distance);
		}
	}

	public partial class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = new Vector2(1f, 1f);

		// As in Unity: a box added to an object that has a mesh takes the mesh's bounds in its plane
		internal void FitToMesh()
		{
			if (MeshFilter.MeshBounds(this, out Bounds bounds))
			{
				offset = new Vector2(bounds.center.x, bounds.center.y);
				size = new Vector2(bounds.size.x, bounds.size.y);
			}
		}

		internal override List<Vector2[]> WorldPaths()
		{
			float hx = size.x * 0.5f, hy = size.y * 0.5f;
			return ToWorld(new[] { new[] { new Vector2(-hx, -hy), new Vector2(hx, -hy), new Vector2(hx, hy), new Vector2(-hx, hy) } });
		}
	}

	public partial class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;

		Vector2 WorldCenter
		{
			get { return transform.TransformPoint(new Vector3(offset.x, offset.y, 0f)); }
		}

		float WorldRadius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return Math.Abs(radius) * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
			}
		}

		internal override List<Vector2[]> WorldPaths()
		{
			Vector2 c = WorldCenter;
			float r = WorldRadius;
			return new List<Vector2[]> { new[] { new Vector2(c.x - r, c.y - r), new Vector2(c.x + r, c.y - r), new Vector2(c.x + r, c.y + r), new Vector2(c.x - r, c.y + r) } };
		}

		internal override bool ContainsPoint(Vector2 p)
		{
			Vector2 c = WorldCenter;
			float r = WorldRadius;
			float dx = p.x - c.x, dy = p.y - c.y;
			return dx * dx + dy * dy <= r * r;
		}

		internal override bool IntersectRay(Vector2 origin, Vector2 direction, out float distance, out Vector2 normal)
		{
			distance = 0f;
			normal = Vector2.zero;
			Vector2 c = WorldCenter;
			float r = WorldRadius;
			float ox = origin.x - c.x, oy = origin.y - c.y;
			float b = ox * direction.x + oy * direction.y;
			float cc = ox * ox + oy * oy - r * r;
			float disc = b * b - cc;
			if (disc < 0f)
				return false;
			float t = -b - (float)Math.Sqrt(disc);
			if (t < 0f)
				return false;
			distance = t;
			normal = r > 0f ? new Vector2((ox + direction.x * t) / r, (oy + direction.y * t) / r) : Vector2.zero;
			return true;
		}
	}

	public partial class PolygonCollider2D : Collider2D
	{
		List<Vector2[]> m_Paths = new List<Vector2[]> { new Vector2[0] };

		// The first path.
		public Vector2[] points
		{
			get { return (Vector2[])m_Paths[0].Clone(); }
			set { m_Paths[0] = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
		}

		public int pathCount
		{
			get { return m_Paths.Count; }
			set
			{
				while (m_Paths.Count < value)
					m_Paths.Add(new Vector2[0]);
				if (value >= 1 && m_Paths.Count > value)
					m_Paths.RemoveRange(value, m_Paths.Count - value);
			}
		}

		public Vector2[] GetPath(int index)
		{
			return (Vector2[])m_Paths[index].Clone();
		}

		public void SetPath(int index, Vector2[] points)
		{
			if (index >= m_Paths.Count)
				pathCount = index + 1;
			m_Paths[index] = points != null ? (Vector2[])points.Clone() : new Vector2[0];
		}

		internal override List<Vector2[]> WorldPaths()
		{
			return ToWorld(m_Paths);
		}
	}
}
