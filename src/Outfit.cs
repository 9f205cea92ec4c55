using System.Collections.Generic;
using UnityEngine;

namespace GrandLine
{
    // Puts an item ON the body: Boots, Coat, Hat, Trinket. Everything is built from the same
    // primitives as the player, recoloured with the item's own look, so it reads as a real piece.
    public class Outfit : MonoBehaviour
    {
        const string Worn = "Worn:";
        Material _template;
        Transform _cape;
        Vector3 _lastPos;
        float _capeSwing;

        // Dresses the body. Each layer is independent so they stack: hat + coat + boots + trinket.
        public void Dress(ItemDef hat, ItemDef coat, ItemDef boots, ItemDef trinket)
        {
            // Clears what was worn and restores the body - including for nothing equipped at all:
            // otherwise a player who had everything off kept the shine and any recolour.
            Undress();

            // Torso is looked up on every call, but its material is only taken as the template
            // once; a later Dress after the torso was recoloured would otherwise pick up the item
            // paint as its base.
            Transform torso = transform.Find("Torso");
            // With no Torso child, _template stays null and every later Paint call gets a null
            // template.
            if (_template == null && torso != null)
            {
                _template = torso.GetComponent<Renderer>().sharedMaterial;
            }

            // The layers go on in this order, so boots and trinkets are added after the coat has
            // recoloured the arms and torso.
            if (hat != null)     PutOnHat(hat);
            if (coat != null)    PutOnCoat(coat);
            if (boots != null)   PutOnBoots(boots);
            if (trinket != null) PutOnTrinket(trinket);
        }

        // Strips off the clothes and puts the body back to how it was.
        void Undress()
        {
            // The worn pieces are collected first and destroyed afterwards, so the transform
            // hierarchy is not changed while it is being walked.
            var worn = new List<GameObject>();
            Collect(transform, worn);
            foreach (GameObject piece in worn)
            {
                // Destroy is deferred to the end of the frame, but the Dress that follows in the
                // same call can still add new pieces, because Collect has already run.
                Destroy(piece);
            }

            // The body pieces we recoloured get their original materials back, so taking a coat
            // off does not leave the player purple.
            foreach (KeyValuePair<Renderer, Material> saved in _bare)
            {
                // A recoloured renderer can be destroyed between Dress calls, and Unity's null
                // check catches that case.
                if (saved.Key != null)
                {
                    saved.Key.sharedMaterial = saved.Value;
                }
            }
            // The saved originals are dropped only after they are restored; if they stayed, a
            // second Recolour would keep the stale entry instead of the true bare material.
            _bare.Clear();
            // Clearing the cape here stops LateUpdate from turning a cape that is about to be
            // destroyed.
            _cape = null;
            // Hiding the straw hat in PutOnHat is only undone here, so every Dress starts with it
            // visible again.
            Show("HatBrim", true);
            Show("HatTop", true);
        }

        /// <summary>
        /// The search stops at the first "Worn:" node, because the whole subtree under it goes with
        /// it. Body parts below are searched, which catches pieces hung on arms, feet and wrists.
        /// </summary>
        static void Collect(Transform t, List<GameObject> into)
        {
            foreach (Transform child in t)
            {
                // The prefix is the only mark of an outfit piece, so a body part whose name starts
                // with "Worn:" would be destroyed as well.
                if (child.name.StartsWith(Worn))
                {
                    into.Add(child.gameObject);
                }
                else
                {
                    Collect(child, into);
                }
            }
        }

