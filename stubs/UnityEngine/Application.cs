// Plain stand-in for Unity's engine (UnityEngine): the running player.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { WindowsPlayer, LinuxPlayer, OSXPlayer, WebGLPlayer, LinuxServer, WindowsEditor }

    public static class Application
    {
        internal static bool quitting;
        public static int targetFrameRate { get; set; } = -1;
        public static bool isBatchMode => Array.IndexOf(Environment.GetCommandLineArgs(), "-batchmode") >= 0;
        public static bool isPlaying => true;
        public static string version => "1.0";
        public static string productName => "GrandLine";
        public static string companyName => "GrandLine";
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        /// <summary>A folder under the user's home, as Unity's is on Linux.</summary>
        public static string persistentDataPath
        {
            get
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", companyName, productName);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        /// <summary>Sends OnApplicationQuit to the scripts, writes PlayerPrefs to disk and ends the loop.</summary>
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (quitting) return;
            quitting = true;
            Engine.Quit();
            PlayerPrefs.Save();
        }
    }
}
