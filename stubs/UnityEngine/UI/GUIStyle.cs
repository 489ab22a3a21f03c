// Stands in for Unity (UnityEngine IMGUI): GUIStyle, GUIContent, GUISkin and RectOffset; they keep the settings the immediate mode GUI lays out with.
namespace UnityEngine
{
	public partial class RectOffset
	{
		int m_Left, m_Right, m_Top, m_Bottom;

		public RectOffset(int left, int right, int top, int bottom)
		{
			m_Left = left;
			m_Right = right;
			m_Top = top;
			m_Bottom = bottom;
		}

		public int vertical { get { return m_Top + m_Bottom; } }
		internal int horizontal { get { return m_Left + m_Right; } }
		internal RectOffset Copy() { return new RectOffset(m_Left, m_Right, m_Top, m_Bottom); }
	}

	public partial class GUIStyle
	{
		/// <summary>The font size a style with fontSize 0 draws with (the default skin's).</summary>
		internal const int DefaultFontSize = 13;

		public GUIStyle()
		{
			padding = new RectOffset(0, 0, 0, 0);
		}

		public GUIStyle(GUIStyle other)
		{
			fontSize = other.fontSize;
			wordWrap = other.wordWrap;
			alignment = other.alignment;
			fixedWidth = other.fixedWidth;
			fixedHeight = other.fixedHeight;
			padding = other.padding.Copy();
		}

		public int fontSize { get; set; }
		public bool wordWrap { get; set; }
		public TextAnchor alignment { get; set; }
		public float fixedWidth { get; set; }
		public float fixedHeight { get; set; }
		public RectOffset padding { get; set; }

		internal static GUIStyle Padded(int left, int right, int top, int bottom)
		{
			return new GUIStyle { padding = new RectOffset(left, right, top, bottom) };
		}
	}

	public partial class GUIContent
	{
		public GUIContent(string text, string tooltip)
		{
			this.text = text;
			this.tooltip = tooltip;
		}

		public string text { get; set; }
		public string tooltip { get; set; }
	}

	/// <summary>The styles of the default skin (paddings as Unity's built-in skin).</summary>
	public partial class GUISkin : ScriptableObject
	{
		public GUIStyle box { get; set; } = GUIStyle.Padded(4, 4, 4, 4);
		public GUIStyle button { get; set; } = GUIStyle.Padded(6, 6, 3, 3);
		public GUIStyle label { get; set; } = GUIStyle.Padded(2, 2, 1, 2);
		public GUIStyle horizontalSlider { get; set; } = GUIStyle.Padded(3, 3, 0, 0);
		public GUIStyle horizontalSliderThumb { get; set; } = GUIStyle.Padded(7, 7, 0, 0);
		public GUIStyle horizontalScrollbar { get; set; } = GUIStyle.Padded(0, 0, 0, 0);
		public GUIStyle horizontalScrollbarThumb { get; set; } = GUIStyle.Padded(6, 6, 6, 4);
		public GUIStyle verticalScrollbar { get; set; } = GUIStyle.Padded(0, 0, 1, 1);
	}
}
