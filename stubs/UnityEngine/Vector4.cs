// Stand-in for the Unity engine: Vector4, as Unity defines it.
namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity's Vector4, this has no operators, so == between two values does not compile.
	/// </summary>
	public struct Vector4
	{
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

		public override bool Equals(object other)
		{
			if (!(other is Vector4))
				return false;
			Vector4 v = (Vector4)other;
			return x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z) && w.Equals(v.w);
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
		}

		public override string ToString()
		{
			return "(" + Vector3.Format(x, "F1") + ", " + Vector3.Format(y, "F1") + ", " + Vector3.Format(z, "F1") + ", " + Vector3.Format(w, "F1") + ")";
		}
	}
}
