// Stands in for Unity (UnityEngine): TextGenerator and its settings and results; a plain layout with a fixed advance per character
// (half the font size) and a line height of the font size, word wrapping, alignment in the rectangle, best fit; no font rasterizing.
using System.Collections.Generic;
using System.Text.RegularExpressions;
namespace UnityEngine
{
	public struct TextGenerationSettings
	{
		public Font font;
		public Color color;
		public int fontSize;
		public float lineSpacing;
		public bool richText;
		public FontStyle fontStyle;
		public TextAnchor textAnchor;
		public bool alignByGeometry;
		public bool resizeTextForBestFit;
		public int resizeTextMinSize;
		public int resizeTextMaxSize;
		public VerticalWrapMode verticalOverflow;
		public HorizontalWrapMode horizontalOverflow;
		public Vector2 generationExtents;
		public Vector2 pivot;
	}

	public struct UICharInfo
	{
		/// <summary>Left edge of the character and top of its line, in the rectangle's space (origin at the pivot).</summary>
		public Vector2 cursorPos;
		public float charWidth;
	}

	public struct UILineInfo
	{
		public int startCharIdx;
	}

	public struct UIVertex
	{
		/// <summary>
		/// Only the position is kept in this stub; Unity's UIVertex also carries a normal, a color
		/// and texture coordinates.
		/// </summary>
		public Vector3 position;
	}

	public partial class TextGenerator
	{
		/// <summary>Advance of every character, as a part of the font size.</summary>
		public const float AdvancePerFontSize = 0.5f;

		static readonly Regex richTag = new Regex(@"</?(b|i|size|color|material|quad)(=[^>]*)?>", RegexOptions.Compiled);

		readonly List<UICharInfo> characters = new List<UICharInfo>();
		readonly List<UILineInfo> lines = new List<UILineInfo>();
		readonly List<UIVertex> vertices = new List<UIVertex>();
		int usedFontSize;
		float width, height;

		public TextGenerator() { }

		public TextGenerator(int initialCapacity)
		{
			characters.Capacity = initialCapacity + 1;
		}

		/// <summary>The font size of the last layout (the one best fit chose when it was on).</summary>
		public int fontSizeUsedForBestFit { get { return usedFontSize; } }
		public IList<UIVertex> verts { get { return vertices; } }
		public int vertexCount { get { return vertices.Count; } }

		public UICharInfo[] GetCharactersArray() { return characters.ToArray(); }
		public UILineInfo[] GetLinesArray() { return lines.ToArray(); }

		/// <summary>
		/// This always returns true and lays the text out without the font, the font style, the
		/// color or alignByGeometry, all of which Unity's generator takes into account.
		/// </summary>
		public bool Populate(string str, TextGenerationSettings settings)
		{
			Layout(str ?? string.Empty, settings);
			return true;
		}

		/// <summary>Width of the widest line of the text laid out with these settings.</summary>
		public float GetPreferredWidth(string str, TextGenerationSettings settings)
		{
			Layout(str ?? string.Empty, settings);
			return width;
		}

		/// <summary>Height of all the lines of the text laid out with these settings.</summary>
		public float GetPreferredHeight(string str, TextGenerationSettings settings)
		{
			Layout(str ?? string.Empty, settings);
			return height;
		}

		void Layout(string str, TextGenerationSettings s)
		{
			Vector2 extents = s.generationExtents;
			int size = s.fontSize;
			if (s.resizeTextForBestFit && extents.x > 0f && extents.y > 0f)
			{
				size = s.resizeTextMinSize;
				for (int candidate = s.resizeTextMaxSize; candidate >= s.resizeTextMinSize; candidate--)
				{
					Measure(str, s, candidate, out float w, out float h, null, null);
					if (w <= extents.x && h <= extents.y)
					{
						size = candidate;
						break;
					}
				}
			}
			usedFontSize = size;
			var lineOfChar = new int[str.Length];
			var xOfChar = new float[str.Length];
			var lineStarts = new List<int>();
			var lineWidths = new List<float>();
			Measure(str, s, size, out width, out height, lineOfChar, xOfChar, lineStarts, lineWidths);
			Place(str, s, size, lineOfChar, xOfChar, lineStarts, lineWidths);
		}

