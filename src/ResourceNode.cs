using System;
using Unity.Netcode;
using UnityEngine;

namespace GrandLine
{
    /// A patch of gatherable resource you use a tool on: a tree or a rock. It's
    /// one kind, picked by ResourceId from Skills.Resources (a Chop down tree
    /// needs a hatchet and Woodcutting level; a Mine rock a pickaxe and Mining).
    ///
    /// You work the spot in place, a beat at a time, a chance each go of getting
    /// the prize, and on getting it the spot may run out and need time to come
    /// back: a tree goes down and grows, a rock mines out. So the server keeps a
    /// Spent flag, flips it on depleting, and brings the spot back after a spell —
    /// every player seeing the same tree standing, gone, or standing again.
    public class ResourceNode : WorkSpot
    {
        [Tooltip("Which of Skills.Resources this is: palm, oak, copper, iron...")]
        public string ResourceId = "palm";

        // Gone (a depleted tree / mined-out rock), as far as everyone's concerned.
        public NetworkVariable<bool> Spent = new NetworkVariable<bool>(
            false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

        /// <summary>
        /// Only ever rolled in Work, which only the server should run, so clients never touch it.
        /// </summary>
        private System.Random _rng;     // server's
        private float _respawnAt;

        // This instance's looks, built from the ResourceId: the standing shape and
        // the stump, shown on Spent's say-so.
        private Transform _full, _spent;

        private Resource Def => Skills.ResourceById(ResourceId);
        /// <summary>
        /// A missing definition counts as a tree, so Kind and Verb still answer with the
        /// Woodcutting wording.
        /// </summary>
        private bool IsTree => Def == null || Def.IsTree;

        public override Activity Kind => IsTree ? Activity.Woodcutting : Activity.Mining;
        public override string Verb => IsTree ? "Chop down" : "Mine";
        public override bool IsObject => true;   // one you walk up and work

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            // Seeded from the network object id so each spot's rolls differ; unchecked lets the
            // multiply wrap instead of throwing, e.g. an id of 500000 times 5347 overflows int.
            _rng = new System.Random(unchecked((int)NetworkObjectId * 5347));

            // A headless server skips the models and the Spent listener; it only needs the
            // networked flag.
            if (Application.isBatchMode) return;   // the art's just for people
            BuildLooks();
            Spent.OnValueChanged += OnSpentChanged;
            // Applies the value already set at spawn, since a late joiner gets no change event for
            // a spot that was already spent.
            OnSpentChanged(false, Spent.Value);
        }

        public override void OnNetworkDespawn()
        {
            base.OnNetworkDespawn();
            // Unhooks the handler so a despawned object isn't called on a later change.
            Spent.OnValueChanged -= OnSpentChanged;
        }

        private void OnSpentChanged(bool previous, bool spent)
        {
            if (_full != null) _full.gameObject.SetActive(!spent);
            if (_spent != null) _spent.gameObject.SetActive(spent);
        }

        // The hatchet / pickaxe in someone's bag or wielded does the work here:
        // anything named Hatchet or Axe counts for a tree, a Pickaxe for a rock.
        public static bool IsTool(ItemDef def, Skill skill)
        {
            if (def == null) return false;
            // The Axe test has to exclude Pickaxe, because "Pickaxe" contains "axe" only in
            // lowercase; the check is case-sensitive, so an "Axe" name is what it matches.
            if (skill == Skill.Mining) return def.Name.Contains("Pickaxe");
            else return def.Name.Contains("Hatchet") || (def.Name.Contains("Axe") && !def.Name.Contains("Pickaxe"));
        }

        private static bool HasTool(PlayerController player, Skill skill)
        {
            // Worn gear is checked before the bag; either one holding a matching tool is enough.
            foreach (int id in player.Equipment) if (IsTool(Items.Get(id), skill)) return true;
            foreach (int id in player.Inventory) if (IsTool(Items.Get(id), skill)) return true;
            return false;
        }

