// Stands in for Unity (UnityEngine): first declarations of the math types; the math stand-in files fill them.
namespace UnityEngine
{
	public partial struct Vector2 { }
	public partial struct Vector3 { }
	public partial struct Vector4 { }
	public partial struct Vector2Int { }
	public partial struct Vector3Int { }
	public partial struct Quaternion { }
	public partial struct Matrix4x4 { }
	public partial struct Color { }
	public partial struct Color32 { }
	public partial struct Rect { }
	public partial struct Bounds { }
	public partial struct Ray { }
	public partial struct Plane { }
	public partial struct LayerMask { }
	public partial class Gradient { }
	public static partial class Mathf { }
	public static partial class ColorUtility { }
}
