// Stand-in for UnityEngine.JsonUtility: public and [SerializeField] fields, arrays, List<T>, nested [Serializable] classes, enums as ints.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        internal static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // Any type is built here, UnityEngine.Object subclasses included. Unity's FromJson
            // rejects MonoBehaviour and ScriptableObject types, which need FromJsonOverwrite
            // instead.
            object obj = Object.New(type);
            FromJsonOverwrite(json, obj);
            return obj;
        }

        internal static void FromJsonOverwrite(string json, object obj)
        {
            using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
                ReadFields(doc.RootElement, obj);
        }

        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            using (var ms = new MemoryStream())
            {
                using (var w = new Utf8JsonWriter(ms)) WriteFields(w, obj);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ScriptableObject); t = t.BaseType) chain.Insert(0, t);
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Object.IsSerialized(f) && Serializable(f.FieldType)) yield return f;
        }

        // UnityEngine.Object references are left out, as are types Unity does not serialize (dictionaries, delegates).
        static bool Serializable(Type t)
        {
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(ScriptableObject).IsAssignableFrom(t)) return true;
            if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsSerializable || (t.IsValueType && t.Assembly == typeof(Object).Assembly);
        }

        // A ScriptableObject asset (or one given inline) names its class in "m_Script", as Unity's asset files do.
        internal static Type ScriptType(JsonElement e, Type type)
        {
            if (!e.TryGetProperty("m_Script", out JsonElement name)) return type;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.IsDynamic ? null : a.GetType(name.GetString());
                if (t != null && type.IsAssignableFrom(t)) return t;
            }
            return type;
        }

        internal static Object ReadAsset(string json, Type type)
        {
            using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
            {
                var asset = (Object)Object.New(ScriptType(doc.RootElement, type));
                ReadFields(doc.RootElement, asset);
                return asset;
            }
        }

        static void ReadFields(JsonElement e, object obj)
        {
            if (e.ValueKind != JsonValueKind.Object) return;
            foreach (FieldInfo f in Fields(obj.GetType()))
                if (e.TryGetProperty(f.Name, out JsonElement v)) f.SetValue(obj, Read(v, f.FieldType, f.GetValue(obj)));
        }

        static object Read(JsonElement v, Type type, object current)
        {
            if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Null ? current : v.GetRawText();
            if (type == typeof(bool)) return v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.Number && v.GetDouble() != 0);
            if (type.IsEnum)
                return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString()) : Enum.ToObject(type, v.GetInt64());
            if (type.IsPrimitive || type == typeof(decimal))
            {
                double d = v.ValueKind == JsonValueKind.String ? double.Parse(v.GetString(), System.Globalization.CultureInfo.InvariantCulture) : v.GetDouble();
                return Convert.ChangeType(type == typeof(float) || type == typeof(double) ? d : Math.Truncate(d), type);
            }
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                if (v.ValueKind != JsonValueKind.Array) return current;
                Type et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
                foreach (JsonElement x in v.EnumerateArray()) list.Add(Read(x, et, et.IsValueType ? Activator.CreateInstance(et) : null));
                if (!type.IsArray) return list;
                Array a = Array.CreateInstance(et, list.Count);
                list.CopyTo(a, 0);
                return a;
            }
            if (v.ValueKind != JsonValueKind.Object) return current;
            object obj = typeof(ScriptableObject).IsAssignableFrom(type) ? Object.New(ScriptType(v, type)) : current ?? Object.New(type);
            ReadFields(v, obj);
            return obj;
        }

        static void WriteFields(Utf8JsonWriter w, object obj)
        {
            w.WriteStartObject();
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                w.WritePropertyName(f.Name);
                Write(w, f.GetValue(obj), f.FieldType);
            }
            w.WriteEndObject();
        }

        static void Write(Utf8JsonWriter w, object v, Type type)
        {
            if (type == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (type == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (type.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
            else if (type == typeof(float)) w.WriteNumberValue((float)v);
            else if (type == typeof(double)) w.WriteNumberValue((double)v);
            else if (type.IsPrimitive) w.WriteNumberValue(Convert.ToDecimal(v));
            else if (v is IList list && (type.IsArray || type.IsGenericType))
            {
                Type et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                w.WriteStartArray();
                foreach (object x in list) Write(w, x, et);
                w.WriteEndArray();
            }
            else if (type.IsArray || type.IsGenericType) { w.WriteStartArray(); w.WriteEndArray(); }
            else WriteFields(w, v ?? Object.New(type));
        }
    }
}
