// Plain stand-in for Unity's Netcode for GameObjects package (Unity.Netcode): the NetworkManager.
// Server and host run in this process, with every client (the host's own, one joined in-process,
// or one dialling in over UDP from another process) going through the same connection approval.
// A client in another process only carries the handshake: the world is not mirrored to it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Unity.Netcode
{
    /// <summary>
    /// Carries only a time in seconds in this stub; Unity's NetworkTime also carries tick values
    /// and a tick rate and derives its time from them.
    /// </summary>
    public struct NetworkTime
    {
        public double Time;
        public NetworkTime(double time) { Time = time; }
    }

    public class NetworkConfig
    {
        public byte[] ConnectionData = Array.Empty<byte>();
        public GameObject PlayerPrefab;
        /// <summary>When false, every client is approved without asking ConnectionApprovalCallback.</summary>
        public bool ConnectionApproval = true;
    }

    public class NetworkClient
    {
        public ulong ClientId;
        public NetworkObject PlayerObject;
        public readonly List<NetworkObject> OwnedObjects = new List<NetworkObject>();
    }

    public class PendingClient { public ulong ClientId; }

    public class NetworkSpawnManager
    {
        public readonly Dictionary<ulong, NetworkObject> SpawnedObjects = new Dictionary<ulong, NetworkObject>();
    }

    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;
        const double DialSeconds = 8, SilenceSeconds = 10;

        public static NetworkManager Singleton { get; private set; }
        static NetworkManager() { Engine.Resetting += () => Singleton = null; }

        public sealed class ConnectionApprovalRequest
        {
            public byte[] Payload;
            public ulong ClientNetworkId;
        }
        public sealed class ConnectionApprovalResponse
        {
            public bool Approved;
            public bool CreatePlayerObject;
            public Vector3? Position;
            public Quaternion? Rotation;
            public string Reason;
            public bool Pending;
        }

        public NetworkConfig NetworkConfig = new NetworkConfig();
        public Action<ConnectionApprovalRequest, ConnectionApprovalResponse> ConnectionApprovalCallback;
        public event Action OnServerStarted;
        public event Action<bool> OnServerStopped;   // argument: it was a host
        public event Action OnClientStarted;
        public event Action<bool> OnClientStopped;   // argument: it was a host
        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;

        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public bool IsListening { get; private set; }
        public bool IsConnectedClient { get; private set; }
        public bool ShutdownInProgress { get; private set; }
        public ulong LocalClientId { get; private set; }
        public string DisconnectReason { get; private set; } = "";
        /// <summary>
        /// Reads the local frame clock in this stub, so server and clients share no time base; in
        /// Unity's package ServerTime is the synchronised server time, which a client estimates
        /// from the server's.
        /// </summary>
        public NetworkTime ServerTime => new NetworkTime(UnityEngine.Time.timeAsDouble);
        public NetworkSpawnManager SpawnManager { get; } = new NetworkSpawnManager();
        /// <summary>
        /// In this stub a remote client also fills this dictionary with its own entry once it is
        /// accepted; in Unity's package ConnectedClients can be read only on the server and throws
        /// on a plain client.
        /// </summary>
        public readonly Dictionary<ulong, NetworkClient> ConnectedClients = new Dictionary<ulong, NetworkClient>();
        public readonly Dictionary<ulong, PendingClient> PendingClients = new Dictionary<ulong, PendingClient>();
        public IReadOnlyList<NetworkClient> ConnectedClientsList => new List<NetworkClient>(ConnectedClients.Values);
        /// <summary>Stand-in only: the reason each refused client was given, by client id (server side).</summary>
        public readonly Dictionary<ulong, string> RefusedClients = new Dictionary<ulong, string>();

        // A client on its way in: the host's own, one joined in-process, or a remote one (Remote set).
        sealed class Joining
        {
            public ulong Id;
            public IPEndPoint Remote;
            public ConnectionApprovalResponse Response;
        }

        readonly List<Joining> _waiting = new List<Joining>();
        readonly Dictionary<IPEndPoint, ulong> _remoteIds = new Dictionary<IPEndPoint, ulong>();
        readonly Dictionary<ulong, IPEndPoint> _remotes = new Dictionary<ulong, IPEndPoint>();
        readonly Dictionary<IPEndPoint, double> _lastHeard = new Dictionary<IPEndPoint, double>();
        readonly Dictionary<IPEndPoint, string> _refusedRemotes = new Dictionary<IPEndPoint, string>();
        readonly Stopwatch _clock = Stopwatch.StartNew();
        HandshakeLink _link;
        IPEndPoint _server;           // a remote client's server
        double _dialedAt, _serverHeardAt = -1;
        ulong _nextClientId = 1, _nextObjectId = 1;

        internal ulong NextObjectId() => _nextObjectId++;
        double Now => _clock.Elapsed.TotalSeconds;

        void Awake() { if (Singleton == null) Singleton = this; }
        void OnDestroy()
        {
            CloseLink(true);
            if (ReferenceEquals(Singleton, this)) Singleton = null;
        }
        void OnApplicationQuit() => Shutdown();
        void Update() => Pump();
        void LateUpdate() => PollApprovals();

        // ---- starting ------------------------------------------------------------

        public bool StartServer() => StartServing(false);
        public bool StartHost() => StartServing(true);

        bool StartServing(bool host)
        {
            if (IsListening) { Debug.LogWarning("[Netcode] Cannot start: already listening."); return false; }
            if (!Bind()) return false;
            Begin();
            IsServer = true;
            IsClient = host;
            IsListening = true;
            LocalClientId = ServerClientId;
            OnServerStarted?.Invoke();
            if (host)
            {
                OnClientStarted?.Invoke();
                Approve(new Joining { Id = ServerClientId }, NetworkConfig.ConnectionData);
            }
            return true;
        }

        bool Bind()
        {
            var transport = GetComponent<UnityTransport>();
            if (transport == null) return true;   // no transport: this process only
            var data = transport.ConnectionData;
            string address = string.IsNullOrEmpty(data.ServerListenAddress) ? data.Address : data.ServerListenAddress;
            try { _link = HandshakeLink.Listen(address, data.Port); return true; }
            catch (Exception e)
            {
                Debug.LogError($"[Netcode] Couldn't listen on {address}:{data.Port}: {e.Message}");
                return false;
            }
        }

        void Begin()
        {
            DisconnectReason = "";
            _nextClientId = 1;
            _nextObjectId = 1;
            RefusedClients.Clear();
        }

        public bool StartClient()
        {
            if (IsListening) { Debug.LogWarning("[Netcode] Cannot start: already listening."); return false; }
            var transport = GetComponent<UnityTransport>();
            if (transport == null) { Debug.LogError("[Netcode] StartClient needs a UnityTransport beside the NetworkManager."); return false; }
            try
            {
                _server = new IPEndPoint(HandshakeLink.Resolve(transport.ConnectionData.Address), transport.ConnectionData.Port);
                _link = HandshakeLink.Dial();
            }
            catch (Exception e)
            {
                Debug.LogError($"[Netcode] Couldn't dial {transport.ConnectionData.Address}:{transport.ConnectionData.Port}: {e.Message}");
                return false;
            }
            Begin();
            IsClient = true;
            IsListening = true;
            LocalClientId = 0;
            _dialedAt = Now;
            _serverHeardAt = -1;
            _link.Beat = HandshakeLink.Packet(Msg.Hello, NetworkConfig.ConnectionData);
            _link.AddPeer(_server);
            _link.Send(_server, Msg.Hello, NetworkConfig.ConnectionData);
            OnClientStarted?.Invoke();
            return true;
        }

        // ---- approval (server) -----------------------------------------------------

        /// <summary>Stand-in only: a second client joining inside the server's process, through the same
        /// approval as any other. Returns its client id; it is in ConnectedClients once approved.</summary>
        public ulong ConnectInProcessClient(byte[] payload)
        {
            if (!IsServer) throw new InvalidOperationException("Only a running server or host can take an in-process client.");
            ulong id = _nextClientId++;
            Approve(new Joining { Id = id }, payload);
            return id;
        }

        void Approve(Joining j, byte[] payload)
        {
            PendingClients[j.Id] = new PendingClient { ClientId = j.Id };
            var response = j.Response = new ConnectionApprovalResponse();
            if (ConnectionApprovalCallback != null && NetworkConfig.ConnectionApproval)
            {
                var request = new ConnectionApprovalRequest { Payload = payload ?? Array.Empty<byte>(), ClientNetworkId = j.Id };
                try { ConnectionApprovalCallback(request, response); }
                catch (Exception e) { Debug.LogException(e); response.Approved = false; response.Pending = false; }
            }
            else
            {
                response.Approved = true;
                response.CreatePlayerObject = NetworkConfig.PlayerPrefab != null;
            }
            if (response.Pending) _waiting.Add(j);
            else Finish(j);
        }

        void PollApprovals()
        {
            foreach (var j in _waiting.ToArray())
            {
                if (!IsServer || !PendingClients.ContainsKey(j.Id)) { _waiting.Remove(j); continue; }  // gone meanwhile
                if (j.Response.Pending) continue;
                _waiting.Remove(j);
                Finish(j);
            }
        }

        void Finish(Joining j)
        {
            if (!IsServer || !PendingClients.Remove(j.Id)) return;
            var r = j.Response;
            if (!r.Approved) { Refuse(j, r.Reason ?? ""); return; }

            var client = new NetworkClient { ClientId = j.Id };
            ConnectedClients[j.Id] = client;
            if (j.Id == LocalClientId) IsConnectedClient = true;
            if (r.CreatePlayerObject && NetworkConfig.PlayerPrefab != null)
            {
                var go = Instantiate(NetworkConfig.PlayerPrefab, r.Position ?? Vector3.zero, r.Rotation ?? Quaternion.identity);
                var obj = go.GetComponent<NetworkObject>() ?? go.AddComponent<NetworkObject>();
                obj.SpawnAsPlayerObject(j.Id);
            }
            if (j.Remote != null) _link?.Send(j.Remote, Msg.Accept, BitConverter.GetBytes(j.Id));
            OnClientConnectedCallback?.Invoke(j.Id);
        }

        void Refuse(Joining j, string reason)
        {
            RefusedClients[j.Id] = reason;
            if (j.Remote != null)
            {
                _link?.Send(j.Remote, Msg.Refuse, HandshakeLink.Text(reason));
                _refusedRemotes[j.Remote] = reason;   // answered again if the refusal got lost
                ForgetRemote(j.Id);
            }
            else if (IsHost && j.Id == LocalClientId)
            {
                // The host's own client refused: the host stops and reports it as a client would.
                Debug.Log($"[Netcode] Host's own client refused: {reason}");
                Shutdown();
                DisconnectReason = reason;
                OnClientDisconnectCallback?.Invoke(LocalClientId);
            }
        }

        /// <summary>Drops a client. The disconnect callback runs while ConnectedClients still holds it; then
        /// its player object and the objects it owns are despawned and destroyed.</summary>
        public void DisconnectClient(ulong clientId) => DisconnectClient(clientId, "");
        public void DisconnectClient(ulong clientId, string reason)
        {
            if (!IsServer) return;
            if (PendingClients.Remove(clientId))
            {
                if (_remotes.TryGetValue(clientId, out var pendingRemote)) _link?.Send(pendingRemote, Msg.Refuse, HandshakeLink.Text(reason));
                ForgetRemote(clientId);
                return;
            }
            if (!ConnectedClients.TryGetValue(clientId, out var client)) return;
            if (IsHost && clientId == LocalClientId) { Debug.LogWarning("[Netcode] The host can't disconnect its own client; use Shutdown."); return; }
            OnClientDisconnectCallback?.Invoke(clientId);
            DropClient(client, reason);
        }

        void DropClient(NetworkClient client, string reason)
        {
            var owned = new List<NetworkObject>(client.OwnedObjects);
            if (client.PlayerObject != null && !owned.Contains(client.PlayerObject)) owned.Add(client.PlayerObject);
            foreach (var obj in owned)
                if (obj != null && obj.IsSpawned && (obj.IsPlayerObject || !obj.DontDestroyWithOwner)) obj.Despawn(true);
            ConnectedClients.Remove(client.ClientId);
            if (_remotes.TryGetValue(client.ClientId, out var remote)) _link?.Send(remote, Msg.Bye, HandshakeLink.Text(reason));
            ForgetRemote(client.ClientId);
        }

        void ForgetRemote(ulong clientId)
        {
            if (!_remotes.TryGetValue(clientId, out var remote)) return;
            _remotes.Remove(clientId);
            _remoteIds.Remove(remote);
            _lastHeard.Remove(remote);
            _link?.RemovePeer(remote);
        }

        // ---- the wire (main thread) --------------------------------------------------

        void Pump()
        {
            while (_link != null && _link.Inbox.TryDequeue(out var m))
            {
                if (IsServer) OnServerMessage(m.from, m.type, m.body);
                else if (IsClient) OnClientMessage(m.from, m.type, m.body);
            }
            if (IsServer)
            {
                foreach (var pair in new List<KeyValuePair<IPEndPoint, double>>(_lastHeard))
                {
                    if (Now - pair.Value < SilenceSeconds || !_remoteIds.TryGetValue(pair.Key, out var id)) continue;
                    Debug.Log($"[Netcode] Client {id} went silent; dropping it.");
                    if (ConnectedClients.ContainsKey(id)) DisconnectClient(id);
                    else { PendingClients.Remove(id); ForgetRemote(id); }
                }
            }
            else if (IsClient && _server != null)
            {
                bool silent = _serverHeardAt < 0 ? Now - _dialedAt > DialSeconds : Now - _serverHeardAt > SilenceSeconds;
                if (silent) LoseServer("");
            }
            PollApprovals();
        }

        void OnServerMessage(IPEndPoint from, Msg type, byte[] body)
        {
            bool known = _remoteIds.TryGetValue(from, out var id);
            if (known) _lastHeard[from] = Now;
            switch (type)
            {
                case Msg.Hello:
                    if (known) return;   // a repeat while its approval runs
                    if (_refusedRemotes.TryGetValue(from, out var reason)) { _link.Send(from, Msg.Refuse, HandshakeLink.Text(reason)); return; }
                    id = _nextClientId++;
                    _remoteIds[from] = id;
                    _remotes[id] = from;
                    _lastHeard[from] = Now;
                    _link.AddPeer(from);
                    Debug.Log($"[Netcode] Client {id} connecting from {from}");
                    Approve(new Joining { Id = id, Remote = from }, body);
                    break;
                case Msg.Ping:
                    if (!known && !_refusedRemotes.ContainsKey(from)) _link.Send(from, Msg.Bye);  // from an earlier run of this server
                    break;
                case Msg.Bye:
                    if (!known) return;
                    if (ConnectedClients.ContainsKey(id)) DisconnectClient(id);
                    else { PendingClients.Remove(id); ForgetRemote(id); }
                    break;
            }
        }

        void OnClientMessage(IPEndPoint from, Msg type, byte[] body)
        {
            if (!from.Equals(_server)) return;
            _serverHeardAt = Now;
            switch (type)
            {
                case Msg.Accept:
                    if (IsConnectedClient || body.Length < 8) return;
                    LocalClientId = BitConverter.ToUInt64(body, 0);
                    IsConnectedClient = true;
                    ConnectedClients[LocalClientId] = new NetworkClient { ClientId = LocalClientId };
                    _link.Beat = HandshakeLink.Packet(Msg.Ping, null);
                    OnClientConnectedCallback?.Invoke(LocalClientId);
                    break;
                case Msg.Refuse:
                case Msg.Bye:
                    LoseServer(HandshakeLink.Text(body));
                    break;
            }
        }

        /// <summary>A remote client's connection ended from the server's side (or the server went quiet).</summary>
        void LoseServer(string reason)
        {
            CloseLink(false);
            ResetState();
            DisconnectReason = reason ?? "";
            OnClientDisconnectCallback?.Invoke(LocalClientId);
            OnClientStopped?.Invoke(false);
        }

        // ---- stopping -----------------------------------------------------------------

        /// <summary>Despawns everything, disconnects every client (each side hears of it), closes the socket.</summary>
        public void Shutdown(bool discardMessageQueue = false)
        {
            // Everything below runs at once within this call, and discardMessageQueue is ignored;
            // in Unity's package Shutdown only marks the manager as shutting down, and the work
            // finishes later in the frame, optionally dropping queued messages.
            if (!IsListening || ShutdownInProgress) return;
            ShutdownInProgress = true;
            try
            {
                bool wasServer = IsServer, wasHost = IsHost;
                if (wasServer)
                {
                    foreach (var client in new List<NetworkClient>(ConnectedClients.Values))
                    {
                        OnClientDisconnectCallback?.Invoke(client.ClientId);
                        DropClient(client, "");
                    }
                    foreach (var remote in new List<IPEndPoint>(_remotes.Values)) _link?.Send(remote, Msg.Bye);
                    foreach (var obj in new List<NetworkObject>(SpawnManager.SpawnedObjects.Values))
                        if (obj != null && obj.IsSpawned) obj.Despawn(obj.IsPlayerObject || obj.instantiated);
                    CloseLink(false);
                    ResetState();
                    OnServerStopped?.Invoke(wasHost);
                    if (wasHost) OnClientStopped?.Invoke(true);
                }
                else
                {
                    CloseLink(true);
                    ResetState();
                    OnClientDisconnectCallback?.Invoke(LocalClientId);
                    OnClientStopped?.Invoke(false);
                }
            }
            finally { ShutdownInProgress = false; }
        }

        void CloseLink(bool sayBye)
        {
            if (_link == null) return;
            if (sayBye)
            {
                if (_server != null) _link.Send(_server, Msg.Bye);
                foreach (var remote in _remotes.Values) _link.Send(remote, Msg.Bye);
            }
            _link.Dispose();
            _link = null;
        }

        void ResetState()
        {
            IsServer = IsClient = IsListening = IsConnectedClient = false;
            _server = null;
            _waiting.Clear();
            _remoteIds.Clear();
            _remotes.Clear();
            _lastHeard.Clear();
            _refusedRemotes.Clear();
            PendingClients.Clear();
            ConnectedClients.Clear();
            SpawnManager.SpawnedObjects.Clear();
        }
    }
}