        // A head covering. Replaces the straw hat while it is worn.
        void PutOnHat(ItemDef def)
        {
            Transform head = transform.Find("Head");
            if (head == null)
            {
                return;
            }

            Show("HatBrim", false);
            Show("HatTop", false);
            ItemLook look = ItemLooks.For(def);
            // The hat group copies the head's local position but is parented to the body, not the
            // head, so it does not follow the head's own rotation.
            Transform top = Group("Hat", transform, head.localPosition);
            string kind = def.Name;

            // Names are matched by substring in this order, so a name holding both "Helm" and
            // "Bandana" builds a helm. Anything that matches neither becomes a crew cap.
            if (kind.Contains("Helm"))
            {
                // A Marine soup-bowl, with a rolled brim
                Piece(PrimitiveType.Sphere, top, new Vector3(0f, 0.18f, 0f), new Vector3(0.7f, 0.42f, 0.7f), look.Main, metal: true);
                Piece(PrimitiveType.Cylinder, top, new Vector3(0f, 0.1f, 0f), new Vector3(0.72f, 0.025f, 0.72f), look.Trim, metal: true);
                if (kind.Contains("Horned"))
                {
                    // side is -1 then +1, which mirrors each horn across the head. Its tilt flips
                    // sign with the side, so both horns lean outward.
                    for (int side = -1; side <= 1; side += 2)
                    {
                        Piece(PrimitiveType.Cylinder, top, new Vector3(side * 0.38f, 0.3f, 0f), new Vector3(0.1f, 0.18f, 0.1f),
                            ItemLooks.Bone, euler: new Vector3(0f, 0f, -side * 55f));
                        Piece(PrimitiveType.Cylinder, top, new Vector3(side * 0.5f, 0.5f, 0f), new Vector3(0.06f, 0.12f, 0.06f),
                            ItemLooks.Bone, euler: new Vector3(0f, 0f, -side * 18f));
                    }
                }
            }
            else if (kind.Contains("Bandana"))
            {
                Piece(PrimitiveType.Sphere, top, new Vector3(0f, 0.17f, 0f), new Vector3(0.66f, 0.38f, 0.66f), look.Main);
                Piece(PrimitiveType.Cylinder, top, new Vector3(0f, 0.08f, 0f), new Vector3(0.64f, 0.03f, 0.64f), look.Trim);
                // Knot at the back, tails hanging down
                Piece(PrimitiveType.Sphere, top, new Vector3(0f, 0.1f, -0.33f), new Vector3(0.13f, 0.1f, 0.1f), look.Main);
                for (int side = -1; side <= 1; side += 2)
                {
                    Piece(PrimitiveType.Cube, top, new Vector3(side * 0.05f, -0.06f, -0.34f), new Vector3(0.07f, 0.22f, 0.03f),
                        look.Main, euler: new Vector3(0f, 0f, side * 14f));
                }
            }
            else
            {
                // A crew cap: a band round the head with a peak to the front
                Piece(PrimitiveType.Cylinder, top, new Vector3(0f, 0.25f, 0f), new Vector3(0.58f, 0.1f, 0.58f), look.Main);
                Piece(PrimitiveType.Cylinder, top, new Vector3(0f, 0.17f, 0f), new Vector3(0.6f, 0.035f, 0.6f), look.Trim);
                Piece(PrimitiveType.Cube, top, new Vector3(0f, 0.16f, 0.32f), new Vector3(0.42f, 0.03f, 0.24f), look.Trim,
                    euler: new Vector3(-8f, 0f, 0f));
            }
        }

