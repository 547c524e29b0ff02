// Stand-in for Unity's Application, PlayerPrefs, JsonUtility and SceneManager. The data folder
// (persistentDataPath, which also holds the PlayerPrefs file) is chosen by the environment
// variable GAME_DATA_DIR; the scene a LoadScene names is built by the start program.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "slingshot-game");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>
        /// Fixed here, whereas Unity reports the version set in the build's player settings.
        /// </summary>
        public static string version = "1.0.0";
        public static int targetFrameRate = -1;
        /// <summary>
        /// Always false in this stub, whereas Unity gives true when running on a phone or tablet.
        /// </summary>
        public static bool isMobilePlatform => false;

        // Set by Quit; the start program ends when it sees it.
        public static bool quitRequested { get; private set; }
        public static void Quit() => quitRequested = true;

        // No browser here: the last address asked for is kept for the start program to print.
        public static string openedURL { get; private set; }
        public static void OpenURL(string url) => openedURL = url;
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonNode> _prefs;
        private static string _file;

        private static Dictionary<string, JsonNode> Prefs
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "playerprefs.json");
                if (_prefs == null || file != _file)
                {
                    _file = file;
                    _prefs = new Dictionary<string, JsonNode>();
                    if (File.Exists(file) && JsonNode.Parse(File.ReadAllText(file)) is JsonObject obj)
                        foreach (var pair in obj) _prefs[pair.Key] = pair.Value?.DeepClone();
                }
                return _prefs;
            }
        }

        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) =>
            Prefs.TryGetValue(key, out JsonNode n) && n is JsonValue v && v.TryGetValue(out int i) ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) =>
            Prefs.TryGetValue(key, out JsonNode n) && n is JsonValue v && v.TryGetValue(out float f) ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") =>
            Prefs.TryGetValue(key, out JsonNode n) && n is JsonValue v && v.TryGetValue(out string s) ? s : defaultValue;
        /// <summary>
        /// Each Set and DeleteKey here rewrites the whole file at once through Save, whereas Unity
        /// keeps changes in memory until Save is called or the application quits.
        /// </summary>
        public static void SetInt(string key, int value) { Prefs[key] = JsonValue.Create(value); Save(); }
        public static void SetFloat(string key, float value) { Prefs[key] = JsonValue.Create(value); Save(); }
        public static void SetString(string key, string value) { Prefs[key] = JsonValue.Create(value); Save(); }
        public static void DeleteKey(string key) { Prefs.Remove(key); Save(); }

        public static void Save()
        {
            var obj = new JsonObject();
            foreach (var pair in Prefs) obj[pair.Key] = pair.Value?.DeepClone();
            File.WriteAllText(_file, obj.ToJsonString());
        }
    }

    // Public fields (and [SerializeField] ones) of [Serializable] types, as Unity writes them.
    public static class JsonUtility
    {
        public static string ToJson(object obj) => obj == null ? "" : Write(obj).ToJsonString();

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            return (T)Read(JsonNode.Parse(json), typeof(T), null);
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null))
                    yield return f;
        }

        private static JsonNode Write(object value)
        {
            switch (value)
            {
                case null: return null;
                case string s: return JsonValue.Create(s);
                case bool b: return JsonValue.Create(b);
                case Enum e: return JsonValue.Create(Convert.ToInt64(e));
                case float f: return JsonValue.Create(f);
                case double d: return JsonValue.Create(d);
                case IList list:
                    var array = new JsonArray();
                    foreach (object item in list) array.Add(Write(item));
                    return array;
            }
            if (value.GetType().IsPrimitive) return JsonValue.Create(Convert.ToInt64(value));
            var obj = new JsonObject();
            foreach (FieldInfo f in Fields(value.GetType()))
                obj[f.Name] = Write(f.GetValue(value));
            return obj;
        }

        private static object Read(JsonNode node, Type type, object existing)
        {
            if (node == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(string)) return node.GetValue<string>();
            if (type == typeof(bool)) return node.GetValue<bool>();
            if (type.IsEnum) return Enum.ToObject(type, node.GetValue<long>());
            if (type.IsPrimitive) return Convert.ChangeType(node.GetValue<double>(), type);
            if (type.IsArray)
            {
                var items = (JsonArray)node;
                Array array = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(Read(items[i], type.GetElementType(), null), i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (JsonNode item in (JsonArray)node) list.Add(Read(item, type.GetGenericArguments()[0], null));
                return list;
            }
            // As Unity does, a type without a constructor taking no parameters is made without one.
            object obj = existing ?? (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null
                ? RuntimeHelpers.GetUninitializedObject(type) : Activator.CreateInstance(type, true));
            if (node is JsonObject fields)
                foreach (FieldInfo f in Fields(type))
                    if (fields.TryGetPropertyValue(f.Name, out JsonNode value))
                        f.SetValue(obj, Read(value, f.FieldType, null));
            return obj;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The scene is swapped after the current frame, as Unity does.
        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);
    }
}
