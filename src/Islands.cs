/*
 * Holds the fixed roster of eight sea islands, the order they are reached in, and lookups by id
 * and by position. The island definitions are plain static fields gathered into `All`. A static
 * constructor then rescales every definition in place, so any code that reads an island gets
 * positions and sizes that are already scaled. `Next`, `Get` and `Nearest` all search `All` in its
 * declared order.
 */
using UnityEngine;

namespace GrandLine
{
    public static class Islands
    {
        /// <summary>
        /// Shells Town is the starting island: unlike the others it sets no `RequiredFlag`,
        /// `LockedLine` or `Fare`. The values here are unscaled; the static constructor triples
        /// `Size` and the offsets and multiplies `Center` by 2.8 before any island is read.
        /// </summary>
        public static readonly IslandDef ShellsTown = new IslandDef
        {
            Id = "shells", Name = "Shells Town", Center = Vector3.zero, Size = 60, Seed = 1997,
            DockOffset = new Vector3(0, 0, -31), SpawnOffset = new Vector3(0, 0, -22), CampOffset = new Vector3(12, 0, 10),
            Style = "outpost",
            ContractTarget = "Marine", ContractBounty = 100000, LevelFrom = 2, LevelTo = 5,
        };

        public static readonly IslandDef OrangeTown = new IslandDef
        {
            Id = "orange", Name = "Orange Town", Center = new Vector3(0, 0, 220), Size = 56, Seed = 2004,
            DockOffset = new Vector3(0, 0, -29), SpawnOffset = new Vector3(0, 0, -20), CampOffset = new Vector3(-10, 0, 9),
            Style = "town",
            RequiredFlag = "morgan",
            LockedLine = "I'm not leaving port while Morgan's men are watching it.",
            Fare = 30, ContractTarget = "Buggy Pirate", ContractBounty = 200000, LevelFrom = 5, LevelTo = 8,
        };

        public static readonly IslandDef SyrupVillage = new IslandDef
        {
            Id = "syrup", Name = "Syrup Village", Center = new Vector3(220, 0, 110), Size = 58, Seed = 2011,
            DockOffset = new Vector3(0, 0, -30), SpawnOffset = new Vector3(0, 0, -21), CampOffset = new Vector3(8, 0, 11),
            Style = "town",
            RequiredFlag = "buggy",
            LockedLine = "Buggy's lot would sink us before we cleared the harbour. Deal with him first.",
            Fare = 80, ContractTarget = "Black Cat Pirate", ContractBounty = 300000, LevelFrom = 8, LevelTo = 11,
        };

        public static readonly IslandDef Baratie = new IslandDef
        {
            Id = "baratie", Name = "The Baratie", Center = new Vector3(400, 0, -40), Size = 46, Seed = 2019,
            DockOffset = new Vector3(0, 0, -24), SpawnOffset = new Vector3(0, 0, -16), CampOffset = new Vector3(6, 0, 9),
            Style = "restaurant",
            RequiredFlag = "kuro",
            LockedLine = "The sea past Syrup belongs to Krieg's armada. Clear your own harbour first.",
            Fare = 150, ContractTarget = "Krieg Pirate", ContractBounty = 500000, LevelFrom = 11, LevelTo = 14,
        };

        public static readonly IslandDef ArlongPark = new IslandDef
        {
            Id = "arlong", Name = "Arlong Park", Center = new Vector3(300, 0, 300), Size = 62, Seed = 2023,
            DockOffset = new Vector3(0, 0, -32), SpawnOffset = new Vector3(0, 0, -23), CampOffset = new Vector3(-6, 0, 12),
            Style = "park",
            RequiredFlag = "krieg",
            LockedLine = "Arlong's fishmen run that water. Not until Krieg's lot are off the sea.",
            Fare = 250, ContractTarget = "Fishman", ContractBounty = 800000, LevelFrom = 14, LevelTo = 18,
        };

        public static readonly IslandDef Loguetown = new IslandDef
        {
            Id = "loguetown", Name = "Loguetown", Center = new Vector3(60, 0, 440), Size = 66, Seed = 2031,
            DockOffset = new Vector3(0, 0, -34), SpawnOffset = new Vector3(0, 0, -25), CampOffset = new Vector3(0, 0, 8),
            Style = "city",
            RequiredFlag = "arlong",
            LockedLine = "Loguetown's full of marines with long memories. Make a name first: Arlong.",
            Fare = 400, ContractTarget = "Loguetown Marine", ContractBounty = 1000000, LevelFrom = 17, LevelTo = 21,
        };

