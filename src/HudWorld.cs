using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UIElements;

namespace GrandLine
{
    /// <summary>The world through the HUD: the right-click menu of what is under the pointer, an item
    /// held for "Use on", the minimap, and the dev hooks that do what a player's click would.</summary>
    public partial class HudController
    {
        /// <summary>Half the side of the ground the minimap shows, in metres; north is up.</summary>
        private const float MapRange = 40f;
        private VisualElement _minimap;
        private Label _where;
        private static readonly List<RaycastHit> Hits = new List<RaycastHit>();

        // ---- the popup menu ------------------------------------------------------------------

        /// <summary>A column of choices at a panel point; picking one runs it and closes the menu.</summary>
        void Popup(Vector2 at, List<(string label, Action act)> options)
        {
            ClosePopup();
            var menu = Box(_popup, "menu", 0);
            Place(menu, left: Mathf.Min(at.x, Screen.width - 220f), top: Mathf.Min(at.y, Screen.height - 24f * (options.Count + 2)));
            Text(menu, "Choose option", "heading", Gold);
            options.Add(("Cancel", () => { }));
            for (int i = 0; i < options.Count; i++)
            {
                Action act = options[i].act;
                var choice = Btn(menu, options[i].label, () => { ClosePopup(); act(); }, "option-" + i);
                choice.AddToClassList("option");
            }
        }

        void ClosePopup() => _popup.Clear();

        /// <summary>Picks a choice of the open menu, as a click on it would.</summary>
        public void TestSelect(int index)
        {
            if (_popup.Q("option-" + index) is VisualElement choice) choice.Click();
            else Log($"There's no option {index}.");
        }

        // ---- what is under the pointer -------------------------------------------------------

        /// <summary>Everything the ray through a screen point hits, nearest first.</summary>
        static List<RaycastHit> HitsAt(Vector2 screen)
        {
            Hits.Clear();
            Camera cam = Camera.main;
            if (cam != null) Hits.AddRange(Physics.RaycastAll(cam.ScreenPointToRay(screen), 300f));
            Hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return Hits;
        }

        /// <summary>The name plate of the nearest thing under a screen point, or null when nothing is there.</summary>
        static INameplate NameplateAt(Vector2 screen)
        {
            foreach (RaycastHit hit in HitsAt(screen))
                if (hit.collider.GetComponentInParent<INameplate>() is INameplate plate) return plate;
            return null;
        }

        /// <summary>The right-click menu: each thing's verb (or Attack), Walk here, then Examine.</summary>
        public void OpenWorldMenu(Vector2 screen)
        {
            if (_me == null) return;
            var me = _me;
            var options = new List<(string, Action)>();
            var examines = new List<(string, Action)>();
            var seen = new HashSet<Component>();
            bool walk = false;
            ItemDef held = _useSlot >= 0 && me.Holding(_useSlot) ? Items.Get(me.Inventory[_useSlot]) : null;
            foreach (RaycastHit hit in HitsAt(screen))
            {
                Combatant body = hit.collider.GetComponentInParent<Combatant>();
                Interactable thing = body == null ? hit.collider.GetComponentInParent<Interactable>() : null;
                string name = body != null ? body.Name.Value.ToString() : thing != null ? thing.Name.Value.ToString() : null;
                Component who = (Component)body ?? thing;
                if (who != null && who != me && seen.Add(who))
                {
                    if (body is Mob mob && mob.IsAlive) options.Add(($"Attack {name}  (Lv {mob.DisplayLevel})", () => me.Attack(mob)));
                    else if (body is PlayerController other) options.Add(($"Trade with {name}", () => me.Say("/trade " + name)));
                    if (thing != null)
                    {
                        int slot = _useSlot;
                        if (held != null) options.Add(($"Use {held.Name} on {name}", () => { _useSlot = -1; me.UseItemOn(slot, thing); }));
                        options.Add(($"{thing.Verb} {name}", () => me.InteractWith(thing)));
                    }
                    examines.Add(($"Examine {name}", () => Log(Examines.For(name))));
                }
                else if (!walk && who == null && hit.collider.GetComponentInParent<WorldGround>() != null)
                {
                    walk = true;
                    Vector3 point = hit.point;
                    options.Add(("Walk here", () => me.WalkTo(point)));
                }
            }
            options.AddRange(examines);
            if (options.Count == 0) return;
            Popup(RuntimePanelUtils.ScreenToPanel(_root.panel, new Vector2(screen.x, Screen.height - screen.y)), options);
        }

