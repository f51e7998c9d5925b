// Stand-in for UnityEngine's renderers, materials, textures and meshes (Unity is not run here): plain objects that keep
// what the code sets; art is a blank placeholder.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;
        [field: SerializeField] public Material sharedMaterial { get; set; }

        // As in Unity, reading material gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                // The copy keeps the shared material's name unchanged, whereas Unity names a
                // renderer's own copy with " (Instance)" after the original name.
                if (sharedMaterial == null || sharedMaterial.owner != this) sharedMaterial = new Material(sharedMaterial) { owner = this };
                return sharedMaterial;
            }
            set { sharedMaterial = value; }
        }

        // A blank placeholder draws no mesh: its box is the point at the object's position.
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
    }

    public class Material : Object
    {
        internal Renderer owner;
        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        readonly Dictionary<string, Vector2> _scales = new Dictionary<string, Vector2>();

        internal Material() { name = ""; }

        public Material(Material source)
        {
            if (source == null) { name = ""; return; }
            name = source.name;
            _colors = new Dictionary<string, Color>(source._colors);
            _textures = new Dictionary<string, Texture>(source._textures);
            _floats = new Dictionary<string, float>(source._floats);
            _scales = new Dictionary<string, Vector2>(source._scales);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public void SetColor(string propertyName, Color value) { _colors[propertyName] = value; }
        Color GetColor(string propertyName) { return _colors.TryGetValue(propertyName, out Color c) ? c : Color.white; }
        public void SetTexture(string propertyName, Texture value) { _textures[propertyName] = value; }
        Texture GetTexture(string propertyName) { return _textures.TryGetValue(propertyName, out Texture t) ? t : null; }
        public void SetFloat(string propertyName, float value) { _floats[propertyName] = value; }
        public void SetTextureScale(string propertyName, Vector2 scale) { _scales[propertyName] = scale; }
    }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public enum RenderTextureFormat { ARGB32, Depth, ARGBHalf, Default = 7 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        // Unity's size for a texture made without one, and for data it cannot read as an image.
        internal Texture2D() : this(8, 8) { }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            name = "";
        }

        // Reads the size from a PNG or JPEG header, as Unity's image loading does; other data gives the 8x8 placeholder.
        internal static Texture2D FromImage(byte[] data)
        {
            if (data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
                return new Texture2D(BigEndian(data, 16, 4), BigEndian(data, 20, 4));
            if (data != null && data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int i = 2; i + 9 < data.Length && data[i] == 0xFF;)
                {
                    byte marker = data[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                        return new Texture2D(BigEndian(data, i + 7, 2), BigEndian(data, i + 5, 2));
                    i += 2 + BigEndian(data, i + 2, 2);
                }
            }
            return new Texture2D();
        }

        static int BigEndian(byte[] data, int at, int count)
        {
            int v = 0;
            for (int i = 0; i < count; i++) v = (v << 8) | data[at + i];
            return v;
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The pool only grows: unlike Unity, which destroys temporary textures left unused for a
        /// few frames, nothing here ever drops a released texture.
        /// </summary>
        static readonly List<RenderTexture> s_temporaryPool = new List<RenderTexture>();
        internal readonly int depth;
        internal readonly RenderTextureFormat format;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
            name = "";
        }

        public bool useMipMap { get; set; }

        // Hands out a free pooled texture of that size, or a new one; ReleaseTemporary puts it back.
        public static RenderTexture GetTemporary(int width, int height)
        {
            RenderTexture rt = s_temporaryPool.Find(t => t.width == width && t.height == height);
            if (rt == null) return new RenderTexture(width, height, 0, RenderTextureFormat.Default);
            s_temporaryPool.Remove(rt);
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !s_temporaryPool.Contains(temp)) s_temporaryPool.Add(temp);
        }
    }

    public class Mesh : Object
    {
        public Mesh() { name = ""; }

        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Color[] colors { get; set; } = new Color[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector3[] normals { get; set; } = new Vector3[0];

        // Each vertex's normal: the normalized sum of the normals of the triangles that use it.
        public void RecalculateNormals()
        {
            var n = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                Vector3 face = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                n[a] += face;
                n[b] += face;
                n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }
    }

    public class MeshFilter : Component
    {
        [field: SerializeField] public Mesh mesh { get; set; }
    }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 center { get; set; }
        public Vector3 size { get; set; }
        public Vector3 extents { get { return size * 0.5f; } set { size = value * 2f; } }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    // Colour and alpha keys along 0..1 (set in the inspector in Unity); a new gradient is white throughout, as in Unity.
    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            float a = 1f;
            if (colorKeys != null && colorKeys.Length > 0)
            {
                var keys = new List<GradientColorKey>(colorKeys);
                keys.Sort((x, y) => x.time.CompareTo(y.time));
                int i = Span(keys.ConvertAll(k => k.time), time, out float f);
                c = Color.Lerp(keys[i].color, keys[Math.Min(i + 1, keys.Count - 1)].color, f);
            }
            if (alphaKeys != null && alphaKeys.Length > 0)
            {
                var keys = new List<GradientAlphaKey>(alphaKeys);
                keys.Sort((x, y) => x.time.CompareTo(y.time));
                int i = Span(keys.ConvertAll(k => k.time), time, out float f);
                a = Mathf.Lerp(keys[i].alpha, keys[Math.Min(i + 1, keys.Count - 1)].alpha, f);
            }
            return new Color(c.r, c.g, c.b, a);
        }

        // The key at or before time, and how far time lies towards the next key.
        static int Span(List<float> times, float time, out float f)
        {
            f = 0f;
            if (time <= times[0]) return 0;
            for (int i = 0; i + 1 < times.Count; i++)
            {
                if (time > times[i + 1]) continue;
                f = times[i + 1] > times[i] ? (time - times[i]) / (times[i + 1] - times[i]) : 1f;
                return i;
            }
            return times.Count - 1;
        }
    }
}
