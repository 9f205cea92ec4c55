using System.Collections.Generic;
using UnityEngine;

namespace GrandLine
{
    /// <summary>
    /// How an item is drawn: its shape, and the three colours the icon and model paint with.
    /// Main is the blade, cloth or body of the thing; Second the grip, sole, belly or cap; Trim
    /// the guard, band, buckle or label.
    /// </summary>
    public class ItemLook
    {
        public ItemShape Shape;
        public Color Main, Second, Trim;
    }

    /// Every item's look, worked out from its data by rules rather than a row per
    /// item: the slot and the words in the name give the shape, the material words
    /// (name first, then the flavour text) give the colours, the grade gives the
    /// trim, and the skills' own tables colour the logs, ores and fish.
    public static class ItemLooks
    {
        // The shared materials, also used by the tab and map icons. A sword is drawn
        // shiny only when its main colour is exactly Steel.
        public static readonly Color Steel = new Color(0.78f, 0.80f, 0.84f);
        public static readonly Color Wood = new Color(0.47f, 0.31f, 0.17f);
        public static readonly Color Gold = new Color(0.95f, 0.78f, 0.28f);
        public static readonly Color Bone = new Color(0.94f, 0.92f, 0.86f);

        static readonly Color Iron = new Color(0.52f, 0.53f, 0.56f);
        static readonly Color DarkIron = new Color(0.30f, 0.30f, 0.33f);
        static readonly Color Leather = new Color(0.42f, 0.27f, 0.16f);
        static readonly Color DarkLeather = new Color(0.26f, 0.18f, 0.12f);
        static readonly Color Cloth = new Color(0.22f, 0.28f, 0.46f);     // plain navy, for anything unnamed
        static readonly Color Glass = new Color(0.32f, 0.52f, 0.30f);
        static readonly Color Cork = new Color(0.62f, 0.48f, 0.30f);
        static readonly Color Paper = new Color(0.92f, 0.86f, 0.68f);
        static readonly Color Leaf = new Color(0.28f, 0.62f, 0.24f);
        static readonly Color Rock = new Color(0.42f, 0.40f, 0.38f);

        /// <summary>
        /// Material and colour words, tried in order against the words of the name and then of
        /// the flavour text; the first that matches gives the main colour. Hard ones are what a
        /// blade, a tool or a bar can be made of; the rest colour cloth, food and trinkets, so a
        /// "Marine Sabre" is steel and not Marine white.
        /// </summary>
        static readonly (string word, Color main, bool hard)[] Materials =
        {
            ("Bronze", new Color(0.80f, 0.52f, 0.26f), true),
            ("Iron", Iron, true),
            ("Steel", Steel, true),
            ("Silver", new Color(0.86f, 0.88f, 0.93f), true),
            ("Gold", Gold, true),
            ("Coin", Gold, false),
            ("Badge", Gold, false),
            ("Rusty", new Color(0.58f, 0.36f, 0.22f), true),
            ("Wooden", Wood, true),
            ("Club", Wood, true),
            ("Candle", new Color(0.94f, 0.91f, 0.80f), true),
            ("Wax", new Color(0.94f, 0.91f, 0.80f), true),
            ("Seastone", new Color(0.36f, 0.42f, 0.44f), true),
            ("Tooth", Bone, false),
            ("Pose", new Color(0.70f, 0.85f, 0.95f), false),
            ("Poster", Paper, false),
            ("Parasol", new Color(0.98f, 0.86f, 0.36f), false),
            ("Marine", new Color(0.93f, 0.93f, 0.90f), false),
            ("Justice", new Color(0.93f, 0.93f, 0.90f), false),
            ("Butler", new Color(0.12f, 0.12f, 0.14f), false),
            ("Pinstripe", new Color(0.20f, 0.20f, 0.26f), false),
            ("Suit", new Color(0.20f, 0.20f, 0.26f), false),
            ("Buggy", new Color(0.78f, 0.20f, 0.18f), false),
            ("Bandana", new Color(0.78f, 0.20f, 0.18f), false),
            ("Fishman", new Color(0.30f, 0.60f, 0.56f), false),
            ("Scale", new Color(0.30f, 0.60f, 0.56f), false),
            ("Hide", new Color(0.66f, 0.50f, 0.32f), false),
            ("Leather", Leather, false),
            ("Vest", Leather, false),
            ("Chart", Leather, false),
            ("Sandals", new Color(0.76f, 0.62f, 0.38f), false),
            ("Rum", new Color(0.55f, 0.36f, 0.16f), false),
            ("Grog", new Color(0.60f, 0.44f, 0.22f), false),
            ("Sake", new Color(0.92f, 0.90f, 0.85f), false),
            ("Tangerine", new Color(1.00f, 0.60f, 0.15f), false),
            ("Shell", new Color(0.96f, 0.84f, 0.76f), false),
            ("Ashes", new Color(0.55f, 0.54f, 0.52f), false),
            ("Haunch", new Color(0.56f, 0.26f, 0.18f), false),
        };

