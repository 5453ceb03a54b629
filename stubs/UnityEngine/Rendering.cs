// Stand-in for Unity's rendering, audio and platform classes: materials, shaders, textures, sprites,
// meshes, fonts, renderers, text meshes, audio, GL, Screen, QualitySettings, SystemInfo, Android
// bridge and VR settings. Plain: they keep their values and draw or play nothing.
// Texture2D.LoadImage reads the image's real width and height from its PNG or JPEG header.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, RGBA4444 = 13, BGRA32 = 14 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAlignment { Left, Center, Right }

    public class Shader : Object
    {
        /// <summary>
        /// An unknown name still gives a new shader here, unlike Unity, which returns null when no
        /// shader of that name is found.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        int queue = -1;
        public Shader shader { get; set; }
        Material() { }
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name; queue = source.queue;
            props = new Dictionary<string, object>(source.props); keywords = new HashSet<string>(source.keywords);
        }
        T Get<T>(string n, T d) => props.TryGetValue(n, out var v) && v is T t ? t : d;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
        /// <summary>
        /// An unset queue reads as 2000 here whatever the shader, while Unity reads the shader's
        /// own queue.
        /// </summary>
        public int renderQueue { get => queue < 0 ? 2000 : queue; set => queue = value; }
        /// <summary>
        /// True here only for properties set on this material, plus _Color and _MainTex. Unity
        /// checks the shader's declared properties instead.
        /// </summary>
        public bool HasProperty(string n) => props.ContainsKey(n) || n == "_Color" || n == "_MainTex";
        public void SetFloat(string n, float v) => props[n] = v;
        public float GetFloat(string n) => Get(n, 0f);
        public void SetInt(string n, int v) => props[n] = (float)v;
        public int GetInt(string n) => (int)GetFloat(n);
        public void SetColor(string n, Color v) => props[n] = v;
        public Color GetColor(string n) => Get(n, Color.white);
        public void SetVector(string n, Vector4 v) => props[n] = v;
        public Vector4 GetVector(string n) => Get(n, Vector4.zero);
        public void SetTexture(string n, Texture v) => props[n] = v;
        public Texture GetTexture(string n) => Get<Texture>(n, null);
        public void SetTextureOffset(string n, Vector2 v) => props[n + "_ST.offset"] = v;
        public Vector2 GetTextureOffset(string n) => Get(n + "_ST.offset", Vector2.zero);
        public void SetTextureScale(string n, Vector2 v) => props[n + "_ST.scale"] = v;
        public Vector2 GetTextureScale(string n) => Get(n + "_ST.scale", Vector2.one);
        public void EnableKeyword(string k) => keywords.Add(k);
        public void DisableKeyword(string k) => keywords.Remove(k);
        public bool IsKeywordEnabled(string k) => keywords.Contains(k);
    }

    public class Texture : Object
    {
        static long nextHandle = 1;
        IntPtr handle;
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        // A distinct handle per texture stands for the graphics API's texture id.
        public IntPtr GetNativeTexturePtr() => handle != IntPtr.Zero ? handle : (handle = (IntPtr)nextHandle++);
        internal void SetHandle(IntPtr h) => handle = h;
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        byte[] raw;
        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }
        Texture2D() { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
        {
            this.width = width; this.height = height; this.format = format;
            mipmapCount = mipmap ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
        }
        public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipmap, bool linear, IntPtr nativeTex)
        {
            var t = new Texture2D(width, height, format, mipmap, linear); t.SetHandle(nativeTex); return t;
        }
        public void UpdateExternalTexture(IntPtr nativeTex) => SetHandle(nativeTex);
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
        public bool Resize(int width, int height) { this.width = width; this.height = height; pixels = null; return true; }
        public void LoadRawTextureData(byte[] data) => raw = (byte[])data.Clone();
        /// <summary>
        /// Raw data is kept apart from the pixels here, so SetPixels and LoadImage never change it.
        /// In Unity the raw data is the texture's own pixel memory.
        /// </summary>
        public byte[] GetRawTextureData() => raw ?? new byte[0];

        Color[] Pixels => pixels ??= new Color[Math.Max(0, width * height)];
        public Color GetPixel(int x, int y)
        {
            if (width <= 0 || height <= 0) return Color.clear;
            x = wrapMode == TextureWrapMode.Clamp ? Mathf.Clamp(x, 0, width - 1) : ((x % width) + width) % width;
            y = wrapMode == TextureWrapMode.Clamp ? Mathf.Clamp(y, 0, height - 1) : ((y % height) + height) % height;
            return Pixels[y * width + x];
        }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) Pixels[y * width + x] = c; }
        public Color[] GetPixels() => (Color[])Pixels.Clone();
        public void SetPixels(Color[] c) => Array.Copy(c, Pixels, Math.Min(c.Length, Pixels.Length));
        public Color32[] GetPixels32() => Pixels.Select(c => (Color32)c).ToArray();
        public void SetPixels32(Color32[] c) => SetPixels(c.Select(p => (Color)p).ToArray());

        public bool LoadImage(byte[] data) => LoadImage(data, false);
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            pixels = null;
            if (!ReadImageSize(data, out int w, out int h)) { width = 8; height = 8; return false; }
            // Only the header's width and height are taken. The pixels are not decoded and read
            // back as clear, while Unity decodes the image into them.
            width = w; height = h; format = TextureFormat.RGBA32;
            return true;
        }

        static int BE(byte[] d, int i, int n) { int v = 0; for (int k = 0; k < n; k++) v = (v << 8) | d[i + k]; return v; }
        // PNG: IHDR width/height at bytes 16..23. JPEG: the first start-of-frame marker holds them.
        static bool ReadImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null) return false;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G') { w = BE(d, 16, 4); h = BE(d, 20, 4); return w > 0 && h > 0; }
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            for (int i = 2; i + 9 < d.Length;)
            {
                if (d[i] != 0xFF) return false;
                int m = d[i + 1];
                if (m == 0xFF) { i++; continue; }
                if (m == 0xD8 || m == 0x01 || (m >= 0xD0 && m <= 0xD7)) { i += 2; continue; }
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) { h = BE(d, i + 5, 2); w = BE(d, i + 7, 2); return w > 0 && h > 0; }
                i += 2 + BE(d, i + 2, 2);
            }
            return false;
        }
    }

    public class RenderTexture : Texture
    {
        public int depth { get; set; }
        public int antiAliasing { get; set; } = 1;
        bool created;
        RenderTexture() { }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public bool Create() => created = true;
        public void Release() => created = false;
        public bool IsCreated() => created;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }

    public class Mesh : Object
    {
        readonly Dictionary<int, int[]> indices = new Dictionary<int, int[]>();
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public int[] triangles { get => GetIndices(0); set => indices[0] = value; }
        public int subMeshCount => Math.Max(1, indices.Count == 0 ? 0 : indices.Keys.Max() + 1);
        public Bounds bounds { get; set; }
        public void SetIndices(int[] idx, MeshTopology topology, int submesh) => indices[submesh] = idx;
        public int[] GetIndices(int submesh) => indices.TryGetValue(submesh, out var i) ? i : new int[0];
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        /// <summary>
        /// Gives zero vectors of the right count rather than computing normals from the triangles
        /// as Unity does.
        /// </summary>
        public void RecalculateNormals() { if (normals.Length != vertices.Length) normals = new Vector3[vertices.Length]; }
        public void MarkDynamic() { }
        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; indices.Clear(); }
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public Material material { get; set; }
    }

    public class TextAsset : Object
    {
        public TextAsset() { }
        public TextAsset(string text) { bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { this.bytes = bytes; }
        public byte[] bytes { get; set; } = new byte[0];
        public string text => System.Text.Encoding.UTF8.GetString(bytes);
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        Renderer instancedFor; // the renderer whose own copies mats are (a cloned renderer makes its own)
        bool instanced { get => instancedFor == (object)this; set => instancedFor = value ? this : null; }
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public Material sharedMaterial { get => mats.Length > 0 ? mats[0] : null; set { mats = new[] { value }; instanced = false; } }
        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set { mats = (Material[])value.Clone(); instanced = false; } }
        // As in Unity, reading material(s) gives this renderer its own copies of the shared materials.
        public Material material
        {
            get { if (mats.Length == 0) mats = new[] { new Material(Shader.Find("Standard")) }; return materials[0]; }
            set { sharedMaterial = value; instanced = true; }
        }
        public Material[] materials
        {
            get
            {
                if (!instanced) { mats = mats.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray(); instanced = true; }
                return (Material[])mats.Clone();
            }
            set { mats = (Material[])value.Clone(); instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        Mesh shared;
        MeshFilter instancedFor;
        bool instanced { get => instancedFor == (object)this; set => instancedFor = value ? this : null; }
        public Mesh sharedMesh { get => shared; set { shared = value; instanced = false; } }
        public Mesh mesh
        {
            get
            {
                if (shared == null) { shared = new Mesh(); instanced = true; }
                if (!instanced)
                {
                    var s = shared;
                    shared = new Mesh { name = s.name + " Instance", vertices = (Vector3[])s.vertices.Clone(), normals = (Vector3[])s.normals.Clone(), uv = (Vector2[])s.uv.Clone(), colors = (Color[])s.colors.Clone(), bounds = s.bounds };
                    for (int i = 0; i < s.subMeshCount; i++) shared.SetIndices((int[])s.GetIndices(i).Clone(), MeshTopology.Triangles, i);
                    instanced = true;
                }
                return shared;
            }
            set { shared = value; instanced = true; }
        }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public float characterSize { get; set; } = 1f;
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop or Pause, since no clip ever ends here. In Unity it
        /// turns false when a non-looping clip finishes.
        /// </summary>
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
        public void Pause() => isPlaying = false;
        public void PlayOneShot(AudioClip c, float volumeScale = 1f) { }
    }

    public class AudioListener : Behaviour { }

    public static class AudioSettings
    {
        public static int outputSampleRate { get; set; } = 48000;
    }

    public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color c, float t) { color = c; time = t; } }
    public struct GradientAlphaKey { public float alpha, time; public GradientAlphaKey(float a, float t) { alpha = a; time = t; } }

    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        public void SetKeys(GradientColorKey[] c, GradientAlphaKey[] a) { colorKeys = c; alphaKeys = a; }
        // Linear blend between the keys around t; before the first or after the last key, that key's value.
        static T Blend<T>(T[] keys, Func<T, float> time, Func<T, T, float, T> lerp, float t)
        {
            var k = keys.OrderBy(time).ToArray();
            if (t <= time(k[0])) return k[0];
            for (int i = 1; i < k.Length; i++)
                if (t <= time(k[i])) return lerp(k[i - 1], k[i], (t - time(k[i - 1])) / Math.Max(1e-6f, time(k[i]) - time(k[i - 1])));
            return k[k.Length - 1];
        }
        public Color Evaluate(float t)
        {
            var c = colorKeys.Length == 0 ? Color.white : Blend(colorKeys, k => k.time, (a, b, f) => new GradientColorKey(Color.Lerp(a.color, b.color, f), 0), t).color;
            c.a = alphaKeys.Length == 0 ? 1f : Blend(alphaKeys, k => k.time, (a, b, f) => new GradientAlphaKey(Mathf.Lerp(a.alpha, b.alpha, f), 0), t).alpha;
            return c;
        }
    }

    public static class GL
    {
        public static void IssuePluginEvent(int eventID) { }
        public static void IssuePluginEvent(IntPtr callback, int eventID) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) { }
    }

    public static class Screen
    {
        // The window size; the host may set it (Unity's own is read-only).
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96f;
    }

    public static class QualitySettings
    {
        // The project's quality levels.
        public static string[] names { get; set; } = { "Windows", "PSVR", "OSX", "iOSCardboard", "AndroidGearVR", "AndroidCardboard", "AndroidDayDream", "AndroidHuawei", "AndroidLeEco", "AndroidXiaomi", "AndroidAlcatelAllInOne", "AndroidTV" };
        static int level;
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = Mathf.Clamp(index, 0, names.Length - 1);
    }

    public static class SystemInfo
    {
        static string Read(string path) { try { return File.ReadAllText(path).Trim(); } catch (Exception) { return null; } }
        public static string deviceModel => Read("/sys/devices/virtual/dmi/id/product_name") ?? Environment.MachineName;
        public static string deviceName => Environment.MachineName;
        public static string deviceUniqueIdentifier => Read("/etc/machine-id") ?? Environment.MachineName;
        public static string operatingSystem => Environment.OSVersion.ToString();
    }

    public class AndroidJavaException : Exception { public AndroidJavaException(string message) : base(message) { } }

    // No Java here: calls do nothing and return the type's default value.
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public void Call(string method, params object[] args) { }
        public T Call<T>(string method, params object[] args) => default;
        public void CallStatic(string method, params object[] args) { }
        public T CallStatic<T>(string method, params object[] args) => default;
        public T Get<T>(string field) => default;
        public T GetStatic<T>(string field) => default;
        public void Set<T>(string field, T val) { }
        public void SetStatic<T>(string field, T val) { }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine.VR
{
    public static class VRSettings
    {
        public static bool enabled { get; set; }
        public static bool showDeviceView { get; set; } = true;
        public static int eyeTextureWidth { get; set; }
        public static int eyeTextureHeight { get; set; }
        public static float renderViewportScale { get; set; } = 1f;
        public static float renderScale { get; set; } = 1f;
        public static string loadedDeviceName { get; set; } = "";
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly System.Collections.Generic.Dictionary<string, float> values = new System.Collections.Generic.Dictionary<string, float>();
        /// <summary>
        /// Any name is accepted and true returned, and GetFloat finds only names set here. Unity
        /// returns false for a parameter the mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}
