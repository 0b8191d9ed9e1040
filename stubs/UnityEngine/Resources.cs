/*
 * Stand-in for the Unity engine's asset side: Resources loads assets from the Resources folder
 * beside the program, where each is stored as JSON of its serialized fields (a prefab as its object
 * tree with each object's components); Serialization copies and writes serialized fields the way
 * the engine's serializer picks them; PlayerPrefs keeps its keys in one JSON file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        internal static bool loadingAsset;
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        /// <summary>The folder the assets are read from.</summary>
        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => As<T>(Load(path));

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var folder = Path.Combine(Root, path);
            if (!Directory.Exists(folder)) return new T[0];
            return Directory.GetFiles(folder, "*.json").OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal)
                .Select(f => As<T>(Load(path + "/" + Path.GetFileNameWithoutExtension(f)))).Where(a => a != null).ToArray();
        }

        /// <summary>
        /// Unlike Unity, where the request finishes on a later frame, this stub loads at once and
        /// returns a request that is already done, so a coroutine that yields it resumes on the
        /// very next frame.
        /// </summary>
        public static ResourceRequest LoadAsync<T>(string path) where T : Object
            => new ResourceRequest { asset = Load<T>(path), isDone = true };

        /// <summary>Every object of type T: the scene's, active or not, then the loaded assets'.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var roots = PlayerLoop.Scene.Concat(cache.Values.OfType<GameObject>().SelectMany(g => g.Tree()));
            return roots.SelectMany(g => new Object[] { g }.Concat(g.components)).Concat(cache.Values).OfType<T>().Distinct().ToArray();
        }

        /// <summary>Forgets the loaded assets, so the next Load reads them afresh.</summary>
        public static void Unload() => cache.Clear();

        /// <summary>The Resources path an asset was loaded from, or null.</summary>
        public static string PathOf(Object asset) => cache.FirstOrDefault(p => ReferenceEquals(p.Value, asset)).Key;

        static T As<T>(Object asset) where T : Object
            => asset is GameObject go && typeof(Component).IsAssignableFrom(typeof(T)) ? go.GetComponent(typeof(T)) as T : asset as T;

        /// <summary>
        /// Unlike Unity, which reads assets built into the player, this stub reads JSON files under
        /// Root, and a path with no file gives null.
        /// </summary>
        static Object Load(string path)
        {
            if (cache.TryGetValue(path, out var cached)) return cached;
            var file = Path.Combine(Root, path + ".json");
            if (!File.Exists(file)) return null;
            var json = JObject.Parse(File.ReadAllText(file));
            bool wasLoading = loadingAsset;
            loadingAsset = true;
            try
            {
                Object asset;
                if (json["type"] == null)
                {
                    var paths = new Dictionary<string, GameObject>();
                    var root = Serialization.ReadTree(json, "", paths);
                    cache[path] = root;
                    Serialization.ReadComponents(json, root, "", paths);
                    asset = root;
                }
                else
                {
                    asset = (Object)Activator.CreateInstance(Serialization.FindType((string)json["type"]), true);
                    cache[path] = asset;
                    Serialization.ReadFields(asset, json, null);
                }
                asset.name = Path.GetFileName(path);
                return asset;
            }
            finally { loadingAsset = wasLoading; }
        }
    }

    /// <summary>The engine's serializer: which fields it keeps, and how they are copied and stored.</summary>
    public static class Serialization
    {
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (; type != null && type != typeof(object); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && Serializable(f.FieldType))
                        yield return f;
        }

        static bool Serializable(Type t)
            => t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
            || (t.IsArray && Serializable(t.GetElementType()))
            || (!t.IsArray && !typeof(Delegate).IsAssignableFrom(t) && (t.IsDefined(typeof(SerializableAttribute), false) || t.Namespace == "UnityEngine" || t.Namespace == "Unity.Mathematics"));

        internal static Type FindType(string name)
            => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).First(t => t != null);

        /// <summary>Copies the serialized fields of src into dst; objects found in map are replaced by their copies.</summary>
        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(src.GetType()))
                f.SetValue(dst, Copy(f.GetValue(src), f.FieldType, map));
        }

        static object Copy(object value, Type type, Dictionary<Object, Object> map)
        {
            if (value == null || type.IsPrimitive || type.IsEnum || value is string) return value;
            if (value is Object o) return map.TryGetValue(o, out var copy) ? copy : o;
            if (value is Array array)
            {
                var result = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) result.SetValue(Copy(array.GetValue(i), type.GetElementType(), map), i);
                return result;
            }
            var clone = Activator.CreateInstance(value.GetType(), true);
            CopyFields(value, clone, map);
            return clone;
        }

        internal static GameObject ReadTree(JObject json, string path, Dictionary<string, GameObject> paths)
        {
            var types = (json["components"] as JArray ?? new JArray()).Select(c => FindType((string)c["type"])).ToArray();
            var go = new GameObject((string)json["name"] ?? "", types.Where(t => typeof(RectTransform).IsAssignableFrom(t)).ToArray());
            go.SetActive((bool?)json["active"] ?? true);
            paths[path] = go;
            if (json["position"] != null) go.transform.localPosition = json["position"].ToObject<Vector3>();
            if (json["rotation"] != null) go.transform.localRotation = json["rotation"].ToObject<Quaternion>();
            foreach (var type in types.Where(t => !typeof(Transform).IsAssignableFrom(t))) go.Attach(type);
            foreach (JObject child in json["children"] as JArray ?? new JArray())
                ReadTree(child, path + (path == "" ? "" : "/") + (string)child["name"], paths).transform.SetParent(go.transform, false);
            return go;
        }

        internal static void ReadComponents(JObject json, GameObject go, string path, Dictionary<string, GameObject> paths)
        {
            foreach (JObject c in json["components"] as JArray ?? new JArray())
                ReadFields(go.GetComponent(FindType((string)c["type"])), c, paths);
            int i = 0;
            foreach (JObject child in json["children"] as JArray ?? new JArray())
                ReadComponents(child, go.transform.GetChild(i++).gameObject, path + (path == "" ? "" : "/") + (string)child["name"], paths);
        }

        /// <summary>Sets the fields found in json; the others keep their initializers, as in the engine.</summary>
        internal static void ReadFields(object target, JObject json, Dictionary<string, GameObject> paths)
        {
            foreach (var f in Fields(target.GetType()))
                if (json.TryGetValue(f.Name, out var token))
                    f.SetValue(target, Read(token, f.FieldType, f.GetValue(target), paths));
        }

        static object Read(JToken token, Type type, object existing, Dictionary<string, GameObject> paths)
        {
            if (token.Type == JTokenType.Null) return null;
            if (typeof(Object).IsAssignableFrom(type))
            {
                Object found = token["ref"] != null ? paths[(string)token["ref"]] : Resources.Load<Object>((string)token["asset"]);
                return found is GameObject go && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : found;
            }
            if (type.IsArray)
            {
                var items = (JArray)token;
                var array = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(Read(items[i], type.GetElementType(), null, paths), i);
                return array;
            }
            if (token is JObject obj && !type.IsPrimitive)
            {
                var value = existing ?? Activator.CreateInstance(type, true);
                ReadFields(value, obj, paths);
                return value;
            }
            return token.ToObject(type);
        }

        /// <summary>An asset's serialized fields as stored: references to other assets by their Resources path.</summary>
        public static string Write(Object asset)
        {
            var json = (JObject)WriteValue(asset, asset.GetType(), true);
            json.AddFirst(new JProperty("type", asset.GetType().FullName));
            return json.ToString(Formatting.Indented);
        }

        static JToken WriteValue(object value, Type type, bool top = false)
        {
            if (value == null) return JValue.CreateNull();
            if (value is Object o && !top) return new JObject { ["asset"] = Resources.PathOf(o) };
            if (type.IsPrimitive || type.IsEnum || value is string) return new JValue(value);
            if (value is Array array) return new JArray(array.Cast<object>().Select(v => WriteValue(v, type.GetElementType())));
            return new JObject(Fields(value.GetType()).Select(f => new JProperty(f.Name, WriteValue(f.GetValue(value), f.FieldType))));
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JToken> values;
        static string file = "playerprefs.json";

        /// <summary>The file the keys are kept in; the host chooses it.</summary>
        public static string File
        {
            get => file;
            set { file = value; values = null; }
        }

        static Dictionary<string, JToken> Values
            => values ??= System.IO.File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(System.IO.File.ReadAllText(file)) : new Dictionary<string, JToken>();

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v.Type == JTokenType.Integer ? (int)v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v.Type == JTokenType.String ? (string)v : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);

        /// <summary>
        /// Each set rewrites the whole file at once, while Unity keeps changes in memory until
        /// PlayerPrefs.Save is called or the application quits.
        /// </summary>
        static void Set(string key, JToken value)
        {
            Values[key] = value;
            System.IO.File.WriteAllText(file, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }
    }
}