        // Shape words for things that are not worn: food, tools, and the odd thing in a bag.
        static readonly (string word, ItemShape shape)[] Shapes =
        {
            ("Bottle", ItemShape.Bottle), ("Rum", ItemShape.Bottle), ("Sake", ItemShape.Bottle),
            ("Grog", ItemShape.Bottle), ("Mug", ItemShape.Bottle), ("Cup", ItemShape.Bottle),
            ("Tangerine", ItemShape.Fruit), ("Fruit", ItemShape.Fruit),
            ("Meat", ItemShape.Meat), ("Steak", ItemShape.Meat), ("Haunch", ItemShape.Meat), ("Course", ItemShape.Meat),
            ("Shell", ItemShape.Shell),
            ("Bar", ItemShape.Bar), ("Hammer", ItemShape.Hammer), ("box", ItemShape.Box), ("Case", ItemShape.Box),
            ("Ore", ItemShape.Ore), ("Coal", ItemShape.Ore), ("Ashes", ItemShape.Ore),
            ("Logs", ItemShape.Log),
        };

        private static readonly Dictionary<int, ItemLook> Cache = new Dictionary<int, ItemLook>();

        /// <summary>
        /// The look of an item; the same instance each time for the same id. A null item looks
        /// like an unnamed grey lump (the Gem drawing).
        /// </summary>
        public static ItemLook For(ItemDef def)
        {
            if (def == null) return new ItemLook { Shape = ItemShape.Gem, Main = Rock, Second = DarkIron, Trim = Steel };
            if (Cache.TryGetValue(def.Id, out var cached) && cached != null) return cached;
            var look = Work(def);
            Cache[def.Id] = look;
            return look;
        }

