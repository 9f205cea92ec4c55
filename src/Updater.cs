using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading.Tasks;
using UnityEngine;

namespace GrandLine
{
    /// <summary>The client's side of updates: what it asks the server's UpdateServer for.</summary>
    public static class Updater
    {
        public enum Outcome { UpToDate, Installing, Failed }

        /// <summary>
        /// latest.json as the server is given it. The release is GrandLine-Version.zip beside it,
        /// holding the install's files at its root; Signature is Base64 of the RSA (PKCS#1 v1.5,
        /// SHA-256) signature of the zip's bytes, made with the private half of UpdateKey.
        /// </summary>
        [Serializable]
        class Latest
        {
            public string Version;
            public string Signature;
        }

        /// <summary>Files and the game share one port number: the game's traffic is UDP, the files' TCP.</summary>
        public static ushort PortFor(ushort gamePort) => gamePort;

        /// <summary>Asks the server's update port what the latest version is; installs a newer one,
        /// signed by UpdateKey, to take over once this process exits. Ends by calling done once.</summary>
        public static IEnumerator CheckAndInstall(string address, ushort port, Action<string> status, Action<Outcome, string> done)
        {
            string now = "Checking for updates…", said = null;
            // The downloads run off the main thread; status goes to the screen from here.
            var work = Task.Run(() => Check(address, PortFor(port), s => now = s));
            while (!work.IsCompleted)
            {
                if (now != said) status?.Invoke(said = now);
                yield return null;
            }
            var (outcome, why) = work.IsFaulted
                ? (Outcome.Failed, $"Couldn't check for updates at {address} ({work.Exception.GetBaseException().Message}). Check the address and try again.")
                : work.Result;
            done(outcome, why);
        }

        /// <summary>Orders dotted versions by their numbers, a missing part counting as 0:
        /// below 0 when a is older than b. A part that isn't all digits throws FormatException.</summary>
        public static int CompareVersions(string a, string b)
        {
            string[] x = a.Split('.'), y = b.Split('.');
            for (int i = 0; i < Math.Max(x.Length, y.Length); i++)
            {
                int order = Part(x, i).CompareTo(Part(y, i));
                if (order != 0) return order;
            }
            return 0;
        }

        static long Part(string[] parts, int i) => i >= parts.Length ? 0 : long.Parse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture);

        static async Task<(Outcome, string)> Check(string address, ushort port, Action<string> status)
        {
            string where = $"{address}:{port}", server = "The update server at " + where;
            using var http = new HttpClient(new SocketsHttpHandler { ConnectTimeout = TimeSpan.FromSeconds(10) }) { Timeout = TimeSpan.FromMinutes(10) };
            Uri root = new UriBuilder("http", address, port).Uri;
            string json;
            try { json = await http.GetStringAsync(new Uri(root, "latest.json?t=" + DateTime.UtcNow.Ticks)); }
            // Nothing listening: the server serves no updates (UpdateServer opens no port then), so nothing is newer.
            catch (HttpRequestException e) when (e.GetBaseException() is SocketException { SocketErrorCode: SocketError.ConnectionRefused }) { return (Outcome.UpToDate, null); }
            catch (Exception e) { return (Outcome.Failed, Unreachable(e, where, "latest.json")); }

            Latest latest = null;
            int order = 0;
            try
            {
                latest = JsonUtility.FromJson<Latest>(json);
                order = CompareVersions(latest?.Version ?? "", BuildInfo.Version);
            }
            catch (Exception) { latest = null; }
            if (latest == null) return (Outcome.Failed, $"{server} sent a latest.json that couldn't be read. Tell the server's captain.");
            if (order == 0) return (Outcome.UpToDate, null);
            if (order < 0) return (Outcome.Failed, $"{server} offers version {latest.Version}, older than yours ({BuildInfo.Version}). Join a server that runs {BuildInfo.Version}.");

            status($"Downloading version {latest.Version}…");
            string zipName = $"GrandLine-{latest.Version}.zip";
            byte[] zip;
            try { zip = await http.GetByteArrayAsync(new Uri(root, zipName)); }
            catch (Exception e) { return (Outcome.Failed, Unreachable(e, where, zipName)); }
            if (!Signed(zip, latest.Signature))
                return (Outcome.Failed, $"The update to version {latest.Version} isn't signed with GrandLine's key, so it wasn't installed. Tell the server's captain.");

            status($"Installing version {latest.Version}…");
            try { Install(zip, latest.Version); }
            catch (Exception e)
            {
                return (Outcome.Failed, $"Version {latest.Version} couldn't be unpacked beside the game ({e.Message}). Check free disk space and that the game's folder can be written to, then try again.");
            }
            return (Outcome.Installing, null);
        }