        // A torso layer: a long coat with a cape, a Marine's plated coat, or a butler's
        // suit. Lengthens the figure down so the legs still meet it.
        void PutOnCoat(ItemDef def)
        {
            ItemLook look = ItemLooks.For(def);
            string kind = def.Name;
            // The flags overlap on purpose: "Armour" gives plate without studs, and the other
            // three give both.
            bool plate = kind.Contains("Plating") || kind.Contains("Armour") || kind.Contains("Mail") || kind.Contains("Platebody");
            bool studded = kind.Contains("Plating") || kind.Contains("Mail") || kind.Contains("Platebody");
            bool suit = kind.Contains("Suit") || kind.Contains("Butler");
            // "oat" matches both "Coat" and "coat", but only when the name is not a suit. A plated
            // coat therefore gets both the cape and the plating.
            bool cape = !suit && kind.Contains("oat");
            bool vest = kind.Contains("Vest");

            // Repaint the body the coat covers, so it does not clip through in the old colours
            Recolour(transform.Find("Torso"), look.Main, studded);
            // Recolour skips a missing part, so a body without a Chest still dresses.
            Recolour(transform.Find("Chest"), look.Main, studded);
            // Vests leave the arms bare
            if (!vest) foreach (Transform arm in Arms())
            {
                foreach (string part in new[] { "Sleeve", "Shoulder", "Elbow", "Fore/Hold/Forearm", "Fore/Hold/Cuff", "Cuff" })
                {
                    // Plate arm pieces are darkened to 88%, so they read apart from the chest
                    // plate.
                    Recolour(arm.Find(part), plate ? look.Main * 0.88f : look.Main, studded);
                }
            }

            // Hip line - a thin band just above the hips
            var hip = new Color(0.16f, 0.12f, 0.1f);
            // The band is 0.06 wider than the torso on each axis at y 0.96, so it sits just
            // outside the body surface instead of inside it.
            Piece(PrimitiveType.Cylinder, transform, new Vector3(0f, 0.96f, 0.005f),
                new Vector3(BodyShape.TorsoHalfWidth(0.96f) * 2f + 0.06f, 0.05f, BodyShape.TorsoFront(0.96f) * 2f + 0.06f),
                plate ? look.Main * 0.7f : hip, studded);
            // A buckle at the front
            Piece(PrimitiveType.Cube, transform, new Vector3(0f, 0.96f, BodyShape.TorsoFront(0.96f) + 0.035f),
                new Vector3(0.1f, 0.08f, 0.03f), look.Trim, metal: true);

            if (cape)
            {
                // A shoulder yoke and a wide cape that swings behind him
                Piece(PrimitiveType.Cylinder, transform, new Vector3(0f, 1.5f, 0f), new Vector3(0.52f, 0.07f, 0.4f), look.Main * 0.92f);
                // The cape anchor sits 0.03 behind the torso's back at y 1.3, while hanging from
                // 1.46. That is near enough to the shoulders for it to turn about that point.
                _cape = Group("Cape", transform, new Vector3(0f, 1.46f, -BodyShape.TorsoBack(1.3f) - 0.03f));
                for (int side = -1; side <= 1; side += 2)
                {
                    // Each lobe turns to its own shoulder, so the cape is open at the neck and the split between the two is hidden behind his head
                    Transform lobe = Group("CapeHalf", _cape, new Vector3(side * 0.02f, 0f, -0.02f));
                    // A lobe at side -1 is turned +30° and one at +1 is turned -30°, each toward
                    // its own shoulder.
                    lobe.localRotation = Quaternion.Euler(0f, -side * 30f, 0f);
                    // A panel at y -0.52 with height 1.06 runs from about the anchor down to
                    // -1.05, and the trim band at -1.04 caps its lower edge.
                    Piece(PrimitiveType.Cube, lobe, new Vector3(side * 0.18f, -0.52f, 0f), new Vector3(0.36f, 1.06f, 0.04f), look.Main * 0.94f);
                    Piece(PrimitiveType.Cube, lobe, new Vector3(side * 0.18f, -1.04f, 0f), new Vector3(0.37f, 0.05f, 0.05f), look.Trim);
                }
                foreach (Transform arm in Arms())
                {
                    Piece(PrimitiveType.Cube, arm, new Vector3(0f, 0.02f, 0f), new Vector3(0.27f, 0.06f, 0.27f), look.Trim, metal: true);
                }
            }

            if (plate)
            {
                // Marine plating reads on the shoulders/upper arms and a collar band
                foreach (Transform arm in Arms())
                {
                    Piece(PrimitiveType.Sphere, arm, new Vector3(0f, -0.05f, 0f), new Vector3(0.32f, 0.22f, 0.32f), look.Main, studded);
                }
                Piece(PrimitiveType.Cylinder, transform, new Vector3(0f, 1.48f, 0f), new Vector3(0.58f, 0.09f, 0.44f), look.Trim, metal: true);
            }

            if (suit)
            {
                // Butler suit: a pale collar and a neat necktie
                Piece(PrimitiveType.Cylinder, transform, new Vector3(0f, 1.5f, 0f), new Vector3(0.46f, 0.06f, 0.36f), new Color(0.92f, 0.92f, 0.9f));
                Piece(PrimitiveType.Cube, transform, new Vector3(0f, 1.2f, BodyShape.TorsoFront(1.2f) + 0.025f),
                    new Vector3(0.08f, 0.32f, 0.04f), look.Trim, euler: new Vector3(-10f, 0f, 0f));
            }
        }

