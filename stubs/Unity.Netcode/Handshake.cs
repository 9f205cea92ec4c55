// Plain stand-in for Unity's Netcode for GameObjects package: the UDP link that carries the
// connection handshake between processes. A packet is "GL", a type byte, then the body. A background
// thread receives into a queue the NetworkManager drains on the main thread, and sends each peer
// the current heartbeat packet once a second.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Unity.Netcode
{
    internal enum Msg : byte { Hello = 1, Accept = 2, Refuse = 3, Ping = 4, Bye = 5 }

    /// <summary>
    /// Unity's Netcode has no such class: its connection handshake runs through the configured
    /// transport, such as Unity Transport, rather than a bare UDP socket with a once-a-second beat
    /// thread like this one.
    /// </summary>
    internal sealed class HandshakeLink : IDisposable
    {
        readonly Socket _socket;
        readonly Thread _thread;
        readonly HashSet<IPEndPoint> _peers = new HashSet<IPEndPoint>();
        volatile bool _closed;
        public readonly ConcurrentQueue<(IPEndPoint from, Msg type, byte[] body)> Inbox = new ConcurrentQueue<(IPEndPoint, Msg, byte[])>();
        /// <summary>The packet sent to every peer each second (a ping, or a client's hello until it is answered).</summary>
        public volatile byte[] Beat = Packet(Msg.Ping, null);

        HandshakeLink(IPEndPoint bindTo)
        {
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { ReceiveTimeout = 200 };
            _socket.Bind(bindTo);
            _thread = new Thread(Run) { IsBackground = true, Name = "Netcode handshake" };
            _thread.Start();
        }

        public static HandshakeLink Listen(string address, ushort port)
            => new HandshakeLink(new IPEndPoint(string.IsNullOrEmpty(address) ? IPAddress.Any : Resolve(address), port));
        public static HandshakeLink Dial() => new HandshakeLink(new IPEndPoint(IPAddress.Any, 0));

        public static IPAddress Resolve(string address)
        {
            if (IPAddress.TryParse(address, out var ip)) return ip;
            foreach (var a in Dns.GetHostAddresses(address)) if (a.AddressFamily == AddressFamily.InterNetwork) return a;
            throw new SocketException((int)SocketError.HostNotFound);
        }

        public static byte[] Packet(Msg type, byte[] body)
        {
            var p = new byte[3 + (body?.Length ?? 0)];
            p[0] = (byte)'G'; p[1] = (byte)'L'; p[2] = (byte)type;
            body?.CopyTo(p, 3);
            return p;
        }
        public static byte[] Text(string s) => Encoding.UTF8.GetBytes(s ?? "");
        public static string Text(byte[] b) => b == null ? "" : Encoding.UTF8.GetString(b);

        public void AddPeer(IPEndPoint peer) { lock (_peers) _peers.Add(peer); }
        public void RemovePeer(IPEndPoint peer) { lock (_peers) _peers.Remove(peer); }

        public void Send(IPEndPoint to, Msg type, byte[] body = null) => SendRaw(to, Packet(type, body));
        void SendRaw(IPEndPoint to, byte[] packet)
        {
            if (_closed) return;
            try { _socket.SendTo(packet, to); } catch (SocketException) { } catch (ObjectDisposedException) { }
        }

        void Run()
        {
            var buffer = new byte[65536];
            var nextBeat = DateTime.UtcNow;
            while (!_closed)
            {
                if (DateTime.UtcNow >= nextBeat)
                {
                    nextBeat = DateTime.UtcNow.AddSeconds(1);
                    IPEndPoint[] peers;
                    lock (_peers) peers = new List<IPEndPoint>(_peers).ToArray();
                    var beat = Beat;
                    foreach (var p in peers) SendRaw(p, beat);
                }
                try
                {
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    int n = _socket.ReceiveFrom(buffer, ref from);
                    if (n < 3 || buffer[0] != 'G' || buffer[1] != 'L') continue;
                    var body = new byte[n - 3];
                    Array.Copy(buffer, 3, body, 0, body.Length);
                    Inbox.Enqueue(((IPEndPoint)from, (Msg)buffer[2], body));
                }
                catch (SocketException) { }          // a timeout, or an unreachable peer: carry on
                catch (ObjectDisposedException) { return; }
            }
        }

        public void Dispose()
        {
            if (_closed) return;
            _closed = true;
            try { _socket.Close(); } catch (Exception) { }
            if (Thread.CurrentThread != _thread) _thread.Join(1000);
        }
    }
}
