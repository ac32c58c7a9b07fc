// Replacement for the outside framework: Penner's easing functions (t elapsed, b start, c change, d duration), written once in DALTETECEasing and reached from SBSEasing.
namespace DALTETEC.Math
{
	public static class DALTETECEasing
	{
		public static float EaseNone(this float t, float b, float c, float d)
		{
			return c * t / d + b;
		}

		public static float EaseInQuad(this float t, float b, float c, float d)
		{
			t /= d;
			return c * t * t + b;
		}

		public static float EaseOutQuad(this float t, float b, float c, float d)
		{
			t /= d;
			return -c * t * (t - 2.0f) + b;
		}

		public static float EaseInCubic(this float t, float b, float c, float d)
		{
			t /= d;
			return c * t * t * t + b;
		}

		public static float EaseOutCubic(this float t, float b, float c, float d)
		{
			t = t / d - 1.0f;
			return c * (t * t * t + 1.0f) + b;
		}

		public static float EaseInOutCubic(this float t, float b, float c, float d)
		{
			t /= d * 0.5f;
			if (t < 1.0f)
				return c * 0.5f * t * t * t + b;
			t -= 2.0f;
			return c * 0.5f * (t * t * t + 2.0f) + b;
		}

		public static float EaseOutQuint(this float t, float b, float c, float d)
		{
			t = t / d - 1.0f;
			return c * (t * t * t * t * t + 1.0f) + b;
		}

		public static float EaseInOutQuint(this float t, float b, float c, float d)
		{
			t /= d * 0.5f;
			if (t < 1.0f)
				return c * 0.5f * t * t * t * t * t + b;
			t -= 2.0f;
			return c * 0.5f * (t * t * t * t * t + 2.0f) + b;
		}

		public static float EaseOutSine(this float t, float b, float c, float d)
		{
			return c * (float)System.Math.Sin(t / d * (System.Math.PI * 0.5)) + b;
		}

		public static float EaseInOutSine(this float t, float b, float c, float d)
		{
			return -c * 0.5f * ((float)System.Math.Cos(System.Math.PI * t / d) - 1.0f) + b;
		}

		public static float EaseOutBounce(this float t, float b, float c, float d)
		{
			t /= d;
			if (t < 1.0f / 2.75f)
				return c * (7.5625f * t * t) + b;
			if (t < 2.0f / 2.75f)
			{
				t -= 1.5f / 2.75f;
				return c * (7.5625f * t * t + 0.75f) + b;
			}
			if (t < 2.5f / 2.75f)
			{
				t -= 2.25f / 2.75f;
				return c * (7.5625f * t * t + 0.9375f) + b;
			}
			t -= 2.625f / 2.75f;
			return c * (7.5625f * t * t + 0.984375f) + b;
		}
	}
}

namespace SBS.Math
{
	public static class SBSEasing
	{
		public static float EaseInOutCubic(float t, float b, float c, float d)
		{
			return DALTETEC.Math.DALTETECEasing.EaseInOutCubic(t, b, c, d);
		}

		public static float EaseOutQuint(float t, float b, float c, float d)
		{
			return DALTETEC.Math.DALTETECEasing.EaseOutQuint(t, b, c, d);
		}

		public static float EaseOutBounce(float t, float b, float c, float d)
		{
			return DALTETEC.Math.DALTETECEasing.EaseOutBounce(t, b, c, d);
		}
	}
}
