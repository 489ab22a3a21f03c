// Stands in for Unity (UnityEngine): first declarations of physics, camera, input and screen; their stand-in files fill them.
namespace UnityEngine
{
	public partial class Collider : Component { }
	public partial class BoxCollider : Collider { }
	public partial class SphereCollider : Collider { }
	public partial class MeshCollider : Collider { }
	public partial class CharacterController : Collider { }
	public partial class Rigidbody : Component { }
	public partial class Collider2D : Behaviour { }
	public partial class BoxCollider2D : Collider2D { }
	public partial class CircleCollider2D : Collider2D { }
	public partial class PolygonCollider2D : Collider2D { }
	public partial class Rigidbody2D : Component { }
	public partial struct RaycastHit { }
	public partial struct RaycastHit2D { }
	public static partial class Physics { }
	public static partial class Physics2D { }
	public partial class Camera : Behaviour { }
	public static partial class Input { }
	public partial struct Touch { }
	public enum TouchPhase { }
	public enum KeyCode { }
	public static partial class Screen { }
	public enum ScreenOrientation { }
	public enum DeviceOrientation { }
	public partial class TouchScreenKeyboard { }
	public enum TouchScreenKeyboardType { }
	public static partial class Cursor { }
}
