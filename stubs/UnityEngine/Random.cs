// Stand-in for the game engine (UnityEngine): seedable, repeatable random numbers (xorshift128).
using System;

namespace UnityEngine
{
	public static class Random
	{
		[Serializable]
		public struct State
		{
			public uint s0;
			public uint s1;
			public uint s2;
			public uint s3;
		}

		private static State s_State;

		static Random()
		{
			InitState(0);
		}

		public static State state
		{
			get { return s_State; }
			set { s_State = value; }
		}

		public static void InitState(int seed)
		{
			s_State.s0 = (uint)seed;
			s_State.s1 = s_State.s0 * 1812433253u + 1u;
			s_State.s2 = s_State.s1 * 1812433253u + 1u;
			s_State.s3 = s_State.s2 * 1812433253u + 1u;
		}

		private static uint Next()
		{
			uint t = s_State.s0 ^ (s_State.s0 << 11);
			s_State.s0 = s_State.s1;
			s_State.s1 = s_State.s2;
			s_State.s2 = s_State.s3;
			s_State.s3 = s_State.s3 ^ (s_State.s3 >> 19) ^ t ^ (t >> 8);
			return s_State.s3;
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
