using System;

namespace GrandLine
{
    /// <summary>What this build is and where it runs from.</summary>
    public static class BuildInfo
    {
        /// <summary>Compared by the server at login and by the updater against latest.json.</summary>
        public const string Version = "0.9.0";

        /// <summary>The folder the game runs from; the server serves its updates/ folder.</summary>
        public static string InstallDir => AppContext.BaseDirectory;
    }
}
