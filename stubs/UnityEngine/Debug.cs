// Stand-in for the Unity engine: Debug (log lines to stderr through Host, no drawing).
namespace UnityEngine
{
    public static class Debug
    {
        public static bool isDebugBuild => Host.DebugBuild;

        public static void Log(object message) => Host.Write("Log", message);
        /// <summary>
        /// Ignores the context here, while Unity links the message to that object.
        /// </summary>
        public static void Log(object message, Object context) => Host.Write("Log", message);
        public static void LogWarning(object message) => Host.Write("Warning", message);
        public static void LogWarning(object message, Object context) => Host.Write("Warning", message);
        public static void LogError(object message) => Host.Write("Error", message);
        public static void LogError(object message, Object context) => Host.Write("Error", message);

        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }
}