        public static readonly IslandDef WhiskyPeak = new IslandDef
        {
            Id = "whisky", Name = "Whisky Peak", Center = new Vector3(-180, 0, 560), Size = 66, Seed = 2037,
            DockOffset = new Vector3(0, 0, -34), SpawnOffset = new Vector3(0, 0, -25), CampOffset = new Vector3(0, 0, 6),
            Style = "peak",
            RequiredFlag = "smoker",
            LockedLine = "Over Reverse Mountain? With Smoker sitting on the only road to it? No.",
            Fare = 600, ContractTarget = "Baroque Agent", ContractBounty = 1500000, LevelFrom = 20, LevelTo = 24,
        };

        public static readonly IslandDef LittleGarden = new IslandDef
        {
            Id = "garden", Name = "Little Garden", Center = new Vector3(-380, 0, 380), Size = 76, Seed = 2043,
            DockOffset = new Vector3(0, 0, -39), SpawnOffset = new Vector3(0, 0, -30), CampOffset = new Vector3(0, 0, 2),
            Style = "jungle",
            RequiredFlag = "mr5",
            LockedLine = "The Log Pose won't settle on anywhere new while Mr. 5 is still at Whisky Peak.",
            Fare = 800, ContractTarget = "Dinosaur", ContractBounty = 2000000, LevelFrom = 23, LevelTo = 27,
        };

        // Island sizes and their dock/spawn/camp offsets are scaled by `Spread`;
        // island positions on the map are scaled by `MapSpread`.
        public const float Spread = 3f;
        /// <summary>
        /// The static constructor does not apply this factor; `Village.Local` applies it to
        /// village-space points on top of the already scaled `SpawnOffset`.
        /// </summary>
        public const float VillageSpread = 2f;
        public const float MapSpread = 2.8f;

        /// <summary>
        /// This must stay after the island fields: static initializers run in textual order, so
        /// declaring it first would fill the array with nulls.
        /// </summary>
        public static readonly IslandDef[] All =
        {
            ShellsTown, OrangeTown, SyrupVillage, Baratie, ArlongPark, Loguetown, WhiskyPeak, LittleGarden,
        };

        /// <summary>
        /// Returns the island after `from` in `All`, wrapping from Little Garden back to Shells
        /// Town. If `from` is null or not in the array, it falls back to Shells Town.
        /// </summary>
        public static IslandDef Next(IslandDef from)
        {
            for (int i = 0; i < All.Length; i++) if (All[i] == from) return All[(i + 1) % All.Length];
            return All[0];
        }

        /// <summary>
        /// Static field initializers, including `All`, finish before this body runs, so every
        /// island is scaled exactly once. Because the scaling mutates the shared definitions, it
        /// only works if `IslandDef` is a reference type. For example, Orange Town's `Center`
        /// (0,0,220) becomes (0,0,616), `Size` 56 becomes 168, and `DockOffset` (0,0,-29) becomes
        /// (0,0,-87).
        /// </summary>
        static Islands()
        {
            foreach (var island in All)
            {
                island.Center *= MapSpread;
                island.Size *= Spread;
                island.DockOffset *= Spread;
                island.SpawnOffset *= Spread;
                island.CampOffset *= Spread;
            }
        }

        /// <summary>
        /// Linear search by exact, case-sensitive id; returns null when nothing matches, so callers
        /// must check.
        /// </summary>
        public static IslandDef Get(string id)
        {
            foreach (var island in All) if (island.Id == id) return island;
            return null;
        }

        /// <summary>
        /// Compares squared distances to the scaled centres, which avoids square roots. The strict
        /// `&lt;` means a tie keeps the earlier island in `All`. For example, for the point
        /// (0,0,300) Shells Town scores 90000 and Orange Town at (0,0,616) scores 99856, so Shells
        /// Town is returned.
        /// </summary>
        public static IslandDef Nearest(Vector3 point)
        {
            IslandDef best = All[0];
            float bestSqr = float.MaxValue;
            foreach (var island in All)
            {
                float sqr = (island.Center - point).sqrMagnitude;
                if (sqr < bestSqr) { bestSqr = sqr; best = island; }
            }
            return best;
        }
    }
}
