// Stand-in for UnityEngine's Random (Unity is not here): a real xorshift128 generator; InitState(seed) gives a
// repeatable sequence; before that it is seeded from the clock, as Unity seeds itself at start.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static uint s0, s1, s2, s3;
		static bool seeded;

		public static void InitState(int seed)
		{
			s0 = (uint)seed;
			s1 = s0 * 1812433253u + 1u;
			s2 = s1 * 1812433253u + 1u;
			s3 = s2 * 1812433253u + 1u;
			seeded = true;
		}

		static uint Next()
		{
			if (!seeded)
				InitState(Environment.TickCount);
			uint t = s0 ^ (s0 << 11);
			s0 = s1;
			s1 = s2;
			s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
			return s3;
		}

		// A float in [0, 1], both ends included.
		public static float value { get { return (Next() & 0x7FFFFF) / 8388607f; } }

		// min included, max included.
		public static float Range(float min, float max) { return min + (max - min) * value; }

		// min included, max excluded; min when they are equal; (max, min] when max is below min.
		public static int Range(int min, int max)
		{
			if (min == max)
				return min;
			if (min < max)
				return (int)(min + Next() % (uint)((long)max - min));
			return (int)(max + 1 + Next() % (uint)((long)min - max));
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f), angle = Range(0f, 2f * Mathf.PI);
				float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
				return new Vector3(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle), z);
			}
		}

		public static Vector3 insideUnitSphere { get { return onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0); } }

		public static Vector2 insideUnitCircle
		{
			get
			{
				float angle = Range(0f, 2f * Mathf.PI), r = (float)Math.Sqrt(value);
				return new Vector2(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle));
			}
		}
	}
}
