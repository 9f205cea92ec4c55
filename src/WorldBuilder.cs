/*
 * Lays out every island of Islands.All under one "World" object, using only code and primitives: a
 * ground slab per island, a wooden dock from the shore past the landing point, and, on islands
 * whose Style is a settlement, walled buildings, a well and stalls. Build does the work once and
 * is skipped after the root exists. BuildNavMesh calls Build and then bakes a NavMeshSurface over
 * the root's children. Ground slabs keep their colliders and carry WorldGround, while decorative
 * pieces lose theirs. Every colour goes through Paint, which copies the Lit material made in
 * Awake, so Awake must run before any building.
 */
using System.Collections.Generic;
using Unity.AI.Navigation;
using UnityEngine;

namespace GrandLine
{
    /// <summary>
    /// Builds every island of Islands.All as plain code, the same on server and client: the
    /// ground the nav-mesh and clicks stand on, the dock, and on settlement islands the village.
    /// The art is missing, so everything is primitives with plain materials.
    /// </summary>
    public class WorldBuilder : MonoBehaviour
    {
        public static WorldBuilder Instance { get; private set; }

        /// <summary>The material ResourceNode paints its rocks with.</summary>
        public Material Rock;

        /// <summary>Islands whose style has a village of Village.Plots.</summary>
        static readonly HashSet<string> Settlements = new HashSet<string> { "outpost", "town", "city", "peak" };

        /// <summary>
        /// Style must match a settlement name exactly, including case, so "Town" gets no village.
        /// </summary>
        public static bool HasVillage(IslandDef island) => Settlements.Contains(island.Style);

        private Transform _root;
        private Material _plain;

        void Awake()
        {
            Instance = this;
            // _plain has to exist before the first Paint call, which is why Rock is painted only
            // after it.
            _plain = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "World" };
            Rock = Paint(new Color(0.5f, 0.48f, 0.45f));
        }

        public void Build()
        {
            // This guard lets BuildNavMesh call Build freely: a second call leaves the world as it
            // is.
            if (_root != null) return;
            _root = new GameObject("World").transform;
            foreach (IslandDef island in Islands.All)
            {
                Transform islandRoot = new GameObject("Island " + island.Id).transform;
                islandRoot.SetParent(_root, false);
                islandRoot.position = island.Center;
                // The slab is 1 high and centred half a unit down, so its top lies exactly at
                // island.Center's height. Size gives its width along both x and z.
                Ground(islandRoot, island.Center + Vector3.down * 0.5f, new Vector3(island.Size, 1f, island.Size),
                       island.Style == "jungle" ? new Color(0.3f, 0.5f, 0.22f) : new Color(0.55f, 0.62f, 0.35f));
                // The dock runs from the shore out past the landing point.
                Vector3 shore = island.Center + new Vector3(island.DockOffset.x, 0f, Mathf.Sign(island.DockOffset.z) * island.Half);
                // Mathf.Sign gives 1 for zero, so a DockOffset.z of 0 puts the shore on the +z
                // edge. With Center at the origin, Half 40, DockOffset (3, 0, 50) and Dock (3, 0,
                // 50), shore is (3, 0, 40), the centre is (3, -0.2, 45) and the length is 10 + 8 =
                // 18, so the planks reach 4 past each end.
                Vector3 dockCentre = (shore + island.Dock) / 2f + Vector3.down * 0.2f;
                float dockLength = Vector3.Distance(shore, island.Dock) + 8f;
                // The deck is 0.4 thick and centred 0.2 down, so its top sits at the mean height
                // of the shore and the landing point.
                Ground(islandRoot, dockCentre, new Vector3(6f, 0.4f, dockLength), new Color(0.45f, 0.33f, 0.2f));
                if (HasVillage(island)) BuildVillage(islandRoot, island);
            }
            Debug.Log($"[GrandLine] World built: {Islands.All.Length} islands");
        }

        /// <summary>The walkable ground, through the nav-mesh surface on the world's root.</summary>
        public void BuildNavMesh()
        {
            Build();
            var surface = _root.GetComponent<NavMeshSurface>() ?? _root.gameObject.AddComponent<NavMeshSurface>();
            // Children limits the bake to objects under the World root, which holds every island.
            surface.collectObjects = CollectObjects.Children;
            surface.BuildNavMesh();
        }

