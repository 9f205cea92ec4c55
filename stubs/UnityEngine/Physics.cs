// Plain stand-in for Unity's engine (UnityEngine): raycasts against the colliders' world boxes, and the camera's projection.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
            {
                // This stub skips triggers on every cast, while Unity hits them by default. Each
                // hit is also tested against the collider's bounds box rather than its shape, so
                // the point and the face normal from Normal belong to that box.
                if (!c.enabled || c.isTrigger || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                var box = c.bounds;
                if (!box.IntersectRay(ray, out float distance) || distance > maxDistance) continue;
                var point = ray.GetPoint(distance);
                hits.Add(new RaycastHit { collider = c, point = point, distance = distance, normal = Normal(box, point) });
            }
            return hits.ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            bool any = false;
            foreach (var h in RaycastAll(ray, maxDistance, layerMask))
                if (!any || h.distance < hitInfo.distance) { hitInfo = h; any = true; }
            return any;
        }
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity) => Raycast(ray, out _, maxDistance);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance);

        static Vector3 Normal(Bounds box, Vector3 p)
        {
            Vector3 d = p - box.center, e = box.extents;
            float ax = e.x > 0 ? Mathf.Abs(d.x) / e.x : 0, ay = e.y > 0 ? Mathf.Abs(d.y) / e.y : 0, az = e.z > 0 ? Mathf.Abs(d.z) / e.z : 0;
            if (ay >= ax && ay >= az) return new Vector3(0, Mathf.Sign(d.y), 0);
            return ax >= az ? new Vector3(Mathf.Sign(d.x), 0, 0) : new Vector3(0, 0, Mathf.Sign(d.z));
        }
    }

    /// <summary>Projects through its transform and field of view onto the fixed screen.</summary>
    public class Camera : Behaviour
    {
        [SerializeField] float _fieldOfView = 60f;
        [SerializeField] float _farClipPlane = 1000f;
        [SerializeField] Color _backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);

        public float farClipPlane { get => _farClipPlane; set => _farClipPlane = value; }
        public Color backgroundColor { get => _backgroundColor; set => _backgroundColor = value; }
        public float aspect => (float)Screen.width / Screen.height;

        // Every camera made, so finding the main one doesn't walk the whole scene each call.
        static readonly List<Camera> _cameras = new List<Camera>();
        static Camera() { Engine.Resetting += () => _cameras.Clear(); }
        public Camera() => _cameras.Add(this);

        /// <summary>The enabled camera tagged MainCamera, in a live object.</summary>
        public static Camera main
        {
            get
            {
                _cameras.RemoveAll(c => c.destroyed);
                foreach (var c in _cameras)
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        float Tan => Mathf.Tan(_fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Ray ViewportPointToRay(Vector3 viewport)
        {
            var local = new Vector3((2f * viewport.x - 1f) * Tan * aspect, (2f * viewport.y - 1f) * Tan, 1f);
            var direction = transform.rotation * local;
            return new Ray(transform.position, direction);
        }
        public Ray ScreenPointToRay(Vector3 screen) => ViewportPointToRay(new Vector3(screen.x / Screen.width, screen.y / Screen.height, 0f));
        public Ray ScreenPointToRay(Vector2 screen) => ScreenPointToRay((Vector3)screen);

        /// <summary>x and y from 0 to 1 across the view, z the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 world)
        {
            var p = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float z = p.z;
            float depth = Mathf.Abs(z) < 1e-6f ? 1e-6f : z;
            return new Vector3((p.x / (depth * Tan * aspect) + 1f) * 0.5f, (p.y / (depth * Tan) + 1f) * 0.5f, z);
        }
        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            var v = WorldToViewportPoint(world);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    /// <summary>A fixed size: there is no window.</summary>
    public static class Screen
    {
        public static int width => 1280;
        public static int height => 720;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static bool fullScreen { get => fullScreenMode != FullScreenMode.Windowed; set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        /// <summary>
        /// This stub ignores width and height, so Screen stays 1280 by 720, and only the mode is
        /// stored. Unity changes the resolution to the given size.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode mode) => fullScreenMode = mode;
        public static void SetResolution(int width, int height, bool fullscreen) => fullScreen = fullscreen;
    }

    public class Display
    {
        public static Display main { get; } = new Display();
        /// <summary>
        /// These values are fixed here, while Unity reports the display's native resolution.
        /// </summary>
        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }
}
