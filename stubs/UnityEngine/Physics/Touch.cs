// Stands in for Unity (UnityEngine): Touch, one finger on the screen as Input reports it (fed by the player with Input.SetTouches).
namespace UnityEngine
{
	public partial struct Touch
	{
		public int fingerId { get; set; }

		public Vector2 position { get; set; }

		public TouchPhase phase { get; set; }
	}
}
