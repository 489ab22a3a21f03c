// Stands in for Unity (UnityEngine): Renderer, MeshRenderer, SpriteRenderer and LineRenderer; they keep their state and
// compute their world bounds from the mesh, sprite or points and the transform (nothing is drawn).
using System;

namespace UnityEngine
{
	public enum MotionVectorGenerationMode
	{
		Camera = 0,
		Object = 1,
		ForceNoMotion = 2,
	}

	public partial class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		MaterialPropertyBlock m_Block;

		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingLayerID { get; set; }
		public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;
		public MotionVectorGenerationMode motionVectorGenerationMode { get; set; } = MotionVectorGenerationMode.Object;

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				if (m_Materials.Length == 0)
				{
					m_Materials = new Material[1];
				}
				m_Materials[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		// As in Unity: reading material(s) gives this renderer its own copies of the materials it does not own yet
		// (shared ones, or ones Instantiate copied over; a default material when it has none); setting it makes the
		// given material this renderer's own.
		public Material material
		{
			get
			{
				Instance();
				return m_Materials[0];
			}
			set
			{
				sharedMaterial = value;
				Own(value);
			}
		}

		public Material[] materials
		{
			get
			{
				Instance();
				return (Material[])m_Materials.Clone();
			}
			set
			{
				sharedMaterials = value;
				foreach (var m in m_Materials)
				{
					Own(m);
				}
			}
		}

		void Own(Material m)
		{
			if ((object)m != null)
			{
				m.m_Owner = this;
			}
		}

		void Instance()
		{
			if (m_Materials.Length == 0)
			{
				m_Materials = new Material[] { new Material(Shader.Find(DefaultShaderName)) };
				Own(m_Materials[0]);
			}
			for (int i = 0; i < m_Materials.Length; i++)
			{
				if (m_Materials[i] != null && !ReferenceEquals(m_Materials[i].m_Owner, this))
				{
					var copy = new Material(m_Materials[i]);
					copy.name = m_Materials[i].name.EndsWith(" (Instance)") ? m_Materials[i].name : m_Materials[i].name + " (Instance)";
					Own(copy);
					m_Materials[i] = copy;
				}
			}
		}

		internal virtual string DefaultShaderName { get { return "Standard"; } }

		public bool HasPropertyBlock()
		{
			return m_Block != null && !m_Block.isEmpty;
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			if (properties == null)
			{
				m_Block = null;
				return;
			}
			m_Block = new MaterialPropertyBlock();
			m_Block.m_Props.CopyFrom(properties.m_Props);
		}

		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			dest.Clear();
			if (m_Block != null)
			{
				dest.m_Props.CopyFrom(m_Block.m_Props);
			}
		}

		// The world-space box around what the renderer shows.
		public Bounds bounds { get { return WorldBounds(); } }

		internal virtual Bounds WorldBounds()
		{
			Bounds local;
			if (!LocalBounds(out local))
			{
				return new Bounds(transform.position, Vector3.zero);
			}
			return ToWorld(local);
		}

		internal virtual bool LocalBounds(out Bounds local)
		{
			local = default(Bounds);
			return false;
		}

