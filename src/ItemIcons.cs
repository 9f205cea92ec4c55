/*
 * Builds small pixel-art textures from string grids and caches them so each picture is made once.
 * The four public lookups are For for items, ForSlot for empty equipment slots, ForTab for tab-bar
 * names and ForMap for map places. Each one checks its cache, then picks a grid and colours and
 * passes them to Render, the only place a texture is created. Item and slot textures share Cache,
 * with slots under negative keys, while tab and map pictures share NamedCache. An unknown name,
 * kind or id returns null and is not stored, and no code here ever removes an entry.
 */
using UnityEngine;

namespace GrandLine
{
    /// <summary>Pixel-art icons for items, empty slots, the tab bar and the map. Each icon is a 16x16
    /// grid of palette codes — 'o' outline, 'a' main, 'b' second, 'c' trim, 'h' highlight, anything
    /// else transparent — drawn with point filtering so the pixels stay crisp. An item's shape and
    /// colours come from ItemLooks.</summary>
    public static class ItemIcons
    {
        /// <summary>
        /// Width and height of every icon, in pixels and in grid characters; Render pads or clips
        /// each drawing to this square.
        /// </summary>
        private const int Size = 16;
        /// <summary>
        /// Item textures keyed by item id, plus the slot outlines ForSlot stores under keys of -100
        /// minus the slot value.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<int, Texture2D> Cache =
            new System.Collections.Generic.Dictionary<int, Texture2D>();

        // The tab bar's drawings are not items, so they are cached by name rather than id; the
        // negative ids in the item cache are already taken by ForSlot().
        private static readonly System.Collections.Generic.Dictionary<string, Texture2D> NamedCache =
            new System.Collections.Generic.Dictionary<string, Texture2D>();

        /// <summary>
        /// Returns the tab-bar picture for one of nine fixed tab names, or null for any other name.
        /// The name must match exactly, since the switch compares whole strings.
        /// </summary>
        public static Texture2D ForTab(string tab)
        {
            // A hit returns the same Texture2D instance as earlier calls, so callers share one
            // texture per tab.
            if (NamedCache.TryGetValue(tab, out var cached)) return cached;
            Texture2D tex;
            switch (tab)
            {
                // The three colours fill the grid's 'a', 'b' and 'c' cells in that order; with no
                // highlight given, 'h' cells get main lightened toward white.
                case "stats": tex = Render(TabStats, new Color(0.40f, 0.72f, 0.36f), new Color(0.86f, 0.70f, 0.26f), new Color(0.60f, 0.46f, 0.28f)); break;
                case "quests": tex = Render(TabQuests, new Color(0.93f, 0.86f, 0.66f), new Color(0.70f, 0.52f, 0.30f), Outline); break;
                case "bag": tex = Render(TabBag, new Color(0.62f, 0.42f, 0.22f), new Color(0.42f, 0.28f, 0.14f), Gold); break;
                case "worn": tex = Render(TabWorn, Steel, Steel, Gold); break;
                case "specials": tex = Render(TabSpecials, new Color(1f, 0.86f, 0.30f), Gold, Gold); break;
                // The crew tab passes its own near-black outline instead of the class Outline. Its
                // main and second colours are the same off-white.
                case "crew": tex = Render(TabCrew, new Color(0.94f, 0.92f, 0.86f), new Color(0.94f, 0.92f, 0.86f), Gold, outline: new Color(0.10f, 0.08f, 0.07f)); break;
                case "players": tex = Render(TabPlayers, new Color(0.35f, 0.62f, 0.86f), new Color(0.86f, 0.55f, 0.30f), Gold); break;
                case "settings": tex = Render(TabSettings, new Color(0.66f, 0.68f, 0.72f), Steel, Gold); break;
                case "logout": tex = Render(TabLogout, new Color(0.55f, 0.36f, 0.20f), Wood, Gold); break;
                default: tex = null; break;
            }
            // Only a drawn texture is stored, so an unknown tab runs the switch again on every
            // call and keeps returning null.
            if (tex != null) NamedCache[tab] = tex;
            return tex;
        }

