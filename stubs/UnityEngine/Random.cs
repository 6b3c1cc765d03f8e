// Stand-in for the Unity engine: Random (one seedable generator).
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();

        // Host call: makes runs repeatable.
        public static void SetSeed(int seed) { rng = new System.Random(seed); }

        // 0..1, both ends included.
        public static float value => (float)(rng.Next(0x1000001) / (double)0x1000000);

        public static float Range(float min, float max) => min + (max - min) * value;

        // max excluded; equal ends give min; reversed ends give a value in (max, min].
        public static int Range(int min, int max)
        {
            if (max > min) return min + rng.Next(max - min);
            if (max < min) return min - rng.Next(min - max);
            return min;
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }

        public static Vector3 onUnitSphere => insideUnitSphere.normalized;
    }
}