        static string Unreachable(Exception e, string where, string file) => e switch
        {
            HttpRequestException { StatusCode: HttpStatusCode.NotFound } => $"The update server at {where} has no {file}. Tell the server's captain.",
            HttpRequestException { StatusCode: not null } h => $"The update server at {where} answered {(int)h.StatusCode} for {file}. Try again later.",
            TaskCanceledException => $"The update server at {where} didn't answer in time. Check your connection and try again.",
            _ => $"Couldn't reach the update server at {where} ({e.GetBaseException().Message}). Check the address and that the server is running, then try again.",
        };

        /// <summary>True when UpdateKey's public key verifies the signature over the zip.</summary>
        static bool Signed(byte[] zip, string signature)
        {
            using var rsa = RSA.Create(new RSAParameters
            {
                Modulus = Convert.FromBase64String(UpdateKey.Modulus),
                Exponent = Convert.FromBase64String(UpdateKey.Exponent),
            });
            try { return rsa.VerifyData(zip, Convert.FromBase64String(signature ?? ""), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1); }
            catch (FormatException) { return false; }
        }

        /// <summary>Unpacks the release beside the install and starts the script that waits for this
        /// process to exit, copies the release over the install and starts it with -updated VERSION,
        /// or the old one with -update-failed LOG when the copy fails.</summary>
        static void Install(byte[] zip, string version)
        {
            string install = Path.TrimEndingDirectorySeparator(BuildInfo.InstallDir);
            string beside = Path.GetDirectoryName(install);
            string unpacked = Path.Combine(beside, "GrandLine-" + version);   // version is digits and dots
            string log = Path.Combine(beside, "GrandLine-update.log"), script = Path.Combine(beside, "GrandLine-update.sh");
            if (Directory.Exists(unpacked)) Directory.Delete(unpacked, true);
            using (var archive = new ZipArchive(new MemoryStream(zip))) archive.ExtractToDirectory(unpacked);

            string game = ShellQuote(Environment.ProcessPath);
            File.WriteAllText(script, "#!/bin/sh\n"
                + $"# Installs GrandLine {version} once the game (process {Environment.ProcessId}) has exited.\n"
                + $"while kill -0 {Environment.ProcessId} 2>/dev/null; do sleep 1; done\n"
                + $"echo \"Installing {version} from {unpacked} into {install}\" > {ShellQuote(log)}\n"
                + $"if cp -Rf {ShellQuote(unpacked + "/.")} {ShellQuote(install + "/")} >> {ShellQuote(log)} 2>&1; then\n"
                + $"  rm -rf {ShellQuote(unpacked)}; exec {game} -updated {version}\n"
                + "fi\n"
                + $"exec {game} -update-failed {ShellQuote(log)}\n");
            Process.Start(new ProcessStartInfo("/bin/sh", new[] { script }) { UseShellExecute = false });
            UnityEngine.Debug.Log($"[Updater] Version {version} unpacked to {unpacked}; {script} installs it when the game exits");
        }

        /// <summary>A word for the shell, quoted whole.</summary>
        static string ShellQuote(string word) => "'" + word.Replace("'", "'\\''") + "'";
    }
}