        /// <summary>The world map's places: eleven small drawings, one per kind of place. Cached by
        /// kind rather than item id because they are not items and -100 down is already spoken for
        /// in this class.</summary>
        public static Texture2D ForMap(string kind)
        {
            // The prefix keeps map kinds apart from tab names, because both share NamedCache.
            // Without it, a map kind named like a tab would return the tab's picture.
            var key = "map:" + kind;
            // The lookup uses the prefixed key, so "bank" the map kind and any tab called "bank"
            // cannot collide.
            if (NamedCache.TryGetValue(key, out var cached)) return cached;
            Texture2D tex;
            switch (kind)
            {
                case "bank": tex = Render(MapBank, Gold, Gold, Gold); break;
                // A fifth colour argument is the highlight, so here every 'h' cell is white rather
                // than a lightened main colour.
                case "fish": tex = Render(MapFish, new Color(0.45f, 0.70f, 0.95f), new Color(0.30f, 0.50f, 0.80f), Gold, Color.white); break;
                case "fire": tex = Render(MapFire, new Color(0.95f, 0.35f, 0.12f), new Color(1f, 0.70f, 0.20f), new Color(0.47f, 0.31f, 0.17f), new Color(1f, 0.95f, 0.60f)); break;
                case "shop": tex = Render(MapShop, new Color(0.80f, 0.55f, 0.28f), Wood, Gold); break;
                case "board": tex = Render(MapBoard, new Color(0.93f, 0.86f, 0.66f), new Color(0.45f, 0.35f, 0.25f), Wood, new Color(0.80f, 0.20f, 0.15f)); break;
                case "anchor": tex = Render(MapAnchor, new Color(0.35f, 0.62f, 0.90f), Steel, Gold); break;
                case "tavern": tex = Render(MapMug, new Color(0.95f, 0.72f, 0.22f), Wood, Gold, Color.white); break;
                case "anvil": tex = Render(MapAnvil, new Color(0.32f, 0.33f, 0.36f), Wood, Gold, new Color(0.60f, 0.62f, 0.66f)); break;
                case "tree": tex = Render(MapTree, new Color(0.30f, 0.66f, 0.28f), Wood, Gold); break;
                // The pick marker reuses the item grid PickArt, recoloured with the map palette.
                case "pick": tex = Render(PickArt, Steel, Wood, Gold); break;
                case "agility": tex = Render(MapRunner, new Color(0.35f, 0.80f, 0.35f), new Color(0.20f, 0.55f, 0.25f), Gold); break;
                default: tex = null; break;
            }
            // As with tabs, a null result for an unknown kind is not cached.
            if (tex != null) NamedCache[key] = tex;
            return tex;
        }

        /// <summary>
        /// Returns the icon for an item id. A miss asks Items for the definition, draws it once and
        /// stores it under the id.
        /// </summary>
        public static Texture2D For(int itemId)
        {
            if (Cache.TryGetValue(itemId, out var cached)) return cached;
            var def = Items.Get(itemId);
            // An id with no definition yields null and leaves the cache untouched, so a later call
            // looks the id up again.
            if (def == null) return null;
            var tex = Draw(def);
            // Storing under the id means later changes to the item's look in ItemLooks will not
            // show until the entry is replaced, and nothing here replaces it.
            Cache[itemId] = tex;
            return tex;
        }

        /// <summary>
        /// These three read ItemLooks on every access instead of keeping a copy, so the shared
        /// palette is defined in one place.
        /// </summary>
        private static Color Steel => ItemLooks.Steel;
        private static Color Wood => ItemLooks.Wood;
        private static Color Gold => ItemLooks.Gold;

