// Stand-in for UnityEngine.Debug and ILogger: messages to standard error.
using System;

namespace UnityEngine
{
    public interface ILogger
    {
        bool logEnabled { get; set; }
    }

    public static class Debug
    {
        class Logger : ILogger
        {
            public bool logEnabled { get; set; } = true;
        }

        internal static readonly ILogger s_Logger = new Logger();

        public static ILogger logger { get { return s_Logger; } }

        public static void Log(object message) { Write("Log", message); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogError(object message) { Write("Error", message); }
        /// <summary>
        /// Nothing is drawn here, while Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

        static void Write(string kind, object message)
        {
            if (s_Logger.logEnabled) Console.Error.WriteLine(kind + ": " + message);
        }
    }
}
