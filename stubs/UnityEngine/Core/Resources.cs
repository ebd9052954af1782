// Stand-in for the Unity engine: Resources. Text and image files come from the resources/ folder; a prefab is
// built in code by the host (RegisterPrefab), as is other art the code loads untyped (RegisterAsset); other missing
// art is a blank placeholder object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
    public class TextAsset : Object {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
        public byte[] bytes { get { return data; } }
        public override string ToString() { return text; }
    }

    public static class Resources {
        static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, GameObject> built = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static string folder;

        /// <summary>Stand-in only: the folder of files Resources.Load reads (default: the first "resources" folder found upwards from the program).</summary>
        public static string Folder {
            get {
                if (folder != null) return folder;
                for (string d = AppDomain.CurrentDomain.BaseDirectory; d != null; d = Path.GetDirectoryName(d))
                    if (Directory.Exists(Path.Combine(d, "resources"))) return folder = Path.Combine(d, "resources");
                return folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resources");
            }
            set { folder = value; }
        }

        /// <summary>Stand-in only: the host builds the prefab at this path in code, as the project's prefab holds it.</summary>
        public static void RegisterPrefab(string path, Func<GameObject> build) { prefabs[Norm(path)] = build; built.Remove(Norm(path)); }

        /// <summary>Stand-in only: the host gives the asset (a texture, a material) at this path, as the project's art holds it.</summary>
        public static void RegisterAsset(string path, Object asset) { assets[Norm(path)] = asset; }

        static string Norm(string p) { return p.Replace('\\', '/').Trim('/'); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type type) {
            path = Norm(path);
            if (assets.TryGetValue(path, out Object art) && type.IsInstanceOfType(art)) return art;
            if (type == typeof(GameObject) || type == typeof(Object)) {
                if (prefabs.TryGetValue(path, out var build)) {
                    if (!built.TryGetValue(path, out GameObject g) || g == null) {
                        var made = GameObject.buildingAsset = new List<GameObject>();
                        try { g = build(); }
                        finally { GameObject.buildingAsset = null; }
                        foreach (GameObject part in made) part.isAsset = part == g;
                        g.name = path.Split('/').Last();
                        g.dontDestroyOnLoad = true;
                        built[path] = g;
                    }
                    return g;
                }
                if (type == typeof(GameObject)) return null;
            }
            string file = FindFile(path);
            if (typeof(TextAsset).IsAssignableFrom(type) || (type == typeof(Object) && file != null && !IsImage(file)))
                return file != null ? new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) } : null;
            // A path with no image file still gives a blank 2x2 texture here, and a Sprite over it
            // below, where Unity returns null for a path with no asset.
            if (type == typeof(Texture2D) || type == typeof(Texture) || (type == typeof(Object) && file != null)) {
                var t = new Texture2D(2, 2) { name = path.Split('/').Last() };
                if (file != null) t.LoadImage(File.ReadAllBytes(file));
                return t;
            }
            if (type == typeof(Sprite)) {
                var t = (Texture2D)Load(path, typeof(Texture2D));
                return Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));
            }
            // An untyped path with no file or registered art gives a new Material named after the
            // path, and any other missing concrete non-component type gives a new instance, where
            // Unity returns null.
            if (type == typeof(Object)) type = typeof(Material);
            if (type.IsAbstract || typeof(Component).IsAssignableFrom(type)) return null;
            var placeholder = (Object)Activator.CreateInstance(type, true);
            placeholder.name = path.Split('/').Last();
            return placeholder;
        }

        static bool IsImage(string f) { string e = Path.GetExtension(f).ToLowerInvariant(); return e == ".png" || e == ".jpg" || e == ".jpeg"; }
        static string FindFile(string path) {
            string baseName = Path.Combine(Folder, path);
            string dir = Path.GetDirectoryName(baseName);
            if (!Directory.Exists(dir)) return null;
            string stem = Path.GetFileName(baseName);
            return Directory.GetFiles(dir).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), stem, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Finishes at once and frees nothing, unlike Unity, which unloads unreferenced assets over
        /// the following frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
    }
}
