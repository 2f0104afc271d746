// Stand-in for the game engine (UnityEngine): seedable, repeatable random numbers (xorshift128).
namespace UnityEngine
{
	public static class Random
	{
		private static uint s0;
		private static uint s1;
		private static uint s2;
		private static uint s3;

		static Random()
		{
			// Seeded with 0 before first use, so runs repeat; the engine seeds differently on each
			// start.
			InitState(0);
		}

		public static void InitState(int seed)
		{
			s0 = (uint)seed;
			s1 = s0 * 1812433253u + 1u;
			s2 = s1 * 1812433253u + 1u;
			s3 = s2 * 1812433253u + 1u;
		}

		private static uint Next()
		{
			uint t = s0 ^ (s0 << 11);
			s0 = s1;
			s1 = s2;
			s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
			return s3;
		}

		public static float value
		{
			get { return (Next() & 0x7FFFFFu) / 8388607f; }
		}

		public static float Range(float minInclusive, float maxInclusive)
		{
			return minInclusive + (maxInclusive - minInclusive) * value;
		}

		public static int Range(int minInclusive, int maxExclusive)
		{
			if (maxExclusive <= minInclusive)
			{
				return minInclusive;
			}
			return minInclusive + (int)(Next() % (uint)(maxExclusive - minInclusive));
		}
	}
}
