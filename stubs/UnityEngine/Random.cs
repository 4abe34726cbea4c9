// Stand-in for the Unity engine: seeded random numbers (seed 12345 at start, so a run repeats).
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random(12345);

        public static void InitState(int seed) { rng = new System.Random(seed); }

        // In [0, 1].
        public static float value { get { return (float)rng.NextDouble(); } }

        public static float Range(float min, float max) { return min + (max - min) * (float)rng.NextDouble(); }

        // max exclusive; min when max <= min.
        public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }

        // Uniform in the unit ball.
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var p = new Vector3((float)(rng.NextDouble() * 2.0 - 1.0), (float)(rng.NextDouble() * 2.0 - 1.0), (float)(rng.NextDouble() * 2.0 - 1.0));
                    if (p.sqrMagnitude <= 1f) return p;
                }
            }
        }

        // Uniform on the unit sphere.
        public static Vector3 onUnitSphere
        {
            get
            {
                while (true)
                {
                    var p = new Vector3((float)(rng.NextDouble() * 2.0 - 1.0), (float)(rng.NextDouble() * 2.0 - 1.0), (float)(rng.NextDouble() * 2.0 - 1.0));
                    float s = p.sqrMagnitude;
                    if (s <= 1f && s > 1e-4f) return p / (float)System.Math.Sqrt(s);
                }
            }
        }
    }
}
