// Stands in for Unity (UnityEngine.UI) mesh effects: Shadow and Outline, and the LetterSpacing effect the project's text prefab carries;
// they keep their settings, draw nothing and do not change the text layout.
namespace UnityEngine.UI
{
	public partial class BaseMeshEffect : Behaviour { }

	public partial class Shadow : BaseMeshEffect
	{
		public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
		public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
	}

	public partial class Outline : Shadow { }

	public partial class LetterSpacing : BaseMeshEffect
	{
		public float spacing { get; set; }
	}
}
