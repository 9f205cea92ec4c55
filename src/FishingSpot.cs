using System.Collections.Generic;
using UnityEngine;

namespace GrandLine
{
    /// A body of water with fish in it. While fishing, each work tick
    /// rolls against this water's fish (best fish first) until one
    /// bites; the ripple animation happens locally.
    public class FishingSpot : WorkSpot
    {
        [TooltipAttribute("Raw item ids this water yields; levels and XP come from Skills.")]
        public List<int> CatchIds = new() { 27 };
        [SerializeField] private Transform ripple;

        private System.Random _rng;
        public override Activity Kind => Activity.Fishing;
        public override string Verb => "Fish";
        public override bool IsObject => true;

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            // Seeded from the network id, so each spot's catch rolls follow a fixed sequence.
            _rng = new System.Random((int)NetworkObjectId * 6007);
        }

        private IEnumerable<Catch> Catches()
        {
            // This fixed order is what makes the best fish get rolled first; CatchIds order has no
            // effect.
            foreach (var c in new[] { Skills.ElephantTuna, Skills.Swordfish, Skills.Tuna, Skills.Mackerel, Skills.Sardine })
                if (CatchIds.Contains(c.Raw)) yield return c;
        }

        private int LowestLevel()
        {
            // With no recognised catches this stays int.MaxValue, so Begin refuses every player at
            // that spot.
            int lo = int.MaxValue;
            foreach (var c in Catches()) lo = Mathf.Min(lo, c.Level);
            return lo;
        }

        public override bool Begin(PlayerController player)
        {
            int level = player.SkillLevel(Skill.Fishing);
            int lowest = LowestLevel();
            if (level < lowest) { player.Notify($"You need a Fishing level of {lowest} to fish here."); return false; }
            if (player.BagFull) { player.Notify("Your bag is too full to hold any fish."); return false; }
            player.Notify("You cast out your line...");
            return true;
        }

        public override bool Work(PlayerController player)
        {
            if (player.BagFull) { player.Notify("Your bag is full."); return false; }
            int level = player.SkillLevel(Skill.Fishing);
            // Best fish first: a spot offers a roll at each of its fish,
            // so the big ones show up now and then.
            foreach (var fish in Catches())
            {
                if (level < fish.Level) continue;
                // Each fish gets its own roll, so one tick catches at most one fish and often
                // none.
                if (_rng.NextDouble() >= Skills.CatchChance(level, fish)) continue;
                var def = Items.Get(fish.Raw);
                player.AddToBag(fish.Raw);
                player.ShowWorkBeat(fish.Raw);
                // Strips "Raw " from the item name for the message: "Raw Tuna" reads as "a tuna".
                string name = def.Name.Replace("Raw ", "").ToLowerInvariant();
                player.Notify($"You catch {(Indefinite(name))}.");
                player.GainSkillXp(Skill.Fishing, fish.Xp);
                break;
            }
            return true; // keep fishing until the player stops
        }

        /// <summary>
        /// Vowel check on the first letter only, and it needs a non-empty name.
        /// </summary>
        private static string Indefinite(string s) =>
            ("aeiou".IndexOf(s[0]) >= 0 ? "an " : "a ") + s;

        private void Update()
        {
            if (ripple == null) return;
            float k = 1f + Mathf.Sin(Time.time * 2.2f + transform.position.x) * 0.12f;
            ripple.localScale = new Vector3(1.6f * k, ripple.localScale.y, 1.6f * k);
        }
    }
}