		internal Bounds ToWorld(Bounds local)
		{
			Vector3 min = local.min;
			Vector3 max = local.max;
			Vector3 wmin = default(Vector3), wmax = default(Vector3);
			for (int i = 0; i < 8; i++)
			{
				var corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
				Vector3 w = transform.TransformPoint(corner);
				wmin = i == 0 ? w : Vector3.Min(wmin, w);
				wmax = i == 0 ? w : Vector3.Max(wmax, w);
			}
			var b = new Bounds();
			b.SetMinMax(wmin, wmax);
			return b;
		}
	}

	public partial class MeshRenderer : Renderer
	{
		internal override bool LocalBounds(out Bounds local)
		{
			var filter = GetComponent<MeshFilter>();
			if (filter == null || filter.sharedMesh == null)
			{
				local = default(Bounds);
				return false;
			}
			local = filter.sharedMesh.bounds;
			return true;
		}
	}

	public partial class SpriteRenderer : Renderer
	{
		Sprite m_Sprite;
		Vector2 m_Size;

		public Color color { get; set; } = new Color(1, 1, 1, 1);
		public bool flipX { get; set; }
		public bool flipY { get; set; }
		public SpriteDrawMode drawMode { get; set; } = SpriteDrawMode.Simple;

		internal override string DefaultShaderName { get { return "Sprites/Default"; } }

		// Setting a sprite sets the size to the sprite's, as Unity does.
		public Sprite sprite
		{
			get { return m_Sprite; }
			set
			{
				m_Sprite = value;
				if (value != null)
				{
					m_Size = value.bounds.size;
				}
			}
		}

		// In Simple mode the size is the sprite's own; Sliced and Tiled draw the sprite at the size set here.
		public Vector2 size
		{
			get
			{
				if (drawMode == SpriteDrawMode.Simple)
				{
					return m_Sprite == null ? Vector2.zero : (Vector2)m_Sprite.bounds.size;
				}
				return m_Size;
			}
			set { m_Size = value; }
		}

		internal override bool LocalBounds(out Bounds local)
		{
			if (m_Sprite == null)
			{
				local = default(Bounds);
				return false;
			}
			Bounds sb = m_Sprite.bounds;
			Vector3 center = sb.center;
			Vector3 sz = sb.size;
			if (drawMode != SpriteDrawMode.Simple)
			{
				// Scaled about the pivot to the set size.
				float sx = sz.x == 0 ? 0 : m_Size.x / sz.x;
				float sy = sz.y == 0 ? 0 : m_Size.y / sz.y;
				center = new Vector3(center.x * sx, center.y * sy, center.z);
				sz = new Vector3(m_Size.x, m_Size.y, sz.z);
			}
			if (flipX)
			{
				center.x = -center.x;
			}
			if (flipY)
			{
				center.y = -center.y;
			}
			local = new Bounds(center, sz);
			return true;
		}
	}

	public partial class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[0];
		Gradient m_ColorGradient;

		public bool useWorldSpace { get; set; } = true;
		public bool loop { get; set; }
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public float widthMultiplier { get; set; } = 1f;
		public Color startColor { get; set; } = new Color(1, 1, 1, 1);
		public Color endColor { get; set; } = new Color(1, 1, 1, 1);
		public int numCapVertices { get; set; }
		public int numCornerVertices { get; set; }

		internal override string DefaultShaderName { get { return "Sprites/Default"; } }

		// Keeps the gradient given; startColor/endColor stay as they were set.
		public Gradient colorGradient
		{
			get { return m_ColorGradient; }
			set { m_ColorGradient = value; }
		}

		// Growing keeps the old points (new ones at the origin), shrinking drops the last ones.
		public int positionCount
		{
			get { return m_Positions.Length; }
			set
			{
				if (value < 0)
				{
					value = 0;
				}
				Array.Resize(ref m_Positions, value);
			}
		}

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= m_Positions.Length)
			{
				throw new ArgumentOutOfRangeException("index", "LineRenderer.SetPosition index out of bounds");
			}
			m_Positions[index] = position;
		}

		public Vector3 GetPosition(int index)
		{
			if (index < 0 || index >= m_Positions.Length)
			{
				throw new ArgumentOutOfRangeException("index", "LineRenderer.GetPosition index out of bounds");
			}
			return m_Positions[index];
		}

		// Sets as many points as positionCount allows, as Unity does.
		public void SetPositions(Vector3[] positions)
		{
			int n = Math.Min(positions.Length, m_Positions.Length);
			Array.Copy(positions, m_Positions, n);
		}

		public int GetPositions(Vector3[] positions)
		{
			int n = Math.Min(positions.Length, m_Positions.Length);
			Array.Copy(m_Positions, positions, n);
			return n;
		}

		// Points in world space when useWorldSpace, else in the transform's space; widened by half the line width.
		internal override Bounds WorldBounds()
		{
			if (m_Positions.Length == 0)
			{
				return new Bounds(transform.position, Vector3.zero);
			}
			Vector3 min = m_Positions[0], max = m_Positions[0];
			foreach (var p in m_Positions)
			{
				min = Vector3.Min(min, p);
				max = Vector3.Max(max, p);
			}
			float half = Math.Max(startWidth, endWidth) * widthMultiplier / 2;
			var pad = new Vector3(half, half, half);
			var b = new Bounds();
			b.SetMinMax(min - pad, max + pad);
			return useWorldSpace ? b : ToWorld(b);
		}
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1,
		TwoSided = 2,
		ShadowsOnly = 3,
	}
}
