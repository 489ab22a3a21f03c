// Stands in for Unity (UnityEngine): RaycastHit and RaycastHit2D, the results of the ray queries.
namespace UnityEngine
{
	public partial struct RaycastHit
	{
		public Collider collider { get; internal set; }

		public Vector3 point { get; internal set; }

		public Vector3 normal { get; internal set; }

		public float distance { get; internal set; }

		public Vector2 textureCoord { get; internal set; }

		// The transform of the hit collider's Rigidbody if it has one, else of the collider.
		public Transform transform
		{
			get
			{
				if (collider == null)
					return null;
				Rigidbody body = collider.attachedRigidbody;
				return body != null ? body.transform : collider.transform;
			}
		}
	}

	public partial struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }

		public Vector2 point { get; internal set; }

		public Vector2 normal { get; internal set; }

		public float distance { get; internal set; }

		// The transform of the hit collider's Rigidbody2D if it has one, else of the collider.
		public Transform transform
		{
			get
			{
				if (collider == null)
					return null;
				Rigidbody2D body = collider.GetComponentInParent<Rigidbody2D>();
				return body != null ? body.transform : collider.transform;
			}
		}

		public static implicit operator bool(RaycastHit2D hit)
		{
			return hit.collider != null;
		}
	}
}
