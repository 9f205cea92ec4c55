using System;
using UnityEngine;

namespace GrandLine
{
    /// <summary>Puts the world's network objects in place when the server starts, and drops items.</summary>
    public partial class MobSpawner : MonoBehaviour
    {
        public static MobSpawner Instance { get; private set; }

        /// <summary>What firemaking lights: BurnOut and a CookingFire on a network object.</summary>
        public GameObject FirePrefab;

        void Awake() => Instance = this;

        /// <summary>Server start: each island's people and places, then its mobs and boss.</summary>
        public void SpawnAll()
        {
            SpawnPlaces();
            SpawnMobs();
        }

        private void SpawnMobs() => throw new NotImplementedException("Mobs and bosses, drops and ground items: Mob, Boss, GroundItem, MobSpawner");

        public GroundItem DropItem(int itemId, Vector3 at, PlayerController owner = null) => throw new NotImplementedException("Mobs and bosses, drops and ground items: Mob, Boss, GroundItem, MobSpawner");
    }
}
