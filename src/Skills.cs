using UnityEngine;

namespace GrandLine
{
    /// Which skills there are, what each level takes, and the numbers for the
    /// skills' actions: the trees and rocks, the catches, the cooking recipes.
    /// Game data, here, not in a script per thing.
    public static class Skills
    {
        /// <summary>
        /// Order must match the Skill enum, which is used as the index here.
        /// </summary>
        public static readonly string[] Names = { "Fishing", "Cooking", "Woodcutting", "Mining", "Firemaking", "Smithing", "Agility" };
        /// <summary>
        /// Must match the length of Names and the number of Skill values.
        /// </summary>
        public const int Count = 7;
        public const int MaxLevel = 99;

        private static int[] _table;   // cumulative XP per level, built the first time it's needed
        /// <summary>
        /// E.g. level 1 to 2 takes 1 XP, and level 10 to 11 takes floor(1.6 × 10^2.65), about 714.
        /// </summary>
        public static int XpToNext(int level) { return Mathf.FloorToInt(1.6f * Mathf.Pow(level, 2.65f)); }   // what it takes to get from one level to the next
        public static int XpForLevel(int level)
        {
            // Entry n is the total XP to reach level n; entries 0 and 1 stay 0, and each next one
            // adds the step from the level below.
            if (_table == null) { _table = new int[101]; for (int lvl = 2; lvl <= 100; lvl++) _table[lvl] = _table[lvl - 1] + XpToNext(lvl - 1); }
            // Levels out of range are clamped to 1..100, so level 0 or below costs nothing.
            return _table[Mathf.Clamp(level, 1, 100)];
        }
        /// <summary>
        /// Stops at MaxLevel, so XP past level 99's total never gives 100, though the table goes
        /// that far.
        /// </summary>
        public static int LevelFor(int xp) { int level = 1; while (level < MaxLevel && xp >= XpForLevel(level + 1)) level++; return level; }

        // Woodcutting and Mining: the trees and rocks, each with the item it gives.
        public static readonly Resource[] Resources =
        {
            new Resource { Id = "palm", Name = "Palm tree", Skill = Skill.Woodcutting, Item = 58, Level = 1, Xp = 12, Deplete = 0.25f, RespawnSeconds = 12f, FireLevel = 1, FireXp = 20, BurnSeconds = 60f, Main = new Color(0.3f, 0.62f, 0.26f), Second = new Color(0.55f, 0.42f, 0.26f) },
            new Resource { Id = "oak", Name = "Oak tree", Skill = Skill.Woodcutting, Item = 59, Level = 8, Xp = 22, Deplete = 0.18f, RespawnSeconds = 16f, FireLevel = 8, FireXp = 32, BurnSeconds = 75f, Main = new Color(0.25f, 0.48f, 0.2f), Second = new Color(0.4f, 0.28f, 0.16f) },
            new Resource { Id = "willow", Name = "Willow tree", Skill = Skill.Woodcutting, Item = 60, Level = 14, Xp = 38, Deplete = 0.14f, RespawnSeconds = 20f, FireLevel = 14, FireXp = 50, BurnSeconds = 90f, Main = new Color(0.45f, 0.62f, 0.3f), Second = new Color(0.36f, 0.3f, 0.2f) },
            new Resource { Id = "mahogany", Name = "Mahogany tree", Skill = Skill.Woodcutting, Item = 61, Level = 20, Xp = 60, Deplete = 0.12f, RespawnSeconds = 26f, FireLevel = 20, FireXp = 75, BurnSeconds = 110f, Main = new Color(0.2f, 0.4f, 0.18f), Second = new Color(0.42f, 0.2f, 0.14f) },
            new Resource { Id = "copper", Name = "Copper rocks", Skill = Skill.Mining, Item = 62, Level = 1, Xp = 12, Deplete = 1f, RespawnSeconds = 4f, Main = new Color(0.8f, 0.45f, 0.22f) },
            new Resource { Id = "tin", Name = "Tin rocks", Skill = Skill.Mining, Item = 63, Level = 1, Xp = 12, Deplete = 1f, RespawnSeconds = 4f, Main = new Color(0.72f, 0.72f, 0.7f) },
            new Resource { Id = "iron", Name = "Iron rocks", Skill = Skill.Mining, Item = 64, Level = 8, Xp = 22, Deplete = 1f, RespawnSeconds = 7f, Main = new Color(0.55f, 0.32f, 0.26f) },
            new Resource { Id = "silver", Name = "Silver rocks", Skill = Skill.Mining, Item = 65, Level = 14, Xp = 38, Deplete = 1f, RespawnSeconds = 12f, Main = new Color(0.85f, 0.87f, 0.92f) },
            new Resource { Id = "coal", Name = "Coal rocks", Skill = Skill.Mining, Item = 66, Level = 20, Xp = 55, Deplete = 1f, RespawnSeconds = 18f, Main = new Color(0.12f, 0.12f, 0.13f) },
            new Resource { Id = "gold", Name = "Gold rocks", Skill = Skill.Mining, Item = 67, Level = 24, Xp = 80, Deplete = 1f, RespawnSeconds = 30f, Main = new Color(0.95f, 0.78f, 0.25f) },
        };
        /// <summary>
        /// Linear search returning null on no match; callers must check.
        /// </summary>
        public static Resource ResourceById(string id) { foreach (var r in Resources) if (r.Id == id) return r; return null; }
        public static Resource LogsFor(int itemId) { foreach (var r in Resources) if (r.IsTree && r.Item == itemId) return r; return null; }
        // The chance to light a fire from a resource's logs, and to gather from a patch.
        public static float LightChance(int level, Resource r) { return Mathf.Clamp(.4f + (level - r.FireLevel) * .03f, .4f, .9f); }
        /// <summary>
        /// For example, level 18 on a level 8 tree gives 0.32 + 10 × 0.02 = 0.52; below the
        /// required level it stays at the 0.32 floor.
        /// </summary>
        public static float GatherChance(int level, Resource r) { return Mathf.Clamp(.32f + (level - r.Level) * .02f, .32f, .8f); }   // grabbing some of what that patch gives

