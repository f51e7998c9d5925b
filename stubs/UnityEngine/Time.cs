// Stand-in for UnityEngine.Time (Unity is not run here): the game clock advances a fixed step a frame.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        public const float Step = 1f / 30f;
        static readonly Stopwatch s_clock = Stopwatch.StartNew();
        static float s_levelLoad;

        public static float time { get; private set; }
        public static float deltaTime { get { return Step * timeScale; } }
        public static float unscaledDeltaTime { get { return Step; } }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get { return Host.FrameCount; } }
        public static float timeSinceLevelLoad { get { return time - s_levelLoad; } }
        public static float realtimeSinceStartup { get { return (float)s_clock.Elapsed.TotalSeconds; } }

        internal static void Advance() { time += deltaTime; }
        internal static void LevelLoaded() { s_levelLoad = time; }
        internal static void Reset() { time = 0f; s_levelLoad = 0f; timeScale = 1f; }
    }
}