        /// <summary>
        /// The nothing-worn outline of a slot, shaped like the item an empty slot would take, shown
        /// dim on the paper-doll's unfilled slots. Cached under a negative key so it never meets an
        /// item id.
        /// </summary>
        public static Texture2D ForSlot(Slot slot)
        {
            // For example, a slot whose enum value is 2 is stored under -102.
            var key = -100 - (int)slot;
            if (Cache.TryGetValue(key, out var cached)) return cached;
            // Weapon, Hat, Body and Boots get their matching item grid. Every other slot value
            // falls through to the amulet grid.
            var rows = slot switch
            {
                Slot.Weapon => Sword,
                Slot.Hat => Hat,
                Slot.Body => Shirt,
                Slot.Boots => Boot,
                _ => Amulet
            };
            // One faint white fills all four palette roles, so the drawing reads as a single pale
            // silhouette.
            var ghost = new Color(1f, 1f, 1f, 0.16f);
            // The ghost is passed as the highlight too, so 'h' cells match the fill. The outline
            // is half-transparent black, keeping the border softer than on a real item.
            var tex = Render(rows, ghost, ghost, ghost, ghost, new Color(0f, 0f, 0f, 0.35f));
            Cache[key] = tex;
            return tex;
        }

        /// <summary>
        /// Turns an item definition into a texture. The shape chosen by ItemLooks picks the grid,
        /// and the look's Main, Second and Trim colours fill it.
        /// </summary>
        private static Texture2D Draw(ItemDef def)
        {
            var look = ItemLooks.For(def);
            return look.Shape switch
            {
                ItemShape.Gun => Render(Gun, look.Main, look.Second, look.Trim),
                ItemShape.Sword => Render(Sword, look.Main, look.Second, look.Trim),
                ItemShape.Claws => Render(Sword, look.Main, look.Second, look.Trim),
                ItemShape.Axe => Render(AxeArt, look.Main, look.Second, look.Trim),
                ItemShape.Pick => Render(PickArt, look.Main, look.Second, look.Trim),
                ItemShape.Log => Render(LogArt, look.Main, look.Second, look.Trim),
                ItemShape.Ore => Render(OreArt, look.Main, look.Second, look.Trim),
                ItemShape.Box => Render(BoxArt, look.Main, look.Second, look.Trim),
                ItemShape.Bar => Render(BarArt, look.Main, look.Second, look.Trim),
                ItemShape.Hammer => Render(HammerArt, look.Main, look.Second, look.Trim),
                ItemShape.Hat => Render(Hat, look.Main, look.Second, look.Trim),
                ItemShape.Shirt => Render(Shirt, look.Main, look.Second, look.Trim),
                ItemShape.Boots => Render(Boot, look.Main, look.Second, look.Trim),
                ItemShape.Amulet => Render(Amulet, look.Main, look.Second, look.Trim),
                ItemShape.Fish => Render(Fish, look.Main, look.Second, look.Trim),
                ItemShape.Bottle => Render(Bottle, look.Main, look.Second, look.Trim),
                ItemShape.Fruit => Render(Fruit, look.Main, look.Second, look.Trim),
                ItemShape.Meat => Render(Meat, look.Main, look.Second, look.Trim, ItemLooks.Bone),
                ItemShape.Shell => Render(Shell, look.Main, look.Second, look.Trim),
                _ => Render(Gem, look.Main, look.Second, look.Trim)
            };
        }

