/*
 * Holds a fixed item catalog as one static array of ItemDef records and resolves numeric ids to
 * those records. The first Get call walks All once and copies each entry into a private dictionary
 * keyed by Id. Later calls only look up that dictionary, so after the first call a lookup costs
 * one hash probe. SlotName turns a slot number into text by casting it to the Slot enum. The
 * capacity constants sit alongside the catalog, but no code in this class reads them.
 */
using System.Collections.Generic;

namespace GrandLine
{
    /// <summary>
    /// The only state is the lazily built index, so every caller shares the same catalog and the
    /// same dictionary for the life of the process.
    /// </summary>
    public static class Items
    {
        /// <summary>
        /// The catalog below uses exactly five distinct Slot values: Weapon, Hat, Body, Boots and
        /// Trinket. This count agrees with that, but nothing in this class checks the two against
        /// each other.
        /// </summary>
        public const int SlotCount = 5;
        /// <summary>
        /// These are compile-time constants, so code in other assemblies embeds the value when it
        /// is built. A change here reaches that code only after it is recompiled.
        /// </summary>
        public const int BagSize = 28;
        /// <summary>
        /// At 400, the bank holds a little over fourteen full bags (400 / 28 ≈ 14.3).
        /// </summary>
        public const int BankSize = 400;
        /// <summary>
        /// HoldSize sits between the bag and the bank in size. Like the other sizes, it is only
        /// declared here, and this class never compares any collection against it.
        /// </summary>
        public const int HoldSize = 60;

        /// <summary>
        /// Id-to-definition index. It stays null until the first Get call fills it from All, and it
        /// is never rebuilt or cleared afterwards. It therefore reflects All as it was at that
        /// first call.
        /// </summary>
        private static Dictionary<int, ItemDef> _byId;

        /// <summary>
        /// Returns the catalog entry for an id, or null. For example, Get(24) yields the Kiribachi
        /// entry with Attack 6. Get(0), Get(-3) and Get(92) all yield null; the last does because
        /// the ids in All stop at 91.
        /// </summary>
        public static ItemDef Get(int id)
        {
            // The index is built lazily. The first caller pays for indexing all 91 entries, even
            // when the id it asks for is zero or negative, because this check comes before the id
            // test.
            if (_byId == null)
            {
                // The dictionary is sized by growth rather than preset. With 91 entries this costs
                // a few resizes, once, on the first call only.
                _byId = new Dictionary<int, ItemDef>();
                // The indexer is used here rather than Add. If two entries ever shared an Id, the
                // later one in All would silently replace the earlier one instead of throwing.
                // Unique ids therefore have to be kept by hand whenever items are added.
                foreach (var d in All) _byId[d.Id] = d;
            }
            // The id > 0 test short-circuits before the lookup, so zero and negative ids map to
            // null even if All held an entry with such an Id. TryGetValue also gives null for any
            // positive id with no entry, so every caller must handle a null result.
            return id > 0 && _byId.TryGetValue(id, out var v) ? v : null;
        }

        /// <summary>
        /// Casts the number to the Slot enum and returns the enum's ToString. A defined value gives
        /// its member name, for example "Weapon" for the weapon slot. An out-of-range number does
        /// not throw here; it still produces a string.
        /// </summary>
        public static string SlotName(int slot) => ((Slot)slot).ToString();

