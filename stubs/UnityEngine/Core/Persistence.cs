// Stand-in for Unity's PlayerPrefs (kept in a file under Application.persistentDataPath) and JsonUtility
// (public and [SerializeField] fields; keys missing from the text keep the object's initial values).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static string File { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static JsonObject Load()
        {
            return System.IO.File.Exists(File) ? JsonNode.Parse(System.IO.File.ReadAllText(File)).AsObject() : new JsonObject();
        }

        /// <summary>
        /// Every Set rewrites the file at once; Unity holds changes in memory until quit or
        /// PlayerPrefs.Save.
        /// </summary>
        static void Set(string key, JsonNode value)
        {
            JsonObject all = Load();
            all[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            System.IO.File.WriteAllText(File, all.ToJsonString());
        }

        static T Get<T>(string key, T defaultValue)
        {
            JsonObject all = Load();
            return all.ContainsKey(key) ? all[key].GetValue<T>() : defaultValue;
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
    }

    public static class JsonUtility
    {
        static IEnumerable<FieldInfo> Fields(Type t)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                    yield return f;
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            JsonObject o = new JsonObject();
            // Nested values use JsonSerializer defaults, which read public properties and skip
            // fields, while Unity serialises the fields of nested [Serializable] classes.
            foreach (FieldInfo f in Fields(obj.GetType()))
                o[f.Name] = JsonSerializer.SerializeToNode(f.GetValue(obj), f.FieldType);
            return o.ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });
        }

        public static T FromJson<T>(string json)
        {
            T obj = (T)Activator.CreateInstance(typeof(T), true);
            JsonObject o = JsonNode.Parse(json).AsObject();
            foreach (FieldInfo f in Fields(typeof(T)))
                if (o.ContainsKey(f.Name))
                    f.SetValue(obj, o[f.Name].Deserialize(f.FieldType));
            return obj;
        }
    }
}
