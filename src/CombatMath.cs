using UnityEngine;

namespace GrandLine
{
    /// The combat level and what it is worth: the XP each level takes, the HP and
    /// the max hit that come with it, and the roll of a single blow. Shaped like the
    /// skills' curve in Skills, with its own numbers, since fights pay out more XP
    /// per minute than chopping a palm does.
    public static class CombatMath
    {
        /// <summary>
        /// Level 99 is the top, as the level-up loops in PlayerController and Crewmate assume.
        /// </summary>
        public const int MaxLevel = 99;

        private static int[] _table;   // cumulative XP per level, built the first time it's needed

        /// <summary>
        /// What it takes to get from one level to the next: floor(4 × level^2.4). Level 1 to 2
        /// takes 4 XP, 5 to 6 takes 190, 10 to 11 about 1000, 24 to 25 about 8200.
        /// </summary>
        public static int XpToNext(int level) { return Mathf.FloorToInt(4f * Mathf.Pow(Mathf.Max(1, level), 2.4f)); }

        /// <summary>
        /// Total XP to reach a level. Entries 0 and 1 are 0, so a new character starts at level 1
        /// with 0 XP; levels out of range are clamped to 1..100.
        /// </summary>
        public static int XpForLevel(int level)
        {
            if (_table == null)
            {
                var t = new int[MaxLevel + 2];
                for (int lvl = 2; lvl <= MaxLevel + 1; lvl++) t[lvl] = t[lvl - 1] + XpToNext(lvl - 1);
                _table = t;
            }
            return _table[Mathf.Clamp(level, 1, MaxLevel + 1)];
        }

        /// <summary>
        /// The level a total of XP gives, 1 at 0 XP (or below) and never past MaxLevel.
        /// </summary>
        public static int LevelFor(int xp) { int level = 1; while (level < MaxLevel && xp >= XpForLevel(level + 1)) level++; return level; }

        /// <summary>
        /// Base hit points at a level, before gear: 8 + 4 per level, so 12 at level 1, 48 at 10
        /// and 104 at 24, where the best food heals 40 to 60.
        /// </summary>
        public static int MaxHp(int level) { return 8 + 4 * Mathf.Clamp(level, 1, MaxLevel); }

        /// <summary>
        /// The biggest blow a bare-handed fighter of this level lands: 2 + level / 3, so 2 at
        /// level 1, 5 at 10, 10 at 24 and 35 at 99. Gear's Attack is added on top by the caller.
        /// </summary>
        public static int PlayerMaxHit(int level) { return 2 + Mathf.Clamp(level, 1, MaxLevel) / 3; }

        /// <summary>
        /// The chance a blow lands: 80% between equals, 4% more or less per level of difference,
        /// kept within 35%..95%. A level 5 on a level 9 hits 64% of the time.
        /// </summary>
        public static float HitChance(int attackerLevel, int defenderLevel)
        {
            return Mathf.Clamp(0.8f + (attackerLevel - defenderLevel) * 0.04f, 0.35f, 0.95f);
        }

        /// <summary>
        /// A blow that always lands, as abilities do: 1..maxHit, each equally likely. A max hit of
        /// zero or less gives 0.
        /// </summary>
        public static int Roll(int maxHit, System.Random rng)
        {
            if (maxHit <= 0) return 0;
            return (rng ?? Fallback).Next(1, maxHit + 1);
        }

        /// <summary>
        /// A swing between two fighters: 0 when it misses (see HitChance), otherwise 1..maxHit.
        /// Callers read 0 as a miss.
        /// </summary>
        public static int Roll(int maxHit, System.Random rng, int attackerLevel, int defenderLevel)
        {
            if (maxHit <= 0) return 0;
            var r = rng ?? Fallback;
            if (r.NextDouble() >= HitChance(attackerLevel, defenderLevel)) return 0;
            return r.Next(1, maxHit + 1);
        }

        /// <summary>
        /// Used only when a caller has no generator of its own yet (before its spawn seeded one).
        /// </summary>
        private static readonly System.Random Fallback = new System.Random();
    }
}
