// Plain stand-in for Unity's engine (UnityEngine): colliders. Each answers for its world box,
// which is what the stand-in's raycasts and triggers test against.
using System;

namespace UnityEngine
{
    /// <summary>
    /// World boxes for the colliders below; unlike Unity, ClosestPoint answers from this
    /// axis-aligned box, so for a sphere or capsule it can return a point outside the shape.
    /// </summary>
    internal static class Geometry
    {
        /// <summary>The world box around a local box carried through the transform.</summary>
        internal static Bounds WorldBounds(Bounds local, Transform t)
        {
            Vector3 min = local.min, max = local.max;
            Bounds world = default;
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
                var p = t.TransformPoint(corner);
                if (i == 0) world = new Bounds(p, Vector3.zero); else world.Encapsulate(p);
            }
            return world;
        }
    }

    public class Collider : Component
    {
        [SerializeField] bool _enabled = true;
        [SerializeField] bool _isTrigger;
        public bool enabled { get => _enabled; set => _enabled = value; }
        public bool isTrigger { get => _isTrigger; set => _isTrigger = value; }
        protected virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.one);
        public Bounds bounds => Geometry.WorldBounds(LocalBounds, transform);
        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 _center;
        [SerializeField] Vector3 _size = Vector3.one;
        public Vector3 center { get => _center; set => _center = value; }
        public Vector3 size { get => _size; set => _size = value; }
        protected override Bounds LocalBounds => new Bounds(_center, _size);
    }

    public class SphereCollider : Collider
    {
        [SerializeField] Vector3 _center;
        [SerializeField] float _radius = 0.5f;
        public Vector3 center { get => _center; set => _center = value; }
        public float radius { get => _radius; set => _radius = value; }
        protected override Bounds LocalBounds => new Bounds(_center, Vector3.one * (_radius * 2f));
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] Vector3 _center;
        [SerializeField] float _radius = 0.5f;
        [SerializeField] float _height = 2f;
        public Vector3 center { get => _center; set => _center = value; }
        public float radius { get => _radius; set => _radius = value; }
        public float height { get => _height; set => _height = value; }
        /// <summary>
        /// The capsule always lies along local Y, since this stub has no direction setting as
        /// Unity's does.
        /// </summary>
        protected override Bounds LocalBounds => new Bounds(_center, new Vector3(_radius * 2f, Mathf.Max(_height, _radius * 2f), _radius * 2f));
    }

    /// <summary>Takes the box of the mesh beside it.</summary>
    public class MeshCollider : Collider
    {
        [SerializeField] Mesh _mesh;
        public Mesh sharedMesh { get => _mesh ?? GetComponent<MeshFilter>()?.sharedMesh; set => _mesh = value; }
        protected override Bounds LocalBounds => sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
    }
}
