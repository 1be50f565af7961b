// Stand-in for UnityEngine.Time: a fixed 1/30 s per frame on both the scaled and the real clock.
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time, s_UnscaledTime;
        internal static int s_FrameCount;

        public static float timeScale { get; set; } = 1f;
        public static float unscaledDeltaTime { get { return UnityHost.FrameTime; } }
        public static float deltaTime { get { return UnityHost.FrameTime * timeScale; } }
        public static float time { get { return (float)s_Time; } }
        public static float unscaledTime { get { return (float)s_UnscaledTime; } }
        /// <summary>
        /// Unity's realtimeSinceStartup reads a wall clock; this one moves only when a frame
        /// advances, exactly as unscaledTime does.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)s_UnscaledTime; } }

        internal static void Advance()
        {
            s_FrameCount++;
            s_Time += (double)UnityHost.FrameTime * timeScale;
            s_UnscaledTime += UnityHost.FrameTime;
        }

        internal static void Reset()
        {
            s_Time = s_UnscaledTime = 0;
            s_FrameCount = 0;
            timeScale = 1f;
        }
    }
}
