// Stand-in for UnityEngine.Time: simulated clocks advanced by the frame loop by a fixed step per frame (StandIn.Player.FrameDeltaTime);
// scaled time follows timeScale, realtimeSinceStartup and the unscaled clocks do not.
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time, s_FixedTime, s_Realtime;
        internal static float s_DeltaTime, s_UnscaledDeltaTime;
        internal static int s_FrameCount;
        internal static bool s_InFixedStep;
        static float s_TimeScale = 1f, s_FixedDeltaTime = 0.02f;

        public static float deltaTime => s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        public static float fixedDeltaTime { get => s_FixedDeltaTime; set => s_FixedDeltaTime = value > 0.0001f ? value : 0.0001f; }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get => s_TimeScale; set => s_TimeScale = value < 0f ? 0f : value; }
        /// <summary>
        /// In Unity this is real elapsed time since startup. Here it changes only when the frame
        /// loop advances the simulated clock.
        /// </summary>
        public static float realtimeSinceStartup => (float)s_Realtime;
        public static double realtimeSinceStartupAsDouble => s_Realtime;
        public static int frameCount => s_FrameCount;

        internal static void ResetClocks()
        {
            s_Time = s_FixedTime = s_Realtime = 0;
            s_DeltaTime = s_UnscaledDeltaTime = 0f;
            s_FrameCount = 0;
            s_InFixedStep = false;
            s_TimeScale = 1f;
            s_FixedDeltaTime = 0.02f;
            maximumDeltaTime = 0.3333333f;
        }
    }
}
