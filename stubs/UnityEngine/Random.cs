// Stand-in for the Unity engine: Random, as Unity defines it (int Range excludes max, float Range includes it).
using System;

namespace UnityEngine
{
	public sealed class Random
	{
		static int s_Seed = Environment.TickCount;
		static System.Random s_Rng = new System.Random(s_Seed);

		public static int seed
		{
			get { return s_Seed; }
			set
			{
				s_Seed = value;
				s_Rng = new System.Random(value);
			}
		}

		// A float in [0, 1], both ends included.
		public static float value
		{
			get { return (float)(s_Rng.Next() / (double)(int.MaxValue - 1)); }
		}

		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		public static int Range(int min, int max)
		{
			if (min == max)
				return min;
			if (min < max)
				return (int)(min + (long)(s_Rng.NextDouble() * ((long)max - min)));
			// max < min: a value in (max, min]
			return (int)(min - (long)(s_Rng.NextDouble() * ((long)min - max)));
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				float angle = value * Mathf.PI * 2f;
				float r = (float)Math.Sqrt(value);
				return new Vector2((float)Math.Cos(angle) * r, (float)Math.Sin(angle) * r);
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = value * 2f - 1f;
				float angle = value * Mathf.PI * 2f;
				float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
				return new Vector3((float)Math.Cos(angle) * r, (float)Math.Sin(angle) * r, z);
			}
		}
	}
}
