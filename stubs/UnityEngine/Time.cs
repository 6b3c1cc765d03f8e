// Stand-in for the Unity engine: Time (a fixed step per frame, scaled by timeScale).
namespace UnityEngine
{
    public static class Time
    {
        internal static double timeD, realD;
        static float dt, scale = 1f, fixedDt = 0.02f;

        public static float deltaTime => dt;
        public static float time => (float)timeD;
        public static float timeScale { get => scale; set => scale = value < 0 ? 0 : value; }
        public static float realtimeSinceStartup => (float)realD;
        public static int frameCount { get; private set; }
        /// <summary>
        /// Unity can also read fixedDeltaTime; here it can only be set.
        /// </summary>
        public static float fixedDeltaTime { set => fixedDt = value; }

        internal static void Advance(float step)
        {
            frameCount++;
            realD += step;
            dt = step * scale;
            timeD += dt;
        }

        internal static void Reset()
        {
            timeD = realD = 0; dt = 0; scale = 1f; fixedDt = 0.02f; frameCount = 0;
        }
    }
}
