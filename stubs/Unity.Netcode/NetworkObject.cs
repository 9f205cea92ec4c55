// Plain stand-in for Unity's Netcode for GameObjects package (Unity.Netcode): networked objects and
// their scripts. Spawning lives in the server's process only; ids come from the NetworkManager.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    public sealed class NetworkObject : MonoBehaviour
    {
        readonly HashSet<ulong> _hiddenFrom = new HashSet<ulong>();
        List<NetworkBehaviour> _behaviours = new List<NetworkBehaviour>();   // the ones told of the spawn
        bool _despawning;
        internal bool instantiated;   // made by Instantiate: Shutdown destroys it, as a dynamically spawned object

        public ulong NetworkObjectId { get; internal set; }
        public ulong OwnerClientId { get; internal set; }
        public bool IsSpawned { get; internal set; }
        public bool IsPlayerObject { get; internal set; }
        public bool DontDestroyWithOwner;
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public bool IsOwner { get { var m = NetworkManager; return m != null && OwnerClientId == m.LocalClientId; } }
        public bool IsOwnedByServer => OwnerClientId == NetworkManager.ServerClientId;
        public bool IsLocalPlayer => IsPlayerObject && IsOwner;

        void Awake() => instantiated = transform.root.gameObject.instantiated;

        /// <summary>
        /// destroyWithScene is ignored in this stub; in Unity's package it decides whether the
        /// object is destroyed when its scene unloads.
        /// </summary>
        public void Spawn(bool destroyWithScene = false) => SpawnFor(NetworkManager.ServerClientId, false);
        public void SpawnWithOwnership(ulong clientId, bool destroyWithScene = false) => SpawnFor(clientId, false);
        public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false) => SpawnFor(clientId, true);

        void SpawnFor(ulong owner, bool player)
        {
            var m = NetworkManager;
            // Unity's package throws NotServerException here rather than
            // InvalidOperationException.
            if (m == null || !m.IsServer) throw new InvalidOperationException("Only a running server can spawn network objects.");
            // A second spawn only logs a warning and returns in this stub; Unity's package throws
            // for an object that is already spawned.
            if (IsSpawned) { Debug.LogWarning($"{name} is already spawned."); return; }
            NetworkObjectId = m.NextObjectId();
            OwnerClientId = owner;
            IsPlayerObject = player;
            IsSpawned = true;
            _hiddenFrom.Clear();
            m.SpawnManager.SpawnedObjects[NetworkObjectId] = this;
            if (m.ConnectedClients.TryGetValue(owner, out var client))
            {
                client.OwnedObjects.Add(this);
                if (player) client.PlayerObject = this;
            }
            _behaviours = Behaviours();
            foreach (var b in _behaviours)
                try { b.OnNetworkSpawn(); } catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>The scripts this object networks: on it and its children, but not under a nested NetworkObject.</summary>
        List<NetworkBehaviour> Behaviours()
        {
            var list = new List<NetworkBehaviour>();
            foreach (var b in GetComponentsInChildren<NetworkBehaviour>(true))
                if (ReferenceEquals(b.NetworkObject, this)) list.Add(b);
            return list;
        }

        public void Despawn(bool destroy = true)
        {
            if (!IsSpawned || _despawning) return;
            _despawning = true;
            try
            {
                var m = NetworkManager;
                if (m != null)
                {
                    m.SpawnManager.SpawnedObjects.Remove(NetworkObjectId);
                    if (m.ConnectedClients.TryGetValue(OwnerClientId, out var client))
                    {
                        client.OwnedObjects.Remove(this);
                        if (ReferenceEquals(client.PlayerObject, this)) client.PlayerObject = null;
                    }
                }
                foreach (var b in _behaviours)
                    try { b.OnNetworkDespawn(); } catch (Exception e) { Debug.LogException(e); }
                IsSpawned = false;
                _hiddenFrom.Clear();
            }
            finally { _despawning = false; }
            if (destroy && this != null) Destroy(gameObject);
        }

        // Destroying a spawned object despawns it first, as on a Unity server.
        void OnDestroy() { if (IsSpawned) Despawn(false); }

        /// <summary>Visibility is kept per client; a client sees every spawned object until hidden from it.</summary>
        public bool IsNetworkVisibleTo(ulong clientId) => IsSpawned && !_hiddenFrom.Contains(clientId);
        /// <summary>
        /// Show and hide on an unspawned object silently do nothing in this stub; Unity's package
        /// throws for it.
        /// </summary>
        public void NetworkShow(ulong clientId) { if (IsSpawned) _hiddenFrom.Remove(clientId); }
        public void NetworkHide(ulong clientId) { if (IsSpawned) _hiddenFrom.Add(clientId); }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        NetworkObject _networkObject;

        public NetworkObject NetworkObject
        {
            get
            {
                if (_networkObject == null && gameObject != null) _networkObject = GetComponentInParent<NetworkObject>(true);
                return _networkObject;
            }
        }
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public bool IsServer { get { var m = NetworkManager; return m != null && m.IsServer; } }
        public bool IsClient { get { var m = NetworkManager; return m != null && m.IsClient; } }
        public bool IsHost { get { var m = NetworkManager; return m != null && m.IsHost; } }
        public bool IsOwner { get { var o = NetworkObject; return o != null && o.IsOwner; } }
        public bool IsOwnedByServer { get { var o = NetworkObject; return o != null && o.IsOwnedByServer; } }
        public bool IsLocalPlayer { get { var o = NetworkObject; return o != null && o.IsLocalPlayer; } }
        public bool IsSpawned { get { var o = NetworkObject; return o != null && o.IsSpawned; } }
        public ulong OwnerClientId { get { var o = NetworkObject; return o != null ? o.OwnerClientId : 0; } }
        public ulong NetworkObjectId { get { var o = NetworkObject; return o != null ? o.NetworkObjectId : 0; } }

        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
    }
}
