/*
 * Holds the fixed data for one kind of item and derives its display text. An item counts as
 * equippable when its Slot is not None and as usable when Heal is positive.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GrandLine
{
    /// <summary>
    /// What an item is.
    /// </summary>
    public class ItemDef
    {
        public int Id;
        public string Name;
        public Grade Grade;
        public Slot Slot = Slot.None;
        public int Attack;
        public int Hp;
        public int Value;
        public int Heal;
        public string Flavor = "";

        public bool Equippable => Slot != Slot.None;
        public bool Usable => Heal > 0;

        public string StatText
        {
            get
            {
                var parts = new List<string>();
                // The "+#;-#" format puts a sign on both positive and negative values, so Attack 5
                // gives "+5 hit" and Attack -3 gives "-3 hit". The check above skips zero.
                if (Attack != 0) parts.Add($"{Attack:+#;-#} hit");
                if (Hp != 0) parts.Add($"{Hp:+#;-#} HP");
                if (Heal > 0) parts.Add($"heals {Heal}");
                // Stats that are zero or absent are left out, so Attack 5 with Heal 10 gives "+5
                // hit, heals 10" and an item with no stats gives an empty string.
                return string.Join(", ", parts);
            }
        }

        /// <summary>Grade colour for the UI.</summary>
        public static Color GradeColor(Grade g) => g switch
        {
            Grade.Uncommon => new Color(0.45f, 0.85f, 0.45f),
            Grade.Rare => new Color(0.45f, 0.65f, 1f),
            _ => new Color(0.92f, 0.90f, 0.85f),
        };
    }
}
