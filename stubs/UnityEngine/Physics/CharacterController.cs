// Stands in for Unity (UnityEngine): CharacterController, a capsule (center, radius, height) tested as its box; SimpleMove moves it across the ground plane (no gravity: the stand-in's world has no ground to land on).
namespace UnityEngine
{
	public partial class CharacterController : Collider
	{
		public Vector3 center { get; set; }

		public float radius { get; set; } = 0.5f;

		public float height { get; set; } = 2f;

		internal override bool GetLocalBox(out Vector3 center, out Vector3 size)
		{
			center = this.center;
			float d = radius * 2f;
			size = new Vector3(d, height > d ? height : d, d);
			return true;
		}

		// Moves at speed (units per second) along the ground: the y part is ignored, as in Unity. Returns whether the
		// character stands on the ground: never, nothing holds it up in the stand-in's world.
		public bool SimpleMove(Vector3 speed)
		{
			transform.position = transform.position + new Vector3(speed.x, 0f, speed.z) * Time.deltaTime;
			return false;
		}
	}
}
