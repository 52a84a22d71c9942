// Stand-in for UnityEngine.AssetBundle (not the real engine): reads the placeholder bundle's plain text form, one asset a
// line ('#' comments, blank lines ignored): "GameObject <name> [Component ...] [Component.field[.field ...]=value ...]"
// (deeper indent = child of the line above with less indent; a value is an enum member's name or another asset of the
// bundle by its name), "ScriptableObject <name> <Type>" (a blank one of that type), or "Sprite <name>". Prefabs are
// assets (IsAsset).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public partial class AssetBundle : Object
    {
        private static readonly List<AssetBundle> s_loaded = new List<AssetBundle>();
        private readonly List<Object> m_assets = new List<Object>();

        /// <summary>
        /// Reads the stream as UTF-8 text in the line format described above, not as Unity's binary
        /// bundle format, and leaves the stream open for the caller.
        /// </summary>
        public static AssetBundle LoadFromStream(Stream stream)
        {
            if (stream == null) return null;
            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true)) return Parse(reader.ReadToEnd());
        }
        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles()
        {
            lock (s_loaded) { s_loaded.RemoveAll(b => !b); return s_loaded.ToArray(); }
        }

        public bool Contains(string name) => Find(name, typeof(Object)) != null;
        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public Object LoadAsset(string name, Type type)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("The input asset name cannot be null or empty.");
            return Find(name, type);
        }
        public T[] LoadAllAssets<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var a in LoadAllAssets(typeof(T))) list.Add((T)a);
            return list.ToArray();
        }
        public Object[] LoadAllAssets(Type type)
        {
            var list = new List<Object>();
            foreach (var a in m_assets) { var o = As(a, type); if (o != null) list.Add(o); }
            return list.ToArray();
        }

        private Object Find(string name, Type type)
        {
            string n = Path.GetFileNameWithoutExtension(name);
            foreach (var a in m_assets)
                if (a && (string.Equals(a.name, n, StringComparison.OrdinalIgnoreCase) || string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase)))
                {
                    var o = As(a, type);
                    if (o != null) return o;
                }
            return null;
        }

        private static Object As(Object asset, Type type)
        {
            if (!asset) return null;
            if (type.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            if (asset is Sprite s && type.IsAssignableFrom(typeof(Texture2D))) return s.texture;
            return null;
        }

        private static AssetBundle Parse(string text)
        {
            var bundle = new AssetBundle();
            var stack = new List<KeyValuePair<int, GameObject>>();
            var settings = new List<(GameObject go, string setting, int lineNo)>();
            int lineNo = 0;
            foreach (var raw in text.Replace("\r", "").Split('\n'))
            {
                lineNo++;
                string line = raw.Replace("\t", "    ");
                int hash = line.IndexOf('#');
                if (hash >= 0 && (hash == 0 || char.IsWhiteSpace(line[hash - 1]))) line = line.Substring(0, hash);
                if (line.Trim().Length == 0) continue;
                int indent = line.Length - line.TrimStart(' ').Length;
                var parts = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string kind = parts[0];
                string assetName = parts.Length > 1 ? parts[1] : "";
                if (kind == "AssetBundle") { bundle.name = assetName; continue; }
                if (assetName.Length == 0) { Debug.LogWarning("AssetBundle text line " + lineNo + ": no name"); continue; }
                while (stack.Count > 0 && stack[stack.Count - 1].Key >= indent) stack.RemoveAt(stack.Count - 1);

                if (kind == "GameObject")
                {
                    GameObject go;
                    if (stack.Count == 0)
                    {
                        go = Host.NewPrefab(assetName);
                        bundle.m_assets.Add(go);
                    }
                    else
                    {
                        go = new GameObject(assetName, true);
                        go.transform.SetParent(stack[stack.Count - 1].Value.transform, false);
                        go.m_isAsset = false;
                    }
                    for (int i = 2; i < parts.Length; i++)
                    {
                        if (parts[i].Contains("=")) { settings.Add((go, parts[i], lineNo)); continue; }
                        var t = ResolveType(parts[i], typeof(Component));
                        if (t == null) Debug.LogWarning("AssetBundle text line " + lineNo + ": unknown component " + parts[i]);
                        else go.AddComponent(t);
                    }
                    stack.Add(new KeyValuePair<int, GameObject>(indent, go));
                    continue;
                }
                if (indent > 0 && stack.Count > 0) { Debug.LogWarning("AssetBundle text line " + lineNo + ": only GameObjects nest"); continue; }
                if (kind == "Sprite")
                {
                    // A Sprite line gets a blank 64×64 texture in this stub. A Unity bundle holds
                    // the sprite's real image data.
                    var tex = new Texture2D(64, 64) { name = assetName };
                    var sprite = Sprite.Create(tex, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
                    sprite.name = assetName;
                    bundle.m_assets.Add(sprite);
                    continue;
                }
                if (kind == "ScriptableObject" && parts.Length > 2 && ResolveType(parts[2], typeof(ScriptableObject)) is Type soType)
                {
                    var so = ScriptableObject.CreateInstance(soType);
                    so.name = assetName;
                    bundle.m_assets.Add(so);
                    continue;
                }
                Debug.LogWarning("AssetBundle text line " + lineNo + ": cannot make a " + kind);
            }
            foreach (var (go, setting, settingLine) in settings)
                if (!bundle.Set(go, setting)) Debug.LogWarning("AssetBundle text line " + settingLine + ": cannot set " + setting);
            lock (s_loaded) s_loaded.Add(bundle);
            return bundle;
        }

        // "Component.field[.field ...]=value" on a GameObject: the value is an enum member or an asset of this bundle.
        private bool Set(GameObject go, string setting)
        {
            int eq = setting.IndexOf('=');
            string[] path = setting.Substring(0, eq).Split('.');
            string value = setting.Substring(eq + 1);
            var componentType = ResolveType(path[0], typeof(Component));
            object target = componentType != null ? go.GetComponent(componentType) : null;
            for (int i = 1; target != null && i < path.Length - 1; i++) target = target.GetType().GetField(path[i])?.GetValue(target);
            var field = path.Length > 1 ? target?.GetType().GetField(path[path.Length - 1]) : null;
            if (field == null) return false;
            object parsed = field.FieldType.IsEnum && Enum.TryParse(field.FieldType, value, out object member) ? member
                : typeof(Object).IsAssignableFrom(field.FieldType) ? Find(value, field.FieldType) : null;
            if (parsed == null) return false;
            field.SetValue(target, parsed);
            return true;
        }

        private static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

        // Exact full-name match first, then a simple-name match, over every loaded assembly (found types are cached).
        public static Type ResolveType(string name, Type baseType)
        {
            string key = baseType.FullName + ":" + name;
            lock (s_types) if (s_types.TryGetValue(key, out var known)) return known;
            return Search(name, baseType, key) ?? (LoadReferences() ? Search(name, baseType, key) : null);
        }

        // Loads the not-yet-loaded assemblies that loaded ones reference (the game's assembly may not be touched yet).
        private static bool LoadReferences()
        {
            bool any = false;
            var loaded = new HashSet<string>();
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies()) loaded.Add(a.GetName().Name);
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var r in a.GetReferencedAssemblies())
                    if (loaded.Add(r.Name))
                        try { System.Reflection.Assembly.Load(r); any = true; } catch { }
            return any;
        }

        private static Type Search(string name, Type baseType, string key)
        {
            Type simple = null, exact = null;
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var t in Host.SafeTypes(a))
                {
                    if (t.IsAbstract || (t.FullName != name && t.Name != name) || !baseType.IsAssignableFrom(t)) continue;
                    if (t.FullName == name) exact = t;
                    else simple = simple ?? t;
                }
            var found = exact ?? simple;
            if (found != null) lock (s_types) s_types[key] = found;
            return found;
        }
    }
}