		void Measure(string str, TextGenerationSettings s, int size, out float w, out float h, int[] lineOfChar, float[] xOfChar,
			List<int> lineStarts = null, List<float> lineWidths = null)
		{
			float[] advances = Advances(str, s, size);
			bool wrap = s.horizontalOverflow == HorizontalWrapMode.Wrap && s.generationExtents.x > 0f;
			float limit = s.generationExtents.x;
			var starts = lineStarts ?? new List<int>();
			var widths = lineWidths ?? new List<float>();
			starts.Clear();
			widths.Clear();
			if (str.Length > 0)
			{
				starts.Add(0);
			}
			int start = 0;
			float x = 0f;
			int i = 0;
			while (i < str.Length)
			{
				char c = str[i];
				if (c == '\n')
				{
					Assign(lineOfChar, xOfChar, i, starts.Count - 1, x);
					widths.Add(LineWidth(str, advances, start, i));
					start = i + 1;
					x = 0f;
					starts.Add(start);
					i++;
					continue;
				}
				if (wrap && c != ' ' && advances[i] > 0f && x + advances[i] > limit && i > start)
				{
					int breakAt = str.LastIndexOf(' ', i - 1, i - start);
					int next = breakAt >= start ? breakAt + 1 : i;
					if (next > start)
					{
						widths.Add(LineWidth(str, advances, start, next));
						start = next;
						starts.Add(start);
						x = 0f;
						i = start;
						continue;
					}
				}
				Assign(lineOfChar, xOfChar, i, starts.Count - 1, x);
				x += advances[i];
				i++;
			}
			if (str.Length > 0)
			{
				widths.Add(LineWidth(str, advances, start, str.Length));
			}
			w = 0f;
			foreach (float lw in widths)
			{
				w = Mathf.Max(w, lw);
			}
			// Each line is one font size tall here, with the line spacing applied between lines;
			// Unity takes the line height from the font's metrics.
			h = starts.Count > 0 ? size + (starts.Count - 1) * size * s.lineSpacing : 0f;
		}

		static void Assign(int[] lineOfChar, float[] xOfChar, int i, int line, float x)
		{
			if (lineOfChar != null)
			{
				lineOfChar[i] = line;
				xOfChar[i] = x;
			}
		}

		/// <summary>Width of the characters from start to end (exclusive), without the spaces that end the line.</summary>
		static float LineWidth(string str, float[] advances, int start, int end)
		{
			int last = end;
			while (last > start && (str[last - 1] == ' ' || str[last - 1] == '\n'))
			{
				last--;
			}
			float w = 0f;
			for (int i = start; i < last; i++)
			{
				w += advances[i];
			}
			return w;
		}

		static float[] Advances(string str, TextGenerationSettings s, int size)
		{
			var advances = new float[str.Length];
			// Every character advances by half the font size in this stub, whatever the glyph;
			// Unity measures each glyph of the font. At size 14, for example, both 'i' and 'W'
			// take 7 units here.
			float advance = size * AdvancePerFontSize;
			for (int i = 0; i < str.Length; i++)
			{
				advances[i] = str[i] == '\n' ? 0f : advance;
			}
			if (s.richText)
			{
				foreach (Match m in richTag.Matches(str))
				{
					for (int i = m.Index; i < m.Index + m.Length; i++)
					{
						advances[i] = 0f;
					}
				}
			}
			return advances;
		}

		void Place(string str, TextGenerationSettings s, int size, int[] lineOfChar, float[] xOfChar, List<int> lineStarts, List<float> lineWidths)
		{
			characters.Clear();
			lines.Clear();
			vertices.Clear();
			Vector2 extents = s.generationExtents;
			float xMin = -s.pivot.x * extents.x;
			float yMin = -s.pivot.y * extents.y;
			float yMax = yMin + extents.y;
			int row = (int)s.textAnchor / 3;
			int column = (int)s.textAnchor % 3;
			float top = row == 0 ? yMax : row == 1 ? yMax - (extents.y - height) / 2f : yMin + height;
			float lineStep = size * s.lineSpacing;
			var lineX = new float[lineStarts.Count];
			for (int l = 0; l < lineStarts.Count; l++)
			{
				lines.Add(new UILineInfo { startCharIdx = lineStarts[l] });
				lineX[l] = column == 0 ? xMin : column == 1 ? xMin + (extents.x - lineWidths[l]) / 2f : xMin + extents.x - lineWidths[l];
			}
			float[] advances = Advances(str, s, size);
			for (int i = 0; i < str.Length; i++)
			{
				int l = lineOfChar[i];
				float x = lineX[l] + xOfChar[i];
				float y = top - l * lineStep;
				characters.Add(new UICharInfo { cursorPos = new Vector2(x, y), charWidth = advances[i] });
				if (str[i] != '\n')
				{
					float r = x + advances[i];
					float b = y - size;
					vertices.Add(new UIVertex { position = new Vector3(x, y, 0f) });
					vertices.Add(new UIVertex { position = new Vector3(r, y, 0f) });
					vertices.Add(new UIVertex { position = new Vector3(r, b, 0f) });
					vertices.Add(new UIVertex { position = new Vector3(x, b, 0f) });
				}
			}
			// Unity ends the characters with one for the end of the text, at the cursor after the last character.
			var end = new UICharInfo();
			if (str.Length > 0)
			{
				int last = str.Length - 1;
				UICharInfo lastInfo = characters[last];
				end.cursorPos = str[last] == '\n'
					? new Vector2(lineX[lineStarts.Count - 1], top - (lineStarts.Count - 1) * lineStep)
					: new Vector2(lastInfo.cursorPos.x + lastInfo.charWidth, lastInfo.cursorPos.y);
			}
			else
			{
				end.cursorPos = new Vector2(column == 0 ? xMin : column == 1 ? xMin + extents.x / 2f : xMin + extents.x, top);
			}
			characters.Add(end);
		}
	}
}
