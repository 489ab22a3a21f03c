// Stands in for Unity (UnityEngine): Vector4, a 4D vector of floats (also the float form of a colour).
using System;
using System.Globalization;

namespace UnityEngine
{
	public partial struct Vector4 : IEquatable<Vector4>
	{
		const float kEpsilon = 1e-5f;

		public float x;
		public float y;
		public float z;
		public float w;

		public Vector4(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Vector4 zero { get { return new Vector4(0f, 0f, 0f, 0f); } }
		public static Vector4 one { get { return new Vector4(1f, 1f, 1f, 1f); } }

		public static Vector4 operator *(Vector4 a, float d) { return new Vector4(a.x * d, a.y * d, a.z * d, a.w * d); }

		public override bool Equals(object other)
		{
			return other is Vector4 v && Equals(v);
		}

		public bool Equals(Vector4 other)
		{
			return x == other.x && y == other.y && z == other.z && w == other.w;
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
		}

		public override string ToString()
		{
			IFormatProvider p = CultureInfo.InvariantCulture.NumberFormat;
			return "(" + x.ToString("F1", p) + ", " + y.ToString("F1", p) + ", " + z.ToString("F1", p) + ", " + w.ToString("F1", p) + ")";
		}
	}
}
