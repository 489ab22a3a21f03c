// Stands in for Unity (UnityEngine): Color, an RGBA colour of floats (0..1) with Unity's constants, operators and HSV conversions.
using System;
using System.Globalization;

namespace UnityEngine
{
	public partial struct Color : IEquatable<Color>
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public Color(float r, float g, float b)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			a = 1f;
		}

		public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
		public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
		public static Color blue { get { return new Color(0f, 0f, 1f, 1f); } }
		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
		public static Color yellow { get { return new Color(1f, 0.92156863f, 0.015686275f, 1f); } }
		public static Color cyan { get { return new Color(0f, 1f, 1f, 1f); } }
		public static Color magenta { get { return new Color(1f, 0f, 1f, 1f); } }
		public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }
		public static Color grey { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }
		public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }

		public static Color operator *(Color a, Color b) { return new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a); }
		public static Color operator *(Color a, float b) { return new Color(a.r * b, a.g * b, a.b * b, a.a * b); }

		public static bool operator ==(Color lhs, Color rhs)
		{
			// Unity compares colours as Vector4s: equal when the squared distance is below 1e-10.
			float dr = lhs.r - rhs.r;
			float dg = lhs.g - rhs.g;
			float db = lhs.b - rhs.b;
			float da = lhs.a - rhs.a;
			return dr * dr + dg * dg + db * db + da * da < 1e-10f;
		}

		public static bool operator !=(Color lhs, Color rhs)
		{
			return !(lhs == rhs);
		}

		public static void RGBToHSV(Color rgbColor, out float H, out float S, out float V)
		{
			float r = rgbColor.r;
			float g = rgbColor.g;
			float b = rgbColor.b;
			if (b > g && b > r)
			{
				RGBToHSVHelper(4f, b, r, g, out H, out S, out V);
			}
			else if (g > r)
			{
				RGBToHSVHelper(2f, g, b, r, out H, out S, out V);
			}
			else
			{
				RGBToHSVHelper(0f, r, g, b, out H, out S, out V);
			}
		}

		static void RGBToHSVHelper(float offset, float dominantcolor, float colorone, float colortwo, out float H, out float S, out float V)
		{
			V = dominantcolor;
			if (V != 0f)
			{
				float small = colorone > colortwo ? colortwo : colorone;
				float diff = V - small;
				if (diff != 0f)
				{
					S = diff / V;
					H = offset + (colorone - colortwo) / diff;
				}
				else
				{
					S = 0f;
					H = offset + (colorone - colortwo);
				}
				H /= 6f;
				if (H < 0f)
				{
					H += 1f;
				}
			}
			else
			{
				S = 0f;
				H = 0f;
			}
		}

		public static Color HSVToRGB(float H, float S, float V)
		{
			Color retval = white;
			if (S == 0f)
			{
				retval.r = V;
				retval.g = V;
				retval.b = V;
			}
			else if (V == 0f)
			{
				retval.r = 0f;
				retval.g = 0f;
				retval.b = 0f;
			}
			else
			{
				float t_S = S;
				float t_V = V;
				float h_to_floor = H * 6f;
				int temp = (int)Math.Floor(h_to_floor);
				float t = h_to_floor - temp;
				float var_1 = t_V * (1f - t_S);
				float var_2 = t_V * (1f - t_S * t);
				float var_3 = t_V * (1f - t_S * (1f - t));
				switch (temp)
				{
					case 0: retval.r = t_V; retval.g = var_3; retval.b = var_1; break;
					case 1: retval.r = var_2; retval.g = t_V; retval.b = var_1; break;
					case 2: retval.r = var_1; retval.g = t_V; retval.b = var_3; break;
					case 3: retval.r = var_1; retval.g = var_2; retval.b = t_V; break;
					case 4: retval.r = var_3; retval.g = var_1; retval.b = t_V; break;
					case 5: retval.r = t_V; retval.g = var_1; retval.b = var_2; break;
					case 6: retval.r = t_V; retval.g = var_3; retval.b = var_1; break;
					case -1: retval.r = t_V; retval.g = var_1; retval.b = var_2; break;
				}
			}
			return retval;
		}

		public static implicit operator Color(Vector4 v) { return new Color(v.x, v.y, v.z, v.w); }

		public override bool Equals(object other)
		{
			return other is Color c && Equals(c);
		}

		public bool Equals(Color other)
		{
			return r == other.r && g == other.g && b == other.b && a == other.a;
		}

		public override int GetHashCode()
		{
			return r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1);
		}

		public override string ToString()
		{
			IFormatProvider p = CultureInfo.InvariantCulture.NumberFormat;
			return "RGBA(" + r.ToString("F3", p) + ", " + g.ToString("F3", p) + ", " + b.ToString("F3", p) + ", " + a.ToString("F3", p) + ")";
		}
	}
}
