// Stands in for Unity (UnityEngine IMGUI): GUI, GUILayout and GUILayoutUtility; they keep the state the calls set (colors, skin),
// lay controls out plainly (stacked rectangles sized from text length and font size, from the top again each frame) and answer from that state: no input
// reaches the immediate mode GUI, so buttons are not pressed and toggles and sliders keep their values; windows call their function.
using System.Collections.Generic;
namespace UnityEngine
{
	public static partial class GUI
	{
		public delegate void WindowFunction(int id);

		public static GUISkin skin { get; set; } = ScriptableObject.CreateInstance<GUISkin>();
		public static Color color { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;

		public static void Label(Rect position, string text) { }

		public static void Label(Rect position, string text, GUIStyle style) { }

		/// <summary>Dragging needs mouse events, which do not reach the immediate mode GUI here: the window stays.</summary>
		public static void DragWindow(Rect position) { }
	}

	public static partial class GUILayout
	{
		public static void BeginVertical() { GUILayoutUtility.Begin(false, float.MaxValue); }
		public static void EndVertical() { GUILayoutUtility.End(); }
		public static void BeginHorizontal() { GUILayoutUtility.Begin(true, float.MaxValue); }
		public static void EndHorizontal() { GUILayoutUtility.End(); }

		public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar)
		{
			GUILayoutUtility.Begin(false, GUILayoutUtility.RoomLeft());
			return scrollPosition;
		}

		public static void EndScrollView() { GUILayoutUtility.End(); }

		public static void Label(string text, GUIStyle style) { GUILayoutUtility.Control(text, style); }

		public static bool Button(string text, GUIStyle style)
		{
			GUILayoutUtility.Control(text, style);
			return false;
		}

		public static bool Button(GUIContent content, GUIStyle style)
		{
			GUILayoutUtility.Control(content.text, style);
			return false;
		}

		public static bool Toggle(bool value, GUIContent content, GUIStyle style)
		{
			GUILayoutUtility.Control(content.text, style);
			return value;
		}

		public static float HorizontalSlider(float value, float minValue, float maxValue, GUIStyle slider, GUIStyle thumb)
		{
			GUILayoutUtility.Control(string.Empty, slider);
			return Mathf.Clamp(value, Mathf.Min(minValue, maxValue), Mathf.Max(minValue, maxValue));
		}

		public static void Space(float pixels) { GUILayoutUtility.Add(pixels, pixels); }

		/// <summary>Lays out the window's contents by calling its function, and returns where the window is.</summary>
		public static Rect Window(int id, Rect clientRect, GUI.WindowFunction func, string text)
		{
			GUILayoutUtility.BeginWindow(clientRect);
			try
			{
				func(id);
			}
			finally
			{
				GUILayoutUtility.EndWindow();
			}
			return clientRect;
		}
	}

	public static partial class GUILayoutUtility
	{
		class Group
		{
			public bool horizontal;
			public float x, y, width, height, maxHeight;
			public int frame;
		}

		static readonly Stack<Group> groups = new Stack<Group>();
		static Group root;
		static Rect lastRect;

		public static Rect GetLastRect() { return lastRect; }

		static Group Current
		{
			get
			{
				if (groups.Count > 0)
				{
					return groups.Peek();
				}
				// Outside windows and groups, the controls of one frame stack from the top of the screen.
				if (root == null || root.frame != FrameLoop.FrameCount)
				{
					root = new Group { maxHeight = Screen.height, frame = FrameLoop.FrameCount };
				}
				return root;
			}
		}

		internal static void BeginWindow(Rect rect)
		{
			groups.Push(new Group { x = rect.x, y = rect.y, maxHeight = rect.height });
		}

		internal static void EndWindow()
		{
			while (groups.Count > 0)
			{
				End();
			}
		}

		internal static float RoomLeft()
		{
			Group g = Current;
			return g.maxHeight - (g.horizontal ? 0f : g.height);
		}

		internal static void Begin(bool horizontal, float maxHeight)
		{
			Group parent = Current;
			Vector2 at = Next(parent);
			groups.Push(new Group { horizontal = horizontal, x = at.x, y = at.y, maxHeight = maxHeight });
		}

		internal static void End()
		{
			if (groups.Count == 0)
			{
				return;
			}
			Group g = groups.Pop();
			float h = Mathf.Min(g.height, g.maxHeight);
			Add(g.width, h);
		}

		/// <summary>A control sized from its text: half the font size per character, a line per line break, plus the style's padding.</summary>
		internal static void Control(string text, GUIStyle style)
		{
			int size = style.fontSize > 0 ? style.fontSize : GUIStyle.DefaultFontSize;
			string[] lines = (text ?? string.Empty).Split('\n');
			int longest = 0;
			foreach (string line in lines)
			{
				longest = System.Math.Max(longest, line.Length);
			}
			float w = style.fixedWidth > 0f ? style.fixedWidth : longest * size * TextGenerator.AdvancePerFontSize + style.padding.horizontal;
			float h = style.fixedHeight > 0f ? style.fixedHeight : lines.Length * size + style.padding.vertical;
			Add(w, h);
		}

		/// <summary>Places a rectangle of this size next in the current group and makes it the last rectangle.</summary>
		internal static void Add(float w, float h)
		{
			Group g = Current;
			Vector2 at = Next(g);
			lastRect = new Rect(at.x, at.y, w, h);
			if (g.horizontal)
			{
				g.width += w;
				g.height = Mathf.Max(g.height, h);
			}
			else
			{
				g.height += h;
				g.width = Mathf.Max(g.width, w);
			}
		}

		static Vector2 Next(Group g)
		{
			return g.horizontal ? new Vector2(g.x + g.width, g.y) : new Vector2(g.x, g.y + g.height);
		}
	}
}