        /// <summary>
        /// Paints one grid into a new 16x16 texture. Each character in a row is one pixel, and
        /// missing rows or short rows leave transparent pixels. Rows past the sixteenth and
        /// characters past the sixteenth column are not drawn.
        /// </summary>
        private static Texture2D Render(string[] rows, Color main, Color second, Color trim,
                                        Color? highlight = null, Color? outline = null)
        {
            // Worked example: a main of (0.40, 0.72, 0.36) blends 55% toward white and becomes
            // about (0.73, 0.87, 0.71).
            var shine = highlight ?? Color.Lerp(main, Color.white, 0.55f);
            var edge = outline ?? Outline;
            // A new Color array holds all-zero colours, so any cell not painted stays fully
            // transparent.
            var pixels = new Color[Size * Size];
            // Shorter drawings sit in the middle of the grid rather than at its top.
            var top = Mathf.Max(0, (Size - rows.Length) / 2);
            // Examples of the offset: a 13-row grid starts one row down, a 12-row grid two rows
            // down, and a 16-row grid at the top. The blank strings at the head of many grids
            // count as rows, so they push the drawing lower still.
            for (var y = 0; y < rows.Length && y + top < Size; y++)
            {
                var row = rows[y];
                for (var x = 0; x < Size && x < row.Length; x++)
                {
                    // Any other character, such as '.', maps to null and leaves the pixel
                    // transparent.
                    Color? px = row[x] switch
                    {
                        'a' => main,
                        'b' => second,
                        'c' => trim,
                        'h' => shine,
                        'o' => edge,
                        _ => null
                    };
                    // Texture rows run bottom-up, the drawings top-down.
                    if (px.HasValue) pixels[(Size - 1 - (y + top)) * Size + x] = px.Value;
                }
            }
            // No mipmaps are made because the icon is always shown at pixel size. Clamp keeps edge
            // pixels from bleeding in from the opposite side. DontSave keeps the runtime texture
            // out of saved scenes and assets.
            var tex = new Texture2D(Size, Size, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Clamp,
                hideFlags = HideFlags.DontSave
            };
            tex.SetPixels(pixels);
            // The second argument marks the texture no longer readable and frees its CPU-side
            // copy, so its pixels cannot be read or changed afterward.
            tex.Apply(false, true);
            return tex;
        }

        /// <summary>
        /// The sword grid has sixteen rows with a blank first one, so it starts at the top and the
        /// blade begins on the second pixel row. Diagonal 'h' cells run along the blade's edge.
        /// </summary>
        private static readonly string[] Sword = {
            "",
            "............oo",
            "...........ohho",
            "..........ohao",
            ".........ohao",
            "........ohao",
            ".......ohao",
            "......ohao",
            "..oo.ohao",
            "..ocoohao",
            "...occao",
            "....occ",
            "...obocc",
            "..obo..oc",
            ".obo",
            "..o" };

        /// <summary>
        /// Four leading blank rows plus a top offset of one put the barrel about a third of the way
        /// down the icon.
        /// </summary>
        private static readonly string[] Gun = {
            "",
            "",
            "",
            "",
            ".oooooooooooooo",
            "ocaaaaaaaaaaahho",
            ".obbbbboooooooo",
            ".obbbbbo",
            "..obbbo",
            "..obbo",
            ".obbo",
            ".obo",
            "..o" };

        private static readonly string[] Hat = {
            "",
            "",
            "",
            ".....oooooo",
            "....oaaaaaao",
            "....oahaaaao",
            "....oaaaaaao",
            "....occcccco",
            "..ooaaaaaaaaoo",
            ".oaaaaaaaaaaaao",
            "oaaaaaaaaaaaaaao",
            ".oooooooooooooo" };

        private static readonly string[] Shirt = {
            "",
            "",
            "....oo....oo",
            "...oaaoooooaao",
            "..oaaaaaaaaaaao",
            ".oaahaaaaaaaaaao",
            ".oaaoaaaaaaoaaao",
            "..oo.oaaaaao.oo",
            ".....oaaaaao",
            ".....occccco",
            ".....oaaaaao",
            ".....oaaaaao",
            ".....ooooooo" };

        private static readonly string[] Boot = {
            "",
            "",
            ".....ooooo",
            ".....oaaao",
            ".....ohaao",
            ".....oaaao",
            ".....occco",
            ".....oaaaoo",
            ".....oaaaaaoo",
            "....oaaaaaaaao",
            "....obbbbbbbbo",
            ".....oooooooo" };

        /// <summary>
        /// The chain is drawn in trim colour with no outline. The pendant below it uses the main
        /// colour with one highlight pixel.
        /// </summary>
        private static readonly string[] Amulet = {
            "",
            "...c........c",
            "...c........c",
            "....c......c",
            ".....c....c",
            "......c..c",
            ".......oo",
            "......occo",
            ".....oaahao",
            ".....oaaaao",
            ".....oaaaao",
            "......oaao",
            ".......oo" };

