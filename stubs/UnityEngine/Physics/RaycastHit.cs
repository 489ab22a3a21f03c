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

		public Transform transform
		{
			get { return collider != null ? collider.transform : null; }
		}
	}

	public partial struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }

		public Vector2 point { get; internal set; }

		public Vector2 normal { get; internal set; }

		public float distance { get; internal set; }

		public Transform transform
		{
			get { return collider != null ? collider.transform : null; }
		}

		public static implicit operator bool(RaycastHit2D hit)
		{
			return hit.collider != null;
		}
	}
}
