// Stands in for Unity (UnityEngine): Mesh (keeps its vertices, triangles, uv, colours and normals; bounds and normals are computed) and MeshFilter.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		int[] m_Triangles = new int[0];
		Vector2[] m_Uv = new Vector2[0];
		Vector2[] m_Uv2 = new Vector2[0];
		Color[] m_Colors = new Color[0];
		Vector3[] m_Normals = new Vector3[0];
		Bounds m_Bounds;
		internal MeshFilter m_Owner;

		public Mesh()
		{
			name = "";
		}

		public int vertexCount { get { return m_Vertices.Length; } }

		// Setting the vertices recomputes the bounds, as Unity does.
		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set
			{
				m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
				RecalculateBounds();
			}
		}

		public int[] triangles
		{
			get { return (int[])m_Triangles.Clone(); }
			set
			{
				var t = value == null ? new int[0] : (int[])value.Clone();
				// A wrong count or index throws here; Unity logs an error and leaves the triangles
				// as they were.
				if (t.Length % 3 != 0)
				{
					throw new ArgumentException("Mesh.triangles: the number of indices must be a multiple of 3");
				}
				foreach (int i in t)
				{
					if (i < 0 || i >= m_Vertices.Length)
					{
						throw new ArgumentException("Mesh.triangles: some indices are referencing out of bounds vertices");
					}
				}
				m_Triangles = t;
			}
		}

		public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { m_Uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }
		public Vector2[] uv2 { get { return (Vector2[])m_Uv2.Clone(); } set { m_Uv2 = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }
		public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
		public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = value == null ? new Color[0] : (Color[])value.Clone(); } }

		public Color32[] colors32
		{
			get
			{
				var c = new Color32[m_Colors.Length];
				for (int i = 0; i < c.Length; i++)
				{
					c[i] = m_Colors[i];
				}
				return c;
			}
			set
			{
				m_Colors = new Color[value == null ? 0 : value.Length];
				for (int i = 0; i < m_Colors.Length; i++)
				{
					m_Colors[i] = value[i];
				}
			}
		}

		public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

		public void SetVertices(List<Vector3> inVertices)
		{
			vertices = inVertices.ToArray();
		}

		public void SetTriangles(int[] inTriangles, int submesh)
		{
			// The submesh index is ignored: the indices become the one triangle list, where Unity
			// sets only the given submesh's triangles.
			triangles = inTriangles;
		}

		public void SetTriangles(List<int> inTriangles, int submesh)
		{
			triangles = inTriangles.ToArray();
		}

		public void SetUVs(int channel, List<Vector2> uvs)
		{
			// Channels other than 0 and 1 are dropped without a word; Unity keeps up to eight UV
			// channels.
			if (channel == 0)
			{
				uv = uvs.ToArray();
			}
			else if (channel == 1)
			{
				uv2 = uvs.ToArray();
			}
		}

		public void SetColors(List<Color> inColors)
		{
			colors = inColors.ToArray();
		}

		public void Clear()
		{
			Clear(true);
		}

		public void Clear(bool keepVertexLayout)
		{
			// keepVertexLayout is ignored and every array and the bounds are reset; in Unity the
			// flag only decides whether the vertex attribute layout survives.
			m_Vertices = new Vector3[0];
			m_Triangles = new int[0];
			m_Uv = new Vector2[0];
			m_Uv2 = new Vector2[0];
			m_Colors = new Color[0];
			m_Normals = new Vector3[0];
			m_Bounds = default(Bounds);
		}

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0)
			{
				m_Bounds = default(Bounds);
				return;
			}
			Vector3 min = m_Vertices[0];
			Vector3 max = m_Vertices[0];
			for (int i = 1; i < m_Vertices.Length; i++)
			{
				min = Vector3.Min(min, m_Vertices[i]);
				max = Vector3.Max(max, m_Vertices[i]);
			}
			var b = new Bounds();
			b.SetMinMax(min, max);
			m_Bounds = b;
		}

		// Each vertex normal is the normalized sum of the normals of the triangles that use it.
		public void RecalculateNormals()
		{
			var n = new Vector3[m_Vertices.Length];
			for (int t = 0; t + 2 < m_Triangles.Length; t += 3)
			{
				int a = m_Triangles[t], b = m_Triangles[t + 1], c = m_Triangles[t + 2];
				Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
				n[a] = n[a] + face;
				n[b] = n[b] + face;
				n[c] = n[c] + face;
			}
			for (int i = 0; i < n.Length; i++)
			{
				n[i] = n[i].normalized;
			}
			m_Normals = n;
		}

		internal Mesh Copy()
		{
			var m = new Mesh();
			m.name = name;
			m.m_Vertices = (Vector3[])m_Vertices.Clone();
			m.m_Triangles = (int[])m_Triangles.Clone();
			m.m_Uv = (Vector2[])m_Uv.Clone();
			m.m_Uv2 = (Vector2[])m_Uv2.Clone();
			m.m_Colors = (Color[])m_Colors.Clone();
			m.m_Normals = (Vector3[])m_Normals.Clone();
			m.m_Bounds = m_Bounds;
			return m;
		}
	}

	public partial class MeshFilter : Component
	{
		Mesh m_SharedMesh;

		public Mesh sharedMesh { get { return m_SharedMesh; } set { m_SharedMesh = value; } }

		// the bounds of the mesh on the object, where it has one that is not empty (a collider added to it takes them)
		internal static bool MeshBounds(Component component, out Bounds bounds)
		{
			MeshFilter filter = component.GetComponent<MeshFilter>();
			bounds = filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : default(Bounds);
			return bounds.size != Vector3.zero;
		}

		// As in Unity: the filter's own mesh; a mesh it does not own yet (shared, or copied over by Instantiate) is
		// duplicated the first time, an empty one is made when there is none.
		public Mesh mesh
		{
			get
			{
				if (m_SharedMesh == null)
				{
					m_SharedMesh = new Mesh();
					m_SharedMesh.m_Owner = this;
				}
				else if (!ReferenceEquals(m_SharedMesh.m_Owner, this))
				{
					m_SharedMesh = m_SharedMesh.Copy();
					m_SharedMesh.m_Owner = this;
				}
				return m_SharedMesh;
			}
			set
			{
				m_SharedMesh = value;
				if (value != null)
				{
					value.m_Owner = this;
				}
			}
		}
	}
}
