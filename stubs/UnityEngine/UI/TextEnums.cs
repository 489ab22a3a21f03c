// Stands in for Unity (UnityEngine): the text layout enums (anchor, font style, wrap modes), with Unity's values.
namespace UnityEngine
{
	/// <summary>Where text sits in its rectangle: row (upper, middle, lower) times 3 plus column (left, center, right).</summary>
	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8,
	}

	public enum FontStyle
	{
		Normal = 0,
	}

	public enum HorizontalWrapMode
	{
		Wrap = 0,
		Overflow = 1,
	}

	public enum VerticalWrapMode
	{
		Truncate = 0,
		Overflow = 1,
	}
}
