// Stands in for 2D Toolkit (tk2d): tk2dBaseSprite and tk2dSprite: the sprite shown (collection, id), color, scale, flips and mesh bounds; no mesh is drawn.
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public partial class tk2dBaseSprite : MonoBehaviour
{
	public enum Anchor
	{
		LowerLeft,
		LowerCenter,
		LowerRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		UpperLeft,
		UpperCenter,
		UpperRight,
	}

	[SerializeField]
	protected tk2dSpriteCollectionData collection;
	[SerializeField]
	protected int _spriteId;
	[SerializeField]
	protected Color _color = new Color(1, 1, 1, 1);
	[SerializeField]
	protected Vector3 _scale = new Vector3(1, 1, 1);
	public BoxCollider boxCollider;

	/// <summary>The definition shown for a sprite name the collection lacks (missing art): that name, no size.</summary>
	tk2dSpriteDefinition missingDefinition;

	public tk2dSpriteCollectionData Collection
	{
		get { return collection; }
		set
		{
			collection = value;
			Build();
		}
	}

	public int spriteId
	{
		get { return missingDefinition != null ? -1 : _spriteId; }
		set
		{
			missingDefinition = null;
			_spriteId = value;
			Build();
		}
	}

	public Color color
	{
		get { return _color; }
		set { _color = value; }
	}

	public Vector3 scale
	{
		get { return _scale; }
		set
		{
			_scale = value;
			Build();
		}
	}

	public bool FlipX
	{
		get { return _scale.x < 0; }
		set { scale = new Vector3(Mathf.Abs(_scale.x) * (value ? -1 : 1), _scale.y, _scale.z); }
	}

	public bool FlipY
	{
		get { return _scale.y < 0; }
		set { scale = new Vector3(_scale.x, Mathf.Abs(_scale.y) * (value ? -1 : 1), _scale.z); }
	}

	/// <summary>The definition of the sprite shown; null when there is no collection and no sprite was set by name.</summary>
	public tk2dSpriteDefinition CurrentSprite
	{
		get
		{
			if (missingDefinition != null)
			{
				return missingDefinition;
			}
			return collection != null && collection.IsValidSpriteId(_spriteId) ? collection.spriteDefinitions[_spriteId] : null;
		}
	}

	public int GetSpriteIdByName(string name)
	{
		return collection == null ? -1 : collection.GetSpriteIdByName(name);
	}

	public bool SetSprite(int newSpriteId)
	{
		spriteId = newSpriteId;
		return collection != null && collection.IsValidSpriteId(newSpriteId);
	}

	/// <summary>Shows the collection's sprite of that name; a name the collection lacks is missing art: kept as a blank sprite with no size, and returns false.</summary>
	public bool SetSprite(string spriteName)
	{
		int id = GetSpriteIdByName(spriteName);
		if (id >= 0)
		{
			spriteId = id;
			return true;
		}
		missingDefinition = new tk2dSpriteDefinition { name = spriteName };
		Build();
		return false;
	}

	protected Vector2 TexelSize
	{
		get
		{
			tk2dSpriteDefinition definition = CurrentSprite;
			return definition == null ? new Vector2(1, 1) : definition.texelSize;
		}
	}

	/// <summary>The mesh's bounds in the sprite's local space, scale included.</summary>
	public virtual Bounds GetBounds()
	{
		tk2dSpriteDefinition definition = CurrentSprite;
		return definition == null ? new Bounds(new Vector3(0, 0, 0), new Vector3(0, 0, 0)) : ScaleBounds(definition.GetBounds());
	}

	public virtual Bounds GetUntrimmedBounds()
	{
		tk2dSpriteDefinition definition = CurrentSprite;
		return definition == null ? new Bounds(new Vector3(0, 0, 0), new Vector3(0, 0, 0)) : ScaleBounds(definition.GetUntrimmedBounds());
	}

	protected Bounds ScaleBounds(Bounds bounds)
	{
		Vector3 c = bounds.center, s = bounds.size;
		return new Bounds(new Vector3(c.x * _scale.x, c.y * _scale.y, c.z * _scale.z),
			new Vector3(Mathf.Abs(s.x * _scale.x), Mathf.Abs(s.y * _scale.y), Mathf.Abs(s.z * _scale.z)));
	}

	/// <summary>The bounds of a rectangle of that size placed by anchor, scale included.</summary>
	protected Bounds AnchoredBounds(Anchor anchor, float width, float height)
	{
		float left = 0, bottom = 0;
		switch (anchor)
		{
			case Anchor.LowerCenter:
			case Anchor.MiddleCenter:
			case Anchor.UpperCenter:
				left = -width / 2;
				break;
			case Anchor.LowerRight:
			case Anchor.MiddleRight:
			case Anchor.UpperRight:
				left = -width;
				break;
		}
		switch (anchor)
		{
			case Anchor.MiddleLeft:
			case Anchor.MiddleCenter:
			case Anchor.MiddleRight:
				bottom = -height / 2;
				break;
			case Anchor.UpperLeft:
			case Anchor.UpperCenter:
			case Anchor.UpperRight:
				bottom = -height;
				break;
		}
		return ScaleBounds(new Bounds(new Vector3(left + width / 2, bottom + height / 2, 0), new Vector3(width, height, 0)));
	}

	/// <summary>Fits the box collider, if the sprite has one, to the sprite's bounds.</summary>
	protected void FitCollider(BoxCollider collider)
	{
		if (collider == null)
		{
			return;
		}
		Bounds bounds = GetBounds();
		float depth = collider.size.z;
		collider.center = new Vector3(bounds.center.x, bounds.center.y, collider.center.z);
		collider.size = new Vector3(bounds.size.x, bounds.size.y, depth);
	}

	/// <summary>Gives the sprite's mesh the sprite's bounds, so that its renderer's bounds are those of the sprite.</summary>
	protected void FitMesh()
	{
		MeshFilter filter = GetComponent<MeshFilter>();
		if (filter != null)
		{
			filter.mesh.bounds = GetBounds();
		}
	}

	/// <summary>Rebuilds the sprite after a change: here, fits its mesh bounds and box collider.</summary>
	public virtual void Build()
	{
		FitMesh();
		FitCollider(boxCollider);
	}

	protected virtual void Awake()
	{
		Build();
	}
}

public partial class tk2dSprite : tk2dBaseSprite
{
}
