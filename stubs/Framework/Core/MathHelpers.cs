// Replacement for the outside framework: maths constants and the Matrix4x4/Vector3/Quaternion extension methods (DALTETEC.Math), with SBS.Math's name for the constant.
using UnityEngine;

namespace DALTETEC.Math
{
	public static class DALTETECMath
	{
		public const float Epsilon = 1.0e-5f;
		public const float SqrEpsilon = Epsilon * Epsilon;

		// Inverse of a rotation and translation matrix: transposed rotation, rotated negative translation.
		public static Matrix4x4 GetFastInverse(this Matrix4x4 m)
		{
			Matrix4x4 r = Matrix4x4.identity;
			r.m00 = m.m00; r.m01 = m.m10; r.m02 = m.m20;
			r.m10 = m.m01; r.m11 = m.m11; r.m12 = m.m21;
			r.m20 = m.m02; r.m21 = m.m12; r.m22 = m.m22;
			r.m03 = -(r.m00 * m.m03 + r.m01 * m.m13 + r.m02 * m.m23);
			r.m13 = -(r.m10 * m.m03 + r.m11 * m.m13 + r.m12 * m.m23);
			r.m23 = -(r.m20 * m.m03 + r.m21 * m.m13 + r.m22 * m.m23);
			return r;
		}

		public static Vector3 GetZAxis(this Matrix4x4 m)
		{
			return new Vector3(m.m02, m.m12, m.m22);
		}

		// Writes the normalized vector (zero when too short) and returns the magnitude.
		public static float NormalizeRetMag(this Vector3 v, ref Vector3 normalized)
		{
			float magnitude = Mathf.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
			if (magnitude > Epsilon)
				normalized = new Vector3(v.x / magnitude, v.y / magnitude, v.z / magnitude);
			else
				normalized = Vector3.zero;
			return magnitude;
		}

		public static void ScaleBy(this Quaternion q, float s, ref Quaternion result)
		{
			result = new Quaternion(q.x * s, q.y * s, q.z * s, q.w * s);
		}

		public static void Add(this Quaternion q, Quaternion other, ref Quaternion result)
		{
			result = new Quaternion(q.x + other.x, q.y + other.y, q.z + other.z, q.w + other.w);
		}

		public static void Normalize(this Quaternion q, ref Quaternion result)
		{
			float magnitude = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			if (magnitude > Epsilon)
				result = new Quaternion(q.x / magnitude, q.y / magnitude, q.z / magnitude, q.w / magnitude);
			else
				result = Quaternion.identity;
		}
	}
}

namespace SBS.Math
{
	public static class SBSMath
	{
		public const float Epsilon = DALTETEC.Math.DALTETECMath.Epsilon;
	}
}