        private void BuildVillage(Transform island, IslandDef def)
        {
            foreach (Village.Plot plot in Village.Plots)
            {
                var building = new GameObject(plot.Kind.ToString()).transform;
                building.SetParent(island, true);
                building.position = Village.At(def, plot, Vector3.zero);
                building.rotation = Quaternion.Euler(0f, Village.Yaw(plot), 0f);
                // The cutaway is handed each wall with the outward direction it faces, and the
                // roof separately.
                var cutaway = building.gameObject.AddComponent<BuildingCutaway>();
                cutaway.Init(plot.W, plot.D, plot.H);

                Color wall = plot.Kind == Village.Kind.House ? new Color(0.85f, 0.8f, 0.68f) : new Color(0.78f, 0.7f, 0.55f);
                // t is the wall thickness. Walls are centred on the footprint's edges, so each
                // sticks out t/2 past it.
                float t = 0.3f, halfW = plot.W / 2f, halfD = plot.D / 2f;
                cutaway.AddWall(Piece(building, new Vector3(0f, plot.H / 2f, -halfD), new Vector3(plot.W, plot.H, t), wall), Vector3.back);
                cutaway.AddWall(Piece(building, new Vector3(-halfW, plot.H / 2f, 0f), new Vector3(t, plot.H, plot.D), wall), Vector3.left);
                cutaway.AddWall(Piece(building, new Vector3(halfW, plot.H / 2f, 0f), new Vector3(t, plot.H, plot.D), wall), Vector3.right);
                // The side facing the square has a doorway: two pieces of wall beside it.
                float side = (plot.W - 2.4f) / 2f;
                // With W = 8, side is 2.8 and each piece is centred 2.6 from the middle, covering
                // 1.2 to 4.0 and leaving a gap 2.4 wide. Both pieces hang under one Front object,
                // so the cutaway treats them as a single wall.
                var front = new GameObject("Front");
                front.transform.SetParent(building, false);
                Piece(front.transform, new Vector3(-(1.2f + side / 2f), plot.H / 2f, halfD), new Vector3(side, plot.H, t), wall);
                Piece(front.transform, new Vector3(1.2f + side / 2f, plot.H / 2f, halfD), new Vector3(side, plot.H, t), wall);
                cutaway.AddWall(front, Vector3.forward);
                // The roof is 0.4 thick and overhangs 0.4 on every side, with its underside
                // resting on the walls' tops at H.
                cutaway.AddRoof(Piece(building, new Vector3(0f, plot.H + 0.2f, 0f), new Vector3(plot.W + 0.8f, 0.4f, plot.D + 0.8f),
                                      plot.Kind == Village.Kind.House ? new Color(0.55f, 0.25f, 0.2f) : new Color(0.35f, 0.3f, 0.45f)));
            }

            // Adding Village.Local to def.Center gives a world point. island.position is taken off
            // again because Piece sets a local position.
            Vector3 well = def.Center + Village.Local(def, Village.Well.x, Village.Well.y);
            // Unity's cylinder is two units tall at scale 1, so this one spans from 0.5 below the
            // ground to 1.5 above it, 1.8 across.
            Piece(island, well - island.position + Vector3.up * 0.5f, new Vector3(1.8f, 1f, 1.8f), new Color(0.5f, 0.5f, 0.52f), PrimitiveType.Cylinder);
            foreach (Vector2 stall in Village.Stalls)
            {
                Vector3 at = def.Center + Village.Local(def, stall.x, stall.y) - island.position;
                // The counter stands from the ground to 1 high, and the canopy sits above it at
                // 2.2.
                Piece(island, at + Vector3.up * 0.5f, new Vector3(2.4f, 1f, 1.2f), new Color(0.6f, 0.45f, 0.3f));
                Piece(island, at + Vector3.up * 2.2f, new Vector3(2.8f, 0.1f, 1.6f), new Color(0.8f, 0.3f, 0.3f));
            }
        }

        /// <summary>Ground: solid, marked WorldGround, walkable.</summary>
        private void Ground(Transform parent, Vector3 centre, Vector3 size, Color color)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = "Ground";
            // Unlike Piece, this keeps the collider that CreatePrimitive adds, so raycasts can hit
            // the ground.
            go.AddComponent<WorldGround>();
            go.transform.SetParent(parent, false);
            // The position is set after parenting, as a world position, so it holds wherever the
            // parent stands.
            go.transform.position = centre;
            go.transform.localScale = size;
            go.GetComponent<Renderer>().sharedMaterial = Paint(color);
        }

        /// <summary>A visual part with no collider, so it blocks neither clicks nor the nav-mesh.</summary>
        private GameObject Piece(Transform parent, Vector3 local, Vector3 size, Color color, PrimitiveType type = PrimitiveType.Cube)
        {
            var go = GameObject.CreatePrimitive(type);
            // DestroyImmediate is used because Destroy would leave the collider in place until the
            // frame ends.
            DestroyImmediate(go.GetComponent<Collider>());
            go.transform.SetParent(parent, false);
            go.transform.localPosition = local;
            go.transform.localScale = size;
            // sharedMaterial uses the cached material rather than a per-renderer copy, so all
            // pieces of one colour share it.
            go.GetComponent<Renderer>().sharedMaterial = Paint(color);
            return go;
        }

        /// <summary>
        /// The cache is keyed by exact Color value: only colours equal in every channel share a
        /// material.
        /// </summary>
        private readonly Dictionary<Color, Material> _paints = new Dictionary<Color, Material>();

        private Material Paint(Color color)
        {
            if (_paints.TryGetValue(color, out var m)) return m;
            // The copy of _plain differs only in colour. _BaseColor is the colour property of
            // URP's Lit shader.
            m = new Material(_plain) { name = "World " + color };
            m.SetColor("_BaseColor", color);
            return _paints[color] = m;
        }
    }
}
