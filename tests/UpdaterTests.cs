/*
 * Drives the client-side update check against a real UpdateServer or a bare TCP listener, and
 * through the whole client login when -check-updates is given. Helpers write the manifest and an
 * optional zip to a temp folder, point GameArgs at it, and run scene frames with short real-time
 * sleeps so downloads on their own thread can progress. The tests cover version ordering, a
 * same-version pass-through, the menu lines after an update, a zip signed by another key, a port
 * that serves no updates, and a separate host process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using GrandLine.Host;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace GrandLine.Tests
{
    [Collection("Game")]
    public class UpdaterTests
    {
        /// <summary>
        /// An empty behaviour whose only job is to own the coroutine that CheckAndInstall runs on.
        /// </summary>
        class Launcher : MonoBehaviour { }

        /// <summary>Runs the check on a scene object's coroutine against the port; frames wait a little
        /// real time each, for the downloads on their thread.</summary>
        static (Updater.Outcome outcome, string why, List<string> said) Check(int port)
        {
            Engine.Reset();
            var said = new List<string>();
            Updater.Outcome? outcome = null;
            string why = null;
            // The outcome callback is the only place outcome is set, so the wait below ends once
            // the updater reports, and why carries its reason.
            new GameObject("Launcher").AddComponent<Launcher>().StartCoroutine(
                Updater.CheckAndInstall("127.0.0.1", (ushort)port, said.Add, (o, w) => { outcome = o; why = w; }));
            Scene.RunUntil(() => { Thread.Sleep(5); return outcome != null; }, 60f);
            return (outcome.Value, why, said);
        }

        /// <summary>An UpdateServer on a free port serving a folder holding latest.json and any zips.</summary>
        static UpdateServer Serve(string latest, out int port, string zipName = null, byte[] zip = null)
        {
            string dir = Scene.TempDir();
            File.WriteAllText(Path.Combine(dir, "latest.json"), latest);
            if (zip != null) File.WriteAllBytes(Path.Combine(dir, zipName), zip);
            port = Scene.FreePort();
            GameArgs.CommandLine = new[] { "GrandLine", "-updates", dir, "-update-port", port.ToString() };
            // The port served is the one given by -update-port in the command line set just above,
            // not the 7777 passed here, which is why callers get the port back through the out
            // parameter.
            return UpdateServer.StartFor(7777);
        }

        [Fact]
        public void VersionsCompareByTheirNumbers()
        {
            // 0.10.0 beats 0.9.0, so parts compare as numbers rather than text; the next lines
            // show that a missing part counts as zero and that a non-numeric suffix throws.
            Assert.True(Updater.CompareVersions("0.10.0", "0.9.0") > 0);
            Assert.True(Updater.CompareVersions("0.8.12", "0.9") < 0);
            Assert.Equal(0, Updater.CompareVersions("0.9", "0.9.0"));
            Assert.Throws<FormatException>(() => Updater.CompareVersions("0.9.0-beta", "0.9.0"));
        }

        /// <summary>The client started as a player's -check-updates login: the menu's line once LoginRoutine has an answer.</summary>
        static string LogInThrough(int port, Func<bool> done)
        {
            // The check contacts the port the client is told to join, so -port here reaches the
            // update server; done picks the log line that ends the wait.
            Scene.Start("-client", "127.0.0.1", "-port", port.ToString(), "-check-updates", "-name", "Nami", "-password", "oranges1");
            Scene.RunUntil(() => { Thread.Sleep(5); return done(); }, 60f);
            return MenuLine();
        }

        static string MenuLine() =>
            HudController.Instance.GetComponent<UIDocument>().rootVisualElement.Q<Label>(className: "message").text;

        [Fact]
        public void TheSameVersionAsTheBuildGoesOnToConnect()
        {
            var server = Serve($"{{\"Version\":\"{BuildInfo.Version}\"}}", out int port);
            try
            {
                // The build's own version is not newer, so the client goes straight on to
                // connecting and never logs the not-updated line.
                LogInThrough(port, () => Scene.Logged($"Connecting to 127.0.0.1 (127.0.0.1):{port} as Nami"));
                Assert.False(Scene.Logged("[Updater] Not updated"));
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void TheMenuSaysWhatAnUpdateCameTo()
        {
            // -updated and -update-failed carry the installed version or the log path into the
            // menu's message label.
            Scene.Start("-updated", "1.2.3");
            Scene.Run(0.1f);
            Assert.Equal("Updated to version 1.2.3. Log in to set sail.", MenuLine());
            Scene.Start("-update-failed", "/tmp/update.log");
            Scene.Run(0.1f);
            Assert.Equal("The update couldn't be installed (details in /tmp/update.log).", MenuLine());
        }

        [Fact]
        public void AnUpdateUpdateKeyDoesNotVerifyIsRefused()
        {
            var bytes = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable, and ToArray runs only after the archive is
            // disposed, because disposing it writes the zip's closing records.
            using (var archive = new ZipArchive(bytes, ZipArchiveMode.Create, true))
                using (var w = new StreamWriter(archive.CreateEntry("GrandLine.Host").Open())) w.Write("not ours");
            byte[] zip = bytes.ToArray();
            // A key made here rather than the build's signs the zip, so the signature is well
            // formed yet cannot verify; version 99.0.0 keeps the offer newer than the build.
            using var stranger = RSA.Create(2048);
            string signature = Convert.ToBase64String(stranger.SignData(zip, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            var server = Serve($"{{\"Version\":\"99.0.0\",\"Signature\":\"{signature}\"}}", out int port, "GrandLine-99.0.0.zip", zip);
            try
            {
                string line = LogInThrough(port, () => Scene.Logged("[Updater] Not updated"));
                Assert.Contains("isn't signed", line);
                Assert.False(Directory.Exists(Path.Combine(BuildInfo.InstallDir, "..", "GrandLine-99.0.0")));
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void APortThatAnswersWithoutServingUpdatesGivesAReason()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Each connection is accepted and closed at once, so the port answers but never
            // returns a manifest.
            Task.Run(async () => { while (true) (await listener.AcceptTcpClientAsync()).Close(); });
            try
            {
                var (outcome, why, _) = Check(((IPEndPoint)listener.LocalEndpoint).Port);
                Assert.Equal(Updater.Outcome.Failed, outcome);
                Assert.Contains("Couldn't reach the update server at 127.0.0.1", why);
            }
            finally { listener.Stop(); }
        }

        /// <summary>A -host serves no updates, so a client that checks first finds nothing newer and logs in.</summary>
        [Fact]
        public void AClientCheckingForUpdatesJoinsAHostThatServesNone()
        {
            int port = Scene.FreePort();
            // The host runs the game assembly as its own dotnet process; -autoquit bounds its
            // life, and its stdout is collected line by line.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            foreach (string arg in new[] { typeof(BootstrapScene).Assembly.Location, "-host", "-name", "Zoro", "-password", "swords1",
                                           "-port", port.ToString(), "-saves", Scene.TempDir(), "-autoquit", "300" })
                start.ArgumentList.Add(arg);
            var hostSaid = new List<string>();
            using var host = Process.Start(start);
            // OutputDataReceived fires on another thread, so every write to hostSaid and every
            // search of it takes its lock.
            host.OutputDataReceived += (_, e) => { lock (hostSaid) hostSaid.Add(e.Data); };
            host.BeginOutputReadLine();
            bool HostSaid(string line) { lock (hostSaid) return hostSaid.Contains(line); }
            try
            {
                // Waits at most two minutes for the host to report that it has started before the
                // client tries to log in.
                for (var end = DateTime.UtcNow.AddMinutes(2); !HostSaid("[GrandLine] Server started; marines spawned") && DateTime.UtcNow < end; ) Thread.Sleep(50);
                LogInThrough(port, () => HostSaid("[GrandLine] New character: Nami"));
                Assert.False(Scene.Logged("[Updater] Not updated"));
            }
            finally { host.Kill(); host.WaitForExit(); }
        }
    }
}
