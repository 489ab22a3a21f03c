// Stands in for 2D Toolkit (tk2d): tk2dUIMask (its size, anchor, depth and box collider, rebuilt when they change) and tk2dTileMap (its size in partitions); nothing is drawn.
using UnityEngine;

public partial class tk2dUIMask : MonoBehaviour
{
	public tk2dBaseSprite.Anchor anchor = tk2dBaseSprite.Anchor.MiddleCenter;
	public Vector2 size = new Vector2(1, 1);
	public float depth = 1;
	public bool createBoxCollider = true;

	BoxCollider m_collider;   // the collider the mask made

	tk2dBaseSprite.Anchor m_builtAnchor;
	Vector2 m_builtSize;
	float m_builtDepth;
	bool m_builtCollider;

	void Awake()
	{
		Build();
	}

	// as tk2d keeps its mask mesh and collider to the values set on it: a change of anchor, size, depth or collider rebuilds it
	void Update()
	{
		if (anchor != m_builtAnchor || size != m_builtSize || depth != m_builtDepth || createBoxCollider != m_builtCollider)
		{
			Build();
		}
	}

	/// <summary>Rebuilds the mask: when createBoxCollider, as tk2d does, a thin BoxCollider over its rect (placed by anchor), depth in front of it.</summary>
	public void Build()
	{
		m_builtAnchor = anchor;
		m_builtSize = size;
		m_builtDepth = depth;
		m_builtCollider = createBoxCollider;
		if (!createBoxCollider)
		{
			// a mask rebuilt without its collider (switched off after Awake built it) drops the one it made
			if (m_collider != null)
			{
				DestroyImmediate(m_collider);
				m_collider = null;
			}
			return;
		}
		BoxCollider boxCollider = GetComponent<BoxCollider>();
		if (boxCollider == null)
		{
			boxCollider = m_collider = gameObject.AddComponent<BoxCollider>();
		}
		float x = 0, y = 0;
		switch (anchor)
		{
			case tk2dBaseSprite.Anchor.LowerLeft:
			case tk2dBaseSprite.Anchor.MiddleLeft:
			case tk2dBaseSprite.Anchor.UpperLeft:
				x = size.x / 2;
				break;
			case tk2dBaseSprite.Anchor.LowerRight:
			case tk2dBaseSprite.Anchor.MiddleRight:
			case tk2dBaseSprite.Anchor.UpperRight:
				x = -size.x / 2;
				break;
		}
		switch (anchor)
		{
			case tk2dBaseSprite.Anchor.LowerLeft:
			case tk2dBaseSprite.Anchor.LowerCenter:
			case tk2dBaseSprite.Anchor.LowerRight:
				y = size.y / 2;
				break;
			case tk2dBaseSprite.Anchor.UpperLeft:
			case tk2dBaseSprite.Anchor.UpperCenter:
			case tk2dBaseSprite.Anchor.UpperRight:
				y = -size.y / 2;
				break;
		}
		boxCollider.center = new Vector3(x, y, -depth);
		boxCollider.size = new Vector3(size.x, size.y, 0.0002f);
	}
}

public partial class tk2dTileMap : MonoBehaviour
{
	public int width = 128;
	public int height = 128;
	public int partitionSizeX = 32;
	public int partitionSizeY = 32;
}
