// Plain stand-in for Unity's engine (UnityEngine): game objects and their components.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool isPrefab;     // kept out of the scene: no lifecycle, no Find
        internal bool suspended;    // being cloned: lifecycle waits for the whole copy
        internal bool instantiated; // made by Instantiate, not built with the scene
        public int layer { get; set; }
        /// <summary>
        /// Any string is taken as a tag; Unity throws when a tag that is not defined is set.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null, false) { }
        public GameObject(string name, params Type[] components) : this(name, components, false) { }

        internal GameObject(string name, Type[] types, bool suspend)
        {
            this.name = name;
            suspended = suspend;
            transform = new Transform();
            AttachComponent(transform);
            Engine.Register(this);
            if (types != null) foreach (var t in types) AddComponent(t);
        }

        /// <summary>Stand-in only: a prefab, an object kept out of the scene that Instantiate copies.</summary>
        public static GameObject CreatePrefab(string name)
        {
            var go = new GameObject(name, null, true) { isPrefab = true };
            go.suspended = false;
            return go;
        }

        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !activeSelfValue) return false;
                var p = transform.parent;
                if (p != null) return p.gameObject.activeInHierarchy;
                return !isPrefab && !suspended;
            }
        }
        internal bool InPrefab => transform.root.gameObject.isPrefab;

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            if (!value) Engine.NotifyTree(this, false);
            activeSelfValue = value;
            if (value) Engine.NotifyTree(this, true);
        }

        /// <summary>
        /// Compares the strings only; Unity also logs an error when the tag is not defined.
        /// </summary>
        public bool CompareTag(string t) => tag == t;
        /// <summary>
        /// Every object gives the same default Scene, whose name is always Bootstrap, unlike Unity,
        /// where it is the scene the object belongs to.
        /// </summary>
        public Scene scene => default;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in req.Types)
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            var c = (Component)Activator.CreateInstance(type, true);
            AttachComponent(c);
            if (activeInHierarchy) Engine.Wake(c);
            return c;
        }

        internal void AttachComponent(Component c)
        {
            c.gameObjectValue = this;
            components.Add(c);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components) if (!c.destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeSelfValue) return;
            foreach (var c in go.components) if (!c.destroyed && c is T t) list.Add(t);
            foreach (Transform child in go.transform) Collect(child.gameObject, includeInactive, list);
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy && !t.gameObject.InPrefab) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        /// <summary>The first active object in the scene with the name, or the path "a/b".</summary>
        public static GameObject Find(string name)
        {
            foreach (var go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (name.Contains('/'))
                {
                    if (go.transform.parent != null) continue;
                    var t = go.transform.Find(name.Substring(name.IndexOf('/') + 1));
                    if (go.name == name.Substring(0, name.IndexOf('/')) && t != null) return t.gameObject;
                }
                else if (go.name == name) return go;
            }
            return null;
        }

        /// <summary>A unit shape with a mesh, a renderer with the default material, and a collider.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            go.AddComponent<MeshRenderer>().sharedMaterial = Material.Default;
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                // Cylinder, Plane and Quad get a MeshCollider here; Unity gives a cylinder a
                // CapsuleCollider.
                default: go.AddComponent<MeshCollider>(); break;
            }
            return go;
        }
    }

    public struct Scene
    {
        public string name => "Bootstrap";
    }
}
