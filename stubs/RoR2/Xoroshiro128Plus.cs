// Stand-in for the game's Xoroshiro128Plus: a seeded pseudo-random generator (xoroshiro128+, seeded through splitmix64).
namespace RoR2
{
    public class Xoroshiro128Plus
    {
        private ulong s0, s1;

        public Xoroshiro128Plus(ulong seed)
        {
            ulong x = seed;
            s0 = SplitMix64(ref x);
            s1 = SplitMix64(ref x);
        }

        /// <summary>A float in [0, 1).</summary>
        public float nextNormalizedFloat => (NextUlong() >> 40) * (1f / (1 << 24));

        /// <summary>An int in [minInclusive, maxExclusive); minInclusive when the range is empty.</summary>
        public int RangeInt(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive) return minInclusive;
            ulong range = (ulong)((long)maxExclusive - minInclusive);
            return (int)(minInclusive + (long)(NextUlong() % range));
        }

        private ulong NextUlong()
        {
            ulong a = s0, b = s1;
            ulong result = a + b;
            b ^= a;
            s0 = Rotl(a, 24) ^ b ^ (b << 16);
            s1 = Rotl(b, 37);
            return result;
        }

        private static ulong Rotl(ulong x, int k) => (x << k) | (x >> (64 - k));

        private static ulong SplitMix64(ref ulong x)
        {
            ulong z = x += 0x9E3779B97F4A7C15UL;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            return z ^ (z >> 31);
        }
    }
}
