using Cyvibex.Utils;
using UnityEngine;

namespace Cyvibex.TaskScripts
{
/// <summary>
/// A piece of the jigsaw (a sticker or a tile). Pieces joined together form a tree of transforms: the root of the
/// tree (the master) carries the others, so the group moves as one.
/// </summary>
public class JigsawItem : MonoBehaviour
{
	/// <summary> Ids of the neighbour pieces in the picture, -1 where the piece lies on the picture's edge. </summary>
	public struct Neighbours { public int top, right, bottom, left; }
	/// <summary> Which sides of the piece now meet the matching side of their neighbour. </summary>
	public struct Sides { public bool top, right, bottom, left; }

	/// <summary>
	/// Worked number: with this step, the piece with id 25 sits 0.25 nearer the camera than pos.z.
	/// </summary>
	private const float ZStepById = 0.01f;

	public int id;
	public SunSprite image;
	public Vector3 homePos;
	/// <summary> top, right, bottom, left sides (null where there is no neighbour or it is joined already) </summary>
	public JigsawIntersection[] borders = new JigsawIntersection[4];

	private Neighbours connectTarget;

	public Neighbours ConnectTarget { get { return connectTarget; } }

	public Sides CanConnect
	{
		get
		{
			return new Sides
			{
				top = IsTouching(0),
				right = IsTouching(1),
				bottom = IsTouching(2),
				left = IsTouching(3)
			};
		}
	}

	/// <summary> The piece is the root of its group. </summary>
	public bool IsMaster
	{
		// GetComponentInParent starts at the parent itself, so any JigsawItem on the parent or
		// above it makes this piece a carried one.
		get { return transform.parent == null || transform.parent.GetComponentInParent<JigsawItem>() == null; }
	}

	/// <summary> Number of the pieces carried by this one. </summary>
	public int ChildCount
	{
		// The list includes this piece itself and inactive children, hence the -1. A lone piece
		// gives 0.
		get { return GetComponentsInChildren<JigsawItem>(true).Length - 1; }
	}

	/// <summary> Size of one piece (its cell in the picture). </summary>
	public Vector2 Size
	{
		get
		{
			BoxCollider box = GetComponent<BoxCollider>();
			if (box != null) { return new Vector2(box.size.x, box.size.y); }
			return image != null ? image.Size : Vector2.zero;
		}
	}

	/// <summary> World bounds of this piece and the pieces it carries. </summary>
	public Bounds Bounds
	{
		get
		{
			// Only active pieces are counted. The first entry is this piece itself, so items
			// always holds at least one entry.
			JigsawItem[] items = GetComponentsInChildren<JigsawItem>();
			Bounds bounds = items[0].OwnBounds();
			for (int i = 1; i < items.Length; i++)
			{
				Bounds other = items[i].OwnBounds();
				bounds.Encapsulate(other.min);
				bounds.Encapsulate(other.max);
			}
			return bounds;
		}
	}

	public static JigsawItem Init(Transform itemTrf, Vector2Int geometry, int col, int row)
	{
		JigsawItem item = itemTrf.gameObject.AddComponent<JigsawItem>();
		// Row-major id: in a 4-column grid, col 2 row 1 gives 6, with neighbours top 2, right 7,
		// bottom 10, left 5.
		item.id = row * geometry.x + col;
		item.connectTarget = new Neighbours
		{
			top = row > 0 ? item.id - geometry.x : -1,
			right = col < geometry.x - 1 ? item.id + 1 : -1,
			bottom = row < geometry.y - 1 ? item.id + geometry.x : -1,
			left = col > 0 ? item.id - 1 : -1
		};
		return item;
	}

	/// <summary>
	/// Makes this piece the master of its group (the pieces it was carried by become carried by it) and puts the
	/// group under newParent, unless newParent belongs to the group itself.
	/// </summary>
	public void SetParent(Transform newParent)
	{
		// Re-rooting comes first. Even when the early return below is taken, the piece stays
		// master of its group.
		Transform outer = MakeMaster();
		// newParent inside this piece's own subtree would make a cycle, so the group is then left
		// where it is.
		for (Transform t = newParent; t != null; t = t.parent)
		{
			if (t == transform) { return; }
		}
		// With null, the group stays under the transform that held the old master. World placement
		// is kept either way.
		transform.SetParent(newParent != null ? newParent : outer, true);
	}

	/// <summary> Places the piece (with its group) at pos, a little nearer to the camera by its id, so the pieces never share a depth. </summary>
	public void SetPositionById(Vector3 pos)
	{
		transform.position = new Vector3(pos.x, pos.y, pos.z - ZStepById * id);
	}

	// reverses the chain of pieces from this one up to the master; returns the transform that held the old master
	private Transform MakeMaster()
	{
		Transform master = transform;
		// Climbs only through direct JigsawItem parents. The first parent without one ends the
		// group.
		while (master.parent != null && master.parent.GetComponent<JigsawItem>() != null)
		{
			master = master.parent;
		}
		Transform outer = master.parent;
		// Already the master: there is no chain to reverse.
		if (master == transform) { return outer; }

		// Worked example: outer > A > B > this becomes outer > this > B > A. Each former parent is
		// hung under the node below it.
		Transform prev = transform.parent;
		// This piece is detached first, so the loop never parents a transform under its own
		// descendant.
		transform.SetParent(outer, true);
		Transform child = transform;
		while (prev != null && prev != outer)
		{
			Transform next = prev.parent;
			prev.SetParent(child, true);
			child = prev;
			prev = next;
		}
		return outer;
	}

	private Bounds OwnBounds()
	{
		BoxCollider box = GetComponent<BoxCollider>();
		// Collider bounds win over renderer bounds. With neither, the result is a zero-size box at
		// the piece's position.
		if (box != null) { return box.bounds; }
		Renderer rend = image != null ? image.GetComponent<Renderer>() : GetComponent<Renderer>();
		return rend != null ? rend.bounds : new Bounds(transform.position, Vector3.zero);
	}

	private bool IsTouching(int side)
	{
		JigsawIntersection border = borders[side];
		if (border == null) { return false; }
		JigsawIntersection other = border.Touched;
		if (other == null) { return false; }
		JigsawItem target = other.GetComponentInParent<JigsawItem>();
		// (side + 2) % 4 is the opposite side: top 0 with bottom 2, right 1 with left 3. The met
		// strip must be that side of its piece.
		return target != null && target.borders[(side + 2) % 4] == other;
	}
}
}
