// Stand-in for the Unity engine (UnityEngine): AssetBundle and AssetBundleManifest in a plain text format of the stand-in's own.
//
// A bundle file is UTF-8 text, one entry a line; blank lines and lines starting with '#' are skipped:
//   name common.unity3d              the bundle's name (optional; else the file name, e.g. common.unity3d)
//   asset FontSet                    an asset: a blank GameObject named after it (path and extension dropped)
//     obj en                         a child object; nesting follows the indent (two spaces a level)
//       obj Bold Text                words after the object's name: component type names (any loaded
//                                    assembly, so project components work too), or tag=X, layer=UI|5, active=false
//   asset UVAniHHRDAdd.shader Shader a non-GameObject asset of that type (Shader, Material, Font, TextAsset, Texture2D, Sprite)
//   dep effect1.unity3d common.unity3d   manifest: a bundle and its direct dependencies; any dep line makes
//                                    the asset "AssetBundleManifest" available
// Assets are found by name, case-insensitively; a name also matches a path ending in it, with or without extension.
// A Text component gets a placeholder Font named after its object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        static readonly Dictionary<string, AssetBundle> loaded = new Dictionary<string, AssetBundle>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        readonly List<KeyValuePair<string, Object>> assets = new List<KeyValuePair<string, Object>>();
        bool unloaded;

        AssetBundle() { }

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            return Parse(File.ReadAllBytes(path), Path.GetFileName(path));
        }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
        public Object LoadAsset(string name, Type type)
        {
            if (unloaded || name == null) return null;
            foreach (var a in assets)
                if (type.IsInstanceOfType(a.Value) && Matches(a.Key, name)) return a.Value;
            return null;
        }
        public bool Contains(string name) { return !unloaded && assets.Any(a => Matches(a.Key, name)); }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloaded) return;
            unloaded = true;
            lock (loaded) if (loaded.TryGetValue(name, out var b) && b == this) loaded.Remove(name);
            if (unloadAllLoadedObjects) foreach (var a in assets) EngineHost.DestroyNow(a.Value);
        }
        internal static void UnloadAll() { lock (loaded) { foreach (var b in loaded.Values.ToArray()) b.Unload(false); loaded.Clear(); } }

        static bool Matches(string asset, string wanted)
        {
            string a = asset.ToLowerInvariant(), w = wanted.ToLowerInvariant();
            // The match also runs the other way, so a requested path like ui/fonts/FontSet finds
            // an asset stored as FontSet; Unity finds an asset only by its name or by its full
            // path as built.
            if (a == w || a.EndsWith("/" + w) || w.EndsWith("/" + a)) return true;
            string a2 = Path.ChangeExtension(a, null), w2 = Path.ChangeExtension(w, null);
            return a2 == w2 || a2.EndsWith("/" + w2) || w2.EndsWith("/" + a2);
        }

        internal static AssetBundle Parse(byte[] bytes, string defaultName)
        {
            // Any zero byte in the data gives Unity's read-failure message and null, so binary
            // bundles, which Unity loads, are refused here; only zero-free text gets parsed.
            if (bytes == null || Array.IndexOf(bytes, (byte)0) >= 0)
            {
                Debug.LogError("Failed to read data for the AssetBundle '" + defaultName + "'.");
                return null;
            }
            var bundle = new AssetBundle { name = defaultName };
            var stack = new List<KeyValuePair<int, GameObject>>();
            AssetBundleManifest manifest = null;
            foreach (var raw in EngineHost.DecodeText(bytes).Split('\n'))
            {
                string line = raw.TrimEnd('\r', ' ', '\t');
                string body = line.TrimStart(' ');
                if (body.Length == 0 || body.StartsWith("#")) continue;
                int indent = line.Length - body.Length;
                var words = body.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                string rest = body.Substring(words[0].Length).Trim();
                switch (words[0])
                {
                    case "name":
                        bundle.name = rest;
                        break;
                    case "dep":
                        if (manifest == null) bundle.assets.Add(new KeyValuePair<string, Object>("AssetBundleManifest", manifest = new AssetBundleManifest()));
                        if (words.Length > 1) manifest.Add(words[1], words.Skip(2).ToArray());
                        break;
                    case "asset":
                    case "obj":
                        if (words.Length < 2) break;
                        string shortName = Path.GetFileNameWithoutExtension(words[1]);
                        var extra = words.Skip(2).ToArray();
                        while (stack.Count > 0 && stack[stack.Count - 1].Key >= indent) stack.RemoveAt(stack.Count - 1);
                        if (words[0] == "asset")
                        {
                            stack.Clear();
                            var t = extra.Length == 1 ? Resolve(extra[0]) : null;
                            if (t != null && !typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject))
                            {
                                var asset = (Object)Activator.CreateInstance(t, true);
                                asset.name = shortName;
                                bundle.assets.Add(new KeyValuePair<string, Object>(words[1], asset));
                                break;
                            }
                            var root = Build(shortName, extra, null);
                            bundle.assets.Add(new KeyValuePair<string, Object>(words[1], root));
                            stack.Add(new KeyValuePair<int, GameObject>(indent, root));
                        }
                        else if (stack.Count == 0) Debug.LogWarning("AssetBundle " + bundle.name + ": obj without an asset: " + body);
                        else stack.Add(new KeyValuePair<int, GameObject>(indent, Build(words[1], extra, stack[stack.Count - 1].Value)));
                        break;
                    default:
                        Debug.LogWarning("AssetBundle " + bundle.name + ": unknown line: " + body);
                        break;
                }
            }
            if (bundle.name.Length > 0) lock (loaded)
            {
                if (loaded.ContainsKey(bundle.name))
                {
                    Debug.LogError("The AssetBundle '" + bundle.name + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                    return null;
                }
                loaded[bundle.name] = bundle;
            }
            return bundle;
        }

        static GameObject Build(string name, string[] extra, GameObject parent)
        {
            var g = new GameObject(name, false);
            if (parent != null) { g.transform.parentT = parent.transform; parent.transform.children.Add(g.transform); }
            foreach (var w in extra)
            {
                int eq = w.IndexOf('=');
                if (eq > 0)
                {
                    string key = w.Substring(0, eq), val = w.Substring(eq + 1);
                    if (key == "tag") g.tag = val;
                    else if (key == "layer") g.layer = int.TryParse(val, out var n) ? n : LayerMask.NameToLayer(val);
                    else if (key == "active") g.selfActive = val != "false";
                    continue;
                }
                var t = Resolve(w);
                if (t == null || !typeof(Component).IsAssignableFrom(t)) { Debug.LogWarning("AssetBundle: unknown component type " + w); continue; }
                var c = g.AddComponent(t);
                if (c is UI.Text text) text.font = new Font(name);
            }
            return g;
        }

        // Finds a concrete engine type by name or full name, looking in this assembly first, then in every loaded one.
        static Type Resolve(string typeName)
        {
            lock (types)
            {
                if (types.TryGetValue(typeName, out var found)) return found;
                var asms = AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a == typeof(Object).Assembly ? 0 : 1);
                foreach (var asm in asms)
                {
                    Type[] all;
                    try { all = asm.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { all = e.Types.Where(t => t != null).ToArray(); }
                    found = all.FirstOrDefault(t => (t.Name == typeName || t.FullName == typeName) && !t.IsAbstract && typeof(Object).IsAssignableFrom(t));
                    if (found != null) break;
                }
                return types[typeName] = found;
            }
        }
    }

    public class AssetBundleManifest : Object
    {
        readonly Dictionary<string, string[]> deps = new Dictionary<string, string[]>();
        readonly List<string> bundles = new List<string>();

        internal AssetBundleManifest() { name = "AssetBundleManifest"; }
        internal void Add(string bundle, string[] direct)
        {
            deps[bundle] = direct;
            foreach (var b in new[] { bundle }.Concat(direct)) if (!bundles.Contains(b)) bundles.Add(b);
        }

        public string[] GetDirectDependencies(string assetBundleName)
        {
            return deps.TryGetValue(assetBundleName, out var d) ? (string[])d.Clone() : new string[0];
        }
        public string[] GetAllDependencies(string assetBundleName)
        {
            var all = new List<string>();
            var todo = new Queue<string>(GetDirectDependencies(assetBundleName));
            while (todo.Count > 0)
            {
                var b = todo.Dequeue();
                if (b == assetBundleName || all.Contains(b)) continue;
                all.Add(b);
                foreach (var d in GetDirectDependencies(b)) todo.Enqueue(d);
            }
            return all.ToArray();
        }
    }
}
