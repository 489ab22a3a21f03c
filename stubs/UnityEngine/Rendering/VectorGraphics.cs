// Stands in for Unity's Vector Graphics package (Unity.VectorGraphics): SVG import into a scene of nodes, shapes and Bezier
// contours, tessellation of fills (ear clipping) and strokes (quads), and a sprite of the tessellated geometry.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using UnityEngine;

namespace Unity.VectorGraphics
{
	public struct BezierPathSegment
	{
		public Vector2 P0;
		public Vector2 P1;
		public Vector2 P2;
	}

	public struct BezierContour
	{
		public BezierPathSegment[] Segments;
		public bool Closed;
	}

	public class Stroke
	{
		public Color Color;
		public float HalfThickness;
	}

	public interface IFill
	{
	}

	public class SolidFill : IFill
	{
		public Color Color;
		public float Opacity = 1f;
	}

	public struct PathProperties
	{
		public Stroke Stroke;
	}

	public class Shape
	{
		public BezierContour[] Contours;
		public PathProperties PathProps;
		public IFill Fill;
	}

	public class SceneNode
	{
		public List<SceneNode> Children;
		public List<Shape> Shapes;
	}

	public class Scene
	{
		public SceneNode Root;
	}

	public static class SVGParser
	{
		public struct SceneInfo
		{
			public Scene Scene;
			public Rect SceneViewport;
			public Dictionary<string, SceneNode> NodeIDs;
		}

		public static SceneInfo ImportSVG(TextReader textReader, float dpi = 0.0f, float pixelsPerUnit = 1.0f, int windowWidth = 0, int windowHeight = 0, bool clipViewport = false)
		{
			// dpi, windowWidth, windowHeight and clipViewport are ignored in this stub, whereas
			// the package uses the dpi (the screen's when 0) and the window size to resolve
			// lengths, and clipViewport to clip the content to the viewport.
			XDocument doc = XDocument.Load(textReader);
			XElement root = doc.Root;
			if (root == null || root.Name.LocalName != "svg")
			{
				throw new InvalidDataException("SVG: the document has no <svg> root element");
			}
			var info = new SceneInfo();
			info.NodeIDs = new Dictionary<string, SceneNode>();
			info.SceneViewport = Viewport(root);
			info.Scene = new Scene();
			info.Scene.Root = ReadNode(root, info.NodeIDs, new Dictionary<string, string>(), pixelsPerUnit);
			return info;
		}

		static Rect Viewport(XElement svg)
		{
			string viewBox = (string)svg.Attribute("viewBox");
			if (!string.IsNullOrEmpty(viewBox))
			{
				float[] v = Numbers(viewBox);
				if (v.Length == 4)
				{
					return new Rect(v[0], v[1], v[2], v[3]);
				}
			}
			float w = Length((string)svg.Attribute("width"));
			float h = Length((string)svg.Attribute("height"));
			return w > 0 && h > 0 ? new Rect(0, 0, w, h) : Rect.zero;
		}

		// A node for the element, with a child node for each drawable or group element inside it.
		static SceneNode ReadNode(XElement e, Dictionary<string, SceneNode> ids, Dictionary<string, string> inherited, float scale)
		{
			// Only g, path, line, polyline, polygon, rect, circle and ellipse elements are read,
			// and transform attributes are not applied; the package also applies transforms and
			// imports elements such as use, image and gradient definitions.
			var style = Style(e, inherited);
			var node = new SceneNode { Children = new List<SceneNode>(), Shapes = new List<Shape>() };
			string id = (string)e.Attribute("id");
			if (!string.IsNullOrEmpty(id) && !ids.ContainsKey(id))
			{
				ids[id] = node;
			}
			string name = e.Name.LocalName;
			if (name == "svg" || name == "g")
			{
				foreach (XElement child in e.Elements())
				{
					string cn = child.Name.LocalName;
					if (cn == "g" || cn == "path" || cn == "line" || cn == "polyline" || cn == "polygon" || cn == "rect" || cn == "circle" || cn == "ellipse")
					{
						node.Children.Add(ReadNode(child, ids, style, scale));
					}
				}
				return node;
			}
			List<BezierContour> contours = Contours(e, scale);
			var shape = new Shape { Contours = contours.ToArray() };
			Color c;
			string stroke;
			if (style.TryGetValue("stroke", out stroke) && TryColor(stroke, out c))
			{
				string width;
				float w = style.TryGetValue("stroke-width", out width) ? Length(width) : 1f;
				shape.PathProps.Stroke = new Stroke { Color = c, HalfThickness = w * scale / 2 };
			}
			string fill;
			if (!style.TryGetValue("fill", out fill))
			{
				fill = "black";
			}
			// A fill that is not a plain colour, such as a url() gradient reference, gives no fill
			// in this stub, and fill-opacity and opacity are never read, whereas the package
			// imports gradient fills and opacities.
			if (TryColor(fill, out c))
			{
				shape.Fill = new SolidFill { Color = c };
			}
			node.Shapes.Add(shape);
			return node;
		}

