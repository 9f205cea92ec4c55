using System;

namespace GrandLine
{
    /// <summary>
    /// One special: what it is called, what it does (Kind), how it looks (Motion), how far it
    /// reaches, how long it takes to come back, how hard it hits, and the crewmate it needs
    /// (empty: the captain's own).
    /// </summary>
    public class AbilityDef
    {
        public string Name;
        public AbilityKind Kind;
        public SpecialMove Motion;
        /// <summary>Ranged: how far it reaches. Burst: the radius around the target. Strike and
        /// Expose use it as a note only: every non-ranged special reaches 2.5 units. Mend: none.</summary>
        public float Range = 2.5f;
        public float Cooldown;
        /// <summary>Multiplies the rolled hit, or for Mend the max hit that becomes healing.</summary>
        public float Power = 1f;
        public string RequiresCrew = "";
    }

    /// The specials bar: one special per move the body can play, in the order of
    /// SpecialMove (index = move - 1). Each crewmate brings one; the captain's own
    /// needs nobody.
    public static class Abilities
    {
        /// <summary>
        /// Index 4 is the Mend, which the -autofight hook uses on its own below 60% health. Index
        /// 0 needs no crew, so a fresh captain always has one special.
        /// </summary>
        public static readonly AbilityDef[] All =
        {
            // The arm stretches up to 14 times its length (Combatant.Pistol), about 8 units.
            new AbilityDef { Name = "Rubber Pistol", Kind = AbilityKind.Ranged, Motion = SpecialMove.Pistol, Range = 8f, Cooldown = 8f, Power = 1.4f },
            new AbilityDef { Name = "Oni Giri", Kind = AbilityKind.Strike, Motion = SpecialMove.OniGiri, Range = 2.5f, Cooldown = 12f, Power = 2.2f, RequiresCrew = "zoro" },
            // Range is the radius round the target that the bolt's ring opens out to.
            new AbilityDef { Name = "Thunder Tempo", Kind = AbilityKind.Burst, Motion = SpecialMove.Tempo, Range = 4.5f, Cooldown = 20f, Power = 1.3f, RequiresCrew = "nami" },
            new AbilityDef { Name = "Lead Star", Kind = AbilityKind.Ranged, Motion = SpecialMove.LeadStar, Range = 12f, Cooldown = 10f, Power = 1.6f, RequiresCrew = "usopp" },
            // Heals max hit × Power: 2.5 × 9 = 22 at level 14 with a +3 weapon.
            new AbilityDef { Name = "Hearty Meal", Kind = AbilityKind.Mend, Motion = SpecialMove.Meal, Range = 0f, Cooldown = 45f, Power = 2.5f, RequiresCrew = "sanji" },
            new AbilityDef { Name = "Peacock Slashers", Kind = AbilityKind.Expose, Motion = SpecialMove.Peacock, Range = 2.5f, Cooldown = 15f, Power = 0.8f, RequiresCrew = "vivi" },
        };

        /// <summary>Null for any index outside All, which UseAbilityRpc relies on.</summary>
        public static AbilityDef Get(int index) => index >= 0 && index < All.Length ? All[index] : null;

        /// <summary>
        /// The reach of the first special played with this move, or 0 when none is.
        /// </summary>
        public static float RangeOf(SpecialMove move)
        {
            foreach (var a in All) if (a.Motion == move) return a.Range;
            return 0f;
        }
    }

    /// How long each special move's animation in Combatant runs, and when in it
    /// the blow lands.
    public static class SpecialMoves
    {
        // Seconds per move, and the fraction of it at which the blow lands, read off
        // Combatant's animation of each: Pistol's ring starts at 0.42 with the arm in
        // line, OniGiri's cuts at 0.48, Tempo's thunder at 0.60, LeadStar's ball hits
        // at 0.70, Meal's healing motes rise from 0.50, Peacock's middle fan at 0.40.
        private static readonly (SpecialMove move, float seconds, float lands)[] Timings =
        {
            (SpecialMove.Pistol,   1.0f, 0.42f),
            (SpecialMove.OniGiri,  1.4f, 0.48f),
            (SpecialMove.Tempo,    1.8f, 0.60f),
            (SpecialMove.LeadStar, 1.3f, 0.70f),
            (SpecialMove.Meal,     2.2f, 0.50f),
            (SpecialMove.Peacock,  1.4f, 0.40f),
        };

        /// <summary>
        /// The whole animation, in seconds; 0 for None or a move with no animation.
        /// </summary>
        public static float Seconds(SpecialMove move)
        {
            foreach (var t in Timings) if (t.move == move) return t.seconds;
            return 0f;
        }

        /// <summary>Seconds from the start until the blow (or the heal) lands.</summary>
        public static float LandsAfter(SpecialMove move)
        {
            foreach (var t in Timings) if (t.move == move) return t.seconds * t.lands;
            return 0f;
        }

        /// <summary>
        /// A move from its name as typed on the command line (-freeze-special tempo:0.6): any
        /// case, with or without spaces, dashes or underscores ("oni-giri"), or the name of the
        /// ability that plays it ("Thunder Tempo"). Unknown names give None.
        /// </summary>
        public static SpecialMove Parse(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return SpecialMove.None;
            string key = Squash(name);
            foreach (SpecialMove m in Enum.GetValues(typeof(SpecialMove)))
                if (Squash(m.ToString()) == key) return m;
            foreach (var a in Abilities.All)
                if (Squash(a.Name) == key) return a.Motion;
            return SpecialMove.None;
        }

        private static string Squash(string s)
        {
            var sb = new System.Text.StringBuilder(s.Length);
            foreach (char c in s) if (char.IsLetterOrDigit(c)) sb.Append(char.ToLowerInvariant(c));
            return sb.ToString();
        }
    }
}
