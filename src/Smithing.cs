/*
 * Furnace and anvil work is driven from static recipe tables: a furnace uses the smelting list and
 * an anvil uses the forging list. A player first picks a plan, held in SmithingPlan, and a number
 * of pieces, held in SmithingLeft. Begin checks the plan once, refusing with a message if it
 * fails. Work then runs once per turn: it rechecks the materials, spends them, rolls against a
 * level-scaled chance, and reports whether another turn should follow.
 */
using UnityEngine;

namespace GrandLine
{
    /// <summary>What can be smithed: ore smelted into a bar at a furnace, then bars
    /// forged into parts at an anvil.</summary>
    public static class Smithing
    {
        // Item ids.
        public const int Hammer = 72, BronzeBar = 73, IronBar = 74, SilverBar = 75, SteelBar = 76, GoldBar = 77;
        /// <summary>
        /// Ore ids stay private here; only the hammer and bar ids are public.
        /// </summary>
        const int Copper = 62, Tin = 63, Iron = 64, Silver = 65, Coal = 66, Gold = 67;

        /// <summary>Furnace recipes: ore = bar.</summary>
        public static readonly SmithRecipe[] Smelts = {
            new() { Product = BronzeBar, Level = 1, Xp = 6, Inputs = new[] { (Copper, 1), (Tin, 1) } },
            new() { Product = IronBar, Level = 8, Xp = 12, Inputs = new[] { (Iron, 1) }, Success = 0.55f },
            new() { Product = SilverBar, Level = 14, Xp = 14, Inputs = new[] { (Silver, 1) } },
            new() { Product = SteelBar, Level = 20, Xp = 18, Inputs = new[] { (Iron, 1), (Coal, 2) } },
            new() { Product = GoldBar, Level = 24, Xp = 22, Inputs = new[] { (Gold, 1) } },
        };

        /// <summary>Anvil recipes: bars = part; a hammer is needed.</summary>
        public static readonly SmithRecipe[] Forges = {
            new() { Product = 78, Level = 1,  Xp = 12, Inputs = new[] { (BronzeBar, 1) } },
            new() { Product = 79, Level = 3,  Xp = 12, Inputs = new[] { (BronzeBar, 1) } },
            new() { Product = 80, Level = 5,  Xp = 25, Inputs = new[] { (BronzeBar, 2) } },
            new() { Product = 81, Level = 8,  Xp = 37, Inputs = new[] { (BronzeBar, 3) } },
            new() { Product = 82, Level = 10, Xp = 25, Inputs = new[] { (IronBar, 1) } },
            new() { Product = 83, Level = 12, Xp = 25, Inputs = new[] { (IronBar, 1) } },
            new() { Product = 84, Level = 14, Xp = 50, Inputs = new[] { (IronBar, 2) } },
            new() { Product = 90, Level = 16, Xp = 40, Inputs = new[] { (SilverBar, 1) } },
            new() { Product = 85, Level = 17, Xp = 75, Inputs = new[] { (IronBar, 3) } },
            new() { Product = 86, Level = 20, Xp = 38, Inputs = new[] { (SteelBar, 1) } },
            new() { Product = 87, Level = 22, Xp = 38, Inputs = new[] { (SteelBar, 1) } },
            new() { Product = 88, Level = 24, Xp = 75, Inputs = new[] { (SteelBar, 2) } },
            new() { Product = 91, Level = 25, Xp = 45, Inputs = new[] { (GoldBar, 1) } },
            new() { Product = 89, Level = 27, Xp = 112, Inputs = new[] { (SteelBar, 3) } },
        };

        /// <summary>
        /// Hands back the shared static array itself, not a copy.
        /// </summary>
        public static SmithRecipe[] For(bool furnace) => furnace ? Smelts : Forges;

        /// <summary>"2 bronze bar" — the menu's tag for what a recipe takes.</summary>
        public static string Describe(SmithRecipe r)
        {
            var parts = new System.Collections.Generic.List<string>();
            foreach (var (item, count) in r.Inputs)
            {
                var def = Items.Get(item);
                // An input whose item has no definition is left out of the text, so a recipe with
                // no known inputs describes as an empty string.
                if (def != null) parts.Add($"{count} {def.Name.ToLowerInvariant()}");
            }
            return string.Join(", ", parts);
        }

        /// <summary>The chance the work comes out — a recipe with a flat rate keeps it; the rest
        /// scale with the level.</summary>
        public static float SuccessChance(SmithRecipe r, int level)
            => r.Success >= 1f ? 1f : Mathf.Clamp01(r.Success + (level - r.Level) * 0.025f);
    }