        /// <summary>A left click while an item is held for "Use on": it lands on the thing clicked. True when
        /// the click was spent here.</summary>
        public bool UseOnWorld(Vector2 screen)
        {
            if (_me == null || _useSlot < 0) return false;
            int slot = _useSlot;
            _useSlot = -1;
            _dirty = true;
            if (!_me.Holding(slot)) return false;
            foreach (RaycastHit hit in HitsAt(screen))
            {
                Interactable thing = hit.collider.GetComponentInParent<Interactable>();
                if (thing == null) continue;
                _me.UseItemOn(slot, thing);
                return true;
            }
            Log("Nothing interesting happens.");
            return true;
        }

        // ---- dev hooks: a player's clicks, on the nearest thing of a kind ---------------------

        /// <summary>The nearest thing of a kind to the local pirate: mob, boss, player, crew, fire, fish,
        /// tree, rock, furnace, anvil, shop, bank, ship, ferry, board, recruit, item, course.</summary>
        Component NearestOf(string kind) => kind switch
        {
            "mob" => Near<Mob>(m => m.IsAlive),
            "boss" => Near<Boss>(m => m.IsAlive),
            "player" => Near<PlayerController>(p => p != _me),
            "crew" => Near<Crewmate>(null),
            "fire" => Near<CookingFire>(null),
            "fish" => Near<FishingSpot>(null),
            "tree" => Near<ResourceNode>(r => r.Kind == Activity.Woodcutting),
            "rock" => Near<ResourceNode>(r => r.Kind == Activity.Mining),
            "furnace" => Near<SmithingStation>(s => s.Furnace),
            "anvil" => Near<SmithingStation>(s => !s.Furnace),
            "shop" => Near<ShopNpc>(null),
            "bank" => Near<BankerNpc>(null),
            "ship" => Near<ShipNpc>(null),
            "ferry" => Near<FerryNpc>(null),
            "board" => Near<BountyBoard>(null),
            "recruit" => Near<RecruitNpc>(null),
            "item" => Near<GroundItem>(null),
            "course" => Near<AgilityObstacle>(null),
            _ => null,
        };

        T Near<T>(Func<T, bool> ok) where T : Component
        {
            T best = null;
            float bestSq = float.MaxValue;
            foreach (T c in FindObjectsByType<T>(FindObjectsSortMode.None))
            {
                float sq = (c.transform.position - _me.transform.position).sqrMagnitude;
                if ((ok == null || ok(c)) && sq < bestSq) { bestSq = sq; best = c; }
            }
            return best;
        }

        /// <summary>Where the thing (or, for "ground", the ground beside the pirate) is on the screen.</summary>
        Vector2? ScreenOf(string kind)
        {
            Camera cam = Camera.main;
            if (_me == null || cam == null) return null;
            Vector3 world;
            if (kind == "ground") world = _me.transform.position + Vector3.ProjectOnPlane(cam.transform.forward, Vector3.up).normalized * 3f;
            else
            {
                Component thing = NearestOf(kind);
                if (thing == null) { Log($"There's no {kind} about."); return null; }
                Collider shape = thing.GetComponentInChildren<Collider>();
                world = shape != null ? shape.bounds.center : thing.transform.position + Vector3.up;
            }
            Vector3 p = cam.WorldToScreenPoint(world);
            return p.z > 0f ? new Vector2(p.x, p.y) : null;
        }

        public void TestWorldMenu(string kind)
        {
            if (ScreenOf(kind) is Vector2 at) OpenWorldMenu(at);
        }

