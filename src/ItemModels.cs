/*
 * Builds a small model of an item from primitive cubes, spheres and cylinders under a new "Model"
 * child of the given parent, with the layout chosen by the shape that ItemLooks.For returns. Every
 * part goes through Part, which removes its collider, places it in the root's local space and
 * gives it a shared material from MaterialFor. MaterialFor copies the template held in a static
 * field, and Build or Paint sets that field, so one of them must run before a new material is
 * made. Materials are cached by rounded colour plus the metal and glassy flags and are shared by
 * every model built.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GrandLine
{
    // Small hand-built models for everything coming off a monster.
    // Primitives only - nothing to author or import. Materials are kept
    // per colour so the little swatches stay cheap.
    public static class ItemModels
    {
        /// <summary>
        /// Keyed by the colour rounded to 8-bit channels plus the metal and glassy flags, so two
        /// Colors that differ only below 1/255 share one material.
        /// </summary>
        static readonly Dictionary<(Color32 color, bool metal, bool glassy), Material> Materials =
            new Dictionary<(Color32, bool, bool), Material>();

        /// <summary>
        /// This is the material that MaterialFor copies for each new cache entry. Build overwrites
        /// it on every call, while Paint replaces it only when given a non-null template.
        /// </summary>
        static Material _template;

        /// <summary>
        /// Returns the new root, and each part is a child of it. Destroying the root removes the
        /// parts but not the cached materials, which other models may still use.
        /// </summary>
        public static Transform Build(ItemDef def, Transform parent, Material template)
        {
            // This runs before any part is made, so every material made during this build is
            // copied from this template.
            _template = template;
            ItemLook look = ItemLooks.For(def);

            // A relative pivot just to model around.
            Transform root = new GameObject("Model").transform;
            // Passing false keeps the root's zero local position, so the model sits at the
            // parent's origin.
            root.SetParent(parent, false);
            // All offsets and sizes below are in this scaled space, so a blade 0.62 long ends up
            // about 0.84 long relative to the parent.
            root.localScale = Vector3.one * 1.35f;

            switch (look.Shape)
            {
                case ItemShape.Sword:
                    // The blade and tip use look.Main, but they turn metallic only when it
                    // compares equal to ItemLooks.Steel. Any other blade colour gets the matte
                    // smoothness.
                    Box(root, new Vector3(0, 0.030f, 0.12f), new Vector3(0.08f, 0.02f, 0.62f), look.Main, metal: look.Main == ItemLooks.Steel);
                    // The blade spans z from -0.19 to 0.43, so this 45-degree yawed box at z 0.45
                    // pokes out past the end as a point.
                    Box(root, new Vector3(0, 0.035f, 0.45f), new Vector3(0.05f, 0.02f, 0.06f), look.Main, metal: look.Main == ItemLooks.Steel, yaw: 45f);
                    Box(root, new Vector3(0, 0.040f, -0.20f), new Vector3(0.26f, 0.04f, 0.05f), look.Trim, metal: true);   // crossguard
                    // The primitive cylinder is 2 units tall along Y, so pitch 90 lays it along Z.
                    // A Y scale of 0.08 makes a grip 0.16 long, from z -0.38 to -0.22.
                    Tube(root, new Vector3(0, 0.040f, -0.30f), new Vector3(0.05f, 0.08f, 0.05f), look.Second, pitch: 90f);   // grip
                    Ball(root, new Vector3(0, 0.040f, -0.40f), Vector3.one * 0.07f, look.Trim, metal: true);               // pommel
                    break;

                case ItemShape.Axe:
                    // The handle is 0.68 long, running from z -0.39 to 0.29. The head sits on it
                    // near the top.
                    Tube(root, new Vector3(0, 0.04f, -0.05f), new Vector3(0.05f, 0.34f, 0.05f), look.Second, pitch: 90f);
                    // The head is offset along +x, so it sticks out to one side only. It spans x
                    // -0.02 to 0.20, and the trim edge below sits on its outer face at 0.20.
                    Box(root, new Vector3(0.09f, 0.045f, 0.24f), new Vector3(0.22f, 0.035f, 0.20f), look.Main, metal: true);
                    Box(root, new Vector3(0.20f, 0.045f, 0.24f), new Vector3(0.03f, 0.04f, 0.24f), look.Trim, metal: true);
                    break;

                case ItemShape.Pick:
                    Tube(root, new Vector3(0, 0.04f, -0.05f), new Vector3(0.05f, 0.34f, 0.05f), look.Second, pitch: 90f);
                    // The crossbar is 0.50 wide, and the two points at x ±0.27 are yawed in
                    // opposite directions so they bend symmetrically.
                    Box(root, new Vector3(0, 0.045f, 0.27f), new Vector3(0.50f, 0.05f, 0.06f), look.Main, metal: true);
                    Box(root, new Vector3(-0.27f, 0.045f, 0.24f), new Vector3(0.10f, 0.04f, 0.05f), look.Main, metal: true, yaw: 30f);
                    Box(root, new Vector3(0.27f, 0.045f, 0.24f), new Vector3(0.10f, 0.04f, 0.05f), look.Main, metal: true, yaw: -30f);
                    break;

                case ItemShape.Log:
                    // Three logs lie along Z in a pile. Their Y scales of 0.24, 0.22 and 0.23 give
                    // half-lengths that put their far ends at about z 0.22 to 0.24, where the flat
                    // rings below sit.
                    Tube(root, new Vector3(-0.07f, 0.07f, 0), new Vector3(0.14f, 0.24f, 0.14f), look.Main, pitch: 90f);
                    Tube(root, new Vector3(0.08f, 0.07f, 0.02f), new Vector3(0.13f, 0.22f, 0.13f), look.Main, pitch: 90f);
                    Tube(root, new Vector3(0f, 0.18f, -0.01f), new Vector3(0.13f, 0.23f, 0.13f), look.Main, pitch: 90f);
                    // rings on the ends
                    Tube(root, new Vector3(-0.07f, 0.07f, 0.24f), new Vector3(0.12f, 0.005f, 0.12f), look.Second, pitch: 90f);
                    Tube(root, new Vector3(0.08f, 0.07f, 0.24f), new Vector3(0.11f, 0.005f, 0.11f), look.Second, pitch: 90f);
                    Tube(root, new Vector3(0f, 0.18f, 0.23f), new Vector3(0.11f, 0.005f, 0.11f), look.Second, pitch: 90f);
                    break;

                case ItemShape.Bar:
                    // An ingot with a smaller metal slab set on its top face.
                    Box(root, new Vector3(0, 0.04f, 0), new Vector3(0.18f, 0.08f, 0.34f), look.Main, metal: true);
                    Box(root, new Vector3(0, 0.09f, 0), new Vector3(0.13f, 0.03f, 0.29f), look.Second, metal: true);
                    break;

                case ItemShape.Hammer:
                    Tube(root, new Vector3(0, 0.03f, -0.06f), new Vector3(0.045f, 0.20f, 0.045f), look.Second, pitch: 90f);
                    Box(root, new Vector3(0, 0.05f, 0.17f), new Vector3(0.22f, 0.09f, 0.10f), look.Main, metal: true);
                    break;

                case ItemShape.Box:
                    // A chest made of a body, a slightly larger lid and a small yawed latch, all
                    // matte.
                    Box(root, new Vector3(0, 0.05f, 0), new Vector3(0.28f, 0.10f, 0.20f), look.Main);
                    Box(root, new Vector3(0, 0.11f, 0), new Vector3(0.30f, 0.025f, 0.22f), look.Trim);          // lid
                    Box(root, new Vector3(0.04f, 0.14f, 0.02f), new Vector3(0.10f, 0.04f, 0.06f), look.Second, yaw: 20f); // latch
                    break;

                case ItemShape.Ore:
                    // A rough lump with three small metallic flecks pushed into its surface.
                    Ball(root, new Vector3(0, 0.09f, 0), new Vector3(0.28f, 0.18f, 0.24f), look.Main);
                    Ball(root, new Vector3(0.06f, 0.15f, 0.04f), new Vector3(0.10f, 0.07f, 0.09f), look.Second, metal: true);
                    Ball(root, new Vector3(-0.07f, 0.12f, -0.05f), new Vector3(0.08f, 0.06f, 0.08f), look.Second, metal: true);
                    Ball(root, new Vector3(0.02f, 0.10f, 0.11f), new Vector3(0.07f, 0.05f, 0.06f), look.Second, metal: true);
                    break;

                case ItemShape.Claws:
                    Ball(root, new Vector3(0, 0.07f, -0.12f), new Vector3(0.20f, 0.12f, 0.22f), look.Second);
                    // i runs -1, 0 and 1, giving three parallel blades at x -0.055, 0 and 0.055.
                    for (int i = -1; i <= 1; i++)
                    {
                        Box(root, new Vector3(i * 0.055f, 0.04f, 0.14f), new Vector3(0.025f, 0.015f, 0.42f), look.Main, metal: true);
                    }
                    break;

                case ItemShape.Gun:
                    // The barrel is set metal explicitly instead of through a steel check. It is
                    // 0.52 long along Z after the pitch.
                    Tube(root, new Vector3(0, 0.05f, 0.12f), new Vector3(0.05f, 0.26f, 0.05f), look.Main, pitch: 90f, metal: true);
                    Box(root, new Vector3(0, 0.055f, -0.24f), new Vector3(0.08f, 0.09f, 0.30f), look.Second);          // stock
                    Box(root, new Vector3(0, 0.03f, -0.08f), new Vector3(0.03f, 0.05f, 0.06f), look.Trim, metal: true); // trigger
                    break;

                case ItemShape.Hat:
                    Tube(root, new Vector3(0, 0.015f, 0), new Vector3(0.50f, 0.015f, 0.50f), look.Main);          // brim
                    Tube(root, new Vector3(0, 0.08f, 0), new Vector3(0.30f, 0.07f, 0.30f), look.Main);             // crown
                    // The band's radius of 0.315 is a little wider than the crown's 0.30, and its
                    // height sits within the crown, so it shows as a ring around it.
                    Tube(root, new Vector3(0, 0.05f, 0), new Vector3(0.315f, 0.02f, 0.315f), look.Trim);           // band
                    break;

                case ItemShape.Shirt:
                    Box(root, new Vector3(0, 0.05f, 0), new Vector3(0.42f, 0.10f, 0.34f), look.Main);
                    Box(root, new Vector3(0, 0.10f, 0.14f), new Vector3(0.20f, 0.02f, 0.05f), look.Trim);          // stitching
                    // Multiplying a Color scales all four channels, alpha included, so the sleeves
                    // come out at 80% of Main and get their own material.
                    Box(root, new Vector3(-0.14f, 0.105f, -0.02f), new Vector3(0.09f, 0.02f, 0.28f), look.Main * 0.8f); // sleeves
                    Box(root, new Vector3(0.14f, 0.105f, -0.02f), new Vector3(0.09f, 0.02f, 0.28f), look.Main * 0.8f);
                    break;

                case ItemShape.Boots:
                    // Stepping by 2 gives side -1 and then 1, which builds a mirrored pair of
                    // boots at x ±0.09.
                    for (int side = -1; side <= 1; side += 2)
                    {
                        float x = side * 0.09f;
                        Box(root, new Vector3(x, 0.13f, -0.05f), new Vector3(0.10f, 0.22f, 0.10f), look.Main);          // leg
                        Box(root, new Vector3(x, 0.045f, 0.04f), new Vector3(0.10f, 0.08f, 0.22f), look.Main);          // foot
                        Box(root, new Vector3(x, 0.005f, 0.04f), new Vector3(0.11f, 0.02f, 0.23f), look.Second);        // sole
                        Box(root, new Vector3(x, 0.20f, -0.05f), new Vector3(0.11f, 0.02f, 0.11f), look.Trim);          // cuff
                    }
                    break;

                case ItemShape.Amulet:
                    for (int i = 0; i < 12; i++)
                    {
                        // The 12 beads are spaced every 30 degrees on a circle of radius 0.15
                        // centred at z 0.05. For example, i = 3 gives an angle of π/2 and a bead
                        // at (0, 0.02, 0.20).
                        float a = i / 12f * Mathf.PI * 2f;
                        Ball(root, new Vector3(Mathf.Cos(a) * 0.15f, 0.02f, Mathf.Sin(a) * 0.15f + 0.05f), Vector3.one * 0.035f, look.Second, metal: true);
                    }
                    // The pendant at z -0.14 sits just outside the chain's near edge at z -0.10.
                    Ball(root, new Vector3(0, 0.035f, -0.14f), new Vector3(0.12f, 0.05f, 0.12f), look.Trim, metal: true);
                    Ball(root, new Vector3(0, 0.05f, -0.14f), new Vector3(0.08f, 0.05f, 0.08f), look.Main);
                    break;

                case ItemShape.Fish:
                    Ball(root, new Vector3(0, 0.06f, 0), new Vector3(0.14f, 0.10f, 0.38f), look.Main);           // body
                    Ball(root, new Vector3(0, 0.04f, 0.01f), new Vector3(0.12f, 0.05f, 0.30f), look.Second);       // belly
                    Box(root, new Vector3(-0.04f, 0.06f, -0.22f), new Vector3(0.02f, 0.07f, 0.12f), look.Main, yaw: 25f);  // fins
                    Box(root, new Vector3(0.04f, 0.06f, -0.22f), new Vector3(0.02f, 0.07f, 0.12f), look.Main, yaw: -25f);
                    // The eye uses a fixed near-black colour instead of a colour from the look, so
                    // it stays dark for every fish.
                    Ball(root, new Vector3(0.05f, 0.08f, 0.12f), Vector3.one * 0.028f, new Color(0.05f, 0.05f, 0.06f));
                    break;

                case ItemShape.Bottle:
                    // Roll 90 turns the cylinder about Z to lie along X. The body spans x -0.065
                    // to 0.195, and the neck and cap continue out to about 0.27.
                    Tube(root, new Vector3(0, 0.065f, 0), new Vector3(0.13f, 0.13f, 0.13f), look.Main, roll: 90f, glassy: true);
                    // The label shares the body's centre but is slightly wider and shorter, so it
                    // wraps only the middle.
                    Tube(root, new Vector3(0, 0.065f, 0), new Vector3(0.135f, 0.05f, 0.135f), look.Trim, roll: 90f);       // label
                    Tube(root, new Vector3(0.18f, 0.065f, 0), new Vector3(0.05f, 0.06f, 0.05f), look.Main, roll: 90f, glassy: true);   // neck
                    Tube(root, new Vector3(0.25f, 0.065f, 0), new Vector3(0.055f, 0.02f, 0.055f), look.Second, roll: 90f); // cap
                    break;

                case ItemShape.Meat:
                    Ball(root, new Vector3(0, 0.08f, 0.06f), new Vector3(0.20f, 0.15f, 0.26f), look.Main);
                    // The bone always uses ItemLooks.Bone, whatever the look. Its shaft runs back
                    // to z -0.24, where the two knobs sit.
                    Tube(root, new Vector3(0, 0.06f, -0.14f), new Vector3(0.04f, 0.10f, 0.04f), ItemLooks.Bone, pitch: 90f);
                    Ball(root, new Vector3(-0.025f, 0.06f, -0.25f), Vector3.one * 0.05f, ItemLooks.Bone);
                    Ball(root, new Vector3(0.025f, 0.06f, -0.25f), Vector3.one * 0.05f, ItemLooks.Bone);
                    break;

                case ItemShape.Fruit:
                    Ball(root, new Vector3(0, 0.075f, 0), Vector3.one * 0.15f, look.Main);
                    Box(root, new Vector3(0.03f, 0.155f, 0), new Vector3(0.07f, 0.01f, 0.035f), look.Second, yaw: 30f); // leaf
                    break;

                case ItemShape.Shell:
                    Ball(root, new Vector3(0, 0.035f, 0), new Vector3(0.24f, 0.08f, 0.22f), look.Main);
                    // Five ridges, from i = -2 to 2, are fanned out by 12 degrees each, from -24
                    // to 24 degrees.
                    for (int i = -2; i <= 2; i++)
                    {
                        Box(root, new Vector3(i * 0.04f, 0.06f, 0.01f), new Vector3(0.01f, 0.03f, 0.18f), look.Second, yaw: i * 12f);
                    }
                    break;

                // Box returns the part's transform, so its yaw-only rotation can be replaced here
                // with a tilt on two axes.
                default:
                    // Mystery thing: a tilted cube is enough for that.
                    Box(root, new Vector3(0, 0.12f, 0), Vector3.one * 0.14f, look.Main).localRotation =
                        Quaternion.Euler(45f, 0f, 45f);
                    break;
            }

            return root;
        }

        // ----- primitives -----

        static Transform Box(Transform parent, Vector3 at, Vector3 size, Color color, bool metal = false, float yaw = 0f)
        {
            // Cubes can only be yawed, that is, turned about Y.
            return Part(PrimitiveType.Cube, parent, at, size, color, metal, false, Quaternion.Euler(0f, yaw, 0f));
        }

        static Transform Ball(Transform parent, Vector3 at, Vector3 size, Color color, bool metal = false)
        {
            return Part(PrimitiveType.Sphere, parent, at, size, color, metal, false, Quaternion.identity);
        }

        static Transform Tube(Transform parent, Vector3 at, Vector3 size, Color color, float pitch = 0f, float roll = 0f,
            bool metal = false, bool glassy = false)
        {
            // Pitch turns the cylinder about X so it lies along Z, and roll turns it about Z so it
            // lies along X. Glass is only offered on cylinders.
            return Part(PrimitiveType.Cylinder, parent, at, size, color, metal, glassy, Quaternion.Euler(pitch, 0f, roll));
        }

        static Transform Part(PrimitiveType type, Transform parent, Vector3 at, Vector3 size, Color color,
            bool metal, bool glassy, Quaternion rotation)
        {
            Transform t = GameObject.CreatePrimitive(type).transform;
            // Destroy is deferred, so the collider still exists until the end of the current
            // frame.
            Object.Destroy(t.GetComponent<Collider>());   // a stack of these doesn't need to be solid
            t.name = type.ToString();
            t.SetParent(parent, false);
            t.localPosition = at;
            t.localScale = size;
            t.localRotation = rotation;
            // Assigning sharedMaterial keeps the cached instance. Reading or setting .material
            // would make a copy for each renderer and bypass the cache.
            t.GetComponent<Renderer>().sharedMaterial = MaterialFor(color, metal, glassy);
            return t;
        }

        /// <summary>A little material in this colour, made once and shared.</summary>
        public static Material Paint(Color color, bool metal, Material template, bool glassy = false)
        {
            // A null template keeps whatever the last Build or Paint call set, so callers can pass
            // null after the first call.
            if (template != null)
            {
                _template = template;
            }
            return MaterialFor(color, metal, glassy);
        }

        static Material MaterialFor(Color color, bool metal, bool glassy)
        {
            // Metal and glassy each have their own entry per colour.
            var key = ((Color32)color, metal, glassy);
            // The extra null check catches a cached material that has since been destroyed. That
            // case falls through and gets a new material, which replaces the entry.
            if (Materials.TryGetValue(key, out Material found) && found != null)
            {
                return found;
            }

            // The colour is rounded to 8 bits and clamped to 0–1 for the key, but the first colour
            // to reach a key sets the material's exact colour. For example, 0.45 and 0.451 both
            // round to 115 and share whichever was requested first.
            Material m = new Material(_template) { name = $"Item {key.Item1}" };
            m.SetColor("_BaseColor", color);
            // These names must match the template shader's properties. The colour is set
            // unrounded.
            m.SetFloat("_Metallic", metal ? 0.8f : 0f);
            // Smoothness runs 0.65 for metal, 0.85 for glassy-only, 0.2 otherwise.
            m.SetFloat("_Smoothness", metal ? 0.65f : glassy ? 0.85f : 0.2f);
            // The copy inherits the template's keywords and emission, so both are cleared to keep
            // the item from glowing.
            m.DisableKeyword("_EMISSION");
            m.SetColor("_EmissionColor", Color.black);

            // Storing by indexer instead of Add lets this replace an entry whose material was
            // destroyed.
            Materials[key] = m;
            return m;
        }
    }
}
