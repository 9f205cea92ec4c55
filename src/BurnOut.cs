using UnityEngine;
using Unity.Netcode;

namespace GrandLine
{
    /// A clearing of coals that goes out on its own.
    [RequireComponent(typeof(NetworkObject))]
    public class BurnOut : NetworkBehaviour
    {
        [SerializeField] private Transform flames;

        // The wall-clock sunset, sent down so a latecomer counts the
        // burnout down from the same moment as everyone else.
        public NetworkVariable<float> EndsAt = new(0f, default, NetworkVariableWritePermission.Server);
        /// <summary>
        /// Lifetime in seconds from spawn; set before spawn, since it is read once in
        /// OnNetworkSpawn.
        /// </summary>
        public float Seconds = 60f;

        private float _serverEnd;

        public override void OnNetworkSpawn()
        {
            if (!IsServer) return;
            // Server keeps its own local deadline for despawning, separate from the networked
            // value clients use for visuals.
            _serverEnd = Time.time + Seconds;
            EndsAt.Value = (float)NetworkManager.ServerTime.Time + Seconds;
        }

        private void Update()
        {
            if (IsServer && IsSpawned && Time.time >= _serverEnd)
            {
                // Ashes are dropped where the fire stood before despawning; with no spawner
                // present the fire just vanishes.
                if (MobSpawner.Instance != null)
                    MobSpawner.Instance.DropItem(Skills.Ashes, transform.position, null);
                NetworkObject.Despawn();
                return;
            }
            if (flames == null || !IsSpawned) return;
            // Time left by the shared server clock, so every client shrinks the flames in step.
            var left = EndsAt.Value - (float)NetworkManager.ServerTime.Time;
            // Flames stay full size until the last 15 seconds, then shrink toward 0.35: 7.5 s left
            // gives 0.675.
            flames.localScale = Vector3.one * Mathf.Lerp(0.35f, 1f, Mathf.Clamp01(left / 15f));
        }
    }
}
