using System;
using System.Globalization;

namespace GrandLine
{
    /// <summary>
    /// The process's command line: flags such as -host, and the word after a flag
    /// as its value (-name Zoro, -port 7778).
    /// </summary>
    public static class GameArgs
    {
        /// <summary>The words being read; the process's own unless a test sets them.</summary>
        public static string[] CommandLine { get; set; } = Environment.GetCommandLineArgs();

        public static bool Has(string flag) => Array.IndexOf(CommandLine, flag) >= 0;

        /// <summary>The word after the flag, or the fallback when the flag or its word is missing.</summary>
        public static string Get(string flag, string fallback = null)
        {
            int i = Array.IndexOf(CommandLine, flag);
            if (i < 0 || i + 1 >= CommandLine.Length) return fallback;
            string word = CommandLine[i + 1];
            bool isFlag = word.Length > 1 && word[0] == '-' && char.IsLetter(word[1]);
            return isFlag ? fallback : word;
        }

        public static float GetFloat(string flag, float fallback)
            => float.TryParse(Get(flag), NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : fallback;

        public static ushort GetPort(ushort fallback)
            => ushort.TryParse(Get("-port"), out ushort port) ? port : fallback;
    }
}
