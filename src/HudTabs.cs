/*
 * Builds the side tab bar once and redraws the selected tab's body from the pirate's networked
 * state. ShowTab records the tab in _tab, marks its button selected and calls DrawTab. DrawTab
 * clears the body and rebuilds it through the matching method; HudController's Update calls
 * DrawTab again whenever _dirty is set. Bag cells run their first item option on left click and
 * open the full option list as a popup on right click. Every change to the pirate goes out through
 * the PlayerController RPCs, and the redraw follows when the synced data comes back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace GrandLine
{
    /// <summary>The side tabs: stats, quests, bag, worn, specials, crew, players, settings and the
    /// game menu (logout); the bag's item menu and "Use on".</summary>
    public partial class HudController
    {
        /// <summary>The tab bar's order; each name is also its ItemIcons.ForTab picture.</summary>
        static readonly string[] Tabs = { "stats", "quests", "bag", "worn", "specials", "crew", "players", "settings", "logout" };
        /// <summary>
        /// Null until the first ShowTab, during which DrawTab does nothing; it survives a rebind,
        /// so Bind reopens the same tab.
        /// </summary>
        private string _tab;
        private VisualElement _tabBody, _tabBar;
        /// <summary>The bag slot held for "Use on", or -1.</summary>
        private int _useSlot = -1;

        void BuildTabs()
        {
            var side = new VisualElement { name = "side", pickingMode = PickingMode.Ignore };
            side.style.width = 300;
            // The side column is anchored bottom right; the tab body is added first, so it sits
            // above the button bar.
            Place(side, right: 8, bottom: 8);
            _game.Add(side);
            _tabBody = Box(side, "tab", 300);
            _tabBar = Row(side, "tabs");
            foreach (string tab in Tabs)
            {
                // Each iteration's tab variable is its own, so every button opens its own tab. The
                // "tab-" name is what ShowTab looks up to mark the selection.
                var button = Btn(_tabBar, "", () => ShowTab(tab), "tab-" + tab);
                button.style.backgroundImage = ItemIcons.ForTab(tab);
                button.style.width = button.style.height = 28;
            }
        }

        public void OpenBag() => ShowTab("bag");
        public void ShowWornTab() => ShowTab("worn");
        public void ShowSpecialsTab() => ShowTab("specials");
        /// <summary>The crew: who sails with you, their level and health.</summary>
        public void OpenRoster() => ShowTab("crew");
        /// <summary>Logout and Quit, before either is chosen.</summary>
        public void ShowGameMenu() => ShowTab("logout");

        /// <summary>
        /// Names are trimmed and lowercased, so " Bag " opens the bag. A null or unknown name logs
        /// a message instead.
        /// </summary>
        public void ShowTabByName(string name)
        {
            string tab = name?.Trim().ToLowerInvariant();
            if (Array.IndexOf(Tabs, tab) >= 0) ShowTab(tab);
            else Log($"There's no {name} tab.");
        }

        void ShowTab(string tab)
        {
            _tab = tab;
            // Exactly the chosen tab's button carries the "selected" class.
            foreach (string t in Tabs) _tabBar.Q("tab-" + t).EnableInClassList("selected", t == tab);
            DrawTab();
        }

        void DrawTab()
        {
            if (_me == null || _tab == null) return;
            var body = _tabBody;
            // The body is rebuilt from scratch on each draw, so its controls keep no state between
            // draws; sliders, for example, are recreated from GameSettings.
            body.Clear();
            switch (_tab)
            {
                case "stats": Stats(body); break;
                case "quests": QuestLog(body); break;
                case "bag": Bag(body); break;
                case "worn": Worn(body); break;
                case "specials": Specials(body); break;
                case "crew": Crew(body); break;
                case "players": Players(body); break;
                case "settings": Settings(body); break;
                case "logout": GameMenu(body); break;
            }
        }

        void Stats(VisualElement body)
        {
            // next is the cumulative XP for the next level, so the line compares total XP with
            // that threshold: a new level 1 pirate with 0 XP reads "0 / 4".
            int level = _me.Level.Value, xp = _me.Xp.Value, next = CombatMath.XpForLevel(level + 1);
            Text(body, $"Combat level {level}", "title");
            Text(body, $"XP {xp:N0} / {next:N0}");
            Text(body, $"HP {_me.Hp.Value}/{_me.MaxHp.Value}   Bounty ฿{_me.Bounty.Value:N0}");
            for (int i = 0; i < Skills.Count; i++)
            {
                // SkillXp can be shorter than Skills.Count before it has synced; missing entries
                // show as 0 XP.
                int skillXp = i < _me.SkillXp.Count ? _me.SkillXp[i] : 0;
                Text(body, $"{Skills.Names[i]}  {_me.SkillLevel((Skill)i)}   ({skillXp:N0} XP)", "skill");
            }
        }

        void QuestLog(VisualElement body)
        {
            QuestDef quest = Quests.Get(_me.QuestId.Value.ToString());
            Text(body, quest != null ? quest.Title : "No quest: the chain is done.", "title");
            if (quest != null)
            {
                Text(body, quest.Detail, "detail").style.whiteSpace = WhiteSpace.Normal;
                if (quest.Count > 1) Text(body, $"{Mathf.Min(_me.QuestProgress.Value, quest.Count)} of {quest.Count}");
            }
            if (_me.HasContract)
                Text(body, $"Contract: {_me.ContractTarget.Value} {_me.ContractProgress.Value}/{_me.ContractCount.Value}", "contract");
        }

        void Bag(VisualElement body)
        {
            Text(body, $"Bag  {_me.BagCount}/{Items.BagSize}", "title");
            // The "Use on" banner shows only while the held slot still holds an item.
            if (_useSlot >= 0 && _me.Holding(_useSlot)) Text(body, $"Use {Items.Get(_me.Inventory[_useSlot]).Name} on…", "using", Gold);
            var grid = Row(body, "bag-grid");
            for (int i = 0; i < _me.Inventory.Count; i++)
            {
                // The loop variable is copied because a for-loop variable is shared by all
                // closures; without the copy every cell would act on slot Count.
                int slot = i;
                // Left click runs the first option: Wield or Wear for gear, otherwise Eat, then
                // Light, then Use, in the order ItemOptions adds them.
                var cell = Slot(grid, _me.Inventory[i], "slot-" + i, () => ItemOptions(slot)[0].act());
                // Button 1 is the right mouse button; the menu opens where the pointer went down.
                cell.RegisterCallback<PointerDownEvent>(e => { if (e.button == 1) ItemMenu(slot, e.position); });
            }
        }

        /// <summary>A slot of the bag or the doll: the item's icon and name, or its empty outline.</summary>
        static Button Slot(VisualElement parent, int itemId, string name, Action click, Texture2D empty = null)
        {
            ItemDef def = Items.Get(itemId);
            // The definition is captured when the cell is built, and an empty cell ignores clicks.
            var cell = new Button(() => { if (def != null) click(); }) { name = name };
            cell.AddToClassList("slot");
            cell.style.width = 66; cell.style.height = 52;
            cell.style.marginRight = cell.style.marginBottom = 2;
            cell.style.backgroundColor = new Color(0.22f, 0.17f, 0.12f);
            cell.style.alignItems = Align.Center;
            // An empty cell shows the fallback picture, such as the worn doll's slot outline, or
            // no icon at all.
            Texture2D picture = def != null ? ItemIcons.For(itemId) : empty;
            if (picture != null) Icon(cell, picture, 28);
            if (def != null) Text(cell, def.Name, "item", ItemDef.GradeColor(def.Grade)).style.fontSize = 9;
            parent.Add(cell);
            return cell;
        }

        /// <summary>What can be done with a bag item, the left-click choice first.</summary>
        List<(string label, Action act)> ItemOptions(int slot)
        {
            var options = new List<(string, Action)>();
            // A slot that isn't holding anything asks for id 0; an id with no definition gives an
            // empty list, and the popup then stays shut.
            ItemDef def = Items.Get(_me.Holding(slot) ? _me.Inventory[slot] : 0);
            if (def == null) return options;
            // The local copy keeps each action on this pirate even if _me is cleared, as ShowMenu
            // does, before the menu entry is clicked.
            var me = _me;
            if (def.Equippable) options.Add(($"{(def.Slot == GrandLine.Slot.Weapon ? "Wield" : "Wear")} {def.Name}", () => me.EquipRpc(slot)));
            if (def.Usable) options.Add(($"Eat {def.Name}", () => me.UseRpc(slot)));
            if (Skills.LogsFor(def.Id) != null) options.Add(($"Light {def.Name}", () => me.LightRpc(slot)));
            // Use only holds the slot and marks the HUD dirty, so the bag redraws with the "Use
            // on" banner.
            options.Add(($"Use {def.Name}", () => { _useSlot = slot; _dirty = true; Log($"Use {def.Name} on… (click what to use it on)"); }));
            options.Add(($"Drop {def.Name}", () => me.DropRpc(slot)));
            options.Add(($"Examine {def.Name}", () => Log(Describe(def))));
            return options;
        }

        static string Describe(ItemDef def)
        {
            string stats = def.StatText;
            string text = string.IsNullOrEmpty(def.Flavor) ? def.Name + "." : def.Flavor;
            // An item with no flavour text and no stats, worth 10, reads "<Name>. (worth 10
            // berries)".
            return stats.Length > 0 ? $"{text} ({stats}; worth {def.Value} berries)" : $"{text} (worth {def.Value} berries)";
        }

        void ItemMenu(int slot, Vector2 at)
        {
            var options = ItemOptions(slot);
            if (options.Count > 0) Popup(at, options);
        }

        /// <summary>Right-clicks a bag slot on the bag tab, as the player's mouse would.</summary>
        public void RightClickBagSlot(int slot)
        {
            ShowTab("bag");
            // The cell is found by its "slot-N" name; a slot with no cell does nothing.
            if (_tabBody.Q("slot-" + slot) is VisualElement cell) cell.Click(1);
        }

        void Worn(VisualElement body)
        {
            Text(body, "Worn", "title");
            var doll = Row(body, "doll");
            int attack = 0, hp = 0;
            for (int s = 0; s < Items.SlotCount; s++)
            {
                // Slots past the end of Equipment count as -1, so they draw as empty outlines;
                // clicking a filled cell unequips that slot.
                int slot = s, id = s < _me.Equipment.Count ? _me.Equipment[s] : -1;
                var cell = Slot(doll, id, "worn-" + Items.SlotName(s).ToLowerInvariant(), () => _me.UnequipRpc(slot), ItemIcons.ForSlot((Slot)s));
                if (Items.Get(id) is ItemDef def) { attack += def.Attack; hp += def.Hp; }
                else Text(cell, Items.SlotName(s), "empty", Dim).style.fontSize = 9;
            }
            // The format signs the totals: 5 shows as "+5", -2 as "-2" and 0 as "0".
            Text(body, $"Gear: {attack:+0;-0;0} hit, {hp:+0;-0;0} HP", "gear");
        }

        void Specials(VisualElement body)
        {
            Text(body, "Specials", "title");
            for (int i = 0; i < Abilities.All.Length; i++)
            {
                int index = i;
                AbilityDef a = Abilities.All[i];
                // The wait is rounded up, so 2.1 seconds left reads "3 s". An ability the pirate
                // lacks names its required crewmate and its button is disabled.
                float wait = _me.CooldownEndsAt(i) - Time.time;
                string note = !_me.HasAbility(i) ? $"needs {a.RequiresCrew}" : wait > 0f ? $"{Mathf.CeilToInt(wait)} s" : "ready";
                var button = Btn(body, $"{a.Name}  ({a.Kind}, {note})", () => _me.UseAbilityRpc(index), "special-" + i);
                button.SetEnabled(_me.HasAbility(i));
            }
        }

        void Crew(VisualElement body)
        {
            Text(body, "Crew", "title");
            int n = 0;
            // Every draw searches the scene for crewmates, sorted by instance id, and lists only
            // the local player's.
            foreach (Crewmate mate in FindObjectsByType<Crewmate>(FindObjectsSortMode.InstanceID))
            {
                if (!mate.BelongsToLocalPlayer) continue;
                n++;
                Text(body, $"{mate.Name.Value}  Lv {mate.Level.Value}  HP {mate.Hp.Value}/{mate.MaxHp.Value}{(mate.Dead.Value ? "  (down)" : "")}", "crewmate");
            }
            if (n == 0) Text(body, "Nobody sails with you yet.", "empty", Dim);
        }

        void Players(VisualElement body)
        {
            // Lists every pirate in the scene, the local one included and tagged with the "me"
            // class.
            var all = FindObjectsByType<PlayerController>(FindObjectsSortMode.InstanceID);
            Text(body, $"Pirates sailing: {all.Length}", "title");
            foreach (PlayerController p in all) Text(body, $"{p.Name.Value}  Lv {p.Level.Value}", p == _me ? "me" : "player");
        }

        void Settings(VisualElement body)
        {
            Text(body, "Settings", "title");
            var view = new Slider("View distance", GameSettings.MinViewDistance, GameSettings.MaxViewDistance) { name = "view-distance", value = GameSettings.ViewDistance };
            // Each slider or toggle writes straight into GameSettings on every change; the next
            // draw reads the values back.
            view.RegisterValueChangedCallback(e => GameSettings.ViewDistance = e.newValue);
            var speed = new Slider("Camera speed", 0.3f, 2f) { name = "camera-speed", value = GameSettings.CameraSpeed };
            speed.RegisterValueChangedCallback(e => GameSettings.CameraSpeed = e.newValue);
            var plates = new Toggle("Names over heads") { name = "name-plates", value = GameSettings.Nameplates };
            plates.RegisterValueChangedCallback(e => GameSettings.Nameplates = e.newValue);
            var full = new Toggle("Full screen") { name = "full-screen", value = GameSettings.Fullscreen };
            full.RegisterValueChangedCallback(e => GameSettings.Fullscreen = e.newValue);
            foreach (var control in new VisualElement[] { view, speed, plates, full }) body.Add(control);
        }

        void GameMenu(VisualElement body)
        {
            Text(body, $"Sailing as {_me.Name.Value}", "title");
            // If no GameBootstrap instance exists, these buttons do nothing.
            Btn(body, "Logout", () => GameBootstrap.Instance?.Logout(), "logout");
            Btn(body, "Quit", () => GameBootstrap.Instance?.Quit(), "quit");
        }
    }
}
