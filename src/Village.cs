using UnityEngine;

namespace GrandLine
{
    /// <summary>
    /// The built-up quarters of a settlement island, described rather than built.
    ///
    /// Plot coordinates are village coordinates; `Local()` scales them by
    /// `VillageSpread` and anchors them at the island's `SpawnOffset`.
    /// </summary>
    public static class Village
    {
        /// <summary>
        /// Shop kinds each have one plot in Plots; House has many.
        /// </summary>
        public enum Kind { Tavern, Smithy, Store, Bank, House }

        /// <summary>
        /// X and Z place the plot's centre in village space; W, D and H are its width, depth and
        /// height.
        /// </summary>
        public readonly struct Plot
        {
            public readonly Kind Kind;
            public readonly float X, Z, W, D, H;

            public Plot(Kind kind, float x, float z, float w, float d, float h)
            {
                Kind = kind; X = x; Z = z; W = w; D = d; H = h;
            }
        }

        // Centre of the square every plot faces.
        public const float SquareX = 0f, SquareZ = 5f;

        /// <summary>
        /// The grove and quarry sit on opposite sides of the square, at either end of the plots'
        /// spread in x.
        /// </summary>
        public const float GroveX = -27f, GroveZ = 8f;
        public const float QuarryX = 28f, QuarryZ = 7f;
        /// <summary>
        /// Given in village-space units, like the plot coordinates.
        /// </summary>
        public const float ClearRadius = 54f;

        /// <summary>Island-local offset of a village-space point, scaled by `VillageSpread`.</summary>
        public static Vector3 Local(IslandDef island, float x, float z)
            => island.SpawnOffset + new Vector3(x, 0, z) * Islands.VillageSpread;

        /// <summary>Rotation facing the square from the given point; no offset.</summary>
        public static Quaternion Facing(float x, float z)
        {
            // Points from the plot toward the square centre at (SquareX, SquareZ).
            Vector3 to = new Vector3(SquareX - x, 0, SquareZ - z);
            // LookRotation needs a non-zero direction, so a point on or near the square centre
            // gets no rotation.
            return to.sqrMagnitude >= 0.01f ? Quaternion.LookRotation(to) : Quaternion.identity;
        }

        /// <summary>World position for a point inside a plot: plot-local coordinates
        /// (`inBuilding`), rotated toward the square, then shifted to `plot.X/Z`.</summary>
        public static Vector3 At(IslandDef island, Plot plot, Vector3 inBuilding)
            => island.Center + Local(island, plot.X, plot.Z) + Facing(plot.X, plot.Z) * inBuilding;

        /// <summary>
        /// Yaw in degrees, for placing a plot's building model to face the square.
        /// </summary>
        public static float Yaw(Plot plot) => Facing(plot.X, plot.Z).eulerAngles.y;

        /// <summary>The point just inside a shop plot's front wall, where the shopkeeper stands.</summary>
        public static Vector3 Counter(IslandDef island, Plot plot)
            => At(island, plot, new Vector3(0, 0, plot.D / 2 - 1.6f));

        /// <summary>
        /// Returns the first plot of the kind, so for House it is always the first house. An
        /// unlisted kind falls back to Plots[0], the tavern.
        /// </summary>
        public static Plot Find(Kind kind)
        {
            foreach (var p in Plots) if (p.Kind == kind) return p;
            return Plots[0];
        }

        /// <summary>The meadow at the village's far end.</summary>
        public static Vector3 GroveAt(IslandDef island) => island.SpawnAt(GroveX, GroveZ);

        /// <summary>The rocky field, the other side of the square.</summary>
        public static Vector3 QuarryAt(IslandDef island) => island.SpawnAt(QuarryX, QuarryZ);

        /// <summary>
        /// Shops come first so Find and the Plots[0] fallback reach them before any house.
        /// </summary>
        public static readonly Plot[] Plots = new Plot[]
        {
            // Shops.
            new Plot(Kind.Tavern, -13f,  11f, 15f, 11f, 4.6f),
            new Plot(Kind.Smithy,  15f,  12f, 11f,  9f, 4f),
            new Plot(Kind.Store,    8f,  10.5f, 10f, 8f, 3.8f),
            new Plot(Kind.Bank,    14f,  -1.5f, 10f, 8f, 4.2f),
            // Houses.
            new Plot(Kind.House,  -18f,   1f,    9f, 8f, 3.6f),
            new Plot(Kind.House,  -4.5f, 16f,  9.5f, 8f, 3.8f),
            new Plot(Kind.House,   3.5f, 17.5f, 8.5f, 7.5f, 3.5f),
            new Plot(Kind.House,   20f,   4f, 8.5f, 8f, 3.6f),
            new Plot(Kind.House,  -19f,  -6f, 9f,   7.5f, 3.5f),
            new Plot(Kind.House,  -11f,  -8.5f, 8f, 7.5f, 3.4f),
            new Plot(Kind.House,   11f,   -9.5f, 8.5f, 7.5f, 3.5f),
            new Plot(Kind.House,   21f,  -7.5f, 8f, 7.5f, 3.6f),
        };

        /// <summary>The market well and the stalls on the square.</summary>
        public static readonly Vector2 Well = new Vector2(0f, 10f);

        /// <summary>
        /// Village-space x/z pairs near the well at the square, not world positions.
        /// </summary>
        public static readonly Vector2[] Stalls = new[]
        {
            new Vector2(-4.5f, 7.5f), new Vector2(2.5f, 6.5f),
        };
    }
}