		// Presentation attributes and the style attribute, over what the parent gives.
		static Dictionary<string, string> Style(XElement e, Dictionary<string, string> inherited)
		{
			var s = new Dictionary<string, string>(inherited);
			foreach (string key in new[] { "stroke", "stroke-width", "fill" })
			{
				string v = (string)e.Attribute(key);
				if (v != null)
				{
					s[key] = v.Trim();
				}
			}
			string style = (string)e.Attribute("style");
			if (style != null)
			{
				foreach (string decl in style.Split(';'))
				{
					int colon = decl.IndexOf(':');
					if (colon > 0)
					{
						s[decl.Substring(0, colon).Trim()] = decl.Substring(colon + 1).Trim();
					}
				}
			}
			return s;
		}

		/// <summary>
		/// This stub knows only these named colours, whereas the package accepts the SVG colour
		/// keywords in general.
		/// </summary>
		static readonly Dictionary<string, Color> s_Named = new Dictionary<string, Color>
		{
			{ "black", new Color(0, 0, 0, 1) }, { "white", new Color(1, 1, 1, 1) }, { "red", new Color(1, 0, 0, 1) },
			{ "green", new Color(0, 128 / 255f, 0, 1) }, { "lime", new Color(0, 1, 0, 1) }, { "blue", new Color(0, 0, 1, 1) },
			{ "yellow", new Color(1, 1, 0, 1) }, { "cyan", new Color(0, 1, 1, 1) }, { "magenta", new Color(1, 0, 1, 1) },
			{ "gray", new Color(128 / 255f, 128 / 255f, 128 / 255f, 1) }, { "grey", new Color(128 / 255f, 128 / 255f, 128 / 255f, 1) },
			{ "orange", new Color(1, 165 / 255f, 0, 1) }, { "purple", new Color(128 / 255f, 0, 128 / 255f, 1) },
		};

		static bool TryColor(string s, out Color c)
		{
			c = default(Color);
			if (string.IsNullOrEmpty(s) || s == "none" || s == "transparent")
			{
				return false;
			}
			s = s.Trim().ToLowerInvariant();
			if (s.StartsWith("#"))
			{
				string hex = s.Substring(1);
				if (hex.Length == 3)
				{
					hex = new string(new[] { hex[0], hex[0], hex[1], hex[1], hex[2], hex[2] });
				}
				int v;
				if (hex.Length == 6 && int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v))
				{
					c = new Color(((v >> 16) & 255) / 255f, ((v >> 8) & 255) / 255f, (v & 255) / 255f, 1);
					return true;
				}
				return false;
			}
			if (s.StartsWith("rgb"))
			{
				float[] n = Numbers(s.Substring(s.IndexOf('(') + 1).TrimEnd(')'));
				if (n.Length >= 3)
				{
					c = new Color(n[0] / 255f, n[1] / 255f, n[2] / 255f, n.Length > 3 ? n[3] : 1f);
					return true;
				}
				return false;
			}
			return s_Named.TryGetValue(s, out c);
		}

		static float Length(string s)
		{
			if (string.IsNullOrEmpty(s))
			{
				return 0f;
			}
			var m = Regex.Match(s, @"[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?");
			return m.Success ? float.Parse(m.Value, CultureInfo.InvariantCulture) : 0f;
		}

		static float[] Numbers(string s)
		{
			return Regex.Matches(s, @"[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?").Cast<Match>()
				.Select(m => float.Parse(m.Value, CultureInfo.InvariantCulture)).ToArray();
		}

		static float Attr(XElement e, string name)
		{
			return Length((string)e.Attribute(name));
		}

