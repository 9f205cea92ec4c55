// Plain stand-in for Unity's engine (UnityEngine): materials, meshes, textures, renderers and lights.
// They hold their values; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum LightType { Spot, Directional, Point, Area }
    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> _known = new Dictionary<string, Shader>();
        public static Shader Find(string name)
        {
            // An unknown name gives a new shader, which is remembered under that name. Unity
            // returns null for a shader it cannot find.
            if (!_known.TryGetValue(name, out var s)) _known[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        [SerializeField] Shader _shader;
        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        readonly HashSet<string> _keywords = new HashSet<string>();
        internal static readonly Material Default = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Default-Material" };

        public Material(Shader shader) { _shader = shader; name = shader?.name ?? ""; }
        public Material(Material source)
        {
            _shader = source._shader;
            name = source.name;
            foreach (var kv in source._colors) _colors[kv.Key] = kv.Value;
            foreach (var kv in source._floats) _floats[kv.Key] = kv.Value;
            foreach (var kv in source._textures) _textures[kv.Key] = kv.Value;
            _keywords.UnionWith(source._keywords);
            renderQueue = source.renderQueue;
        }

        public Shader shader { get => _shader; set => _shader = value; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get => GetColor("_BaseColor"); set => SetColor("_BaseColor", value); }
        public bool HasProperty(string name) => _colors.ContainsKey(name) || _floats.ContainsKey(name) || _textures.ContainsKey(name);
        public void SetColor(string name, Color value) => _colors[name] = value;
        public Color GetColor(string name) => _colors.TryGetValue(name, out var c) ? c : Color.white;
        public void SetFloat(string name, float value) => _floats[name] = value;
        public float GetFloat(string name) => _floats.TryGetValue(name, out var f) ? f : 0f;
        public void SetInt(string name, int value) => _floats[name] = value;
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>Keeps its pixels, bottom row first, as Unity does.</summary>
    public class Texture2D : Texture
    {
        Color[] _pixels;
        public bool isReadable { get; private set; } = true;
        public TextureFormat format { get; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            _pixels = new Color[width * height];
        }

        public void SetPixels(Color[] colors)
        {
            if (!isReadable) throw new InvalidOperationException($"Texture '{name}' is not readable.");
            if (colors.Length != _pixels.Length) throw new ArgumentException("SetPixels: array size doesn't match the texture.");
            Array.Copy(colors, _pixels, colors.Length);
        }
        public void Apply() => Apply(true, false);
        public void Apply(bool updateMipmaps) => Apply(updateMipmaps, false);
        /// <summary>makeNoLongerReadable drops the CPU copy; the stand-in keeps it for its own screen capture.</summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { if (makeNoLongerReadable) isReadable = false; }
    }

    public class Mesh : Object
    {
        [SerializeField] Bounds _bounds = new Bounds(Vector3.zero, Vector3.one);
        public Bounds bounds { get => _bounds; set => _bounds = value; }
        /// <summary>
        /// Reading vertices or triangles gives back the stored array itself. Unity returns a new
        /// copy on each read.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) return;
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            _bounds = b;
        }
        /// <summary>
        /// An empty body: nothing is computed. Unity derives the normals from the triangles.
        /// </summary>
        public void RecalculateNormals() { }

        static readonly Dictionary<PrimitiveType, Mesh> _primitives = new Dictionary<PrimitiveType, Mesh>();
        /// <summary>The unit shapes CreatePrimitive uses: only their name and extent.</summary>
        internal static Mesh Primitive(PrimitiveType type)
        {
            if (_primitives.TryGetValue(type, out var m)) return m;
            Vector3 size = type switch
            {
                PrimitiveType.Capsule => new Vector3(1, 2, 1),
                PrimitiveType.Cylinder => new Vector3(1, 2, 1),
                PrimitiveType.Plane => new Vector3(10, 0, 10),
                PrimitiveType.Quad => new Vector3(1, 1, 0),
                _ => Vector3.one,
            };
            return _primitives[type] = new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, size) };
        }
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh _mesh;
        public Mesh sharedMesh { get => _mesh; set => _mesh = value; }
        /// <summary>
        /// Reading mesh gives the shared mesh itself. In Unity, reading mesh first gives this
        /// filter its own copy.
        /// </summary>
        public Mesh mesh { get => _mesh; set => _mesh = value; }
    }

    public class Renderer : Component
    {
        [SerializeField] bool _enabled = true;
        [SerializeField] Material[] _materials = new Material[1];
        [SerializeField] ShadowCastingMode _shadowCastingMode = ShadowCastingMode.On;

        public bool enabled { get => _enabled; set => _enabled = value; }
        public ShadowCastingMode shadowCastingMode { get => _shadowCastingMode; set => _shadowCastingMode = value; }
        public Material sharedMaterial { get => _materials.Length > 0 ? _materials[0] : null; set { if (_materials.Length == 0) _materials = new Material[1]; _materials[0] = value; } }
        /// <summary>As in Unity, reading material gives this renderer its own copy.</summary>
        public Material material
        {
            get
            {
                if (sharedMaterial != null && !_owned.Contains(sharedMaterial)) { sharedMaterial = new Material(sharedMaterial); _owned.Add(sharedMaterial); }
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }
        readonly HashSet<Material> _owned = new HashSet<Material>();

        /// <summary>The world box of the mesh under this transform.</summary>
        public Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return Geometry.WorldBounds(mesh != null ? mesh.bounds : new Bounds(Vector3.zero, Vector3.zero), transform);
            }
        }
    }
    public class MeshRenderer : Renderer { }

    public class Light : Behaviour
    {
        [SerializeField] LightType _type = LightType.Point;
        [SerializeField] Color _color = Color.white;
        [SerializeField] float _intensity = 1f;
        [SerializeField] float _range = 10f;
        [SerializeField] float _shadowStrength = 1f;
        public LightType type { get => _type; set => _type = value; }
        public Color color { get => _color; set => _color = value; }
        public float intensity { get => _intensity; set => _intensity = value; }
        public float range { get => _range; set => _range = value; }
        public float shadowStrength { get => _shadowStrength; set => _shadowStrength = value; }
    }

    public static class RenderSettings
    {
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Material skybox { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
}
