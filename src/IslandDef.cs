using UnityEngine;

namespace GrandLine
{
    /// <summary>
    /// An island: its place in the sea, its travel data and its level band.
    /// </summary>
    public class IslandDef
    {
        public string Id;
        public string Name;

        /// <summary>Ground-level hub of the island, world space.</summary>
        public Vector3 Center;
        /// <summary>
        /// The island spans Size on each side, centred on Center.
        /// </summary>
        public float Size;                          // side of the shoreline square
        public Vector3 DockOffset, SpawnOffset, CampOffset;
        public int Seed;

        /// <summary>
        /// Progression flag gating travel to the island. Null is an open island.
        /// </summary>
        public string RequiredFlag;

        /// <summary>What is said when the island is still locked.</summary>
        public string LockedLine;

        /// <summary>The fixed fare for the crossing.</summary>
        public int Fare;

        /// <summary>The bounty behind <see cref="ContractTarget"/>.</summary>
        public string ContractTarget;
        public int ContractBounty;

        // The island's level band.
        public int LevelFrom, LevelTo;

        public Vector3 Dock => Center + DockOffset;
        public Vector3 Spawn => Center + SpawnOffset;
        public Vector3 Camp => Center + CampOffset;
        /// <summary>
        /// The grid steps are 3 units around the camp and 2 around the spawn, so CampAt(1, 0) is 3
        /// units east of Camp.
        /// </summary>
        public Vector3 CampAt(float x, float z) => Camp + new Vector3(x, 0f, z) * 3f;
        public Vector3 SpawnAt(float x, float z) => Spawn + new Vector3(x, 0f, z) * 2f;

        /// <summary>Half the side of the shoreline square, in world units.</summary>
        public float Half => Size / 2f;

        /// <summary>How this island is built.</summary>
        public string Style = "outpost";
    }
}