        private static readonly string[] Fish = {
            "",
            "",
            "",
            "........oooo",
            "......ooaaaaoo",
            ".o...oaaaaaaaao",
            ".oo.oaaaaaaaaoho",
            ".oaoaaaaaaaaaaao",
            ".oaobbbbbbbbbbo",
            ".oo.obbbbbbbbo",
            ".o...oobbbboo",
            ".......oooo" };

        /// <summary>
        /// The bottle grid has no blank rows, so its fourteen rows are centred with one empty row
        /// above and below. The two 'c' rows form a trim-coloured label band.
        /// </summary>
        private static readonly string[] Bottle = {
            ".......oo",
            "......obbo",
            "......obbo",
            "......oaao",
            "......oaao",
            ".....oaaaao",
            "....oaaaaaao",
            "....ohaaaaao",
            "....ohaaaaao",
            "....occcccco",
            "....occcccco",
            "....oaaaaaao",
            "....oaaaaaao",
            ".....oooooo" };

        /// <summary>
        /// The 'h' cells trace the bone sticking out of the meat, which Draw colours with
        /// ItemLooks.Bone.
        /// </summary>
        private static readonly string[] Meat = {
            "..........oo",
            ".........ohho",
            "........ohhho",
            ".......ohho",
            "......ohho",
            "...ooooho",
            "..oaaaaoo",
            ".oaahaaaao",
            "oaahaaaaaao",
            "oaaaaaaaaao",
            "oaaaaaaaao",
            ".oaaaaaao",
            "..oooooo" };

        private static readonly string[] Fruit = {
            "",
            "........bb",
            ".......bbo",
            ".....oooooo",
            "....oaaaaaao",
            "...oaahaaaaao",
            "...oahaaaaaao",
            "...oaaaaaaaao",
            "...oaaaaaaaao",
            "....oaaaaaao",
            ".....oooooo" };

        private static readonly string[] Gem = {
            "",
            "",
            "",
            ".....oooooo",
            "....ohhaaaao",
            "...ohaaaaaaao",
            "..oooooooooooo",
            "...oaaaaaaaao",
            "....oaaaaaao",
            ".....oaaaao",
            "......oaao",
            ".......oo" };

        private static readonly string[] Shell = {
            "",
            "",
            "",
            ".......oo",
            "......ohao",
            ".....oahaao",
            "....oaahaaao",
            "...oaaahaaaao",
            "..oaaaahaaaaao",
            "..oaaaahaaaaao",
            "...oobbbbbboo",
            ".....oooooo" };

        private static readonly string[] TabStats = {
            "", "", "..........ooo", "..........oao", "......ooo.oao",
            "......oao.oao", "..ooo.oao.oao", "..obo.oao.oao", "..obo.oao.oao", "..obo.oao.oao", ".oooooooooooooo", ".occcccccccccco", ".oooooooooooooo" };

        private static readonly string[] TabQuests = {
            "", "..oooooooooo", ".obbbbbbbbbbo", "..oaaaaaaaaao", "..oaoooooaao", "..oaaaaaaaao", "..oaooooaaao",
            "..oaaaaaaaao", "..oaoooooaao", "..oaaaaaaaao", ".oaaaaaaaaao", "obbbbbbbbbbo", ".oooooooooo" };

        private static readonly string[] TabBag = {
            "", ".....oooooo", "....oo....oo", "....o......o", "...oooooooooo",
            "..oaaaaaaaaaao", "..oahaaaaaaaao", "..oaaaaccaaaao", "..oaaaaccaaaao", "..oaaaaaaaaaao", "..oaaaaaaaaaao",
            "..obbbbbbbbbbo", "...oooooooooo" };

        private static readonly string[] TabWorn = {
            "", ".....oooooo", "....oaaaaaao", "...oahaaaaaao", "...oaaaaaaaao", "...oaaaaaaaao", "...oaoooooao",
            "...oao...oao", "...oaoooooao", "...oaaaaaaao", "....occccco", ".....ooooo" };

        private static readonly string[] TabSpecials = {
            "", ".........ooo", "........ohao", ".......ohao", "......ohao", ".....ohaooooo",
            "....ohaaaaaao", "...oooooohao", ".......ohao", "......ohao", ".....ohao", ".....ooo" };