        // Fishing and Cooking.
        // Catching a fish: which raw fish, the level it takes, and the XP; the
        // chance rises with level above the catch's, up to 75%.
        public static readonly Catch Sardine = new Catch { Raw = 27, Level = 1, Xp = 10 };
        public static readonly Catch Mackerel = new Catch { Raw = 29, Level = 6, Xp = 20 };
        public static readonly Catch Tuna = new Catch { Raw = 31, Level = 12, Xp = 35 };
        public static readonly Catch Swordfish = new Catch { Raw = 33, Level = 18, Xp = 60 };
        public static readonly Catch ElephantTuna = new Catch { Raw = 35, Level = 24, Xp = 90 };
        /// <summary>
        /// Same shape as gathering, with a 0.3 floor and a 0.75 cap; level 16 on Mackerel gives
        /// 0.5.
        /// </summary>
        public static float CatchChance(int level, Catch c) { return Mathf.Clamp(.3f + (level - c.Level) * .02f, .3f, .75f); }

        // Cooking: each raw fish -> its cooked one; from NeverBurns on it never burns.
        public static readonly Recipe[] Recipes =
        {
            new Recipe { Raw = 27, Cooked = 28, Level = 1, Xp = 15, NeverBurns = 15 },
            new Recipe { Raw = 29, Cooked = 30, Level = 6, Xp = 30, NeverBurns = 24 },
            new Recipe { Raw = 31, Cooked = 32, Level = 12, Xp = 50, NeverBurns = 34 },
            new Recipe { Raw = 33, Cooked = 34, Level = 18, Xp = 80, NeverBurns = 42 },
            new Recipe { Raw = 35, Cooked = 36, Level = 24, Xp = 120, NeverBurns = 50 },
        };
        public static Recipe RecipeFor(int rawId) { foreach (var r in Recipes) if (r.Raw == rawId) return r; return null; }
        public static float BurnChance(int level, Recipe r, float bonus)
        {
            if (level >= r.NeverBurns) return 0f;
            // Max(1, ...) keeps the divisor at least 1 if NeverBurns is not above Level.
            float frac = (float)(level - r.Level) / Mathf.Max(1, r.NeverBurns - r.Level);
            // The base 0.4 falls linearly to 0 at NeverBurns, then the bonus is taken off, floored
            // at 0; level 10 on sardine: 0.4 × (1 − 9/14) ≈ 0.14.
            return Mathf.Max(0f, .4f * (1f - frac) - bonus);
        }

        // Item ids of the burnt fish, the tinderbox and the ashes.
        public const int BurntFish = 37, Tinderbox = 70, Ashes = 71;
    }

    public class Catch { public int Raw; public int Level, Xp; }
    /// <summary>
    /// BurnSeconds defaults to 60 and the fire fields stay zero for rocks, which are never logs.
    /// </summary>
    public class Resource { public string Id, Name; public Skill Skill; public int Item, Level, Xp; public float Deplete, RespawnSeconds; public Color Main, Second; public int FireLevel, FireXp; public float BurnSeconds = 60f; public bool IsTree => Skill == Skill.Woodcutting; }
    public class Recipe { public int Raw, Cooked, Level, Xp, NeverBurns; }

    // A thing to make at the smithing station: the product item, the level and XP
    // it takes, the other items it takes (item id, count each), and how often it
    // comes out whole.
    public class SmithRecipe { public int Product, Level, Xp; public (int item, int count)[] Inputs; public float Success = 1f; }
}
