// Stand-in for UnityEngine.WWW, Caching and AssetBundle (Unity is not run here). WWW reads file paths (file:// or plain)
// and loopback http only; any other host fails as an unreachable one. The coroutine runner waits on isDone.
// An asset bundle here is a zip archive: each entry is an asset named by its file name without extension.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient s_http = new HttpClient();
        readonly Task _load;
        readonly string _url;
        byte[] _bytes;
        string _error;
        AssetBundle _bundle;
        Texture2D _texture;

        public WWW(string url) : this(url, null) { }

        WWW(string url, int? version)
        {
            _url = url;
            _load = Task.Run(async () =>
            {
                if (version != null && (_bytes = Caching.Find(url, version.Value)) != null) return;
                await Fetch(url).ConfigureAwait(false);
                if (version != null && _error == null) Caching.Store(url, version.Value, _bytes);
            });
        }

        public bool isDone { get { return _load.IsCompleted; } }

        public string error { get { Wait(); return _error; } }
        public byte[] bytes { get { Wait(); return _bytes ?? new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        // An image of the downloaded data (its size read from the PNG or JPEG header).
        public Texture2D texture
        {
            get
            {
                if (_texture == null)
                {
                    _texture = Texture2D.FromImage(bytes);
                    _texture.name = Path.GetFileNameWithoutExtension(_url.Split('?')[0]);
                }
                return _texture;
            }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (_bundle == null && error == null) _bundle = AssetBundle.FromBytes(bytes);
                return _bundle;
            }
        }

        // Downloads the url, or takes it from the cache when that version of it was downloaded before.
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW(url, version);
        }

        public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }

        // Frees the downloaded data, once the download is over.
        public void Dispose()
        {
            Wait();
            _bytes = null;
            _texture = null;
        }

        void Wait() { _load.Wait(); }

        async Task Fetch(string url)
        {
            try
            {
                Uri uri;
                if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.IsFile)
                {
                    string path = uri != null && uri.IsFile ? uri.LocalPath : url;
                    if (File.Exists(path)) _bytes = File.ReadAllBytes(path);
                    else _error = "Couldn't open file " + path;
                    return;
                }
                if ((uri.Scheme != "http" && uri.Scheme != "https") || !IsLoopback(uri.Host))
                {
                    _error = "Cannot resolve destination host";
                    return;
                }
                using (HttpResponseMessage response = await s_http.GetAsync(uri).ConfigureAwait(false))
                {
                    _bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode) _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                _error = e.GetBaseException().Message;
            }
        }

        static bool IsLoopback(string host)
        {
            IPAddress ip;
            return host == "localhost" || (IPAddress.TryParse(host, out ip) && IPAddress.IsLoopback(ip));
        }
    }

    // What WWW.LoadFromCacheOrDownload downloaded, by url and version, kept across runs as Unity keeps its cache: a file
    // a download in Application.persistentDataPath/Caching.
    public static class Caching
    {
        static string FileOf(string url, int version)
        {
            return Path.Combine(Application.persistentDataPath, "Caching", version + " " + Uri.EscapeDataString(url));
        }

        internal static void Store(string url, int version, byte[] data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FileOf(url, version)));
            File.WriteAllBytes(FileOf(url, version), data);
        }

        internal static byte[] Find(string url, int version)
        {
            return File.Exists(FileOf(url, version)) ? File.ReadAllBytes(FileOf(url, version)) : null;
        }

        public static bool IsVersionCached(string url, int version) { return Find(url, version) != null; }
    }

    public class AssetBundle : Object
    {
        readonly Dictionary<string, KeyValuePair<string, byte[]>> _entries = new Dictionary<string, KeyValuePair<string, byte[]>>();
        bool _unloaded;

        // The bundle in the data, or null (with an error in the log, as Unity does) when the data is no bundle.
        internal static AssetBundle FromBytes(byte[] data)
        {
            try
            {
                var bundle = new AssetBundle { name = "" };
                using (var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry e in zip.Entries.Where(e => e.Name != ""))
                    {
                        using (var s = e.Open())
                        using (var m = new MemoryStream())
                        {
                            s.CopyTo(m);
                            bundle._entries[Path.GetFileNameWithoutExtension(e.Name)] = new KeyValuePair<string, byte[]>(Path.GetExtension(e.Name).ToLowerInvariant(), m.ToArray());
                        }
                    }
                }
                return bundle;
            }
            catch (InvalidDataException)
            {
                Debug.LogError("The asset bundle can't be loaded because it is not a valid bundle.");
                return null;
            }
        }

        public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
        {
            return new AssetBundleCreateRequest { assetBundle = FromBytes(binary), isDone = true };
        }

        public Object Load(string name) { return Load(name, typeof(Object)); }

        // The named asset as the type asked for (or, untyped, as its file extension says): text as a TextAsset, an image
        // as a Texture2D, other art as a blank placeholder of its type; null when the bundle holds no such name.
        public Object Load(string name, Type type)
        {
            KeyValuePair<string, byte[]> entry;
            if (_unloaded || !_entries.TryGetValue(name, out entry)) return null;
            if (type == typeof(Object) || type == typeof(Texture)) type = TypeOf(entry.Key);
            Object asset;
            if (type == typeof(TextAsset)) asset = new TextAsset { text = Encoding.UTF8.GetString(entry.Value) };
            else if (type == typeof(Texture2D)) asset = Texture2D.FromImage(entry.Value);
            else if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
                asset = (Object)Activator.CreateInstance(type, true);
            else return null;
            asset.name = name;
            return asset;
        }

        static Type TypeOf(string extension)
        {
            switch (extension)
            {
                case ".png": case ".jpg": case ".jpeg": return typeof(Texture2D);
                case ".wav": case ".ogg": case ".mp3": return typeof(AudioClip);
                case ".mat": return typeof(Material);
                default: return typeof(TextAsset);
            }
        }

        // Frees the bundle's data; the assets loaded from it stay (the game only passes false).
        public void Unload(bool unloadAllLoadedObjects)
        {
            _unloaded = true;
            _entries.Clear();
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }
}
