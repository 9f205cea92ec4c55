/*
 * Holds cross-section tables for body parts and two ways to use them. Sample linearly interpolates
 * a table at a height, and the torso width and depth queries read through it. Loft turns a table
 * into a closed mesh: it places one superellipse ring of vertices per row, then stitches
 * neighbouring rings with triangles. Hand and Foot look up a named child anchor under a limb
 * transform. The tables are shared static readonly arrays, so their elements can still be written,
 * and any change alters every later sample and mesh.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GrandLine
{
    /// <summary>
    /// One body dimension table for character-shaped things, plus helpers that read it.
    /// Rows are (height/offset, half side width, front-back depth, side offset).
    /// </summary>
    public static class BodyShape
    {
        public const float HipHeight = 0.85f;
        public const float Elbow = 0.29f;
        public const float Knee = 0.42f;

        /// <summary>
        /// The hand anchor of an arm: the "Fore/Hold" child when present,
        /// otherwise the arm transform itself.
        /// </summary>
        public static Transform Hand(Transform arm)
        {
            // A null arm returns null instead of reaching Find.
            if (arm == null) return null;
            // The slash path walks child "Fore", then that child's "Hold".
            Transform hold = arm.Find("Fore/Hold");
            return hold != null ? hold : arm;
        }

        /// <summary>
        /// Same lookup as Hand, using "Shin/Hold" under a leg; a null leg yields null.
        /// </summary>
        public static Transform Foot(Transform leg)
        {
            if (leg == null) return null;
            Transform hold = leg.Find("Shin/Hold");
            return hold != null ? hold : leg;
        }

        /// <summary>Half-width of the torso at a given height.</summary>
        public static float TorsoHalfWidth(float y) { return Sample(Torso, y).y; }
        /// <summary>
        /// Front adds the offset w to the depth z, and Back subtracts it. At y = 1.25 the torso has
        /// z = 0.22 and w = 0.02, giving front 0.24 and back 0.20.
        /// </summary>
        public static float TorsoFront(float y) { Vector4 v = Sample(Torso, y); return v.z + v.w; }
        public static float TorsoBack(float y) { Vector4 v = Sample(Torso, y); return v.z - v.w; }

        /// <summary>
        /// Returns the row interpolated between the first pair of consecutive rows whose heights
        /// bracket y. This works whether the heights ascend or descend.
        /// </summary>
        static Vector4 Sample(Vector4[] rings, float y)
        {
            for (int i = 0; i < rings.Length - 1; i++)
            {
                float y0 = rings[i].x, y1 = rings[i + 1].x;
                // The product is zero or negative only when y lies between y0 and y1 inclusive, in
                // either order.
                if ((y - y0) * (y - y1) <= 0f)
                {
                    // Equal heights would divide by zero, so they take the first row. Example:
                    // Torso at y = 0.95 lies between 0.93 and 0.98, so t = 0.4 and the half width
                    // is 0.30 + 0.4 × (0.295 − 0.30) = 0.298.
                    float t = Mathf.Approximately(y0, y1) ? 0f : (y - y0) / (y1 - y0);
                    return Vector4.Lerp(rings[i], rings[i + 1], t);
                }
            }
            // Any y outside the table's range gives zeros. TorsoHalfWidth is therefore 0 below
            // 0.90 or above 1.585.
            return Vector4.zero;
        }

        /// <summary>
        /// Builds a lofted cross-section mesh in the character's (side, height, depth) space.
        /// Winding follows the ring order so triangles face outward either way. squareness
        /// rounds each ring into a superellipse; rings with no radius collapse to a single
        /// pole vertex. Ring vertices share indices so normals smooth across the length.
        /// </summary>
        public static Mesh Loft(string name, Vector4[] rings, int segments = 24, float squareness = 2f)
        {
            var v = new List<Vector3>();
            var tri = new List<int>();
            int[] start = new int[rings.Length];
            for (int r = 0; r < rings.Length; r++)
            {
                Vector4 ring = rings[r];
                start[r] = v.Count;
                // A row with no width and no depth becomes one pole vertex, placed at its height
                // and shifted by w along depth.
                if (ring.y <= 0f && ring.z <= 0f) { v.Add(new Vector3(0f, ring.x, ring.w)); continue; }
                for (int i = 0; i < segments; i++)
                {
                    float u = i / (float)segments * Mathf.PI * 2f;
                    float ca = Mathf.Cos(u), sa = Mathf.Sin(u);
                    // Raising |cos| and |sin| to 2/squareness bends the ellipse. The default of 2
                    // gives exponent 1, a plain ellipse; larger values push the ring toward a
                    // rectangle.
                    float s = Mathf.Sign(ca) * Mathf.Pow(Mathf.Abs(ca), 2f / squareness) * ring.y;
                    float d = Mathf.Sign(sa) * Mathf.Pow(Mathf.Abs(sa), 2f / squareness) * ring.z + ring.w;
                    v.Add(new Vector3(s, ring.x, d));
                }
            }
            // Torso rises from 0.90 to 1.585, so upward is true. Pelvis and the limb tables fall,
            // so their winding is reversed to keep faces outward.
            bool upward = rings[rings.Length - 1].x > rings[0].x;
            for (int r = 0; r < rings.Length - 1; r++)
            {
                bool aPole = start[r + 1] - start[r] == 1;
                // The last ring has no following start index, so its size is measured against the
                // total vertex count.
                bool bPole = r + 1 == rings.Length - 1 ? v.Count - start[r + 1] == 1 : start[r + 2] - start[r + 1] == 1;
                for (int i = 0; i < segments; i++)
                {
                    int i1 = (i + 1) % segments;
                    int a0 = aPole ? start[r] : start[r] + i, a1 = aPole ? start[r] : start[r] + i1;
                    int b0 = bPole ? start[r + 1] : start[r + 1] + i, b1 = bPole ? start[r + 1] : start[r + 1] + i1;
                    // Two full rings form a quad strip, and each quad is split into two triangles.
                    // A pole on either side makes a fan instead. With 24 segments, Torso gets 264
                    // ring vertices plus 2 poles, and 24 + 10 × 48 + 24 = 528 triangles.
                    if (!aPole && !bPole) { Tri(tri, upward, a0, b0, a1); Tri(tri, upward, a1, b0, b1); }
                    else if (aPole) Tri(tri, upward, a0, b0, b1);
                    else Tri(tri, upward, a0, b0, a1);
                }
            }
            var mesh = new Mesh { name = name, vertices = v.ToArray(), triangles = tri.ToArray() };
            mesh.RecalculateNormals(); mesh.RecalculateBounds(); return mesh;
        }

        /// <summary>
        /// When upward is false, swapping b and c reverses the triangle's winding.
        /// </summary>
        static void Tri(List<int> tris, bool upward, int a, int b, int c)
        {
            if (upward) { tris.Add(a); tris.Add(b); tris.Add(c); }
            else { tris.Add(a); tris.Add(c); tris.Add(b); }
        }

        // (offset, half side width, front-back depth, side offset), anchored at the feet.
        public static readonly Vector4[] Torso = new[]
        {
            new Vector4(0.90f, 0f, 0f, 0f), new Vector4(0.905f, 0.27f, 0.18f, 0f), new Vector4(0.93f, 0.30f, 0.20f, 0f),
            new Vector4(0.98f, 0.295f, 0.195f, 0f), new Vector4(1.06f, 0.28f, 0.185f, 0.005f),
            new Vector4(1.16f, 0.32f, 0.205f, 0.012f), new Vector4(1.25f, 0.37f, 0.22f, 0.02f),
            new Vector4(1.32f, 0.395f, 0.225f, 0.022f), new Vector4(1.39f, 0.40f, 0.21f, 0.012f), new Vector4(1.47f, 0.36f, 0.18f, 0f),
            new Vector4(1.53f, 0.25f, 0.15f, -0.005f), new Vector4(1.57f, 0.14f, 0.12f, 0f), new Vector4(1.585f, 0f, 0f, 0f)
        };
        /// <summary>
        /// Pelvis rows run downward from 1.08 to 0.70, closed by poles at both ends.
        /// </summary>
        public static readonly Vector4[] Pelvis = new[]
        {
            new Vector4(1.08f, 0f, 0f, 0f), new Vector4(1.06f, 0.24f, 0.15f, 0f),
            new Vector4(0.98f, 0.28f, 0.18f, 0f), new Vector4(0.90f, 0.30f, 0.195f, 0f), new Vector4(0.82f, 0.30f, 0.20f, -0.005f), new Vector4(0.75f, 0.26f, 0.18f, -0.01f),
            new Vector4(0.71f, 0.15f, 0.11f, 0f), new Vector4(0.70f, 0f, 0f, 0f)
        };
        /// <summary>
        /// The limb tables run roughly from +1.08 down to −1.08. Each starts and ends with a
        /// zero-size row, so Loft caps both ends with poles.
        /// </summary>
        public static readonly Vector4[] Arm = new[]
        {
            new Vector4(1.06f, 0f, 0f, 0f), new Vector4(0.98f, 0.36f, 0.36f, 0f), new Vector4(0.82f, 0.50f, 0.50f, 0f),
            new Vector4(0.45f, 0.50f, 0.48f, 0f), new Vector4(0.05f, 0.42f, 0.42f, 0.02f),
            new Vector4(-0.30f, 0.45f, 0.43f, 0.03f), new Vector4(-0.72f, 0.36f, 0.33f, 0.02f),
            new Vector4(-0.95f, 0.30f, 0.26f, 0.02f), new Vector4(-1.04f, 0f, 0f, 0.02f)
        };
        public static readonly Vector4[] Leg = new[]
        {
            new Vector4(1.06f, 0f, 0f, 0f), new Vector4(0.98f, 0.40f, 0.40f, 0f), new Vector4(0.80f, 0.54f, 0.54f, 0f),
            new Vector4(0.35f, 0.47f, 0.47f, 0.01f), new Vector4(0.02f, 0.40f, 0.42f, 0.03f),
            new Vector4(-0.30f, 0.44f, 0.47f, -0.02f), new Vector4(-0.70f, 0.36f, 0.36f, 0f),
            new Vector4(-0.95f, 0.30f, 0.30f, 0f), new Vector4(-1.04f, 0f, 0f, 0f)
        };
        /// <summary>
        /// The growing w near the bottom rows shifts the lower rings along the depth axis.
        /// </summary>
        public static readonly Vector4[] Head = new[]
        {
            new Vector4(0.52f, 0f, 0f, 0f), new Vector4(0.49f, 0.18f, 0.20f, -0.01f),
            new Vector4(0.40f, 0.36f, 0.38f, -0.01f), new Vector4(0.22f, 0.47f, 0.48f, 0f),
            new Vector4(0.02f, 0.50f, 0.50f, 0f), new Vector4(-0.16f, 0.48f, 0.48f, 0.01f),
            new Vector4(-0.30f, 0.42f, 0.44f, 0.02f), new Vector4(-0.41f, 0.32f, 0.36f, 0.04f),
            new Vector4(-0.48f, 0.18f, 0.24f, 0.06f), new Vector4(-0.51f, 0f, 0f, 0.06f)
        };
        public static readonly Vector4[] UpperArm = new[]
        {
            new Vector4(1.08f, 0f, 0f, 0f), new Vector4(0.95f, 0.40f, 0.40f, 0f),
            new Vector4(0.62f, 0.52f, 0.50f, 0f), new Vector4(0f, 0.48f, 0.46f, 0f),
            new Vector4(-0.70f, 0.44f, 0.42f, 0.01f),
            new Vector4(-0.95f, 0.36f, 0.34f, 0.01f), new Vector4(-1.08f, 0f, 0f, 0.01f)
        };
        public static readonly Vector4[] Forearm = new[]
        {
            new Vector4(1.08f, 0f, 0f, 0f), new Vector4(0.92f, 0.42f, 0.42f, 0f),
            new Vector4(0.45f, 0.52f, 0.49f, 0.02f), new Vector4(-0.20f, 0.45f, 0.42f, 0.02f),
            new Vector4(-0.80f, 0.37f, 0.33f, 0.01f), new Vector4(-1.08f, 0f, 0f, 0.01f)
        };
        public static readonly Vector4[] Thigh = new[]
        {
            new Vector4(1.08f, 0f, 0f, 0f), new Vector4(0.95f, 0.44f, 0.44f, 0f),
            new Vector4(0.55f, 0.54f, 0.53f, 0f), new Vector4(-0.20f, 0.48f, 0.47f, 0.01f),
            new Vector4(-0.85f, 0.40f, 0.41f, 0.02f), new Vector4(-1.08f, 0f, 0f, 0.02f)
        };
        /// <summary>
        /// The negative w in the middle rows shifts those rings toward negative depth.
        /// </summary>
        public static readonly Vector4[] Calf = new[]
        {
            new Vector4(1.08f, 0f, 0f, 0f), new Vector4(0.90f, 0.42f, 0.42f, 0f),
            new Vector4(0.40f, 0.46f, 0.52f, -0.05f), new Vector4(-0.30f, 0.38f, 0.40f, -0.02f),
            new Vector4(-0.85f, 0.31f, 0.31f, 0f), new Vector4(-1.08f, 0f, 0f, 0f)
        };
    }
}