        // Recolours the feet. A shoe gets a sole under it, boots go up the calf.
        void PutOnBoots(ItemDef def)
        {
            ItemLook look = ItemLooks.For(def);
            // Only names containing "Boots" get the tall shaft; any other footwear gets just a
            // sole.
            bool tall = def.Name.Contains("Boots");
            foreach (Transform leg in Legs())
            {
                // The shoe is recoloured before the null check, which is fine because Recolour
                // ignores a null part.
                Transform foot = BodyShape.Foot(leg);
                Transform shoe = foot.Find("Shoe");
                Recolour(shoe, look.Main);
                if (shoe != null)
                {
                    Recolour(shoe.Find("Toe"), look.Main);
                }
                if (tall)
                {
                    // Shaft pieces are placed relative to this ankle height in the foot's local
                    // space.
                    float ankle = -0.85f;
                    Piece(PrimitiveType.Cylinder, foot, new Vector3(0f, ankle + 0.24f, 0f), new Vector3(0.24f, 0.17f, 0.24f), look.Main);
                    Piece(PrimitiveType.Cylinder, foot, new Vector3(0f, ankle + 0.4f, 0f), new Vector3(0.265f, 0.03f, 0.265f), look.Trim);
                    Piece(PrimitiveType.Cube, foot, new Vector3(0f, ankle + 0.012f, 0.06f), new Vector3(0.22f, 0.03f, 0.34f), look.Second);
                }
                else
                {
                    Piece(PrimitiveType.Cube, foot, new Vector3(0f, -0.735f, 0.08f), new Vector3(0.22f, 0.025f, 0.07f), look.Second);
                }
            }
        }

        // The small things: a string of beads across the chest, or a log pose on the wrist.
        void PutOnTrinket(ItemDef def)
        {
            ItemLook look = ItemLooks.For(def);
            if (def.Name.Contains("Log Pose"))
            {
                // Compass round the wrist, with a glassy point
                Transform wrist = BodyShape.Hand(transform.Find("ArmL"));
                // The log pose is only ever put on the left arm; without it, nothing is built.
                if (wrist == null)
                {
                    return;
                }

                Piece(PrimitiveType.Cylinder, wrist, new Vector3(0f, -0.46f, 0f), new Vector3(0.21f, 0.03f, 0.21f), new Color(0.3f, 0.22f, 0.15f));
                Piece(PrimitiveType.Sphere, wrist, new Vector3(-0.12f, -0.46f, 0f), Vector3.one * 0.11f,
                    new Color(0.7f, 0.85f, 0.95f), glassy: true);
                return;
            }

            // Prayer beads: a necklace of small beads across the chest and round the shoulders
            for (int i = 0; i < 9; i++)
            {
                // Nine beads spread evenly from -75° to +75°, so i/8 runs from 0 to 1. For
                // example, i = 4 gives 0°, the centre front.
                float angle = Mathf.Lerp(-75f, 75f, i / 8f) * Mathf.Deg2Rad;
                // Beads sag lowest at the centre (1.46 - 0.14 = 1.32) and rise toward the sides
                // (about 1.42 at ±75°).
                float y = 1.46f - 0.14f * Mathf.Cos(angle);
                float radX = BodyShape.TorsoHalfWidth(y) + 0.02f;
                float front = BodyShape.TorsoFront(y) + 0.02f;
                // The point lies on an ellipse that fits the torso's width and front depth at that
                // height, pushed out 0.02 so the beads sit on the surface.
                Vector3 at = new Vector3(Mathf.Sin(angle) * radX, y, Mathf.Cos(angle) * front);
                Piece(PrimitiveType.Sphere, transform, at, Vector3.one * 0.045f, look.Second, metal: true);
            }
            // A pendant at the centre front
            float clasp = 1.25f;
            Piece(PrimitiveType.Sphere, transform, new Vector3(0f, clasp, BodyShape.TorsoFront(clasp) + 0.04f), new Vector3(0.12f, 0.14f, 0.06f), look.Main, metal: true);
            Piece(PrimitiveType.Sphere, transform, new Vector3(0f, clasp, BodyShape.TorsoFront(clasp) + 0.07f), new Vector3(0.06f, 0.07f, 0.03f), look.Trim, metal: true);
        }

