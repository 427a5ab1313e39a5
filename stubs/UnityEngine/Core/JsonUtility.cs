// Stand-in for Unity's JsonUtility (engine host; see README): handed on to Newtonsoft.Json with Unity's field rules.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (!string.IsNullOrEmpty(json)) JsonConvert.PopulateObject(json, objectToOverwrite, UnityJson.Settings);
        }
    }

    internal static class UnityJson
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new Resolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Culture = CultureInfo.InvariantCulture,
        };

        private sealed class Resolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                SerializedFields.Of(objectType).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                var f = (FieldInfo)member;
                p.PropertyName = f.Name;
                p.Readable = p.Writable = true;
                p.Ignored = false;
                if (typeof(Object).IsAssignableFrom(f.FieldType)) p.Converter = ObjectRef.Instance;
                var elem = f.FieldType.IsArray ? f.FieldType.GetElementType()
                    : f.FieldType.IsGenericType ? f.FieldType.GetGenericArguments()[0] : null;
                if (elem != null && typeof(Object).IsAssignableFrom(elem)) p.ItemConverter = ObjectRef.Instance;
                return p;
            }
        }

        // Unity object references: written as {"instanceID": n}; read from a Resources path string (asset files) or as null.
        private sealed class ObjectRef : JsonConverter
        {
            internal static readonly ObjectRef Instance = new ObjectRef();
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object o && o ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var token = JToken.Load(reader);
                return token.Type == JTokenType.String ? Resources.Load((string)token, objectType) : null;
            }
        }
    }

    // Stand-in for Unity's PlayerPrefs: a JSON file <data folder>/playerprefs.json, read lazily, written on Save and on quit.
    public static class PlayerPrefs
    {
        private static readonly object s_Lock = new object();
        private static Dictionary<string, object> s_Data;

        private static string FilePath => System.IO.Path.Combine(EngineHost.Engine.DataFolder, "playerprefs.json");

        private static Dictionary<string, object> Data
        {
            get
            {
                if (s_Data != null) return s_Data;
                s_Data = new Dictionary<string, object>();
                if (System.IO.File.Exists(FilePath))
                {
                    try
                    {
                        foreach (var p in JObject.Parse(System.IO.File.ReadAllText(FilePath)).Properties())
                            s_Data[p.Name] = p.Value.Type == JTokenType.Integer ? (object)(int)p.Value
                                : p.Value.Type == JTokenType.Float ? (object)(float)p.Value : (string)p.Value;
                    }
                    catch (Exception e) { Debug.LogWarning("PlayerPrefs file unreadable: " + e.Message); }
                }
                return s_Data;
            }
        }

        private static void Set(string key, object value) { lock (s_Lock) Data[key] = value; }
        private static T Get<T>(string key, T defaultValue)
        {
            lock (s_Lock) return Data.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key) => Get(key, 0);
        public static string GetString(string key) => Get(key, "");
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public static bool HasKey(string key) { lock (s_Lock) return Data.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (s_Lock) Data.Remove(key); }
        public static void DeleteAll() { lock (s_Lock) Data.Clear(); }

        public static void Save()
        {
            lock (s_Lock)
            {
                var o = new JObject();
                foreach (var kv in Data) o[kv.Key] = JToken.FromObject(kv.Value);
                System.IO.Directory.CreateDirectory(EngineHost.Engine.DataFolder);
                System.IO.File.WriteAllText(FilePath, o.ToString());
            }
        }

        internal static void Reset() { lock (s_Lock) s_Data = null; }
    }
}
