// Stands in for Unity (UnityEngine): TextMesh, the 3D text component; keeps its text, draws nothing.
namespace UnityEngine
{
	public partial class TextMesh : Component
	{
		public string text { get; set; } = string.Empty;
	}
}
