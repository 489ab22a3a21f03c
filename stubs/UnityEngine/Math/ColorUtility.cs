// Stands in for Unity (UnityEngine): ColorUtility, colours to and from HTML hex strings.
namespace UnityEngine
{
	public static partial class ColorUtility
	{
		public static string ToHtmlStringRGBA(Color color)
		{
			Color32 c = color;
			return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2") + c.a.ToString("X2");
		}
	}
}
