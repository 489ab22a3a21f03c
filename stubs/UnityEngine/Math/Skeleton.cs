// Stands in for Unity (UnityEngine): first declarations of the math types that src/ names but does not use yet; the math stand-in files hold the others.
namespace UnityEngine
{
	public partial struct Matrix4x4 { }
	public partial struct Plane { }
}