    /// <summary>A forge or furnace — anything that spends a shift working. A furnace
    /// smelts ore into bars; an anvil works bars into parts.</summary>
    public class SmithingStation : WorkSpot
    {
        /// <summary>
        /// This flag alone decides the recipe list, the activity kind, the verb, and whether a
        /// hammer is required.
        /// </summary>
        [Tooltip("A furnace smelts; otherwise it's an anvil.")] public bool Furnace;
        [Tooltip("Something glowing (the furnace mouth) that breathes.")]
        [SerializeField] private Transform glow;

        public override Activity Kind => Furnace ? Activity.Smelting : Activity.Smithing;
        public override string Verb => Furnace ? "Smelt" : "Smith";
        public override bool IsObject => true;

        /// <summary>Forging and smelting are long actions — each piece takes its time.</summary>
        public override float WorkInterval => 2.4f;

        public override void Interact(PlayerController player) => player.OpenSmithing(this);

        // Smithing is menu-driven, not item-driven: using an item just opens the forge.
        public override void UseItem(PlayerController player, int bagIndex) => Interact(player);

        public override bool Begin(PlayerController player)
        {
            // Nothing can start until the player has chosen a recipe.
            var r = player.SmithingPlan; if (r == null) return false;
            // The hammer only has to be carried and is never spent.
            if (!Furnace && player.CountInBag(Smithing.Hammer) == 0)
            { player.Notify("You need a hammer to work the metal. Shops sell them."); return false; }
            if (player.SkillLevel(Skill.Smithing) < r.Level)
            { player.Notify($"You need a Smithing level of {r.Level} for that."); return false; }
            // This only checks that there are materials for one piece, not for the whole planned
            // count.
            if (!HasInputs(player, r))
            { player.Notify($"You need {Smithing.Describe(r)}."); return false; }

            player.Notify(Furnace ? "You put the ore in the furnace." : "You set to work on the anvil.");
            return true;
        }

        public override bool Work(PlayerController player)
        {
            // SmithingLeft counts the pieces still to make, and the shift stops once it reaches
            // zero.
            var r = player.SmithingPlan; if (r == null || player.SmithingLeft <= 0) return false;
            // Materials are checked again each turn, because the bag can change between turns.
            if (!HasInputs(player, r)) { player.Notify("You've run out of what you need."); return false; }

            // Materials are removed before the roll, so a failed attempt still loses them.
            foreach (var (item, count) in r.Inputs)
                for (int i = 0; i < count; i++) player.TakeFromBag(item);

            var prod = Items.Get(r.Product);
            // The count drops whether or not the roll succeeds, so a failure uses up one planned
            // piece.
            player.SmithingLeft--;
            // The chance starts at the recipe's Success and gains 0.025 for each level above the
            // requirement. For an iron bar this is 0.55 at level 8, 0.55 + 12 × 0.025 = 0.85 at
            // level 20, and it is clamped to 1 from level 26 upward. A recipe whose Success is 1
            // or more skips the scaling altogether.
            if (Random.value < Smithing.SuccessChance(r, player.SkillLevel(Skill.Smithing)))
            {
                player.AddToBag(r.Product);
                player.ShowWorkBeat(r.Product);
                // Experience is awarded only when the piece comes out.
                player.GainSkillXp(Skill.Smithing, r.Xp);
                player.Notify(Furnace ? $"You retrieve a {prod.Name.ToLowerInvariant()}."
                                      : $"You make a {prod.Name.ToLowerInvariant()}.");
            }
            else player.Notify("The ore is too impure, and you fail to refine it.");

            // True keeps the shift going; false ends it after the last planned piece.
            return player.SmithingLeft > 0;
        }

        public static bool HasInputs(PlayerController player, SmithRecipe recipe)
        {
            // The bag must hold the full count of every input; a recipe with no inputs always
            // passes.
            foreach (var (item, count) in recipe.Inputs)
                if (player.CountInBag(item) < count) return false;
            return true;
        }

        // A furnace breathes — its glow swells and settles, never still.
        private void Update()
        {
            // A station without a glow transform does not animate.
            if (glow == null) return;
            // Two sine waves at different rates keep the pulse from looking regular. The x
            // position shifts the phase, so furnaces at different x positions pulse out of step.
            // The scale stays between 0.91 and 1.09.
            float breath = 1f + Mathf.Sin(Time.time * 3.1f + transform.position.x) * 0.06f
                              + Mathf.Sin(Time.time * 7.3f) * 0.03f;
            // The z scale is left at 1, so the glow only swells in its own plane.
            glow.localScale = new Vector3(breath, breath, 1);
        }
    }
}