        /// <summary>Holds a bag item through its menu's "Use" and clicks it onto the thing: for a fire, the
        /// first thing in the bag that cooks; otherwise the first thing in the bag.</summary>
        public void TestUseOn(string kind)
        {
            if (_me == null) return;
            int slot = -1;
            for (int i = 0; i < _me.Inventory.Count && slot < 0; i++)
                if (_me.Holding(i) && (kind != "fire" || Skills.RecipeFor(_me.Inventory[i]) != null)) slot = i;
            for (int i = 0; i < _me.Inventory.Count && slot < 0; i++)
                if (_me.Holding(i)) slot = i;
            if (slot < 0) { Log("Your bag is empty."); return; }
            RightClickBagSlot(slot);
            _popup.Query<Button>(className: "option").Where(b => b.text.StartsWith("Use ")).First()?.Click();
            if (ScreenOf(kind) is Vector2 at) UseOnWorld(at);
        }

        // ---- the minimap ---------------------------------------------------------------------

        void BuildMinimap()
        {
            var frame = Box(_game, "map", 0);
            Place(frame, right: 8, top: 8);
            _minimap = new VisualElement { name = "minimap" };
            _minimap.style.width = _minimap.style.height = 160;
            _minimap.style.overflow = Overflow.Hidden;
            _minimap.style.backgroundColor = new Color(0.16f, 0.36f, 0.5f);
            _minimap.RegisterCallback<ClickEvent>(e => WalkOnMap(new Vector2(e.localPosition.x, e.localPosition.y)));
            frame.Add(_minimap);
            _where = Text(frame, "", "where");
        }

        /// <summary>A click on the minimap walks to that spot (the nearest walkable ground to it).</summary>
        void WalkOnMap(Vector2 local)
        {
            if (_me == null) return;
            Rect r = _minimap.layout;
            Vector3 at = _me.transform.position + new Vector3((local.x / r.width - 0.5f) * 2f * MapRange, 0f, -(local.y / r.height - 0.5f) * 2f * MapRange);
            if (NavMesh.SamplePosition(at, out NavMeshHit hit, 8f, NavMesh.AllAreas)) _me.WalkTo(hit.position);
            else Log("You can't walk there.");
        }

        /// <summary>Clicks the minimap at a point given as a fraction of its width and height.</summary>
        public void ClickMinimap(Vector2 at)
        {
            Rect r = _minimap.worldBound;
            UIInput.ClickAt(_minimap.panel, new Vector2(r.x + at.x * r.width, r.y + at.y * r.height));
        }

        /// <summary>The places around the pirate, as the map's little pictures; you in the middle.</summary>
        void DrawMinimap()
        {
            _minimap.Clear();
            Vector3 here = _me.transform.position;
            IslandDef island = Islands.Nearest(here);
            _where.text = $"{island?.Name}  ({here.x:0}, {here.z:0})";
            foreach (Interactable thing in FindObjectsByType<Interactable>(FindObjectsSortMode.InstanceID))
            {
                string kind = MapKind(thing);
                Vector3 d = thing.transform.position - here;
                if (kind == null || Mathf.Abs(d.x) > MapRange || Mathf.Abs(d.z) > MapRange) continue;
                MapMark(Icon(_minimap, ItemIcons.ForMap(kind), 14), d, kind);
            }
            MapMark(Text(_minimap, "●", "you", Color.white), Vector3.zero, "you");
        }

        void MapMark(VisualElement mark, Vector3 offset, string kind)
        {
            mark.name = "map-" + kind;
            Place(mark, left: 80f + offset.x / MapRange * 80f - 7f, top: 80f - offset.z / MapRange * 80f - 7f);
        }

        static string MapKind(Interactable thing) => thing switch
        {
            ShopNpc => "shop",
            BankerNpc => "bank",
            FishingSpot => "fish",
            CookingFire => "fire",
            BountyBoard => "board",
            Harbour => "anchor",
            RecruitNpc => "tavern",
            SmithingStation => "anvil",
            ResourceNode r => r.Kind == Activity.Woodcutting ? "tree" : "pick",
            AgilityObstacle => "agility",
            _ => null,
        };
    }
}
