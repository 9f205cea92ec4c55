using System;
using System.Collections;

namespace GrandLine
{
    /// <summary>The client's side of updates: what it asks the server's UpdateServer for.</summary>
    public static class Updater
    {
        public enum Outcome { UpToDate, Installing, Failed }

        /// <summary>Files and the game share one port number: the game's traffic is UDP, the files' TCP.</summary>
        public static ushort PortFor(ushort gamePort) => gamePort;

        public static IEnumerator CheckAndInstall(string address, ushort port, Action<string> status, Action<Outcome, string> done)
            => throw new NotImplementedException("Client updates before login: Updater");
    }
}
