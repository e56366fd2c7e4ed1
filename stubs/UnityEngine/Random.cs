// Stand-in for UnityEngine.Random (the engine is not available here): a seedable xorshift128 generator, so runs repeat, with the game's calls.
namespace UnityEngine
{
    public static class Random
    {
        private static uint s0, s1, s2, s3;

        static Random()
        {
            InitState(0);
        }

        public static void InitState(int seed)
        {
            // Each state word from the previous one by a linear congruential step, as is usual for xorshift128.
            s0 = unchecked((uint)seed);
            s1 = unchecked(s0 * 1812433253u + 1u);
            s2 = unchecked(s1 * 1812433253u + 1u);
            s3 = unchecked(s2 * 1812433253u + 1u);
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

        // Between 0 and 1, both included.
        public static float value { get { return (Next() & 0x7FFFFFu) / 8388607f; } }

        public static float Range(float min, float max) { return min + (max - min) * value; }

        // The maximum is excluded (unless min == max).
        public static int Range(int min, int max)
        {
            if (min == max)
            {
                return min;
            }
            long span = (long)max - min;
            long offset = (long)(Next() % (ulong)System.Math.Abs(span));
            return (int)(span > 0 ? min + offset : min - offset);
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do
                {
                    v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                }
                while (v.sqrMagnitude > 1f);
                return v;
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                Vector2 v;
                do
                {
                    v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                }
                while (v.sqrMagnitude > 1f);
                return v;
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                Vector3 v;
                do
                {
                    v = insideUnitSphere;
                }
                while (v.sqrMagnitude < 1e-4f);
                return v.normalized;
            }
        }
    }
}
