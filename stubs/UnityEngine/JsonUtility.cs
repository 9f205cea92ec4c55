// Plain stand-in for Unity's engine (UnityEngine): JsonUtility with Unity's rules (fields only:
// public or [SerializeField]; [Serializable] classes, lists and arrays; enums as numbers; no
// dictionaries or properties), handed on to System.Text.Json for the text itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return Write(obj, obj.GetType(), 0).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // Any type with a parameterless constructor is created here, MonoBehaviour and
            // ScriptableObject types included, whereas Unity's FromJson throws for those types and
            // requires FromJsonOverwrite on an existing instance.
            var target = Activator.CreateInstance(type, true);
            FromJsonOverwrite(json, target);
            return target;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonNode node;
            try { node = JsonNode.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            if (node is not JsonObject o) throw new ArgumentException("JSON must represent an object type.");
            ReadInto(o, objectToOverwrite, 0);
        }

        static bool Serializable(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)
            || t.IsArray && t.GetArrayRank() == 1 && Serializable(t.GetElementType())
            || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0])
            || (t.IsSerializable || t.Namespace == "UnityEngine") && !typeof(IDictionary).IsAssignableFrom(t) && !t.IsAbstract;

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            foreach (var f in Cloner.SerializedFields(type))
                if (Serializable(f.FieldType) && !typeof(Object).IsAssignableFrom(f.FieldType)) yield return f;
        }

        static JsonNode Write(object value, Type type, int depth)
        {
            if (type == typeof(string)) return JsonValue.Create((string)value ?? "");
            if (type.IsEnum) return JsonValue.Create(Convert.ToInt64(value));
            if (value is bool b) return JsonValue.Create(b);
            if (value is float f) return JsonValue.Create(f);
            if (value is double d) return JsonValue.Create(d);
            if (type.IsPrimitive || type == typeof(decimal)) return JsonValue.Create(Convert.ToDecimal(value));
            Type element = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (element != null)
            {
                var arr = new JsonArray();
                if (value != null) foreach (var item in (IEnumerable)value) arr.Add(Write(item, element, depth + 1));
                return arr;
            }
            var o = new JsonObject();
            // Past this depth the stub writes an empty object and gives no message, whereas
            // Unity's serializer logs a warning when it exceeds its depth limit.
            if (depth > 10) return o;
            value ??= Activator.CreateInstance(type, true);
            foreach (var field in Fields(type)) o[field.Name] = Write(field.GetValue(value), field.FieldType, depth + 1);
            return o;
        }

        static void ReadInto(JsonObject o, object target, int depth)
        {
            foreach (var field in Fields(target.GetType()))
                if (o.TryGetPropertyValue(field.Name, out var node) && node != null)
                    field.SetValue(target, Read(node, field.FieldType, field.GetValue(target), depth + 1));
        }

        static object Read(JsonNode node, Type type, object current, int depth)
        {
            if (type == typeof(string)) return node is JsonValue sv && sv.TryGetValue(out string s) ? s : node.ToJsonString();
            if (type == typeof(bool)) return node.GetValue<JsonElement>().ValueKind == JsonValueKind.True;
            if (type.IsEnum) return Enum.ToObject(type, node.GetValue<JsonElement>().GetInt64());
            if (type.IsPrimitive || type == typeof(decimal)) return Convert.ChangeType(node.GetValue<JsonElement>().GetDouble(), type, System.Globalization.CultureInfo.InvariantCulture);
            if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = new List<object>();
                if (node is JsonArray arr) foreach (var item in arr) items.Add(item == null ? null : Read(item, element, null, depth + 1));
                if (type.IsArray)
                {
                    var a = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                    return a;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items) list.Add(item);
                return list;
            }
            var target = current ?? Activator.CreateInstance(type, true);
            if (node is JsonObject o && depth < 12) ReadInto(o, target, depth);
            return target;
        }
    }
}
