// Stand-in for the Unity engine: Rect, as Unity defines it.
namespace UnityEngine
{
	public struct Rect
	{
		float m_XMin;
		float m_YMin;
		float m_Width;
		float m_Height;

		public Rect(float left, float top, float width, float height)
		{
			m_XMin = left;
			m_YMin = top;
			m_Width = width;
			m_Height = height;
		}

		public static Rect MinMaxRect(float left, float top, float right, float bottom)
		{
			return new Rect(left, top, right - left, bottom - top);
		}

		/// <summary>
		/// In Unity, x, y, width, height, xMin and xMax all have setters. Here the first four are
		/// read-only and xMin and xMax have no setter, so code that assigns them does not compile
		/// against this stub.
		/// </summary>
		public float x { get { return m_XMin; } }
		public float y { get { return m_YMin; } }
		public float width { get { return m_Width; } }
		public float height { get { return m_Height; } }

		public Vector2 center
		{
			get { return new Vector2(m_XMin + m_Width / 2f, m_YMin + m_Height / 2f); }
		}

		public Vector2 min
		{
			get { return new Vector2(xMin, yMin); }
		}

		public Vector2 max
		{
			get { return new Vector2(xMax, yMax); }
		}

		public float xMin
		{
			get { return m_XMin; }
		}

		// Setting a side keeps the opposite side where it is.
		public float yMin
		{
			get { return m_YMin; }
			set { float oldYMax = yMax; m_YMin = value; m_Height = oldYMax - m_YMin; }
		}

		public float xMax
		{
			get { return m_Width + m_XMin; }
		}

		public float yMax
		{
			get { return m_Height + m_YMin; }
			set { m_Height = value - m_YMin; }
		}

		public bool Contains(Vector2 point)
		{
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		public override bool Equals(object other)
		{
			if (!(other is Rect))
				return false;
			Rect r = (Rect)other;
			return x == r.x && y == r.y && width == r.width && height == r.height;
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1);
		}

		public override string ToString()
		{
			return "(x:" + Vector3.Format(x, "F2") + ", y:" + Vector3.Format(y, "F2") + ", width:" + Vector3.Format(width, "F2") + ", height:" + Vector3.Format(height, "F2") + ")";
		}
	}
}
