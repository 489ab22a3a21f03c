// Stands in for Unity (UnityEngine): Rigidbody and Rigidbody2D: their settings are kept; bodies are not simulated (the app turns their gravity off), they only make trigger events happen.
namespace UnityEngine
{
	public partial class Rigidbody : Component
	{
		public bool useGravity { get; set; } = true;

		public bool isKinematic { get; set; }
	}

	public partial class Rigidbody2D : Component
	{
		public float gravityScale { get; set; } = 1f;
	}
}
