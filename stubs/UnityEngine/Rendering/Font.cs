// Stands in for Unity (UnityEngine): Font, a named font asset (no glyphs are rasterized).
namespace UnityEngine
{
	public partial class Font : Object
	{
		// Blank placeholder (missing art).
		public Font()
		{
			name = "";
		}

		public Font(string name)
		{
			this.name = name;
		}
	}
}