        /// <summary>
        /// At fifteen rows the offset rounds down to zero, so this drawing starts at the very top
        /// of the icon.
        /// </summary>
        private static readonly string[] TabCrew = {
            "", "....oooooooo", "...oaaaaaaaao", "..oaaaaaaaaaao", "..oaooaaaooaao", "..oaooaaaooaao",
            "..oaaaaoaaaaao", "...oaaaaaaaao", "....oaoaoaoo", "....oooooooo", ".oo.........oo", "..ooo.....ooo",
            "....ooo.ooo", "..ooo.....ooo", ".oo.........oo" };

        private static readonly string[] TabPlayers = {
            "", "", "....ooo....ooo", "...oaaao..obbbo", "...oaaao..obbbo", "...oaaao..obbbo",
            "....ooo....ooo", "..ooaaaoo.obbbbo", ".oaaaaaaao.obbbbo", ".oaaaaaaao.obbbbo", ".oaaaaaaao.obbbbo",
            ".ooooooooo.oooooo" };

        private static readonly string[] TabSettings = {
            "", "......oo", "..oo.oaao.oo", "..oaooaaooao", "...oaaaaaao", ".ooaaooooaaoo", "oaaaao..oaaaao",
            "oaaaao..oaaaao", ".ooaaooooaaoo", "...oaaaaaao", "..oaooaaooao", "..oo.oaao.oo", "......oo" };

        private static readonly string[] TabLogout = {
            "", "...ooooooooo", "...oaaaaaaao", "...oahaaaaao", "...oaaaaaaao", "...oaaaaaaao", "...oaaaaacao",
            "...oaaaaaaao", "...oaaaaaaao", "...oaaaaaaao", "...oaaaaaaao", ".ooooooooooooo" };

        private static readonly string[] AxeArt = {
            "", ".......ooo", "......oaaao", ".....oahaaao", "....oobaaaaao",
            "...obbooaaaao", "..obbo..oaaao", ".obbo....ooo", "obbo", ".oo" };

        private static readonly string[] PickArt = {
            "", "...oooo", "..ohaaaoo", ".oaoooaaaoo", ".oo..obboaao",
            ".....obbo.oao", "....obbo...oo", "...obbo", "..obbo", ".obbo", ".oo" };

        private static readonly string[] LogArt = {
            "", "", "", "....ooooooooo", "...oaaaaaaaaooo", "..oaaaaaaaaobbbo", "..oaaaaaaaaobcbo",
            "..oaaaaaaaaobbbo", "...oaaaaaaaaooo", "....ooooooooo" };

        private static readonly string[] BarArt = {
            "", "", "", "", "", "....ooooooooo", "...ohhhhhhhhao", "..ohaaaaaaaaaao",
            ".ooooooooooooaao", ".oaaaaaaaaaaaoao", ".oaaaaaaaaaaaoo", ".ooooooooooooo" };

        private static readonly string[] HammerArt = {
            "", "....oooooo", "...ohaaaaao", "...oaaaaaao", "...oooboooo",
            "......obo", "......obo", "......obo", "......obo", "......obo", "......obo", "......ooo" };

        private static readonly string[] BoxArt = {
            "", "", "", "..oooooooooooo", ".occcccccccccco", ".oooooooooooooo", ".oaaaaaaaaaaaao",
            ".oahaaaaaaaaaao", ".oaaaaobbboaaao", ".oaaaaobhboaaao", ".oaaaaobbboaaao", ".oaaaaaaaaaaaao",
            "..oooooooooooo" };

        private static readonly string[] OreArt = {
            "", "", ".....oooo", "...ooaaaaoo", "..oaabbaaaao", ".oaaahbaabbao", ".oaaaaaaahbao",
            ".oabbaaaaaaao", "..oahbaaabbo", "...ooaaaaoo", ".....oooo" };

