// Plain stand-in for Unity's navigation (UnityEngine.AI, Unity.AI.Navigation): a surface records
// the walkable ground under it (the tops of its colliders' boxes); sampling answers the nearest
// walkable point; an agent walks straight to its destination at its speed.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
        public Vector3 normal;
        public float distance;
        public int mask;
        public bool hit;
    }

    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        /// <summary>Walkable rectangles: the top face of each recorded box.</summary>
        internal static readonly List<(Object owner, Bounds box)> Walkable = new List<(Object, Bounds)>();

        static NavMesh() { Engine.Resetting += () => Walkable.Clear(); }

        /// <summary>
        /// The areaMask argument is ignored here, so every recorded box top counts, whereas Unity
        /// only samples areas included in the mask.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            float best = float.PositiveInfinity;
            foreach (var (_, box) in Walkable)
            {
                var p = new Vector3(Mathf.Clamp(sourcePosition.x, box.min.x, box.max.x), box.max.y,
                                    Mathf.Clamp(sourcePosition.z, box.min.z, box.max.z));
                float d = Vector3.Distance(p, sourcePosition);
                if (d <= maxDistance && d < best) { best = d; hit = new NavMeshHit { position = p, normal = Vector3.up, distance = d, mask = 1, hit = true }; }
            }
            return hit.hit;
        }

    }

    public class NavMeshAgent : Behaviour, ITicked
    {
        [SerializeField] float _speed = 3.5f;
        [SerializeField] float _radius = 0.5f;
        [SerializeField] float _height = 2f;
        Vector3 _destination;

        public float speed { get => _speed; set => _speed = value; }
        public float radius { get => _radius; set => _radius = value; }
        public float height { get => _height; set => _height = value; }
        public bool isStopped { get; set; }
        public bool hasPath { get; private set; }
        /// <summary>
        /// Always false here because a destination takes effect at once; in Unity it stays true
        /// while a requested path is still being computed.
        /// </summary>
        public bool pathPending => false;
        public NavMeshPathStatus pathStatus => hasPath ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid;
        public Vector3 velocity { get; set; }
        public Vector3 destination { get => _destination; set => SetDestination(value); }
        /// <summary>
        /// This is the straight horizontal distance to the destination, unlike Unity, which
        /// measures along the computed path's corners.
        /// </summary>
        public float remainingDistance => hasPath ? Flat(_destination - transform.position).magnitude : 0f;
        public bool isOnNavMesh => enabled && gameObject.activeInHierarchy && NavMesh.SamplePosition(transform.position, out _, _height, NavMesh.AllAreas);

        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            if (!NavMesh.SamplePosition(target, out var hit, _height * 2f, NavMesh.AllAreas)) return false;
            _destination = hit.position;
            hasPath = true;
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            ResetPath();
            if (NavMesh.SamplePosition(newPosition, out var hit, _height, NavMesh.AllAreas)) newPosition = hit.position;
            transform.position = newPosition;
            return hit.hit;
        }

        public void ResetPath() { hasPath = false; velocity = Vector3.zero; }

        void ITicked.Tick(float dt)
        {
            if (!hasPath || isStopped || dt <= 0f) { velocity = Vector3.zero; return; }
            Vector3 pos = transform.position;
            Vector3 to = _destination - pos;
            float left = Flat(to).magnitude;
            if (left <= 0.01f) { velocity = Vector3.zero; hasPath = false; return; }
            float step = Mathf.Min(_speed * dt, left);
            Vector3 next = pos + to * (step / left);
            if (NavMesh.SamplePosition(next, out var ground, _height, NavMesh.AllAreas)) next.y = ground.position.y;
            velocity = (next - pos) / dt;
            transform.position = next;
            if (Flat(to).sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(Flat(to));
        }
    }
}

namespace Unity.AI.Navigation
{
    public enum CollectObjects { All, Volume, Children }

    public class NavMeshSurface : Behaviour
    {
        [SerializeField] CollectObjects _collectObjects = CollectObjects.All;
        [SerializeField] int _layerMask = -1;
        public CollectObjects collectObjects { get => _collectObjects; set => _collectObjects = value; }
        public LayerMask layerMask { get => _layerMask; set => _layerMask = value; }

        /// <summary>Records the walkable ground: the solid colliders under this object (or in the scene, for All).</summary>
        public void BuildNavMesh()
        {
            RemoveData();
            // Volume is treated like All here and collects from the whole scene, whereas Unity
            // limits Volume to the surface's box.
            var colliders = _collectObjects == CollectObjects.Children
                ? GetComponentsInChildren<Collider>()
                : Object.FindObjectsByType<Collider>(FindObjectsSortMode.None);
            foreach (var c in colliders)
                if (c.enabled && !c.isTrigger && (_layerMask & (1 << c.gameObject.layer)) != 0)
                    NavMesh.Walkable.Add((this, c.bounds));
        }

        public void RemoveData() => NavMesh.Walkable.RemoveAll(w => ReferenceEquals(w.owner, this));
    }
}
