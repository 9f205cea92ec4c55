using Unity.Netcode;
using UnityEngine;

namespace GrandLine
{
    /// <summary>Puts the world's network objects in place when the server starts, and drops items.</summary>
    public partial class MobSpawner : MonoBehaviour
    {
        public static MobSpawner Instance { get; private set; }

        /// <summary>What firemaking lights: BurnOut and a CookingFire on a network object.</summary>
        public GameObject FirePrefab;
        public GameObject MobPrefab, BossPrefab, GroundItemPrefab;

        /// <summary>How many of the island's contract target stand at its camp.</summary>
        public const int CampSize = 6;

        /// <summary>
        /// Each island's camp, in Islands.All order: what its mobs drop (item, chance), and its boss
        /// with his flag, his rule and his drops.
        /// </summary>
        static readonly (string island, (int, float)[] drops, string boss, string flag, BossRule rule, (int, float)[] bossDrops)[] Camps =
        {
            ("shells",    new[] { (3, .1f), (4, .1f), (2, .25f) },   "Axe-Hand Morgan", "morgan", BossRule.None,     new[] { (7, 1f) }),
            ("orange",    new[] { (8, .1f), (5, .1f), (20, .25f) },  "Buggy the Clown", "buggy",  BossRule.Guarded,  new[] { (13, .5f) }),
            ("syrup",     new[] { (16, .1f), (9, .1f), (2, .25f) },  "Captain Kuro",    "kuro",   BossRule.Fast,     new[] { (17, .5f), (18, .5f) }),
            ("baratie",   new[] { (6, .08f), (22, .05f), (15, .25f) }, "Don Krieg",     "krieg",  BossRule.Armoured, new[] { (21, .5f) }),
            ("arlong",    new[] { (12, .1f), (23, .05f), (15, .25f) }, "Arlong",        "arlong", BossRule.Pool,     new[] { (24, .5f), (25, .5f) }),
            ("loguetown", new[] { (41, .08f), (42, .08f), (43, .2f) }, "Captain Smoker", "smoker", BossRule.Smoke,  new[] { (38, .5f), (39, .5f) }),
            ("whisky",    new[] { (44, .08f), (45, .05f), (46, .2f) }, "Mr. 5",         "mr5",    BossRule.Bombs,    new[] { (47, .5f), (49, .3f) }),
            ("garden",    new[] { (51, .08f), (52, .08f), (50, .25f) }, "Mr. 3",        "mr3",    BossRule.Wax,      new[] { (53, .5f), (54, .5f) }),
        };

        void Awake() => Instance = this;

        /// <summary>Server start: each island's people and places, then its mobs and boss.</summary>
        public void SpawnAll()
        {
            SpawnPlaces();
            SpawnMobs();
        }

        /// <summary>Two rows of the island's contract target at its camp, its boss behind them.</summary>
        private void SpawnMobs()
        {
            int mobs = 0;
            foreach (var camp in Camps)
            {
                IslandDef island = Islands.Get(camp.island);
                for (int i = 0; i < CampSize; i++)
                    Place(MobPrefab, island, island.CampAt(i % 3 - 1, i / 3), island.ContractTarget, camp.drops).NetworkObject.Spawn();
                var boss = (Boss)Place(BossPrefab, island, island.CampAt(0f, 2.5f), camp.boss, camp.bossDrops);
                boss.FlagId = camp.flag;
                boss.Rule = camp.rule;
                boss.NetworkObject.Spawn();
                mobs += CampSize + 1;
            }
            Debug.Log($"[GrandLine] {mobs} mobs and bosses at {Camps.Length} camps");
        }

        private static Mob Place(GameObject prefab, IslandDef island, Vector3 at, string name, (int item, float chance)[] drops)
        {
            if (UnityEngine.AI.NavMesh.SamplePosition(at, out var hit, 3f, UnityEngine.AI.NavMesh.AllAreas)) at = hit.position;
            var mob = Instantiate(prefab, at, Quaternion.identity).GetComponent<Mob>();
            mob.Island = island;
            mob.DisplayName = name;
            mob.Drops = System.Array.ConvertAll(drops, d => new DropEntry { ItemId = d.item, Chance = d.chance });
            return mob;
        }

        /// <summary>
        /// Server: the item lying at a point, or null for an unknown item. A drop that fell for a
        /// player (their kill's loot) is theirs: owned by their client, so interest management
        /// never hides it from them. A player's own drop and a fire's ashes fall for nobody.
        /// </summary>
        public GroundItem DropItem(int itemId, Vector3 at, PlayerController owner = null)
        {
            var def = Items.Get(itemId);
            if (def == null || GroundItemPrefab == null) return null;
            if (UnityEngine.AI.NavMesh.SamplePosition(at, out var hit, 2f, UnityEngine.AI.NavMesh.AllAreas)) at = hit.position;
            var item = Instantiate(GroundItemPrefab, at, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f)).GetComponent<GroundItem>();
            item.DisplayName = def.Name;
            item.ItemId.Value = itemId;
            if (owner != null) item.NetworkObject.SpawnWithOwnership(owner.OwnerClientId);
            else item.NetworkObject.Spawn();
            return item;
        }
    }
}
