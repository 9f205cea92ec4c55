using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;

namespace GrandLine
{
    /// Serves client updates to launchers over plain HTTP.
    ///
    /// A tiny hand-rolled HTTP/1.0 loop by design: two kinds of file (`latest.json` and
    /// release zips), and a serving process that should stay small and auditable.
    public class UpdateServer
    {
        /// <summary>
        /// Past 16 active connections, new ones are closed at once rather than queued.
        /// </summary>
        const int MaxClients = 16;       // simultaneous connections; past this, new ones are dropped
        const int TimeoutMs = 15000;
        /// <summary>
        /// Only letters, digits, dot, underscore and hyphen are allowed, so no slash or backslash
        /// can reach Path.Combine.
        /// </summary>
        static readonly Regex ZipName = new Regex(@"^[A-Za-z0-9._-]+\.zip$");

        readonly string _dir;
        readonly TcpListener _listener;
        readonly SemaphoreSlim _slots = new SemaphoreSlim(MaxClients);
        volatile bool _running;

        public UpdateServer(string dir, ushort port)
        {
            // Resolved once so the folder stays fixed if the working directory changes later.
            _dir = Path.GetFullPath(dir);
            _listener = new TcpListener(IPAddress.Any, port);
        }

        /// Start serving if there's anything to serve.
        /// `-updates <dir>` on the server command line overrides where updates are
        /// served from; otherwise they come from `<install>/updates/`.
        public static UpdateServer StartFor(ushort gamePort)
        {
            string dir = GameArgs.Get("-updates", null) ?? Path.Combine(BuildInfo.InstallDir, "updates");
            // An unparseable or missing -update-port falls back to the port derived from the game
            // port.
            ushort port = ushort.TryParse(GameArgs.Get("-update-port", null), out ushort explicitPort)
                ? explicitPort : Updater.PortFor(gamePort);
            // A missing folder turns serving off entirely; no listener is opened.
            if (!Directory.Exists(dir))
            {
                Debug.Log($"[Updates] No updates folder at {dir}; not serving client updates");
                return null;
            }
            var server = new UpdateServer(dir, port);
            try
            {
                server.Start();
            }
            catch (SocketException e)
            {
                Debug.LogWarning($"[Updates] Couldn't listen on TCP {port}: {e.Message}");
                return null;
            }
            Debug.Log($"[Updates] Serving client updates from {dir} on TCP {port}");
            return server;
        }

        void Start()
        {
            _listener.Start();
            _running = true;
            new Thread(AcceptLoop) { IsBackground = true, Name = "UpdateServer" }.Start();
        }

        public void Stop()
        {
            _running = false;
            // Stopping the listener makes the blocked accept throw, and the loop exits because
            // _running is already false.
            try { _listener.Stop(); } catch (Exception) { }   // unblocks AcceptTcpClient
        }

        void AcceptLoop()
        {
            while (_running)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { if (!_running) break; continue; }

                if (!_slots.Wait(0)) { client.Close(); continue; }   // over the limit — drop, don't queue
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try { Serve(client); }
                    catch (Exception) { }     // a bad client must not take the process down
                    finally { client.Close(); _slots.Release(); }
                });
            }
        }

        void Serve(TcpClient client)
        {
            // The timeout is applied per read and write, so a client sending bytes slowly can
            // still hold a slot across many reads.
            client.ReceiveTimeout = TimeoutMs;
            client.SendTimeout = TimeoutMs;
            NetworkStream stream = client.GetStream();

            string head = ReadHead(stream);
            if (head == null) return;
            string[] parts = head.Split(' ');
            if (parts.Length < 2 || parts[0] != "GET") { Respond(stream, "405 Method Not Allowed"); return; }

            // Only names this server might actually have: the manifest, or a release zip.
            // Everything else — including any path traversal — is a 404.
            string name = parts[1].TrimStart('/');
            int query = name.IndexOf('?');
            // Query strings are ignored, so launchers can add cache-busting parameters.
            if (query >= 0) name = name.Substring(0, query);
            string file = null;
            // Only the exact manifest name or a matching zip name maps to a file.
            if (name == "latest.json" || ZipName.IsMatch(name)) file = Path.Combine(_dir, name);

            if (file == null || !File.Exists(file)) { Respond(stream, "404 Not Found"); return; }

            using (FileStream f = File.OpenRead(file))
            {
                string type = name.EndsWith(".json") ? "application/json" : "application/zip";
                byte[] header = Encoding.ASCII.GetBytes(
                    $"HTTP/1.0 200 OK\r\nContent-Type: {type}\r\nContent-Length: {f.Length}\r\n"
                    + "Cache-Control: no-cache\r\nConnection: close\r\n\r\n");
                stream.Write(header, 0, header.Length);
                // Headers go first with the file's length, and the body is copied in 64 KB chunks
                // without buffering the whole file.
                f.CopyTo(stream, 64 * 1024);                      // streams straight from disk to socket
                string who = (client.Client.RemoteEndPoint as IPEndPoint)?.Address.ToString() ?? "?";
                // Manifest fetches are frequent, so only zip downloads are logged.
                if (name != "latest.json") Debug.Log($"[Updates] Sent {name} to {who}");
            }
        }

        /// Request line only — the request head is ignored beyond that: no bodies, no keep-alive.
        static string ReadHead(NetworkStream stream)
        {
            var head = new StringBuilder();
            int b;
            // The head is capped at 8192 bytes; a longer head or a closed connection returns null
            // and gets no reply.
            while (head.Length < 8192 && (b = stream.ReadByte()) >= 0)
            {
                // Each byte becomes one char, which is correct only for ASCII; this is fine
                // because only the request line is parsed.
                head.Append((char)b);
                if (head.Length >= 4 && head[head.Length - 1] == '\n'
                    && head[head.Length - 2] == '\r' && head[head.Length - 3] == '\n'
                    && head[head.Length - 4] == '\r')
                {
                    string headStr = head.ToString();
                    // A blank line ends the head, and only the first line, "METHOD path version",
                    // is kept.
                    return headStr.Substring(0, headStr.IndexOf("\r\n", StringComparison.Ordinal));
                }
            }
            return null;
        }

        static void Respond(NetworkStream stream, string status)
        {
            byte[] b = Encoding.ASCII.GetBytes($"HTTP/1.0 {status}\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
            stream.Write(b, 0, b.Length);
        }
    }
}
