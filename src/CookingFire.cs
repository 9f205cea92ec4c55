using UnityEngine;

namespace GrandLine
{
    /// A cooking fire. Cooks the player's raw food one piece at a time;
    /// with Sanji in the crew the chance of burning it drops.
    public class CookingFire : WorkSpot
    {
        [TooltipAttribute("Knocked straight off the burn chance. A campfire is 0; a real stove isn't.")]
        [Range(0f, 0.5f)] public float BurnReduction;
        [SerializeField] private Transform flame;

        private const float SanjiReduction = 0.15f;
        public override Activity Kind => Activity.Cooking;
        public override string Verb => "Cook";
        public override bool IsObject => true;

        /// <summary>
        /// Rejects items with no recipe: healing items are reported as already cooked, anything
        /// else as nothing happening.
        /// </summary>
        public override void UseItem(PlayerController player, int bagIndex)
        {
            var item = player.Inventory[bagIndex];
            if (Skills.RecipeFor(item) == null)
            {
                player.Notify(Items.Get(item) != null && Items.Get(item).Heal > 0
                    ? "That's already cooked." : "Nothing interesting happens.");
                return;
            }
            // Remembered so the first thing cooked is the item the player used, not the first
            // cookable item in the bag.
            player.CookFirst = item;
            player.StartWork(this);
        }
        private System.Random _rng;

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            // Seeded from the network id, so each fire's burn rolls follow a fixed sequence on the
            // server that owns it.
            _rng = new System.Random((int)NetworkObjectId * 7121);
        }

        /// The bag slot to cook next: the player's chosen ingredient if
        /// they can cook it, otherwise the first thing they can — so a
        /// stack of fish cooks itself without clicking each one.
        private static int NextCookable(PlayerController player, out Recipe recipe, out int tooHardLevel)
        {
            recipe = null;
            tooHardLevel = 0;
            int level = player.SkillLevel(Skill.Cooking);
            if (player.CookFirst > 0)
            {
                // A chosen ingredient used up means go back to cooking what's left.
                int pick = player.Inventory.IndexOf(player.CookFirst);
                var picked = pick >= 0 ? Skills.RecipeFor(player.CookFirst) : null;
                // Falls back to the bag scan when the chosen item is gone or is now too hard, and
                // clears the choice so it is not tried again.
                if (picked != null && level >= picked.Level) { recipe = picked; return pick; }
                player.CookFirst = 0;
            }
            for (int i = 0; i < player.Inventory.Count; i++)
            {
                var r = Skills.RecipeFor(player.Inventory[i]);
                if (r == null) continue;
                // Records the first too-hard recipe's level so Begin can name the level needed
                // instead of saying there is nothing to cook.
                if (level < r.Level) { if (tooHardLevel == 0) tooHardLevel = r.Level; continue; }
                recipe = r; return i;
            }
            // -1 means nothing in the bag can be cooked at the player's level; tooHardLevel stays
            // 0 if nothing was even raw food.
            return -1;
        }

        public override bool Begin(PlayerController player)
        {
            int tooHard;
            if (NextCookable(player, out _, out tooHard) < 0)
            {
                player.Notify(tooHard > 0
                    ? $"You need a Cooking level of {tooHard} to cook that."
                    : "You've nothing to cook. Try fishing off the dock.");
                return false;
            }
            player.Notify(player.HasCrew("sanji")
                ? "Sanji hovers at your elbow. \"Lower the heat. Lower. There.\""
                : "You start cooking.");
            return true;
        }

        public override bool Work(PlayerController player)
        {
            // Chosen again every tick, so a changed bag or a level gained mid-session is picked up
            // right away.
            int bagIndex = NextCookable(player, out var recipe, out _);
            if (bagIndex < 0) { player.Notify("You've cooked everything you can."); return false; }

            // Fire and Sanji reductions add together: a 0.1 stove with Sanji takes 0.25 off the
            // burn chance.
            float reduction = BurnReduction + (player.HasCrew("sanji") ? SanjiReduction : 0f);
            float burnChance = Skills.BurnChance(player.SkillLevel(Skill.Cooking), recipe, reduction);

            // Name is read before the roll because both outcomes report the cooked item's name,
            // even a burn.
            var cooked = Items.Get(recipe.Cooked).Name.ToLowerInvariant();
            if (_rng.NextDouble() < burnChance)
            {
                // A burn replaces the raw food in its slot with burnt fish and gives no XP.
                player.ReplaceInBag(bagIndex, Skills.BurntFish);
                player.ShowWorkBeat(Skills.BurntFish);
                player.Notify($"You accidentally burn the {cooked}.");
            }
            else
            {
                player.ReplaceInBag(bagIndex, recipe.Cooked);
                player.ShowWorkBeat(recipe.Cooked);
                player.Notify($"You cook the {cooked}.");
                player.GainSkillXp(Skill.Cooking, recipe.Xp);
            }
            return true;
        }

        private void Update()
        {
            // Gentle flickering so the fire reads as alive.
            if (flame == null) return;
            // Two sine waves at 9 and 13 rad/s keep k between 0.85 and 1.15; the position term
            // keeps neighbouring fires out of step.
            float k = 1f + Mathf.Sin(Time.time * 9f + transform.position.z) * 0.1f
                        + Mathf.Sin(Time.time * 13f) * 0.05f;
            flame.localScale = new Vector3(0.5f * k, 0.7f * k, 0.5f * k);
        }
    }
}