        public override bool Begin(PlayerController player)
        {
            Resource r = Def;
            // An unknown ResourceId can't be worked at all.
            if (r == null) return false;
            if (Spent.Value)
            {
                player.Notify(IsTree ? "It's only a stump now. It'll grow back." : "There's no ore left in this rock for now.");
                return false;
            }
            if (player.SkillLevel(r.Skill) < r.Level)
            {
                player.Notify($"You need a {Skills.Names[(int)r.Skill]} level of {r.Level} for that.");
                return false;
            }
            if (!HasTool(player, r.Skill))
            {
                player.Notify(IsTree ? "You need a hatchet to chop this. Shops sell them." : "You need a pickaxe to mine this. Shops sell them.");
                return false;
            }
            // Checked last, so a player lacking level or tool hears that first rather than the bag
            // message.
            if (player.BagFull) { player.Notify("Your bag is too full to hold any more."); return false; }

            player.Notify(IsTree ? "You swing your hatchet at the tree." : "You swing your pickaxe at the rock.");
            return true;
        }

        public override bool Work(PlayerController player)
        {
            Resource r = Def;
            // The checks are repeated each beat because the spot can run out under another player,
            // or the bag fill, between swings.
            if (r == null) return false;
            if (Spent.Value) { player.Notify(IsTree ? "The tree's come down." : "The rock's been mined out."); return false; }
            if (player.BagFull) { player.Notify("Your bag is full."); return false; }

            // A failed roll leaves everything as it was and the caller swings again; the odds run
            // from 0.32 to 0.8 by level.
            if (_rng.NextDouble() < Skills.GatherChance(player.SkillLevel(r.Skill), r))
            {
                ItemDef item = Items.Get(r.Item);
                player.AddToBag(r.Item);
                player.ShowWorkBeat(r.Item);
                player.GainSkillXp(r.Skill, r.Xp);
                player.Notify(IsTree
                    ? "You get some " + item.Name.ToLowerInvariant() + "."
                    : "You manage to mine some " + item.Name.Replace(" Ore", "").ToLowerInvariant() + (item.Name.Contains("Ore") ? " ore" : "") + ".");

                // Depletion is rolled only after a success; rocks use 1, so every ore mined
                // empties the rock.
                if (_rng.NextDouble() < r.Deplete)
                {
                    Spent.Value = true;
                    // Respawn runs on the server's clock; Update turns it back once Time.time
                    // reaches this.
                    _respawnAt = Time.time + r.RespawnSeconds;
                    return false;   // and it's over
                }
            }
            return true;   // nothing this time: swing again
        }

        private void Update()
        {
            // Only the server may write Spent, so clients never run the timer.
            if (IsServer && Spent.Value && Time.time >= _respawnAt) Spent.Value = false;
        }