        /// <summary>
        /// The full catalog: ids 1 to 91 in order with no gaps, grouped by kind. The groups are
        /// named gear and food, then fish in raw-then-cooked pairs, gathering tools, logs, ores,
        /// drinks and odds, bars, bronze, iron and steel weapons and armour, and two trinkets.
        /// Entries with Heal set leave Slot unset. Value ranges from 1 (Burnt Fish) to 4000 (Candle
        /// Sword). The array is readonly only as a reference, and Get indexes it once. A new item
        /// therefore needs a fresh positive Id, such as 92, placed here before the first Get.
        /// </summary>
        public static readonly ItemDef[] All = new ItemDef[]
        {
            new ItemDef { Id = 1,  Name = "Sea Shell",           Value = 5,  Flavor = "Pretty. Worth almost nothing." },
            new ItemDef { Id = 2,  Name = "Bottle of Rum",       Value = 12, Heal = 6, Flavor = "Half full. Or half empty, depending on the day." },
            new ItemDef { Id = 3,  Name = "Marine Sabre",        Slot = Slot.Weapon, Attack = 1, Value = 30, Flavor = "Standard issue, lightly dented." },
            new ItemDef { Id = 4,  Name = "Marine Cap",          Slot = Slot.Hat, Hp = 1, Value = 15 },
            new ItemDef { Id = 5,  Name = "Rusty Cutlass",       Slot = Slot.Weapon, Attack = 1, Value = 25 },
            new ItemDef { Id = 6,  Name = "Fine Cutlass",        Slot = Slot.Weapon, Grade = Grade.Uncommon, Attack = 2, Value = 90 },
            new ItemDef { Id = 7,  Name = "Captain's Axe",       Slot = Slot.Weapon, Grade = Grade.Rare,     Attack = 3, Value = 300, Flavor = "Morgan won't be needing it." },
            new ItemDef { Id = 8,  Name = "Buggy's Bandana",     Slot = Slot.Hat,     Hp = 2, Value = 40 },
            new ItemDef { Id = 9,  Name = "Leather Vest",        Slot = Slot.Body,    Hp = 2, Value = 40 },
            new ItemDef { Id = 10, Name = "Marine Coat",         Slot = Slot.Body,    Grade = Grade.Uncommon, Hp = 4, Value = 120 },
            new ItemDef { Id = 11, Name = "Sandals",             Slot = Slot.Boots,   Hp = 1, Value = 15 },
            new ItemDef { Id = 12, Name = "Sea Boots",           Slot = Slot.Boots,   Grade = Grade.Uncommon, Hp = 2, Value = 80 },
            new ItemDef { Id = 13, Name = "Lucky Coin",          Slot = Slot.Trinket, Grade = Grade.Uncommon, Attack = 1, Value = 100 },
            new ItemDef { Id = 14, Name = "Log Pose",            Slot = Slot.Trinket, Grade = Grade.Rare, Attack = 1, Hp = 3, Value = 500,
                Flavor = "Points the way to the next island. Buggy had it." },
            new ItemDef { Id = 15, Name = "Sea King Steak",      Value = 30, Heal = 15, Flavor = "Sanji isn't here yet, so this is what there is." },
            new ItemDef { Id = 16, Name = "Wooden Club",     Slot = Slot.Weapon, Attack = 1, Value = 20 },
            new ItemDef { Id = 17, Name = "Cat Claws",        Slot = Slot.Weapon,  Grade = Grade.Rare,     Attack = 4, Value = 600,
                Flavor = "Kuro's gloves. Still sharp, still unpleasant." },
            new ItemDef { Id = 18, Name = "Butler's Coat",    Slot = Slot.Body,   Grade = Grade.Uncommon, Hp = 5, Value = 160 },
            new ItemDef { Id = 19, Name = "Slingshot",        Slot = Slot.Weapon,  Grade = Grade.Uncommon, Attack = 2, Value = 110,
                Flavor = "Usopp swears it's a cannon." },
            new ItemDef { Id = 20, Name = "Tangerine",               Value = 8,  Heal = 4,
                Flavor = "From Nami's grove, probably without asking." },
            new ItemDef { Id = 21, Name = "Krieg's Plating",  Slot = Slot.Body,    Grade = Grade.Rare,     Hp = 8, Value = 900,
                Flavor = "Wootz steel, off the wreck of the Dreadnought Sabre." },
            new ItemDef { Id = 22, Name = "Chef's Knife",     Slot = Slot.Weapon,  Grade = Grade.Uncommon, Attack = 3, Value = 280 },
            new ItemDef { Id = 23, Name = "Sea-Chart Case",    Slot = Slot.Trinket, Grade = Grade.Uncommon, Hp = 3, Value = 240 },
            new ItemDef { Id = 24, Name = "Kiribachi",        Slot = Slot.Weapon,  Grade = Grade.Rare,     Attack = 6, Value = 1500,
                Flavor = "Arlong's saw-toothed blade. Heavier than it looks." },
            new ItemDef { Id = 25, Name = "Fishman Scale Mail",      Slot = Slot.Body,   Grade = Grade.Rare,     Hp = 10, Value = 1100 },
            new ItemDef { Id = 26, Name = "Full Course",             Value = 60, Heal = 30,
                Flavor = "Whatever was left in the Baratie's kitchen." },

            new ItemDef { Id = 27, Name = "Raw Sardine",       Value = 3 },
            new ItemDef { Id = 28, Name = "Sardine",           Value = 7,  Heal = 4 },
            new ItemDef { Id = 29, Name = "Raw Mackerel",      Value = 8 },
            new ItemDef { Id = 30, Name = "Mackerel",          Value = 15, Heal = 7 },
            new ItemDef { Id = 31, Name = "Raw Tuna",          Value = 15 },
            new ItemDef { Id = 32, Name = "Tuna",              Value = 26, Heal = 10 },
            new ItemDef { Id = 33, Name = "Raw Swordfish",     Value = 30 },
            new ItemDef { Id = 34, Name = "Swordfish",         Value = 48, Heal = 15 },
            new ItemDef { Id = 35, Name = "Raw Elephant Tuna", Value = 50,
                Flavor = "Bigger than you. Somehow it fits in the bag." },
            new ItemDef { Id = 36, Name = "Elephant Tuna",     Grade = Grade.Uncommon, Value = 80, Heal = 22 },
            new ItemDef { Id = 37, Name = "Burnt Fish",        Value = 1,  Flavor = "Sanji would weep." },

            new ItemDef { Id = 38, Name = "Seastone Jitte",   Slot = Slot.Weapon,  Grade = Grade.Rare,     Attack = 8, Value = 2400,
                Flavor = "Smoker's. Tipped with seastone, which he'd tell you is the point." },
            new ItemDef { Id = 39, Name = "Captain's Greatcoat",     Slot = Slot.Body,    Grade = Grade.Rare,     Hp = 13, Value = 1600,
                Flavor = "JUSTICE on the back, cigar burns on the sleeves." },
            new ItemDef { Id = 40, Name = "Roger's Wanted Poster",      Slot = Slot.Trinket, Grade = Grade.Rare,     Attack = 2, Hp = 4, Value = 1200,
                Flavor = "Dead or alive. The ink's gone brown." },
            new ItemDef { Id = 41, Name = "Loguetown Cutlass",          Slot = Slot.Weapon,  Grade = Grade.Uncommon, Attack = 5, Value = 520 },
            new ItemDef { Id = 42, Name = "Marine Longcoat",            Slot = Slot.Body,    Grade = Grade.Uncommon, Hp = 8, Value = 480 },
            new ItemDef { Id = 43, Name = "Meat on the Bone",           Value = 90,  Heal = 40,
                Flavor = "Luffy's favourite. Yours too, now." },
            new ItemDef { Id = 44, Name = "Baroque Works Badge",        Slot = Slot.Trinket, Grade = Grade.Uncommon, Attack = 2, Hp = 3, Value = 700,
                Flavor = "A number, not a name. That's the whole company." },
            new ItemDef { Id = 45, Name = "Hunter's Rifle",             Slot = Slot.Weapon,  Grade = Grade.Uncommon, Attack = 6, Value = 820 },
            new ItemDef { Id = 46, Name = "Welcome Sake",               Value = 120, Heal = 50,
                Flavor = "From the welcome party. Probably not drugged. Probably." },
            new ItemDef { Id = 47, Name = "Breath Bomb Revolver",       Slot = Slot.Weapon,  Grade = Grade.Rare,     Attack = 10, Value = 3200,
                Flavor = "Mr. 5's. The bullets are his breath. Don't ask." },
            new ItemDef { Id = 48, Name = "Pinstripe Suit",             Slot = Slot.Body,    Grade = Grade.Rare,     Hp = 16, Value = 2100,
                Flavor = "Baroque Works tailoring. The number's sewn in the lining." },
            new ItemDef { Id = 49, Name = "Miss Valentine's Parasol",   Slot = Slot.Trinket, Grade = Grade.Rare,     Attack = 3, Hp = 5, Value = 1500,
                Flavor = "Weighs nothing. Until she wants it to weigh ten thousand kilos." },
            new ItemDef { Id = 50, Name = "Dinosaur Haunch",            Value = 150, Heal = 60,
                Flavor = "Little Garden's idea of a snack." },
            new ItemDef { Id = 51, Name = "Raptor-Tooth Necklace",      Slot = Slot.Trinket, Grade = Grade.Uncommon, Attack = 3, Hp = 3, Value = 900 },
            new ItemDef { Id = 52, Name = "Hide Armour",                Slot = Slot.Body,    Grade = Grade.Uncommon, Hp = 11, Value = 820 },
            new ItemDef { Id = 53, Name = "Candle Sword",       Slot = Slot.Weapon,  Grade = Grade.Rare,     Attack = 12, Value = 4000,
                Flavor = "Mr. 3's wax, harder than steel. Keep it away from fire." },
            new ItemDef { Id = 54, Name = "Candle Armour",      Slot = Slot.Body,    Grade = Grade.Rare,     Hp = 19, Value = 2600,
                Flavor = "Set hard around you like a second skin. Smells of church." },
            new ItemDef { Id = 55, Name = "Giant's Horned Helm",        Slot = Slot.Hat,     Grade = Grade.Rare,     Attack = 1, Hp = 9, Value = 2200,
                Flavor = "A giant's spare. You could live in it, and some days you might." },

            new ItemDef { Id = 56, Name = "Hatchet",       Slot = Slot.Weapon,  Attack = 1, Value = 20,
                Flavor = "For trees. Works on other things, in a pinch." },
            new ItemDef { Id = 57, Name = "Pickaxe",       Slot = Slot.Weapon,  Attack = 1, Value = 25,
                Flavor = "For rocks. Heavier at the pointy end." },

            new ItemDef { Id = 58, Name = "Palm Logs",     Value = 4 },
            new ItemDef { Id = 59, Name = "Oak Logs",      Value = 10 },
            new ItemDef { Id = 60, Name = "Willow Logs",   Value = 20 },
            new ItemDef { Id = 61, Name = "Mahogany Logs", Grade = Grade.Uncommon, Value = 40,
                Flavor = "Shipwrights on the Grand Line pay well for these." },

            new ItemDef { Id = 62, Name = "Copper Ore",    Value = 4 },
            new ItemDef { Id = 63, Name = "Tin Ore",       Value = 4 },
            new ItemDef { Id = 64, Name = "Iron Ore",      Value = 12 },
            new ItemDef { Id = 65, Name = "Silver Ore",    Value = 25 },
            new ItemDef { Id = 66, Name = "Coal",          Value = 30, Flavor = "A furnace would know what to do with it." },
            new ItemDef { Id = 67, Name = "Gold Ore",      Grade = Grade.Uncommon, Value = 50 },

            new ItemDef { Id = 68, Name = "Mug of Grog",    Value = 10, Heal = 5,
                Flavor = "Rum, water, lime. Mostly rum." },
            new ItemDef { Id = 69, Name = "Cup of Sake",    Value = 30, Heal = 12,
                Flavor = "Zoro would order the bottle." },
            new ItemDef { Id = 70, Name = "Tinderbox",      Value = 4,  Flavor = "Flint, steel and a scrap of charcloth. Light some logs with it." },
            new ItemDef { Id = 71, Name = "Ashes",          Value = 2,  Flavor = "What's left of a good fire." },
            new ItemDef { Id = 72, Name = "Hammer",         Value = 12, Flavor = "For anvils. Keep it in the bag." },

            new ItemDef { Id = 73, Name = "Bronze Bar", Value = 8 },
            new ItemDef { Id = 74, Name = "Iron Bar",   Value = 25 },
            new ItemDef { Id = 75, Name = "Silver Bar", Value = 40 },
            new ItemDef { Id = 76, Name = "Steel Bar",  Value = 60 },
            new ItemDef { Id = 77, Name = "Gold Bar",   Grade = Grade.Uncommon, Value = 90 },

            new ItemDef { Id = 78, Name = "Bronze Dagger",   Slot = Slot.Weapon, Attack = 1, Value = 15 },
            new ItemDef { Id = 79, Name = "Bronze Helm",     Slot = Slot.Hat,    Hp = 2, Value = 15 },
            new ItemDef { Id = 80, Name = "Bronze Scimitar", Slot = Slot.Weapon, Attack = 2, Value = 30 },
            new ItemDef { Id = 81, Name = "Bronze Platebody",Slot = Slot.Body,   Hp = 4, Value = 45 },
            new ItemDef { Id = 82, Name = "Iron Dagger",     Slot = Slot.Weapon, Attack = 3, Value = 60 },
            new ItemDef { Id = 83, Name = "Iron Helm",       Slot = Slot.Hat,    Hp = 4, Value = 60 },
            new ItemDef { Id = 84, Name = "Iron Scimitar",   Slot = Slot.Weapon, Attack = 4, Value = 110 },
            new ItemDef { Id = 85, Name = "Iron Platebody",  Slot = Slot.Body,   Hp = 7, Value = 170 },
            new ItemDef { Id = 86, Name = "Steel Dagger",    Slot = Slot.Weapon, Grade = Grade.Uncommon, Attack = 5, Value = 150 },
            new ItemDef { Id = 87, Name = "Steel Helm",      Slot = Slot.Hat,    Grade = Grade.Uncommon, Hp = 6, Value = 150 },
            new ItemDef { Id = 88, Name = "Steel Scimitar",  Slot = Slot.Weapon, Grade = Grade.Uncommon, Attack = 7, Value = 280 },
            new ItemDef { Id = 89, Name = "Steel Platebody", Slot = Slot.Body,   Grade = Grade.Uncommon, Hp = 11, Value = 420,
                Flavor = "Heavy. Worth it." },
            new ItemDef { Id = 90, Name = "Silver Necklace", Slot = Slot.Trinket, Grade = Grade.Uncommon, Attack = 1, Hp = 3, Value = 160 },
            new ItemDef { Id = 91, Name = "Gold Ring",       Slot = Slot.Trinket, Grade = Grade.Uncommon, Attack = 3, Hp = 3, Value = 300 },
        };
    }
}
