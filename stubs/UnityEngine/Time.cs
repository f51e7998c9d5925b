// Stand-in for UnityEngine.Time (Unity is not run here): the game clock advances a fixed step a frame. The real-time
// clock is the wall clock when the host runs the frames in real time (RealTime: a terminal); else, as frames run far
// faster than real time (redirected input, tests), it follows the frames' unscaled time.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        public const float Step = 1f / 30f;
        static readonly Stopwatch s_clock = Stopwatch.StartNew();
        static float s_levelLoad, s_unscaled;

        // Set by the host when it runs the frames in real time.
        public static bool RealTime;

        public static float time { get; private set; }
        public static float deltaTime { get { return Step * timeScale; } }
        public static float unscaledDeltaTime { get { return Step; } }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get { return Host.FrameCount; } }
        public static float timeSinceLevelLoad { get { return time - s_levelLoad; } }
        public static float realtimeSinceStartup { get { return RealTime ? (float)s_clock.Elapsed.TotalSeconds : s_unscaled; } }

        internal static void Advance() { time += deltaTime; s_unscaled += Step; }
        internal static void LevelLoaded() { s_levelLoad = time; }
        internal static void Reset() { time = 0f; s_levelLoad = 0f; s_unscaled = 0f; timeScale = 1f; s_clock.Restart(); }
    }
}
