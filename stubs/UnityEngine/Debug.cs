// Stand-in for the engine (UnityEngine): the console log, for running the game's scripts off the engine.
using System;

namespace UnityEngine
{
    // Prints to standard output; warnings and errors carry a prefix.
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(Text(message));

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + Text(message));

        public static void LogError(object message) => Console.WriteLine("Error: " + Text(message));

        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);

        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));

        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));

        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));

        private static string Text(object message) => message == null ? "Null" : message.ToString();
    }
}
