// Stand-in for the Unity engine (UnityEngine): Debug, writing to the console, and the log event.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Messages go to standard output: a Log with no prefix, every other type as "Type: text". The
    /// context object is ignored. Only LogException passes a stack trace on to
    /// Application.RaiseLog; other calls pass an empty one.
    /// </summary>
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }

    public static class Debug
    {
        private static readonly object _lock = new object();

        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => LogWarningFormat(format, args);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => LogErrorFormat(format, args);

        public static void LogException(Exception exception, Object context = null)
        {
            Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.StackTrace);
        }

        private static void Write(LogType type, object message, string stackTrace = "")
        {
            string text = message?.ToString() ?? "Null";
            lock (_lock)
            {
                Console.WriteLine(type == LogType.Log ? text : type + ": " + text + (string.IsNullOrEmpty(stackTrace) ? "" : "\n" + stackTrace));
            }
            Application.RaiseLog(text, stackTrace ?? "", type);
        }
    }
}
