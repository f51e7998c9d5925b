// Stand-in for UnityEngine.Debug (Unity is not run here): each call writes one line to standard output.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static bool isDebugBuild { get; internal set; }

        // The player's --debug option.
        public static void SetDebugBuild(bool value) { isDebugBuild = value; }

        static void Write(string prefix, object message, LogType type, string stack = "")
        {
            // Line breaks are folded into " | " so each message takes one output line, where
            // Unity's console keeps them.
            string text = (message == null ? "Null" : message.ToString()).Replace("\r", "").Replace("\n", " | ");
            Console.WriteLine(prefix + text);
            Application.s_logCallback?.Invoke(text, stack, type);
        }

        public static void Log(object message) { Write("", message, LogType.Log); }
        /// <summary>
        /// The context is ignored here, where Unity uses it to pick out the object when the console
        /// entry is clicked.
        /// </summary>
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Write("Warning: ", message, LogType.Warning); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Write("Error: ", message, LogType.Error); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }

        public static void LogException(Exception exception)
        {
            Write("Exception: ", exception.GetType().Name + ": " + exception.Message + " at " + FirstFrame(exception), LogType.Exception, exception.StackTrace ?? "");
        }

        public static void LogException(Exception exception, Object context) { LogException(exception); }

        static string FirstFrame(Exception e)
        {
            string s = e.StackTrace ?? "";
            int nl = s.IndexOf('\n');
            return (nl < 0 ? s : s.Substring(0, nl)).Trim();
        }
    }
}
