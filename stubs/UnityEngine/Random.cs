// Stand-in for Unity's Random: Unity's static API over a System.Random with a fixed seed.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random rng = new System.Random(12345);

        private static float Range(float min, float max) => min + (max - min) * (float)rng.NextDouble();

        /// <summary>A point inside the sphere of radius 1, uniformly.</summary>
        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                while (v.sqrMagnitude > 1f);
                return v;
            }
        }

        /// <summary>A uniformly random rotation.</summary>
        public static Quaternion rotation
        {
            get
            {
                double u1 = rng.NextDouble(), u2 = rng.NextDouble() * 2 * Math.PI, u3 = rng.NextDouble() * 2 * Math.PI;
                double a = Math.Sqrt(1 - u1), b = Math.Sqrt(u1);
                return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
            }
        }
    }
}
