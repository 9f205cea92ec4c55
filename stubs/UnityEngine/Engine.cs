// Plain stand-in for Unity's engine (UnityEngine): the player loop. It keeps the scene's objects,
// calls the scripts' messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy),
// steps coroutines, and applies Destroy at the end of the frame. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's player loop, Step sends no FixedUpdate, and a frame lasts whatever time the
    /// caller passes in.
    /// </summary>
    public static class Engine
    {
        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<(Object obj, float at)> _doomed = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly HashSet<Component> _awoken = new HashSet<Component>(ReferenceEqualityComparer.Instance);
        static readonly HashSet<Component> _started = new HashSet<Component>(ReferenceEqualityComparer.Instance);
        /// <summary>Other parts of the stand-in clear their own state here when a test starts anew.</summary>
        public static event Action Resetting;

        internal static void Register(GameObject go) => _objects.Add(go);

        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (var go in _objects.ToArray())
                if (!go.destroyed && !go.suspended && !go.InPrefab) yield return go;
        }

        /// <summary>Sends a message (a method of that name with no parameters) if the script has one.</summary>
        public static void Call(Component target, string message)
        {
            var m = Find(target.GetType(), message);
            if (m == null) return;
            try { m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        static MethodInfo Find(Type type, string message)
        {
            if (_methods.TryGetValue((type, message), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            _methods[(type, message)] = m;
            return m;
        }

        /// <summary>Awake once, then OnEnable if the behaviour is enabled.</summary>
        internal static void Wake(Component c)
        {
            if (c.destroyed || !c.gameObject.activeInHierarchy) return;
            if (_awoken.Add(c)) Call(c, "Awake");
            if (c.destroyed) return;
            if (c is Behaviour b && !b.enabled) return;
            Call(c, "OnEnable");
        }

        /// <summary>The object's subtree is becoming active (after) or inactive (before).</summary>
        internal static void NotifyTree(GameObject go, bool active)
        {
            if (active)
            {
                if (!go.activeInHierarchy) return;
                foreach (var c in go.components.ToArray()) Wake(c);
            }
            else
            {
                if (!go.activeInHierarchy) return;
                foreach (var c in go.components.ToArray())
                    if (_awoken.Contains(c) && !(c is Behaviour b && !b.enabled)) Call(c, "OnDisable");
            }
            foreach (Transform child in go.transform) NotifyTree(child.gameObject, active);
        }

        internal static void QueueDestroy(Object obj, float at) => _doomed.Add((obj, at));

        internal static void DestroyNow(Object obj)
        {
            // A Transform passed here reaches the last branch and is marked destroyed, while Unity
            // refuses to destroy a Transform and logs an error instead.
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                NotifyTree(go, false);
                DestroyTree(go);
                go.transform.parent?.children.Remove(go.transform);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c.gameObject.activeInHierarchy && _awoken.Contains(c) && !(c is Behaviour b && !b.enabled)) Call(c, "OnDisable");
                if (_awoken.Contains(c)) Call(c, "OnDestroy");
                Forget(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform) DestroyTree(child.gameObject);
            foreach (var c in go.components.ToArray())
            {
                if (_awoken.Contains(c)) Call(c, "OnDestroy");
                Forget(c);
            }
            go.destroyed = true;
            _objects.Remove(go);
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            _awoken.Remove(c);
            _started.Remove(c);
            if (c is MonoBehaviour mb) mb.StopAllCoroutines();
        }

        static List<MonoBehaviour> Live()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.components) if (c is MonoBehaviour mb && !mb.destroyed) list.Add(mb);
            }
            return list;
        }

        /// <summary>Runs one frame of the given length.</summary>
        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            var live = Live();
            foreach (var mb in live)
                if (mb.isActiveAndEnabled && _awoken.Contains(mb) && _started.Add(mb)) Call(mb, "Start");
            foreach (var mb in live)
                if (mb.isActiveAndEnabled && _started.Contains(mb)) Call(mb, "Update");
            foreach (var go in SceneObjects())
                if (go.activeInHierarchy)
                    foreach (var c in go.components.ToArray())
                        if (c is ITicked t && c is Behaviour b && b.isActiveAndEnabled) t.Tick(deltaTime);
            // When its game object goes inactive, a coroutine only pauses here and carries on once
            // the object is active again; Unity stops every coroutine on a deactivated object.
            foreach (var mb in live)
                if (!mb.destroyed && mb.gameObject.activeInHierarchy)
                    foreach (var co in mb.coroutines.ToArray()) co.Step();
            foreach (var mb in live)
                if (mb.isActiveAndEnabled && _started.Contains(mb)) Call(mb, "LateUpdate");
            foreach (var d in _doomed.ToArray())
            {
                if (d.at > Time.time) continue;
                _doomed.Remove(d);
                DestroyNow(d.obj);
            }
        }

        /// <summary>Steps frames of the given length until the clock has moved on by seconds.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 30f)
        {
            float end = Time.time + seconds;
            while (Time.time < end && !Application.quitting) Step(deltaTime);
        }

        /// <summary>The player: frames at Application.targetFrameRate in real time until Application.Quit.</summary>
        public static void RunUntilQuit()
        {
            var clock = Stopwatch.StartNew();
            double last = 0;
            while (!Application.quitting)
            {
                // A targetFrameRate of zero or less gives 30 frames a second here, whereas in
                // Unity -1 means the platform's default rate.
                int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 30;
                double now = clock.Elapsed.TotalSeconds;
                double wait = last + 1.0 / fps - now;
                if (wait > 0) { System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait)); now = clock.Elapsed.TotalSeconds; }
                Step((float)(now - last));
                last = now;
            }
        }

        internal static void Quit()
        {
            foreach (var mb in Live()) Call(mb, "OnApplicationQuit");
        }

        /// <summary>Destroys everything and starts the clock from zero, for a test that builds its scene anew.</summary>
        public static void Reset()
        {
            foreach (var go in _objects.ToArray())
                if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
            _objects.Clear();
            _doomed.Clear();
            _awoken.Clear();
            _started.Clear();
            Time.Reset();
            Application.quitting = false;
            Resetting?.Invoke();
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static double timeAsDouble => time;
        public static float deltaTime { get; private set; }
        public static float unscaledTime => time;
        public static float realtimeSinceStartup => time;
        public static float timeSinceLevelLoad => time;
        /// <summary>
        /// timeScale changes nothing in this stub: time and deltaTime always advance by the step
        /// passed in, and unscaledTime, realtimeSinceStartup and timeSinceLevelLoad all equal time,
        /// unlike Unity.
        /// </summary>
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        internal static void Advance(float dt) { deltaTime = dt; time += dt; frameCount++; }
        internal static void Reset() { time = 0f; deltaTime = 0f; frameCount = 0; }
    }
}
