// Plain stand-in for Unity's engine (UnityEngine): Instantiate's copy. New components of the same
// types, serialized fields (public or [SerializeField]) copied, references inside the copied
// hierarchy pointed at the copies; networked variables keep the new instance's own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldPositionStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CloneAsset(original);

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            copy.instantiated = true;
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map, 0);

            if (parent != null) copy.transform.SetParent(parent, worldPositionStays && position == null);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            Unsuspend(copy);
            Engine.NotifyTree(copy, true);
            return map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, null, true)
            {
                activeSelfValue = source.activeSelfValue,
                layer = source.layer,
                tag = source.tag,
            };
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                go.AttachComponent(nc);
                if (c is Behaviour b && !b.enabled) ((Behaviour)nc).enabled = false;
                map[c] = nc;
            }
            foreach (Transform child in source.transform)
            {
                var cc = CopyTree(child.gameObject, map);
                cc.transform.SetParent(go.transform, false);
            }
            return go;
        }

        static void Unsuspend(GameObject go)
        {
            go.suspended = false;
            foreach (Transform child in go.transform) Unsuspend(child.gameObject);
        }

        static Object CloneAsset(Object original)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance), 0);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        /// <summary>Fields Unity would serialize: public or [SerializeField], not static, readonly or [NonSerialized].</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (f.FieldType.Namespace != null && f.FieldType.Namespace.StartsWith("Unity.Netcode") && !typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                    yield return f;
                }
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in SerializedFields(from.GetType()))
                f.SetValue(to, Copy(f.GetValue(from), map, depth));
        }

        static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || depth > 8) return value;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(Copy(item, map, depth + 1));
                return copy;
            }
            // A serialized field holding an instance of a class without [Serializable] keeps
            // pointing at the original's object, so both copies share it; Unity does not serialize
            // such a field, so its clone keeps whatever its own construction gave.
            if (type.IsValueType || !type.IsSerializable) return value;
            var clone = Activator.CreateInstance(type, true);
            CopyFields(value, clone, map, depth + 1);
            return clone;
        }
    }
}
