// Stand-in for the maker's ClientSDK.Utils.Logger (outside library, not to be had): log lines go to the sinks the game assigns.
using System;

namespace ClientSDK.Utils
{
    public static class Logger
    {
        static Action<object> s_log = m => Console.WriteLine(m);
        static Action<object> s_warning = m => Console.WriteLine("Warning: " + m);
        static Action<object> s_error = m => Console.WriteLine("Error: " + m);
        static Action<Exception> s_exception = e => Console.WriteLine("Exception: " + e);
        static bool s_enabled = true;

        public static void AssignLogger(Action<object> log, Action<object> warning, Action<object> error, Action<Exception> exception)
        {
            s_log = log;
            s_warning = warning;
            s_error = error;
            s_exception = exception;
        }

        public static void DisableLogger() { s_enabled = false; }

        public static void Log(object message) { if (s_enabled) s_log(message); }
        public static void LogWarning(object message) { if (s_enabled) s_warning(message); }
        public static void LogError(object message) { if (s_enabled) s_error(message); }
        public static void LogException(Exception exception) { if (s_enabled) s_exception(exception); }
    }
}
