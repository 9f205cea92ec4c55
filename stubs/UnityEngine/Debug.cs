// Plain stand-in for Unity's engine (UnityEngine): the log, written to standard output as a player's log would be.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Every line logged, for a test to read (locked on itself while written); null leaves it off.</summary>
        public static System.Collections.Generic.List<string> Captured;
        static readonly object _lock = new object();

        static void Write(string line)
        {
            lock (_lock)
            {
                Console.WriteLine(line);
                var captured = Captured;
                if (captured != null) lock (captured) captured.Add(line);
            }
        }
        public static void Log(object message) => Write(message?.ToString() ?? "Null");
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Write("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Write("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception e) => Write("Exception: " + e);
        public static void Assert(bool condition, object message = null) { if (!condition) LogError("Assertion failed: " + message); }
    }
}