        // The cape is a child of the body, so the body moving is what moves it. It is turned
        // about its own shoulders, so it lags behind the wearer, and a little to and fro.
        void LateUpdate()
        {
            if (_cape == null)
            {
                return;
            }
            Vector3 pos = transform.position;
            // A paused frame (deltaTime of zero) reads as standing still instead of dividing by
            // zero. The first frame after a cape is made measures its distance from the last
            // stored position.
            float speed = Time.deltaTime > 0f ? (pos - _lastPos).magnitude / Time.deltaTime : 0f;
            _lastPos = pos;
            // The cape rests tilted 6°, adds 7° per unit of speed up to 45°, and flutters with a
            // sine whose size grows with speed up to 8. For example, at speed 4 the angle is 6 +
            // 28 ± 4.8.
            float target = 6f + Mathf.Min(speed * 7f, 45f) + Mathf.Sin(Time.time * 9f) * Mathf.Min(speed, 8f) * 1.2f;
            // This is framerate-independent smoothing: about 1 - e^(-8·dt) of the gap is closed
            // each frame.
            _capeSwing = Mathf.Lerp(_capeSwing, target, 1f - Mathf.Exp(-Time.deltaTime * 8f));
            _cape.localRotation = Quaternion.Euler(_capeSwing, 0f, 0f);
        }

        IEnumerable<Transform> Arms()
        {
            foreach (string name in new[] { "ArmL", "ArmR" })
            {
                Transform arm = transform.Find(name);
                if (arm != null) yield return arm;
            }
        }

        IEnumerable<Transform> Legs()
        {
            foreach (string name in new[] { "LegL", "LegR" })
            {
                Transform leg = transform.Find(name);
                if (leg != null) yield return leg;
            }
        }

        void Show(string part, bool on)
        {
            Transform t = transform.Find(part);
            if (t != null)
            {
                t.gameObject.SetActive(on);
            }
        }

        /// <summary>
        /// Each renderer maps to its material from before any item touched it.
        /// </summary>
        readonly Dictionary<Renderer, Material> _bare = new Dictionary<Renderer, Material>();

        // Recolours a body part in place: the old brown shirt does not ride under a red coat.
        // The original material is kept so Undress can put it back.
        void Recolour(Transform part, Color color, bool metal = false)
        {
            if (part == null)
            {
                return;
            }
            Renderer r = part.GetComponent<Renderer>();
            if (r == null)
            {
                return;
            }
            // Only the first material seen is kept, so recolouring the same part twice still
            // restores the bare look.
            if (!_bare.ContainsKey(r))
            {
                _bare[r] = r.sharedMaterial;
            }
            r.sharedMaterial = ItemModels.Paint(color, metal, _template);
        }

        // A group whose transform is an anchor: the pieces within it hang off one point and
        // stay where they are positioned, even when that point is a moving limb.
        static Transform Group(string name, Transform parent, Vector3 at)
        {
            // The "Worn:" prefix is what lets Collect find and remove the group.
            var group = new GameObject(Worn + name).transform;
            group.SetParent(parent, false);
            group.localPosition = at;
            return group;
        }

        // A primitive piece of the outfit, dressed like the player's own pieces so it reads as
        // cloth or metal rather than a flat colour.
        Transform Piece(PrimitiveType type, Transform parent, Vector3 at, Vector3 size, Color color,
            bool metal = false, bool glassy = false, Vector3 euler = default)
        {
            GameObject go = GameObject.CreatePrimitive(type);
            // The collider is removed so the worn pieces do not take part in physics or raycasts
            // with the player's own body.
            Destroy(go.GetComponent<Collider>());
            // Every piece is named with the prefix, so Undress can find it even when it hangs off
            // a limb.
            go.name = Worn + type;
            Transform t = go.transform;
            t.SetParent(parent, false);
            t.localPosition = at;
            t.localScale = size;
            t.localRotation = Quaternion.Euler(euler);
            go.GetComponent<Renderer>().sharedMaterial = ItemModels.Paint(color, metal, _template, glassy);
            return t;
        }
    }
}
