using UnityEngine;

namespace Friends2d {

public enum RC_Direction
{
	DOWN, UP, LEFT, RIGHT
}

// One ray of a character's collision: cast from the character's position (+ offset) toward its side, "distance" long.
[System.Serializable]
public class RaycastCollider {
	public Transform transform;
	public Vector3 offset;
	public float distance = 0.5f;
	public RC_Direction direction = RC_Direction.DOWN;

	public Vector3 Origin {
		// offset is added in world space, so it does not turn or scale with the transform.
		get { return transform.position + offset; }
	}

	/// <summary>
	/// Any value other than UP, LEFT or RIGHT, including DOWN, casts downward.
	/// </summary>
	public Vector3 Direction {
		get {
			switch(direction){
			case RC_Direction.UP: return Vector3.up;
			case RC_Direction.LEFT: return Vector3.left;
			case RC_Direction.RIGHT: return Vector3.right;
			default: return Vector3.down;
			}
		}
	}

	// does the ray (lengthened by offset) hit a collider of the layers?
	public bool IsColliding(int layerMask, float offset = 0f){
		RaycastHit hit;
		return Physics.Raycast(Origin, Direction, out hit, distance + offset, layerMask);
	}

	// the hit of the ray (lengthened by offset) on the layers; an empty hit (no collider) when nothing is in its way
	public RaycastHit GetCollision(int layerMask, float offset = 0f){
		RaycastHit hit;
		Physics.Raycast(Origin, Direction, out hit, distance + offset, layerMask);
		return hit;
	}

	/// <summary>
	/// Shows only the base distance; the extra length passed to IsColliding or GetCollision is not
	/// drawn.
	/// </summary>
	public void DrawRayCast(){
		Gizmos.color = Color.green;
		Gizmos.DrawLine(Origin, Origin + Direction * distance);
	}
}
}
