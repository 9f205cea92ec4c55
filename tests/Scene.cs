using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using GrandLine.Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GrandLine.Tests
{
    [CollectionDefinition("Game", DisableParallelization = true)]
    public class GameCollection { }

    /// <summary>
    /// The host's Bootstrap scene, started as the game would be with the given command line, and
    /// stepped by the test's own clock.
    /// </summary>
    public static class Scene
    {
        public static List<string> Log { get; private set; } = new List<string>();

        /// <summary>A fresh scene: the arguments as the process's command line (with a free -port and
        /// a fresh -saves folder unless given), then the scene built as the host builds it.</summary>
        public static GameObject Start(params string[] args)
        {
            Engine.Reset();
            var line = new List<string> { "GrandLine" };
            line.AddRange(args);
            if (!args.Contains("-port")) line.AddRange(new[] { "-port", FreePort().ToString() });
            if (!args.Contains("-saves")) line.AddRange(new[] { "-saves", TempDir() });
            GameArgs.CommandLine = line.ToArray();
            Log = new List<string>();
            Debug.Captured = Log;
            return BootstrapScene.Build();
        }

        /// <summary>Steps frames of a thirtieth of a second until the clock has moved on by seconds.</summary>
        public static void Run(float seconds) => Engine.Run(seconds);

        /// <summary>Steps frames until the condition holds, failing after the given game seconds.</summary>
        public static void RunUntil(Func<bool> done, float seconds = 30f)
        {
            float end = Time.time + seconds;
            while (!done())
            {
                if (Time.time > end) lock (Log) throw new TimeoutException("Gave up waiting. Log:\n" + string.Join("\n", Log));
                Engine.Step(1f / 30f);
            }
        }

        /// <summary>Steps frames that take no game time until the host's own pirate is in the world:
        /// its password is hashed on a worker thread in real time, so the hooks' clock waits for it.</summary>
        public static PlayerController LocalPirate()
        {
            var end = DateTime.UtcNow.AddMinutes(1);
            while (PlayerController.Local == null || PlayerController.Local.MaxHp.Value == 0)
            {
                if (DateTime.UtcNow > end) lock (Log) throw new TimeoutException("No pirate in the world. Log:\n" + string.Join("\n", Log));
                Engine.Step(0f);
                System.Threading.Thread.Sleep(1);
            }
            return PlayerController.Local;
        }

        public static bool Logged(string text) { lock (Log) return Log.Any(l => l.Contains(text)); }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "grandline-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
