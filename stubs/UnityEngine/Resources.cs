// Stand-in for UnityEngine.Resources and TextAsset (Unity is not run here): text assets are read from src/Resources
// (copied beside the program), prefabs come from the host's prefab table, other assets are blank placeholders (untyped,
// those the host's Art table names).
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; internal set; }
        public byte[] bytes { get { return Encoding.UTF8.GetBytes(text ?? ""); } }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static string TextFile(string path)
        {
            string full = Path.Combine(Host.ResourcesPath, path.Replace('/', Path.DirectorySeparatorChar));
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string name = Path.GetFileName(full);
            return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == name && !f.EndsWith(".cs")).OrderBy(f => f).FirstOrDefault();
        }

        static TextAsset ReadText(string file)
        {
            return new TextAsset { name = Path.GetFileNameWithoutExtension(file), text = File.ReadAllText(file) };
        }

        public static Object Load(string path)
        {
            string file = TextFile(path);
            if (file != null) return ReadText(file);
            return Host.Art.TryGetValue(path, out Type art) ? Load(path, art) : Host.LoadPrefab(path);
        }

        public static Object Load(string path, Type type)
        {
            if (type == typeof(TextAsset))
            {
                string file = TextFile(path);
                return file == null ? null : ReadText(file);
            }
            if (type == typeof(GameObject)) return Host.LoadPrefab(path);
            if (typeof(Component).IsAssignableFrom(type)) return Host.LoadPrefab(path)?.GetComponent(type);
            if (type == typeof(Object)) return Load(path);
            if (type.IsAbstract) return null;
            // Any non-abstract type gives a new blank asset even when no resource exists at that
            // path, where Unity returns null for a missing resource.
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = path.Substring(path.LastIndexOf('/') + 1);
            return asset;
        }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        // Everything in the folder and its subfolders.
        public static Object[] LoadAll(string path, Type type)
        {
            if (type == typeof(GameObject))
                return Host.Prefabs.Keys.Where(k => k.StartsWith(path + "/")).Select(k => (Object)Host.LoadPrefab(k)).ToArray();
            string dir = Path.Combine(Host.ResourcesPath, path.Replace('/', Path.DirectorySeparatorChar));
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".cs")).OrderBy(f => f).Select(f => (Object)ReadText(f)).ToArray();
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(TextAsset)); }

        /// <summary>
        /// Does nothing here, unlike Unity, which unloads the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object asset) { }

        /// <summary>
        /// The operation is finished at once, where Unity unloads in the background and completes
        /// later.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
    }
}
