// Stand-in for UnityEngine.Time: game time advanced by the player loop a fixed step a frame,
// with timeScale applied to the scaled clock.
namespace UnityEngine
{
    public static class Time
    {
        static float s_TimeScale = 1f;
        public static float time { get; private set; }
        public static double timeAsDouble => time;
        public static float deltaTime => inFixedTimeStep ? fixedDeltaTime * s_TimeScale : s_DeltaTime;
        static float s_DeltaTime;
        public static float unscaledDeltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Reads the game clock that Advance steps forward, not the wall-clock time since startup
        /// that Unity reports.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static double realtimeSinceStartupAsDouble => unscaledTime;
        /// <summary>
        /// Never resets when a scene loads, unlike Unity, where this counts from the last level
        /// load.
        /// </summary>
        public static float timeSinceLevelLoad => time;
        public static float smoothDeltaTime => s_DeltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float fixedTime { get; private set; }
        public static float fixedUnscaledTime => fixedTime;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; private set; }
        public static int renderedFrameCount => frameCount;
        public static bool inFixedTimeStep { get; private set; }
        public static int captureFramerate { get; set; }
        public static float captureDeltaTime { get; set; }
        public static float timeScale
        {
            get => s_TimeScale;
            set => s_TimeScale = value < 0f ? 0f : value;
        }

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            s_DeltaTime = step * s_TimeScale;
            time += s_DeltaTime;
        }
        internal static void BeginFixedStep() { inFixedTimeStep = true; fixedTime += fixedDeltaTime; }
        internal static void EndFixedStep() { inFixedTimeStep = false; }
        internal static void ResetClock()
        {
            time = 0; unscaledTime = 0; s_DeltaTime = 0; unscaledDeltaTime = 0; fixedTime = 0; frameCount = 0;
            s_TimeScale = 1f; fixedDeltaTime = 0.02f; inFixedTimeStep = false;
        }
    }
}
