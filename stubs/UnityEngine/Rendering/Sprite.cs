// Stands in for Unity (UnityEngine): Sprite, a rectangle of a texture with a pivot and a pixels-per-unit scale.
namespace UnityEngine
{
	public enum SpriteMeshType
	{
		FullRect = 0,
		Tight = 1,
	}

	public enum SpriteDrawMode
	{
		Simple = 0,
		Sliced = 1,
		Tiled = 2,
	}

	public partial class Sprite : Object
	{
		Texture2D m_Texture;
		Rect m_Rect;
		Vector2 m_Pivot;
		float m_PixelsPerUnit;
		Vector4 m_Border;
		SpriteMeshType m_MeshType;

		// Blank placeholder (missing art): a sprite over a blank texture.
		Sprite()
		{
			m_Texture = (Texture2D)System.Activator.CreateInstance(typeof(Texture2D), true);
			m_Rect = new Rect(0, 0, m_Texture.width, m_Texture.height);
			m_Pivot = new Vector2(m_Rect.width / 2, m_Rect.height / 2);
			m_PixelsPerUnit = 100;
			name = "";
		}

		Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, SpriteMeshType meshType, Vector4 border)
		{
			m_Texture = texture;
			m_Rect = rect;
			// Given normalized (0..1 of the rect), kept in pixels from the rect's corner as Unity reports it.
			m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			m_PixelsPerUnit = pixelsPerUnit;
			m_MeshType = meshType;
			m_Border = border;
			name = "";
		}

		// A sprite of vector geometry (Unity.VectorGraphics): it has no texture, only its rectangle.
		internal static Sprite FromGeometry(Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			var sprite = new Sprite(null, rect, pivot, pixelsPerUnit > 0 ? pixelsPerUnit : 100f, SpriteMeshType.Tight, Vector4.zero);
			return sprite;
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude)
		{
			return Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero);
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
		{
			return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
		{
			if (texture == null)
			{
				return null;
			}
			if (rect.x < 0 || rect.y < 0 || rect.x + rect.width > texture.width || rect.y + rect.height > texture.height)
			{
				throw new System.ArgumentException("Could not create sprite: the rectangle is outside the texture");
			}
			if (pixelsPerUnit <= 0)
			{
				throw new System.ArgumentException("Could not create sprite: pixelsPerUnit must be positive");
			}
			return new Sprite(texture, rect, pivot, pixelsPerUnit, meshType, border);
		}

		public Texture2D texture { get { return m_Texture; } }
		public Rect rect { get { return m_Rect; } }
		public Rect textureRect { get { return m_Rect; } }
		public Vector2 pivot { get { return m_Pivot; } }
		public float pixelsPerUnit { get { return m_PixelsPerUnit; } }
		public Vector4 border { get { return m_Border; } }
		public SpriteMeshType meshType { get { return m_MeshType; } }

		// In local units: the rect scaled by pixelsPerUnit, placed so that the pivot is at the origin.
		public Bounds bounds
		{
			get
			{
				var size = new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0);
				var center = new Vector3((m_Rect.width / 2 - m_Pivot.x) / m_PixelsPerUnit, (m_Rect.height / 2 - m_Pivot.y) / m_PixelsPerUnit, 0);
				return new Bounds(center, size);
			}
		}
	}
}