        private static ItemLook Work(ItemDef def)
        {
            var words = Words(def.Name);
            var flavour = Words(def.Flavor);
            Color? named = MaterialOf(words) ?? MaterialOf(flavour);
            Color trim = TrimFor(def.Grade);

            // What the skills know about: their logs, ores and fish, in their own colours.
            foreach (var r in Skills.Resources)
            {
                if (r.Item != def.Id) continue;
                if (r.IsTree)   // bark outside, pale heartwood on the cut ends
                    return new ItemLook { Shape = ItemShape.Log, Main = r.Second, Second = Mix(r.Second, Bone, 0.55f), Trim = trim };
                // Rock, with flecks of what it gives; coal is all coal.
                return new ItemLook { Shape = ItemShape.Ore, Main = r.Main.grayscale < 0.2f ? r.Main : Rock, Second = r.Main, Trim = trim };
            }
            var fish = FishLook(def, trim);
            if (fish != null) return fish;

            switch (def.Slot)
            {
                case Slot.Weapon: return WeaponLook(def, words, MaterialOf(words, true) ?? MaterialOf(flavour, true), trim);
                case Slot.Hat:
                    {
                        // Helms are metal, anything else is cloth.
                        bool helm = Has(words, "Helm");
                        Color main = named ?? (helm ? Iron : Cloth);
                        return new ItemLook { Shape = ItemShape.Hat, Main = main, Second = Shade(main, 0.75f), Trim = def.Grade == Grade.Common ? Shade(main, 0.6f) : trim };
                    }
                case Slot.Body:
                    {
                        bool plate = Has(words, "Plating") || Has(words, "Platebody") || Has(words, "Mail") || Has(words, "Armour");
                        Color main = named ?? (plate ? Iron : Cloth);
                        return new ItemLook { Shape = ItemShape.Shirt, Main = main, Second = Shade(main, 0.75f), Trim = def.Grade == Grade.Common ? Shade(main, 0.6f) : trim };
                    }
                case Slot.Boots:
                    {
                        Color main = named ?? DarkLeather;
                        return new ItemLook { Shape = ItemShape.Boots, Main = main, Second = Shade(main, 0.55f), Trim = def.Grade == Grade.Common ? Shade(main, 0.8f) : trim };
                    }
                case Slot.Trinket:
                    {
                        // The pendant in its colour, on a string of beads of the grade's metal.
                        Color main = named ?? Gold;
                        return new ItemLook { Shape = ItemShape.Amulet, Main = main, Second = def.Grade == Grade.Common ? DarkIron : trim, Trim = trim };
                    }
            }

            // Everything else takes its shape from the words of its name.
            ItemShape shape = ItemShape.Gem;
            foreach (var (word, s) in Shapes)
                if (Has(words, word) || (word == "box" && def.Name.EndsWith("box"))) { shape = s; break; }
            Color body = named ?? Rock;
            switch (shape)
            {
                case ItemShape.Bottle:   // glass (or stoneware) with a cork and a paper label
                    return new ItemLook { Shape = shape, Main = named ?? Glass, Second = Cork, Trim = Paper };
                case ItemShape.Fruit:
                    return new ItemLook { Shape = shape, Main = named ?? new Color(0.85f, 0.25f, 0.2f), Second = Leaf, Trim = Leaf };
                case ItemShape.Meat:     // the roast; the bone is Bone
                    return new ItemLook { Shape = shape, Main = named ?? new Color(0.62f, 0.30f, 0.20f), Second = new Color(0.78f, 0.45f, 0.28f), Trim = Bone };
                case ItemShape.Shell:
                    return new ItemLook { Shape = shape, Main = body, Second = Shade(body, 0.85f), Trim = body };
                case ItemShape.Bar:      // the metal, with a brighter top
                    return new ItemLook { Shape = shape, Main = body, Second = Mix(body, Color.white, 0.25f), Trim = trim };
                case ItemShape.Hammer:
                    return new ItemLook { Shape = shape, Main = named ?? Iron, Second = Wood, Trim = DarkIron };
                case ItemShape.Box:
                    return new ItemLook { Shape = shape, Main = Wood, Second = named ?? Steel, Trim = Shade(Wood, 0.7f) };
                case ItemShape.Ore:      // a heap, such as ashes
                    return new ItemLook { Shape = shape, Main = body, Second = Shade(body, 0.7f), Trim = trim };
                default:
                    return new ItemLook { Shape = shape, Main = body, Second = Shade(body, 0.7f), Trim = trim };
            }
        }