		// The element's outline as contours of cubic Bezier segments; each segment starts at its P0 and the last
		// segment's P0 is the end point (a closed contour ends back at its start).
		static List<BezierContour> Contours(XElement e, float scale)
		{
			var builder = new ContourBuilder(scale);
			switch (e.Name.LocalName)
			{
				case "line":
					builder.Move(new Vector2(Attr(e, "x1"), Attr(e, "y1")));
					builder.Line(new Vector2(Attr(e, "x2"), Attr(e, "y2")));
					break;
				case "polyline":
				case "polygon":
					float[] p = Numbers((string)e.Attribute("points") ?? "");
					for (int i = 0; i + 1 < p.Length; i += 2)
					{
						if (i == 0)
						{
							builder.Move(new Vector2(p[0], p[1]));
						}
						else
						{
							builder.Line(new Vector2(p[i], p[i + 1]));
						}
					}
					if (e.Name.LocalName == "polygon")
					{
						builder.Close();
					}
					break;
				case "rect":
					float x = Attr(e, "x"), y = Attr(e, "y"), w = Attr(e, "width"), h = Attr(e, "height");
					builder.Move(new Vector2(x, y));
					builder.Line(new Vector2(x + w, y));
					builder.Line(new Vector2(x + w, y + h));
					builder.Line(new Vector2(x, y + h));
					builder.Close();
					break;
				case "circle":
				case "ellipse":
					float cx = Attr(e, "cx"), cy = Attr(e, "cy");
					float rx = e.Name.LocalName == "circle" ? Attr(e, "r") : Attr(e, "rx");
					float ry = e.Name.LocalName == "circle" ? rx : Attr(e, "ry");
					const float k = 0.5522848f;
					builder.Move(new Vector2(cx + rx, cy));
					builder.Cubic(new Vector2(cx + rx, cy + ry * k), new Vector2(cx + rx * k, cy + ry), new Vector2(cx, cy + ry));
					builder.Cubic(new Vector2(cx - rx * k, cy + ry), new Vector2(cx - rx, cy + ry * k), new Vector2(cx - rx, cy));
					builder.Cubic(new Vector2(cx - rx, cy - ry * k), new Vector2(cx - rx * k, cy - ry), new Vector2(cx, cy - ry));
					builder.Cubic(new Vector2(cx + rx * k, cy - ry), new Vector2(cx + rx, cy - ry * k), new Vector2(cx + rx, cy));
					builder.Close();
					break;
				case "path":
					ReadPath((string)e.Attribute("d") ?? "", builder);
					break;
			}
			return builder.Finish();
		}

		// Path data: M L H V C S Q T Z in absolute and relative forms (arcs are drawn as straight lines to their end).
		static void ReadPath(string d, ContourBuilder b)
		{
			var tokens = Regex.Matches(d, @"[MmLlHhVvCcSsQqTtAaZz]|[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?").Cast<Match>().Select(m => m.Value).ToList();
			int i = 0;
			char cmd = 'M';
			Vector2 cur = Vector2.zero, start = Vector2.zero, lastCtrl = Vector2.zero;
			char prev = ' ';
			Func<float> num = () => float.Parse(tokens[i++], CultureInfo.InvariantCulture);
			while (i < tokens.Count)
			{
				if (char.IsLetter(tokens[i][0]))
				{
					cmd = tokens[i][0];
					i++;
					if (cmd == 'Z' || cmd == 'z')
					{
						b.Close();
						cur = start;
						prev = cmd;
						continue;
					}
				}
				if (i >= tokens.Count || char.IsLetter(tokens[i][0]))
				{
					continue;
				}
				bool rel = char.IsLower(cmd);
				Vector2 o = rel ? cur : Vector2.zero;
				switch (char.ToUpperInvariant(cmd))
				{
					case 'M':
						cur = o + new Vector2(num(), num());
						start = cur;
						b.Move(cur);
						cmd = rel ? 'l' : 'L';
						break;
					case 'L':
						cur = o + new Vector2(num(), num());
						b.Line(cur);
						break;
					case 'H':
						cur = new Vector2((rel ? cur.x : 0) + num(), cur.y);
						b.Line(cur);
						break;
					case 'V':
						cur = new Vector2(cur.x, (rel ? cur.y : 0) + num());
						b.Line(cur);
						break;
					case 'C':
					{
						Vector2 c1 = o + new Vector2(num(), num()), c2 = o + new Vector2(num(), num());
						cur = o + new Vector2(num(), num());
						b.Cubic(c1, c2, cur);
						lastCtrl = c2;
						break;
					}
					case 'S':
					{
						Vector2 c1 = "CcSs".IndexOf(prev) >= 0 ? cur + (cur - lastCtrl) : cur;
						Vector2 c2 = o + new Vector2(num(), num());
						cur = o + new Vector2(num(), num());
						b.Cubic(c1, c2, cur);
						lastCtrl = c2;
						break;
					}
					case 'Q':
					{
						Vector2 q = o + new Vector2(num(), num());
						Vector2 end = o + new Vector2(num(), num());
						b.Cubic(cur + (q - cur) * (2f / 3f), end + (q - end) * (2f / 3f), end);
						cur = end;
						lastCtrl = q;
						break;
					}
					case 'T':
					{
						Vector2 q = "QqTt".IndexOf(prev) >= 0 ? cur + (cur - lastCtrl) : cur;
						Vector2 end = o + new Vector2(num(), num());
						b.Cubic(cur + (q - cur) * (2f / 3f), end + (q - end) * (2f / 3f), end);
						cur = end;
						lastCtrl = q;
						break;
					}
					case 'A':
						num(); num(); num(); num(); num();
						cur = o + new Vector2(num(), num());
						b.Line(cur);
						break;
					default:
						i++;
						break;
				}
				prev = cmd;
			}
		}

