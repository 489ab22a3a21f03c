// Stands in for Unity (UnityEngine): Matrix4x4, a column-major 4x4 matrix built from translation, rotation and scale (TRS) that maps points.
namespace UnityEngine
{
	public partial struct Matrix4x4
	{
		public float m00, m10, m20, m30;
		public float m01, m11, m21, m31;
		public float m02, m12, m22, m32;
		public float m03, m13, m23, m33;

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			// Columns are the rotated, scaled axes; the last column is the translation.
			Vector3 xAxis = q * new Vector3(s.x, 0f, 0f);
			Vector3 yAxis = q * new Vector3(0f, s.y, 0f);
			Vector3 zAxis = q * new Vector3(0f, 0f, s.z);
			Matrix4x4 m = new Matrix4x4();
			m.m00 = xAxis.x; m.m10 = xAxis.y; m.m20 = xAxis.z;
			m.m01 = yAxis.x; m.m11 = yAxis.y; m.m21 = yAxis.z;
			m.m02 = zAxis.x; m.m12 = zAxis.y; m.m22 = zAxis.z;
			m.m03 = pos.x; m.m13 = pos.y; m.m23 = pos.z;
			m.m33 = 1f;
			return m;
		}

		public Vector3 MultiplyPoint3x4(Vector3 point)
		{
			return new Vector3(
				m00 * point.x + m01 * point.y + m02 * point.z + m03,
				m10 * point.x + m11 * point.y + m12 * point.z + m13,
				m20 * point.x + m21 * point.y + m22 * point.z + m23);
		}
	}
}