        private static ItemLook WeaponLook(ItemDef def, List<string> words, Color? named, Color trim)
        {
            // Pickaxe before axe, since one holds the other.
            if (Has(words, "Pickaxe") || Has(words, "Pick"))
                return new ItemLook { Shape = ItemShape.Pick, Main = named ?? Iron, Second = Wood, Trim = trim };
            if (Has(words, "Axe") || Has(words, "Hatchet"))
                return new ItemLook { Shape = ItemShape.Axe, Main = named ?? Steel, Second = Wood, Trim = def.Grade == Grade.Common ? DarkIron : trim };
            if (Has(words, "Claws"))   // steel prongs on a dark glove
                return new ItemLook { Shape = ItemShape.Claws, Main = named ?? Steel, Second = new Color(0.16f, 0.15f, 0.18f), Trim = trim };
            if (Has(words, "Rifle") || Has(words, "Revolver") || Has(words, "Pistol") || Has(words, "Musket") || Has(words, "Gun"))
                return new ItemLook { Shape = ItemShape.Gun, Main = named ?? Steel, Second = Wood, Trim = trim };
            if (Has(words, "Slingshot"))   // a wooden fork with a leather band: it shoots
                return new ItemLook { Shape = ItemShape.Gun, Main = Wood, Second = new Color(0.55f, 0.30f, 0.20f), Trim = trim };
            // Blades, clubs, jitte: a long thing with a grip.
            Color blade = named ?? Steel;
            return new ItemLook
            {
                Shape = ItemShape.Sword,
                Main = blade,
                Second = blade == Wood ? Shade(Wood, 0.7f) : Leather,
                Trim = def.Grade == Grade.Common ? DarkIron : trim,
            };
        }

        /// <summary>
        /// Raw fish are silver-blue, deeper blue the higher the catch; cooked ones are browned;
        /// the burnt one is charcoal. Null for anything that is not a fish.
        /// </summary>
        private static ItemLook FishLook(ItemDef def, Color trim)
        {
            if (def.Id == Skills.BurntFish)
                return new ItemLook { Shape = ItemShape.Fish, Main = new Color(0.16f, 0.13f, 0.11f), Second = new Color(0.28f, 0.22f, 0.18f), Trim = DarkIron };
            foreach (var r in Skills.Recipes)
            {
                if (r.Raw != def.Id && r.Cooked != def.Id) continue;
                float deep = Mathf.InverseLerp(1f, 24f, r.Level);
                Color raw = Color.Lerp(new Color(0.66f, 0.74f, 0.82f), new Color(0.22f, 0.34f, 0.56f), deep);
                Color belly = new Color(0.90f, 0.92f, 0.94f);
                if (r.Raw == def.Id) return new ItemLook { Shape = ItemShape.Fish, Main = raw, Second = belly, Trim = trim };
                Color cooked = Mix(raw, new Color(0.72f, 0.46f, 0.22f), 0.7f);
                return new ItemLook { Shape = ItemShape.Fish, Main = cooked, Second = Mix(belly, new Color(0.85f, 0.66f, 0.40f), 0.6f), Trim = trim };
            }
            return null;
        }

        /// <summary>Rare gear is trimmed in gold, uncommon in steel, the rest in dark iron.</summary>
        private static Color TrimFor(Grade g) => g switch
        {
            Grade.Rare => Gold,
            Grade.Uncommon => Steel,
            _ => DarkIron,
        };

        private static Color? MaterialOf(List<string> words, bool hardOnly = false)
        {
            foreach (var (word, main, hard) in Materials)
                if ((hard || !hardOnly) && Has(words, word)) return main;
            return null;
        }

        private static bool Has(List<string> words, string word)
        {
            foreach (var w in words) if (string.Equals(w, word, System.StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        /// <summary>The words of a text: runs of letters, so "Raptor-Tooth" gives Raptor and Tooth.</summary>
        private static List<string> Words(string text)
        {
            var list = new List<string>();
            if (string.IsNullOrEmpty(text)) return list;
            int start = -1;
            for (int i = 0; i <= text.Length; i++)
            {
                bool letter = i < text.Length && char.IsLetter(text[i]);
                if (letter && start < 0) start = i;
                else if (!letter && start >= 0) { list.Add(text.Substring(start, i - start)); start = -1; }
            }
            return list;
        }

        /// <summary>Darker (or lighter, above 1) without touching alpha.</summary>
        private static Color Shade(Color c, float k) => new Color(Mathf.Clamp01(c.r * k), Mathf.Clamp01(c.g * k), Mathf.Clamp01(c.b * k), c.a);

        private static Color Mix(Color a, Color b, float t) => Color.Lerp(a, b, t);
    }
}