		class ContourBuilder
		{
			readonly float m_Scale;
			readonly List<BezierContour> m_Done = new List<BezierContour>();
			List<BezierPathSegment> m_Segs;

			public ContourBuilder(float scale)
			{
				m_Scale = scale;
			}

			public void Move(Vector2 p)
			{
				End(false);
				m_Segs = new List<BezierPathSegment> { new BezierPathSegment { P0 = p * m_Scale } };
			}

			public void Line(Vector2 p)
			{
				if (m_Segs == null)
				{
					Move(Vector2.zero);
				}
				Vector2 from = m_Segs[m_Segs.Count - 1].P0 / m_Scale;
				Cubic(from + (p - from) / 3f, from + (p - from) * (2f / 3f), p);
			}

			public void Cubic(Vector2 c1, Vector2 c2, Vector2 p)
			{
				if (m_Segs == null)
				{
					Move(Vector2.zero);
				}
				var last = m_Segs[m_Segs.Count - 1];
				last.P1 = c1 * m_Scale;
				last.P2 = c2 * m_Scale;
				m_Segs[m_Segs.Count - 1] = last;
				m_Segs.Add(new BezierPathSegment { P0 = p * m_Scale });
			}

			public void Close()
			{
				if (m_Segs == null)
				{
					return;
				}
				Vector2 first = m_Segs[0].P0;
				Vector2 last = m_Segs[m_Segs.Count - 1].P0;
				if (m_Segs.Count > 1 && (first - last).magnitude > 1e-4f)
				{
					Line(first / m_Scale);
				}
				End(true);
			}

			void End(bool closed)
			{
				if (m_Segs != null && m_Segs.Count > 1)
				{
					m_Done.Add(new BezierContour { Segments = m_Segs.ToArray(), Closed = closed });
				}
				m_Segs = null;
			}

