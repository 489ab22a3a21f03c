// Stands in for Unity (UnityEngine.UI): Text, the UI text component; keeps its text and settings and lays them out with the plain
// TextGenerator (preferred sizes, cached generator), draws nothing.
using System.Runtime.CompilerServices;
namespace UnityEngine.UI
{
	public partial class Text : Graphic
	{
		string m_Text = string.Empty;
		int m_FontSize = 14;
		float m_LineSpacing = 1f;
		bool m_RichText = true;
		FontStyle m_FontStyle = FontStyle.Normal;
		TextAnchor m_Alignment = TextAnchor.UpperLeft;
		HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
		VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;
		bool m_AlignByGeometry;
		bool m_BestFit;
		int m_MinSize = 10;
		int m_MaxSize = 40;
		Font m_Font;

		// The generator each component lays its own text out with (kept outside the component's fields, so that a copy made by
		// Instantiate gets its own), and what it was last laid out for.
		static readonly ConditionalWeakTable<Text, TextGenerator> generators = new ConditionalWeakTable<Text, TextGenerator>();
		bool m_Dirty = true;
		Vector2 m_BuiltExtents;

		public string text { get { return m_Text; } set { SetDirty(ref m_Text, value ?? string.Empty); } }
		public Font font { get { return m_Font; } set { m_Font = value; m_Dirty = true; } }
		public int fontSize { get { return m_FontSize; } set { SetDirty(ref m_FontSize, value); } }
		public FontStyle fontStyle { get { return m_FontStyle; } set { SetDirty(ref m_FontStyle, value); } }
		public float lineSpacing { get { return m_LineSpacing; } set { SetDirty(ref m_LineSpacing, value); } }
		public bool supportRichText { get { return m_RichText; } set { SetDirty(ref m_RichText, value); } }
		public TextAnchor alignment { get { return m_Alignment; } set { SetDirty(ref m_Alignment, value); } }
		public bool alignByGeometry { get { return m_AlignByGeometry; } set { SetDirty(ref m_AlignByGeometry, value); } }
		public HorizontalWrapMode horizontalOverflow { get { return m_HorizontalOverflow; } set { SetDirty(ref m_HorizontalOverflow, value); } }
		public VerticalWrapMode verticalOverflow { get { return m_VerticalOverflow; } set { SetDirty(ref m_VerticalOverflow, value); } }
		public bool resizeTextForBestFit { get { return m_BestFit; } set { SetDirty(ref m_BestFit, value); } }

		/// <summary>The generator holding the layout of this text in its rectangle (laid out again when the text, its settings or
		/// its rectangle changed since).</summary>
		public TextGenerator cachedTextGenerator
		{
			get
			{
				if (!generators.TryGetValue(this, out _) || m_Dirty || rectTransform.rect.size != m_BuiltExtents)
				{
					Rebuild();
				}
				return generators.GetValue(this, _ => new TextGenerator());
			}
		}

		/// <summary>Width of the text on one line per line break (no wrapping).</summary>
		public float preferredWidth
		{
			get { return new TextGenerator().GetPreferredWidth(m_Text, GetGenerationSettings(Vector2.zero)); }
		}

		/// <summary>Height of the text wrapped to the width of its rectangle.</summary>
		public float preferredHeight
		{
			get { return new TextGenerator().GetPreferredHeight(m_Text, GetGenerationSettings(new Vector2(rectTransform.rect.width, 0f))); }
		}

		public TextGenerationSettings GetGenerationSettings(Vector2 extents)
		{
			return new TextGenerationSettings
			{
				font = m_Font,
				color = color,
				fontSize = m_FontSize,
				lineSpacing = m_LineSpacing,
				richText = m_RichText,
				fontStyle = m_FontStyle,
				textAnchor = m_Alignment,
				alignByGeometry = m_AlignByGeometry,
				resizeTextForBestFit = m_BestFit,
				resizeTextMinSize = m_MinSize,
				resizeTextMaxSize = m_MaxSize,
				verticalOverflow = m_VerticalOverflow,
				horizontalOverflow = m_HorizontalOverflow,
				generationExtents = extents,
				pivot = rectTransform.pivot,
			};
		}

		/// <summary>Lays the text out again in its rectangle (what Unity's canvas update does for a changed text).</summary>
		internal void Rebuild()
		{
			m_BuiltExtents = rectTransform.rect.size;
			generators.GetValue(this, _ => new TextGenerator()).Populate(m_Text, GetGenerationSettings(m_BuiltExtents));
			m_Dirty = false;
		}

		void SetDirty<T>(ref T field, T value)
		{
			if (!Equals(field, value))
			{
				field = value;
				m_Dirty = true;
			}
		}
	}
}
