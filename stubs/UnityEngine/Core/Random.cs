// Stand-in for UnityEngine.Random: a seedable xorshift128 generator with Unity's ranges (int max exclusive, float max inclusive).
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State { internal uint s0, s1, s2, s3; }

        static State s_State = Seeded(Environment.TickCount);

        static State Seeded(int seed)
        {
            // spread the seed over the four words (a 32-bit linear congruential step per word)
            uint v = (uint)seed;
            State st;
            st.s0 = v;
            st.s1 = v = v * 1812433253u + 1u;
            st.s2 = v = v * 1812433253u + 1u;
            st.s3 = v * 1812433253u + 1u;
            if ((st.s0 | st.s1 | st.s2 | st.s3) == 0) st.s0 = 1;
            return st;
        }

        public static void InitState(int seed) => s_State = Seeded(seed);

        static uint NextUInt()
        {
            uint t = s_State.s0 ^ (s_State.s0 << 11);
            s_State.s0 = s_State.s1; s_State.s1 = s_State.s2; s_State.s2 = s_State.s3;
            s_State.s3 = s_State.s3 ^ (s_State.s3 >> 19) ^ t ^ (t >> 8);
            return s_State.s3;
        }

        /// <summary>A float in [0, 1], both ends included.</summary>
        public static float value => (NextUInt() & 0x7FFFFFu) / (float)0x7FFFFF;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return minInclusive + (int)(NextUInt() % (uint)(maxExclusive - minInclusive));
            if (minInclusive > maxExclusive) return minInclusive - (int)(NextUInt() % (uint)(minInclusive - maxExclusive));
            return minInclusive;
        }
    }
}
