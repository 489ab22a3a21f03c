// Stands in for Unity (UnityEngine): Space, and Gizmos (editor debug drawing: the colour is kept, nothing is drawn).
namespace UnityEngine
{
	public enum Space
	{
		World,
		Self
	}

	public static class Gizmos
	{
		public static Color color { get; set; }

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}
	}
}
