// Stand-in for the Unity engine: Random.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();
        public static float value => (float)rng.NextDouble();
        /// Float range: min and max both possible.
        public static float Range(float min, float max) => min + (max - min) * (float)rng.NextDouble();
        /// Int range: max excluded (min when max <= min).
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
        public static Vector3 onUnitSphere
        {
            get
            {
                Vector3 v;
                do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f || v.sqrMagnitude < 1e-4f);
                return v.normalized;
            }
        }
    }
}
