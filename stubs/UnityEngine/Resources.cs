// Stand-in for the Unity engine: Resources, reading prefabs from Resources/<path>.json (an object with name, active,
// tag, layer, position, rotation, scale, "components" as "type" and "fields", and "children"; {"ref": path} is an
// object of the same prefab, a string in an object-reference field loads that path), TextAssets from .json/.txt,
// and giving blank placeholders for art that has no data file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public static class Resources
    {
        static Dictionary<string, string> index;
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        internal static void Reset() { cache.Clear(); index = null; }

        static string Root()
        {
            string env = Environment.GetEnvironmentVariable("GAME_RESOURCES_PATH");
            if (!string.IsNullOrEmpty(env)) return env;
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory, Path.GetDirectoryName(SourceFile()) })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                    if (Directory.Exists(Path.Combine(d.FullName, "Resources"))) return Path.Combine(d.FullName, "Resources");
            return null;
        }

        static string SourceFile([CallerFilePath] string path = "") => path;

        /// Data files by lower-case path without extension (.json wins over .txt).
        static Dictionary<string, string> Index()
        {
            if (index != null) return index;
            index = new Dictionary<string, string>();
            string root = Root();
            if (root == null) return index;
            foreach (string f in Directory.EnumerateFiles(root, "*.*", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal))
            {
                string ext = Path.GetExtension(f).ToLowerInvariant();
                if (ext != ".json" && ext != ".txt") continue;
                string key = Norm(Path.ChangeExtension(Path.GetRelativePath(root, f), null));
                if (ext == ".json" || !index.ContainsKey(key)) index[key] = f;
            }
            return index;
        }
        static string Norm(string path) => path.Replace('\\', '/').Trim('/').ToLowerInvariant();

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type type)
        {
            string key = Norm(path);
            Index().TryGetValue(key, out string file);
            if (type == typeof(TextAsset))
            {
                if (file == null) return null;
                if (!cache.TryGetValue(key + "|text", out Object ta))
                    cache[key + "|text"] = ta = new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
                return ta;
            }
            bool component = typeof(Component).IsAssignableFrom(type);
            if ((component || type == typeof(GameObject) || type == typeof(Object)) && file != null && file.EndsWith(".json"))
            {
                GameObject go = cache.TryGetValue(key, out Object o) ? (GameObject)o : Prefab(file, key);
                return component ? go.GetComponent(type) : go;
            }
            if (component || type == typeof(GameObject)) return null;
            // For a path whose only data file is .txt, loading without asking for TextAsset
            // reaches this line and gives a blank Texture2D, while Unity would give the TextAsset.
            if (type == typeof(Object) || type == typeof(Texture)) type = typeof(Texture2D);
            if (!cache.TryGetValue(key + "|" + type.FullName, out Object asset))
            {
                // Unity returns null when no asset exists at a path; this stub instead creates and
                // caches a blank object of the requested type, named after the last path segment,
                // for any path that is not a prefab.
                asset = (Object)Activator.CreateInstance(type, true);
                asset.name = key.Substring(key.LastIndexOf('/') + 1);
                cache[key + "|" + type.FullName] = asset;
            }
            return asset;
        }

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type type)
        {
            string dir = Norm(path) + "/";
            // Unity returns every asset of the type in the folder; here, art with no data file is
            // never listed, and for any type other than TextAsset only .json prefabs are loaded.
            return Index().Where(kv => kv.Key.StartsWith(dir) && (type == typeof(TextAsset) || kv.Value.EndsWith(".json")))
                .OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => Load(kv.Key, type)).Where(o => o != null).ToArray();
        }

        /// <summary>
        /// The returned operation is already done and nothing is unloaded, unlike Unity, which
        /// frees unreferenced assets over time.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
        /// <summary>
        /// The body is empty, so the asset stays cached and usable, unlike Unity, which unloads it
        /// from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }

        // ---- prefabs ----
        static GameObject Prefab(string file, string key)
        {
            EngineLoop.templating++;
            try
            {
                var fields = new List<(Component, JObject)>();
                var json = JObject.Parse(File.ReadAllText(file));
                GameObject root = Node(json, Path.GetFileNameWithoutExtension(file), null, fields);
                cache[key] = root;
                foreach (var (c, f) in fields)
                    foreach (JProperty p in f.Properties()) SetMember(c, p.Name, p.Value, root);
                foreach (GameObject g in root.Tree(true))
                    foreach (Component c in g.comps) if (!(c is Transform)) Serialization.CopyFields(c, c, null);
                return root;
            }
            finally { EngineLoop.templating--; }
        }

        static GameObject Node(JObject j, string defaultName, Transform parent, List<(Component, JObject)> fields)
        {
            var g = new GameObject((string)j["name"] ?? defaultName);
            g.activeSelf_ = (bool?)j["active"] ?? true;
            g.tag = (string)j["tag"] ?? g.tag;
            g.layer = (int?)j["layer"] ?? 0;
            Transform t = g.transform;
            if (parent != null) { t._parent = parent; parent.children.Add(t); }
            if (j["position"] != null) t.lp = (Vector3)Convert(j["position"], typeof(Vector3), null);
            if (j["rotation"] != null) t.lr = (Quaternion)Convert(j["rotation"], typeof(Quaternion), null);
            if (j["scale"] != null) t.ls = (Vector3)Convert(j["scale"], typeof(Vector3), null);
            foreach (JObject c in j["components"] ?? new JArray())
            {
                Type type = FindType((string)c["type"]);
                if (type == null) { Debug.LogError("Resources: unknown component type " + c["type"] + " in " + defaultName); continue; }
                Component comp = type == typeof(Transform) ? t : g.AddComponent(type);
                if (c["fields"] is JObject f) fields.Add((comp, f));
            }
            foreach (JObject ch in j["children"] ?? new JArray()) Node(ch, "GameObject", t, fields);
            return g;
        }

        /// A component type by full or simple name, across the loaded assemblies that build on the engine (the game's "Game" too).
        internal static Type FindType(string name)
        {
            if (types.TryGetValue(name, out Type t)) return t;
            try { Assembly.Load("Game"); } catch (Exception) { }
            Assembly engine = typeof(Component).Assembly;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                if (a == engine || a.GetReferencedAssemblies().Any(r => r.Name == engine.GetName().Name))
                    foreach (Type x in a.GetTypes())
                        if (typeof(Component).IsAssignableFrom(x)) { types[x.FullName] = x; types.TryAdd(x.Name, x); }
            return types.TryGetValue(name, out t) ? t : null;
        }

        static void SetMember(object target, string name, JToken value, GameObject root)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, all);
                if (f != null) { f.SetValue(target, Convert(value, f.FieldType, root)); return; }
                PropertyInfo p = t.GetProperty(name, all);
                if (p != null && p.CanWrite) { p.SetValue(target, Convert(value, p.PropertyType, root)); return; }
            }
            Debug.LogWarning("Resources: " + target.GetType().Name + " has no field " + name);
        }

        static object Convert(JToken v, Type t, GameObject root)
        {
            if (v.Type == JTokenType.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (v is JObject r && r["ref"] != null) return Ref(root, (string)r["ref"], t);
                return Load((string)v, t);
            }
            if (t.IsEnum) return v.Type == JTokenType.String ? Enum.Parse(t, (string)v, true) : Enum.ToObject(t, (long)v);
            if (t == typeof(LayerMask)) return (LayerMask)(int)v;
            if (v is JArray a)
            {
                float F(int i) => i < a.Count ? (float)a[i] : 0f;
                if (t == typeof(Vector2)) return new Vector2(F(0), F(1));
                if (t == typeof(Vector3)) return new Vector3(F(0), F(1), F(2));
                if (t == typeof(Vector4)) return new Vector4(F(0), F(1), F(2), F(3));
                if (t == typeof(Color)) return new Color(F(0), F(1), F(2), a.Count > 3 ? F(3) : 1f);
                if (t == typeof(Rect)) return new Rect(F(0), F(1), F(2), F(3));
                if (t == typeof(Quaternion)) return a.Count == 4 ? new Quaternion(F(0), F(1), F(2), F(3)) : Quaternion.Euler(F(0), F(1), F(2));
                Type e = Serialization.Element(t);
                if (e != null)
                {
                    IList list = t.IsArray ? Array.CreateInstance(e, a.Count) : (IList)Activator.CreateInstance(t);
                    for (int i = 0; i < a.Count; i++)
                        if (t.IsArray) list[i] = Convert(a[i], e, root); else list.Add(Convert(a[i], e, root));
                    return list;
                }
            }
            if (v is JObject o && !(t.Namespace ?? "").StartsWith("System"))
            {
                object n = Serialization.Create(t);
                foreach (JProperty p in o.Properties()) SetMember(n, p.Name, p.Value, root);
                return n;
            }
            return v.ToObject(t);
        }

        static object Ref(GameObject root, string path, Type t)
        {
            Transform tr = path == "" ? root.transform : root.transform.Find(path);
            if (tr == null) { Debug.LogError("Resources: no object " + path + " in prefab " + root.name); return null; }
            if (t == typeof(Transform)) return tr;
            if (typeof(Component).IsAssignableFrom(t)) return tr.GetComponent(t);
            return tr.gameObject;
        }
    }
}