        private static readonly string[] MapBank = {
            "", ".....oooooo", "...ooaaaaaaoo", "..oaaahhaaaaao", ".oaaahoooohaaao", ".oaaaoaaaaaaaao",
            ".oaaaaoooaaaaao", ".oaaaaaaaoaaaao", ".oaaahoooohaaao", "..oaaaaaaaaaao", "...ooaaaaaaoo",
            ".....oooooo" };

        /// <summary>
        /// The widest rows here are eighteen characters, so Render drops their last two columns.
        /// </summary>
        private static readonly string[] MapFish = {
            "", "", "", "", "......ooooo", "....ooaaaaaoo...oo", "..ooaahaaaaaaooobo", ".oaaaoaaaaaaaaobbo",
            "..ooaaaaaaaaaooobo", "....oobbbbboo...oo", "......ooooo" };

        /// <summary>
        /// Fifteen rows put this at the top of the icon. The bottom three rows are a trim-coloured
        /// base under the flame.
        /// </summary>
        private static readonly string[] MapFire = {
            "", ".......o", "......oao", "......oao.o", ".....oaaooao", "..o..oabaoao", ".oao.oabbaao",
            ".oaaoabbbbao", ".oaabbbhbbao", "..oabbhhhbo", "..oabbhhhbo", "...oabbbbo", ".oooooooooooo",
            ".occcoccocccco", ".oooooooooooo" };

        private static readonly string[] MapShop = {
            "", "", ".....oooo", "....oo..oo", "...oo....oo", ".ooooooooooooo", ".oaaaaaaaaaaao",
            ".oaaaaaaaaaaao", ".oaaaahhaaaaao", ".oaaaahhaaaaao", ".oaaaaaaaaaaao", ".oaaaaaaaaaaao",
            ".ooooooooooooo" };

        private static readonly string[] MapBoard = {
            "", ".oooooooooooo", ".oaaaaaaaaaao", ".oaoooaaaaaao", ".oaohoaboobao", ".oaoooaaaaaao",
            ".oaaaaaboobao", ".oabooboobbao", ".oaaaaaaaaaao", ".oooooooooooo", "...oc....oc", "...oc....oc", "...oo....oo" };

        private static readonly string[] MapAnchor = {
            "", "......ooo", ".....oaao", "......ooo", "...ooooaooo", "...oaaaaaao", "...ooooaooo", "......oao",
            "......oao", ".oo...oao...oo", ".oao..oao..oao", "..oaooaaooaao", "...oaaaaaaao", ".....ooooo" };

        private static readonly string[] MapMug = {
            "", "", "...ooooooo", "..ohhhhhhho", "..oaaaaaaaoooo", "..oahaaaaaooaao",
            "..oahaaaaao..ao", "..oahaaaaao..ao", "..oaaaaaaaooaao", "..oaaaaaaaoooo", "..oaaaaaaao", "...ooooooo" };

        private static readonly string[] MapAnvil = {
            "", "", "", ".ooooooooooooo", "oaaahaaaaaaaaaoo", ".oaaaaaaaaaaaaao", "..oooaaaaaooooo",
            "....oaaaaao", "....oaaaaao", "...oaaaaaaao", "..ooooooooooo", "..obbbbbbbbbo", "..ooooooooooo" };

        private static readonly string[] MapRunner = {
            "", "........oo", ".......oaao", ".......oaao", "....oooooo..oo", "...oaaaaaaooao", "..oao.oaaaoo",
            "..oo..oaaao", "......oaoaao", ".....oao.oao", "....oao...oao", "...oao.....oo", "...oo" };

        private static readonly string[] MapTree = {
            "", ".....oooo", "...ooaaaaoo", "..oaahaaaaao", ".oaaaaaaahaao", ".oahaaaaaaaao",
            ".oaaaaahaaaao", "..oaaaaaaaao", "...ooobbooo", ".....obbo", ".....obbo", "....oobboo" };

        /// <summary>
        /// Default border colour for every grid's 'o' cells, used whenever a caller passes no
        /// outline.
        /// </summary>
        private static readonly Color Outline = new Color(0.08f, 0.06f, 0.05f);
    }
}
