// Stands in for 2D Toolkit (tk2d): tk2dSlicedSprite, tk2dTiledSprite, tk2dClippedSprite: sprites sized by dimensions and anchor (or clipped by a rect), with their bounds and box collider.
using UnityEngine;

public partial class tk2dSlicedSprite : tk2dBaseSprite
{
	[SerializeField]
	Vector2 _dimensions = new Vector2(50, 50);
	[SerializeField]
	Anchor _anchor = Anchor.LowerLeft;
	[SerializeField]
	bool _createBoxCollider;
	public float borderLeft = 0.2f, borderRight = 0.2f, borderTop = 0.2f, borderBottom = 0.2f;

	/// <summary>Size in texels.</summary>
	public Vector2 dimensions
	{
		get { return _dimensions; }
		set
		{
			_dimensions = value;
			Build();
		}
	}

	public Anchor anchor
	{
		get { return _anchor; }
		set
		{
			_anchor = value;
			Build();
		}
	}

	/// <summary>When set, the sprite keeps a BoxCollider the size of its bounds.</summary>
	public bool CreateBoxCollider
	{
		get { return _createBoxCollider; }
		set
		{
			_createBoxCollider = value;
			Build();
		}
	}

	public void SetBorder(float left, float bottom, float right, float top)
	{
		borderLeft = left;
		borderBottom = bottom;
		borderRight = right;
		borderTop = top;
		Build();
	}

	public override Bounds GetBounds()
	{
		Vector2 texel = TexelSize;
		return AnchoredBounds(_anchor, _dimensions.x * texel.x, _dimensions.y * texel.y);
	}

	public override Bounds GetUntrimmedBounds()
	{
		return GetBounds();
	}

	public override void Build()
	{
		if (_createBoxCollider && boxCollider == null)
		{
			boxCollider = GetComponent<BoxCollider>();
			if (boxCollider == null)
			{
				// Unity fits a BoxCollider added to an object with a mesh to the mesh's bounds: the sprite's flat mesh, no depth
				boxCollider = gameObject.AddComponent<BoxCollider>();
				boxCollider.size = Vector3.zero;
			}
		}
		FitMesh();
		FitCollider(boxCollider);
	}
}

public partial class tk2dTiledSprite : tk2dBaseSprite
{
	[SerializeField]
	Vector2 _dimensions = new Vector2(50, 50);
	[SerializeField]
	Anchor _anchor = Anchor.LowerLeft;

	public Vector2 dimensions
	{
		get { return _dimensions; }
		set
		{
			_dimensions = value;
			Build();
		}
	}

	public Anchor anchor
	{
		get { return _anchor; }
		set
		{
			_anchor = value;
			Build();
		}
	}

	public override Bounds GetBounds()
	{
		Vector2 texel = TexelSize;
		return AnchoredBounds(_anchor, _dimensions.x * texel.x, _dimensions.y * texel.y);
	}

	public override Bounds GetUntrimmedBounds()
	{
		return GetBounds();
	}
}

public partial class tk2dClippedSprite : tk2dBaseSprite
{
	public Vector2 clipBottomLeft = new Vector2(0, 0);
	public Vector2 clipTopRight = new Vector2(1, 1);

	/// <summary>The part of the sprite shown, in fractions of its untrimmed rect.</summary>
	public Rect ClipRect
	{
		get { return new Rect(clipBottomLeft.x, clipBottomLeft.y, clipTopRight.x - clipBottomLeft.x, clipTopRight.y - clipBottomLeft.y); }
		set
		{
			clipBottomLeft = new Vector2(value.x, value.y);
			clipTopRight = new Vector2(value.x + value.width, value.y + value.height);
			Build();
		}
	}

	public override Bounds GetBounds()
	{
		tk2dSpriteDefinition definition = CurrentSprite;
		if (definition == null)
		{
			return new Bounds(new Vector3(0, 0, 0), new Vector3(0, 0, 0));
		}
		Bounds full = definition.GetUntrimmedBounds();
		float minX = full.center.x - full.size.x / 2, minY = full.center.y - full.size.y / 2;
		float x0 = minX + full.size.x * clipBottomLeft.x, x1 = minX + full.size.x * clipTopRight.x;
		float y0 = minY + full.size.y * clipBottomLeft.y, y1 = minY + full.size.y * clipTopRight.y;
		return ScaleBounds(new Bounds(new Vector3((x0 + x1) / 2, (y0 + y1) / 2, full.center.z), new Vector3(x1 - x0, y1 - y0, full.size.z)));
	}
}
