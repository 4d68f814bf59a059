// Stand-in for the engine's serializer: which fields are serialized, the empty values the scene
// loader gives them, the copy Instantiate makes, and JsonUtility (handed on to Newtonsoft.Json).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Serialization
    {
        static readonly Dictionary<(Type, bool), FieldInfo[]> cache = new Dictionary<(Type, bool), FieldInfo[]>();

        /// <summary>Public or [SerializeField] instance fields of serializable types, base class first.</summary>
        public static FieldInfo[] Fields(Type type, bool json = false)
        {
            if (cache.TryGetValue((type, json), out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                list.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                                && IsSerializable(f.FieldType, json)));
            return cache[(type, json)] = list.ToArray();
        }

        public static bool IsSerializable(Type t, bool json, bool element = false)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return !json;
            if (typeof(UnityEventBase).IsAssignableFrom(t)) return !json;
            if (!element && t.IsArray && t.GetArrayRank() == 1) return IsSerializable(t.GetElementType(), json, true);
            if (!element && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0], json, true);
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsArray && !t.IsGenericTypeDefinition
                   && (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null);
        }

        static bool IsPlainClass(Type t) => !t.IsValueType && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !typeof(IList).IsAssignableFrom(t);

        /// <summary>Replaces null lists, arrays, events and serializable classes (and strings, when asked) by empty values.</summary>
        public static void FillDefaults(object target, bool strings, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var f in Fields(target.GetType()))
            {
                var t = f.FieldType;
                var value = f.GetValue(target);
                if (value == null)
                {
                    if (t == typeof(string)) value = strings ? "" : null;
                    else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                    else if (!typeof(Object).IsAssignableFrom(t)) value = Activator.CreateInstance(t, true);
                    f.SetValue(target, value);
                }
                if (value is UnityEventBase) continue;
                if (value is IList list)
                {
                    foreach (var item in list)
                        if (item != null && IsPlainClass(item.GetType())) FillDefaults(item, strings, depth + 1);
                }
                else if (value != null && IsPlainClass(t)) FillDefaults(value, strings, depth + 1);
            }
        }

        /// <summary>Copies the serialized fields, remapping references to objects inside the copied hierarchy.</summary>
        public static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(from.GetType())) f.SetValue(to, Clone(f.GetValue(from), map));
        }

        public static object Clone(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case UnityEventBase e: return e.Clone(map);
                case string _: return value;
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(Clone(a.GetValue(i), map), i);
                    return array;
                case IList l:
                    var list = (IList)Activator.CreateInstance(l.GetType());
                    foreach (var item in l) list.Add(Clone(item, map));
                    return list;
            }
            if (value.GetType().IsValueType) return value;
            var copy = Activator.CreateInstance(value.GetType(), true);
            CopyFields(value, copy, map);
            return copy;
        }
    }

    public static class JsonUtility
    {
        sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                Serialization.Fields(objectType, true).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        /// <summary>
        /// Any T is passed to Newtonsoft.Json here, so a top-level array, or a MonoBehaviour or
        /// ScriptableObject type, is attempted. Unity instead throws an ArgumentException for such
        /// types.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            var value = JsonConvert.DeserializeObject<T>(json, settings);
            if (value != null) Serialization.FillDefaults(value, false);
            return value;
        }

        public static string ToJson(object obj, bool prettyPrint = false) =>
            JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
    }
}
