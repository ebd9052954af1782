// Stand-in for the Unity engine: Debug (to the console; Application.logMessageReceived lets a test capture it).
using System;

namespace UnityEngine {
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug {
        static readonly object consoleLock = new object();

        static void Write(LogType type, string message, string stack) {
            lock (consoleLock) {
                var w = type == LogType.Log ? Console.Out : Console.Error;
                w.WriteLine((type == LogType.Log ? "" : type + ": ") + message);
            }
            Application.RaiseLog(message, stack ?? "", type);
        }
        public static void Log(object message) { Write(LogType.Log, message?.ToString() ?? "Null", null); }
        /// <summary>
        /// The context is ignored here; Unity uses it to link the console entry to the object.
        /// </summary>
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message?.ToString() ?? "Null", null); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Write(LogType.Error, message?.ToString() ?? "Null", null); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", null); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message?.ToString(), null); }
        /// <summary>
        /// The draw calls and Break do nothing here; Unity draws lines in the Scene view, and Break
        /// pauses the editor.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void Break() { }
    }
}