        // The spot's look is built from primitive pieces: a tree shaped by its kind
        // with leaves, or a rock of grey chunks studded with ore, plus the cut stump
        // or bare rock shown while Spent.
        private void BuildLooks()
        {
            Resource r = Def;
            if (r == null || WorldBuilder.Instance == null) return;
            Material template = WorldBuilder.Instance.Rock;
            _full = new GameObject("Full").transform; _full.SetParent(transform, false);
            _spent = new GameObject("Spent").transform; _spent.SetParent(transform, false);
            // Seeded from position rather than id, so every client builds the same shape for a
            // spot at the same place.
            var rng = new System.Random(unchecked((int)(transform.position.x * 131f + transform.position.z * 71f)));

            float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
            Material Paint(Color c, bool metal = false) { return ItemModels.Paint(c, metal, template, false); }

            if (r.IsTree)
            {
                Material bark = Paint(r.Second), leaves = Paint(r.Main), deep = Paint(r.Main * 0.8f);
                // Height is rolled first, so the order of every later Range call stays fixed and
                // the look matches on every client.
                float h = r.Id == "palm" ? Range(5.5f, 7f) : r.Id == "mahogany" ? Range(7.5f, 9f) : Range(5f, 6.5f);
                switch (r.Id)
                {
                    case "palm":
                    {
                        float lean = Range(0.6f, 1.2f) * (rng.NextDouble() < 0.5 ? -1 : 1);
                        // The sideways offset grows with the square of relative height, so the
                        // trunk curves more toward the top and reaches the full lean at h.
                        Vector3 Lean(float y) { return new Vector3(lean * (y / h) * (y / h), y, 0f); }
                        for (int i = 0; i < 6; i++)
                        {
                            Vector3 a = Lean(i * h / 6), b = Lean((i + 1) * h / 6);
                            // Segments taper from 0.44 to 0.29 across the six pieces.
                            float thickness = 0.44f - i * 0.03f;
                            // Cylinder primitives are two units tall, so a y scale of about half
                            // the segment length spans it, with a little extra to close the
                            // joints.
                            Transform segment = Piece(PrimitiveType.Cylinder, _full, (a + b) * 0.5f, new Vector3(thickness, (b - a).magnitude * 0.56f, thickness), bark);
                            segment.localRotation = Quaternion.FromToRotation(Vector3.up, b - a);
                        }
                        Vector3 top = Lean(h);
                        for (int i = 0; i < 7; i++)
                        {
                            float az = (i / 7f) * 360f + Range(0f, 30f);
                            Transform leaf = Piece(PrimitiveType.Sphere, _full, top, new Vector3(0.7f, 0.16f, 3.2f), i % 2 == 0 ? leaves : deep);
                            leaf.localRotation = Quaternion.Euler(0, az, 0) * Quaternion.Euler(22f, 0, 0);
                            // Each frond is pushed 1.3 out along its own tilted direction so the
                            // leaves fan out from the crown instead of sharing one centre.
                            leaf.localPosition = top + leaf.localRotation * new Vector3(0, 0, 1.3f);
                        }
                        for (int i = 0; i < 3; i++)
                            Piece(PrimitiveType.Sphere, _full, top + new Vector3(Mathf.Cos(i * 2.1f) * 0.28f, -0.3f, Mathf.Sin(i * 2.1f) * 0.28f), Vector3.one * 0.3f, Paint(new Color(0.42f, 0.3f, 0.16f)));
                        break;
                    }
                    case "willow":
                    {
                        Piece(PrimitiveType.Cylinder, _full, new Vector3(0, h * 0.35f, 0), new Vector3(0.6f, h * 0.35f, 0.6f), bark);
                        Piece(PrimitiveType.Sphere, _full, new Vector3(0, h * 0.8f, 0), new Vector3(4.6f, 2.4f, 4.6f), leaves);
                        for (int i = 0; i < 14; i++)
                        {
                            float a = (i / 14f) * Mathf.PI * 2f;
                            Vector3 at = new Vector3(Mathf.Cos(a) * 2.05f, h * 0.52f, Mathf.Sin(a) * 2.05f);
                            // Turned to face outward from the trunk, hanging strands around the
                            // canopy's edge.
                            Piece(PrimitiveType.Cube, _full, at, new Vector3(0.5f, h * 0.5f, 0.12f), i % 2 == 0 ? leaves : deep).localRotation = Quaternion.Euler(0, -a * Mathf.Rad2Deg + 90f, 0);
                        }
                        break;
                    }
                    case "mahogany":
                    {
                        Piece(PrimitiveType.Cylinder, _full, new Vector3(0, h * 0.4f, 0), new Vector3(0.75f, h * 0.4f, 0.75f), bark);
                        for (int i = 0; i < 4; i++)
                            Piece(PrimitiveType.Cube, _full, new Vector3(0, 0.5f, 0), new Vector3(0.25f, 1f, 1.6f), bark).localRotation = Quaternion.Euler(0, i * 45f, 0);
                        Piece(PrimitiveType.Sphere, _full, new Vector3(0, h * 0.82f, 0), new Vector3(5.2f, 1.8f, 5.2f), leaves);
                        Piece(PrimitiveType.Sphere, _full, new Vector3(0.4f, h * 0.98f, -0.3f), new Vector3(3.6f, 1.5f, 3.6f), deep);
                        break;
                    }
                    default:   // oak / unknown
                    {
                        Piece(PrimitiveType.Cylinder, _full, new Vector3(0, h * 0.3f, 0), new Vector3(0.75f, h * 0.3f, 0.75f), bark);
                        Piece(PrimitiveType.Cylinder, _full, new Vector3(0.5f, h * 0.55f, 0), new Vector3(0.3f, 0.9f, 0.3f), bark).localRotation = Quaternion.Euler(0, 0, -35f);
                        Piece(PrimitiveType.Sphere, _full, new Vector3(0, h * 0.75f, 0), new Vector3(4.2f, 3.4f, 4.2f), leaves);
                        Piece(PrimitiveType.Sphere, _full, new Vector3(1.3f, h * 0.68f, 0.6f), new Vector3(2.6f, 2.2f, 2.6f), deep);
                        Piece(PrimitiveType.Sphere, _full, new Vector3(-1.1f, h * 0.7f, -0.8f), new Vector3(2.8f, 2.3f, 2.8f), deep);
                        break;
                    }
                }
                // Palms get a thinner stump to match their narrower trunk.
                float stump = r.Id == "palm" ? 0.45f : 0.8f;
                Piece(PrimitiveType.Cylinder, _spent, new Vector3(0, 0.3f, 0), new Vector3(stump, 0.3f, stump), bark);
                // A flat disc just above the stump's top, in a lighter bark colour for the cut
                // face.
                Piece(PrimitiveType.Cylinder, _spent, new Vector3(0, 0.61f, 0), new Vector3(stump * 0.85f, 0.01f, stump * 0.85f), Paint(Color.Lerp(r.Second, new Color(0.95f, 0.85f, 0.6f), 0.6f)));
            }
            else
            {
                Material rock = Paint(new Color(0.48f, 0.46f, 0.44f)), rockDeep = Paint(new Color(0.38f, 0.37f, 0.36f));
                // Coal's nuggets are painted without the metal flag.
                Material ore = Paint(r.Main, r.Id != "coal");
                // a low boulder and a couple of rounded chunks around it, grey
                int chunk = 0;
                foreach (var (at, size) in new[] { (new Vector3(0, 0.55f, 0), new Vector3(1.9f, 1.3f, 1.7f)), (new Vector3(0.9f, 0.4f, 0.5f), new Vector3(1.2f, 0.9f, 1.2f)), (new Vector3(-0.8f, 0.35f, 0.4f), new Vector3(1.1f, 0.8f, 1f)) })
                {
                    Piece(PrimitiveType.Sphere, _full, at, size, chunk++ == 0 ? rock : rockDeep).localRotation = Quaternion.Euler(0, Range(0f, 180f), 0);
                    // The spent look reuses each chunk, 10% smaller and darker, with no ore.
                    Piece(PrimitiveType.Sphere, _spent, at * 0.9f, size * 0.9f, rockDeep).localRotation = Quaternion.Euler(0, Range(0f, 180f), 0);
                }
                // a few ore nuggets in the ore's colour
                for (int i = 0; i < 7; i++)
                {
                    float a = Range(0f, Mathf.PI * 2f);
                    Vector3 at = new Vector3(Mathf.Cos(a) * Range(0.55f, 0.9f), Range(0.5f, 1.1f), Mathf.Sin(a) * Range(0.5f, 0.8f));
                    Piece(PrimitiveType.Sphere, _full, at, new Vector3(Range(0.22f, 0.36f), Range(0.16f, 0.26f), Range(0.22f, 0.34f)), ore);
                }
            }
        }

        private static Transform Piece(PrimitiveType type, Transform parent, Vector3 at, Vector3 size, Material mat)
        {
            var go = GameObject.CreatePrimitive(type);
            // Colliders are dropped so these visual parts don't block clicks or movement; Destroy
            // takes effect at frame end.
            UnityEngine.Object.Destroy(go.GetComponent<Collider>());
            var t = go.transform; t.SetParent(parent, false);
            t.localPosition = at; t.localScale = size;
            go.GetComponent<Renderer>().sharedMaterial = mat;
            return t;
        }
    }
}
