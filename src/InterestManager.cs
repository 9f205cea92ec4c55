using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace GrandLine
{
    /// Interest management: keeps faraway enemies and items out of each player's world.
    /// The server periodically shows each player the enemies and items near them and
    /// hides the ones that have moved far away.
    ///
    /// Only *enemies* and *items* get hidden — everything else stays visible to everyone.
    public class InterestManager : MonoBehaviour
    {
        public float Radius = 170f;      // reappear inside this
        /// <summary>
        /// With the defaults, an object shows at 170 or closer and hides only past 185; between the
        /// two it keeps whatever state it had.
        /// </summary>
        public float Hysteresis = 15f;   // vanish only past Radius + this — no edge-flicker
        /// How often the server re-filters, in seconds.
        public float Interval = 1f;

        readonly List<NetworkObject> _managed = new List<NetworkObject>();    // enemies + items, refreshed per tick
        float _next;

        void Update()
        {
            var net = NetworkManager.Singleton;
            // Runs on the server only; clients never change visibility themselves.
            if (net == null || !net.IsServer || Time.time < _next) return;
            _next = Time.time + Interval;

            // Rebuilt every tick so objects spawned or despawned since the last pass are picked
            // up.
            CollectManaged(net);
            // Squared distances skip a square root per player-object pair.
            float sqRadius = Radius * Radius;
            float sqFar = (Radius + Hysteresis) * (Radius + Hysteresis);

            foreach (NetworkClient client in net.ConnectedClientsList)
            {
                NetworkObject avatar = client.PlayerObject;
                if (avatar == null) continue;                       // still loading
                Vector3 position = avatar.transform.position;
                ulong id = client.ClientId;

                foreach (NetworkObject managed in _managed)
                {
                    // A player's own avatar and the objects they own are never hidden from them.
                    if (managed == null || !managed.IsSpawned || managed == avatar || managed.OwnerClientId == id) continue;
                    bool visible = managed.IsNetworkVisibleTo(id);
                    float sq = (managed.transform.position - position).sqrMagnitude;
                    // Only flips state across a threshold, so objects already in the right state
                    // send nothing.
                    if (!visible && sq <= sqRadius) managed.NetworkShow(id);
                    else if (visible && sq > sqFar) managed.NetworkHide(id);
                }
            }
        }

        void CollectManaged(NetworkManager net)
        {
            _managed.Clear();
            foreach (KeyValuePair<ulong, NetworkObject> pair in net.SpawnManager.SpawnedObjects)
            {
                NetworkObject managed = pair.Value;
                if (managed == null || !managed.IsSpawned) continue;
                // Only objects with a Combatant or GroundItem component are filtered; everything
                // else stays visible to all.
                if (managed.GetComponent<Combatant>() != null
                    || managed.GetComponent<GroundItem>() != null)
                {
                    _managed.Add(managed);
                }
            }
        }
    }
}