			public List<BezierContour> Finish()
			{
				End(false);
				return m_Done;
			}
		}
	}

	public static class VectorUtils
	{
		public struct TessellationOptions
		{
			public float StepDistance { get; set; }
			public float MaxCordDeviation { get; set; }
			public float MaxTanAngleDeviation { get; set; }
			public float SamplingStepSize { get; set; }
		}

		public class Geometry
		{
			public Vector2[] Vertices;
			public UInt16[] Indices;
			public Color Color;
		}

		public enum Alignment
		{
			Center = 0,
			TopLeft = 1,
			TopCenter = 2,
			TopRight = 3,
			LeftCenter = 4,
			RightCenter = 5,
			BottomLeft = 6,
			BottomCenter = 7,
			BottomRight = 8,
			Custom = 9,
			SVGOrigin = 10,
		}

		// One geometry per fill (triangulated outline) and per stroke (a quad along each flattened edge).
		public static List<Geometry> TessellateScene(Scene scene, TessellationOptions tessellationOptions, Dictionary<SceneNode, float> nodeOpacities = null)
		{
			var result = new List<Geometry>();
			if (scene != null && scene.Root != null)
			{
				Tessellate(scene.Root, tessellationOptions, nodeOpacities, 1f, result);
			}
			return result;
		}

		static void Tessellate(SceneNode node, TessellationOptions options, Dictionary<SceneNode, float> opacities, float opacity, List<Geometry> result)
		{
			float o;
			if (opacities != null && opacities.TryGetValue(node, out o))
			{
				opacity *= o;
			}
			foreach (Shape shape in node.Shapes ?? new List<Shape>())
			{
				foreach (BezierContour contour in shape.Contours ?? new BezierContour[0])
				{
					// Each contour is filled on its own here, so an inner contour meant as a hole
					// is filled over; the package fills all contours of a shape together by its
					// fill rule.
					List<Vector2> points = Flatten(contour, options);
					var fill = shape.Fill as SolidFill;
					if (fill != null && points.Count >= 3)
					{
						Geometry g = Triangulate(points);
						g.Color = new Color(fill.Color.r, fill.Color.g, fill.Color.b, fill.Color.a * fill.Opacity * opacity);
						result.Add(g);
					}
					Stroke stroke = shape.PathProps.Stroke;
					if (stroke != null && points.Count >= 2)
					{
						Geometry g = StrokeQuads(points, contour.Closed, stroke.HalfThickness);
						g.Color = new Color(stroke.Color.r, stroke.Color.g, stroke.Color.b, stroke.Color.a * opacity);
						result.Add(g);
					}
				}
			}
			foreach (SceneNode child in node.Children ?? new List<SceneNode>())
			{
				Tessellate(child, options, opacities, opacity, result);
			}
		}

		static Vector2 Eval(BezierPathSegment a, Vector2 end, float t)
		{
			float u = 1 - t;
			return a.P0 * (u * u * u) + a.P1 * (3 * u * u * t) + a.P2 * (3 * u * t * t) + end * (t * t * t);
		}

		// Curves are sampled in steps of SamplingStepSize of their parameter (straight segments in one step).
		static List<Vector2> Flatten(BezierContour contour, TessellationOptions options)
		{
			var points = new List<Vector2>();
			var segs = contour.Segments;
			if (segs == null || segs.Length == 0)
			{
				return points;
			}
			// Only SamplingStepSize is used here; StepDistance, MaxCordDeviation and
			// MaxTanAngleDeviation are ignored, whereas the package uses them to decide how finely
			// curves and lines are cut.
			int steps = options.SamplingStepSize > 0 ? Math.Clamp((int)Math.Ceiling(1f / options.SamplingStepSize), 1, 100) : 16;
			points.Add(segs[0].P0);
			for (int i = 0; i + 1 < segs.Length; i++)
			{
				Vector2 end = segs[i + 1].P0;
				Vector2 dir = end - segs[i].P0;
				bool straight = Mathf.Abs(Cross(dir, segs[i].P1 - segs[i].P0)) < 1e-3f && Mathf.Abs(Cross(dir, segs[i].P2 - segs[i].P0)) < 1e-3f;
				int n = straight ? 1 : steps;
				for (int s = 1; s <= n; s++)
				{
					points.Add(Eval(segs[i], end, s / (float)n));
				}
			}
			if (contour.Closed && points.Count > 1 && (points[0] - points[points.Count - 1]).magnitude < 1e-4f)
			{
				points.RemoveAt(points.Count - 1);
			}
			return points;
		}

		static float Cross(Vector2 a, Vector2 b)
		{
			return a.x * b.y - a.y * b.x;
		}

		static Geometry Triangulate(List<Vector2> points)
		{
			var indices = new List<ushort>();
			var remaining = Enumerable.Range(0, points.Count).ToList();
			float area = 0;
			for (int i = 0; i < points.Count; i++)
			{
				area += Cross(points[i], points[(i + 1) % points.Count]);
			}
			float sign = area >= 0 ? 1 : -1;
			int guard = points.Count * points.Count;
			while (remaining.Count > 3 && guard-- > 0)
			{
				bool clipped = false;
				for (int i = 0; i < remaining.Count; i++)
				{
					int a = remaining[(i + remaining.Count - 1) % remaining.Count], b = remaining[i], c = remaining[(i + 1) % remaining.Count];
					if (Cross(points[b] - points[a], points[c] - points[b]) * sign <= 0)
					{
						continue;
					}
					bool inside = false;
					foreach (int p in remaining)
					{
						if (p != a && p != b && p != c && InTriangle(points[p], points[a], points[b], points[c]))
						{
							inside = true;
							break;
						}
					}
					if (inside)
					{
						continue;
					}
					indices.Add((ushort)a);
					indices.Add((ushort)b);
					indices.Add((ushort)c);
					remaining.RemoveAt(i);
					clipped = true;
					break;
				}
				if (!clipped)
				{
					break;
				}
			}
			if (remaining.Count == 3)
			{
				indices.AddRange(remaining.Select(r => (ushort)r));
			}
			return new Geometry { Vertices = points.ToArray(), Indices = indices.ToArray() };
		}

		static bool InTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
		{
			float d1 = Cross(b - a, p - a), d2 = Cross(c - b, p - b), d3 = Cross(a - c, p - c);
			bool neg = d1 < 0 || d2 < 0 || d3 < 0, pos = d1 > 0 || d2 > 0 || d3 > 0;
			return !(neg && pos);
		}

		static Geometry StrokeQuads(List<Vector2> points, bool closed, float halfThickness)
		{
			// Each edge gets a separate quad with no joins between edges and no end caps, whereas
			// the package joins corners and caps ends as the stroke's path properties set.
			var vertices = new List<Vector2>();
			var indices = new List<ushort>();
			int edges = closed ? points.Count : points.Count - 1;
			for (int i = 0; i < edges; i++)
			{
				Vector2 a = points[i], b = points[(i + 1) % points.Count];
				Vector2 d = b - a;
				float len = d.magnitude;
				if (len < 1e-6f)
				{
					continue;
				}
				Vector2 n = new Vector2(-d.y / len, d.x / len) * halfThickness;
				int v = vertices.Count;
				vertices.Add(a + n);
				vertices.Add(b + n);
				vertices.Add(b - n);
				vertices.Add(a - n);
				indices.AddRange(new[] { (ushort)v, (ushort)(v + 1), (ushort)(v + 2), (ushort)v, (ushort)(v + 2), (ushort)(v + 3) });
			}
			return new Geometry { Vertices = vertices.ToArray(), Indices = indices.ToArray() };
		}

		// A sprite over the geometry's bounds, in SVG units scaled by svgPixelsPerUnit, pivoted as aligned.
		public static Sprite BuildSprite(List<Geometry> geoms, float svgPixelsPerUnit, Alignment alignment, Vector2 customPivot, UInt16 gradientResolution, bool flipYAxis = false)
		{
			// gradientResolution and flipYAxis are ignored in this stub, whereas in the package
			// flipYAxis flips the geometry vertically and gradientResolution sets the size of the
			// texture that gradients are drawn into.
			var all = geoms.Where(g => g.Vertices != null).SelectMany(g => g.Vertices).ToList();
			Rect bounds = Rect.zero;
			if (all.Count > 0)
			{
				float minX = all.Min(v => v.x), minY = all.Min(v => v.y), maxX = all.Max(v => v.x), maxY = all.Max(v => v.y);
				bounds = new Rect(minX, minY, maxX - minX, maxY - minY);
			}
			Vector2 pivot;
			switch (alignment)
			{
				case Alignment.TopLeft: pivot = new Vector2(0, 1); break;
				case Alignment.TopCenter: pivot = new Vector2(0.5f, 1); break;
				case Alignment.TopRight: pivot = new Vector2(1, 1); break;
				case Alignment.LeftCenter: pivot = new Vector2(0, 0.5f); break;
				case Alignment.RightCenter: pivot = new Vector2(1, 0.5f); break;
				case Alignment.BottomLeft: pivot = new Vector2(0, 0); break;
				case Alignment.BottomCenter: pivot = new Vector2(0.5f, 0); break;
				case Alignment.BottomRight: pivot = new Vector2(1, 0); break;
				case Alignment.Custom: pivot = customPivot; break;
				case Alignment.SVGOrigin:
					pivot = new Vector2(bounds.width > 0 ? -bounds.x / bounds.width : 0, bounds.height > 0 ? -bounds.y / bounds.height : 0);
					break;
				default: pivot = new Vector2(0.5f, 0.5f); break;
			}
			return Sprite.FromGeometry(bounds, pivot, svgPixelsPerUnit);
		}
	}
}
