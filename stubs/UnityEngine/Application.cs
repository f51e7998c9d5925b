// Stand-in for UnityEngine.Application (Unity is not run here): level loading goes through the host (Host.LevelBuilder).
using System;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, WebGLPlayer }

    public enum SystemLanguage { English, French, German, Spanish, Italian, Portuguese, Japanese, Chinese, Korean, Russian, Unknown }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static LogCallback s_logCallback;

        public static string loadedLevelName { get; internal set; } = "";
        public static string persistentDataPath { get; internal set; } = System.IO.Path.Combine(AppContext.BaseDirectory, "PersistentData");
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }   // the phone the game is built for
        /// <summary>
        /// Always English here, unlike Unity, which reports the device's language.
        /// </summary>
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static int targetFrameRate { get; set; } = -1;
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isQuitting { get; private set; }

        public static void LoadLevel(string name) { Host.RequestLevel(name); }

        public static AsyncOperation LoadLevelAsync(string name) { return Host.RequestLevel(name); }

        /// <summary>
        /// Only logs the link here, where Unity opens it.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }

        public static void Quit()
        {
            isQuitting = true;
            Debug.Log("Application.Quit");
        }

        public static void RegisterLogCallback(LogCallback handler) { s_logCallback = handler; }
    }
}
