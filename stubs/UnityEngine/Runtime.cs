// Stand-in for Unity's runtime services: Time, Input (fed by the host), Application (scene loading
// through the host's scene builders), Debug, PlayerPrefs (kept in a file), Resources (host-registered
// assets, blank placeholder art), Random, Physics.Raycast against enabled colliders, Camera, LayerMask,
// and the coroutine yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        internal static void Advance(float dt)
        {
            deltaTime = dt * timeScale; time += deltaTime; frameCount++;
        }
        internal static void Reset() { time = deltaTime = 0; timeScale = 1; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Mouse0 = 323, Mouse1, Mouse2, JoystickButton0 = 330,
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    /// <summary>Input as the host sets it: held keys, keys pressed or released this frame, mouse, touches, axes.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly List<Touch> touches = new List<Touch>();

        public static bool GetKey(KeyCode k) => held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => down.Contains(k);
        public static bool GetKeyUp(KeyCode k) => up.Contains(k);
        public static bool GetMouseButton(int b) => held.Contains(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonDown(int b) => down.Contains(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonUp(int b) => up.Contains(KeyCode.Mouse0 + b);
        /// <summary>
        /// No smoothing here: the value is the raw one the host set, while Unity eases keyboard
        /// axes toward their target.
        /// </summary>
        public static float GetAxis(string name) => GetAxisRaw(name);
        public static float GetAxisRaw(string name) => axes.TryGetValue(name, out var v) ? v : 0f;
        public static Vector3 mousePosition { get; set; }
        public static Vector3 acceleration { get; set; }
        public static int touchCount => touches.Count;
        public static Touch GetTouch(int i) => touches[i];

        // ---- host side ----
        public static void PressKey(KeyCode k) { if (held.Add(k)) down.Add(k); }
        public static void ReleaseKey(KeyCode k) { if (held.Remove(k)) up.Add(k); }
        public static void SetAxis(string name, float value) => axes[name] = value;
        public static void SetTouches(params Touch[] t) { touches.Clear(); touches.AddRange(t); }
        internal static void EndFrame()
        {
            down.Clear(); up.Clear();
            // Axes drop to zero after each frame, so the host must set them again every frame to
            // hold them.
            foreach (var k in axes.Keys.ToList()) axes[k] = 0f;
            for (int i = touches.Count - 1; i >= 0; i--)
            {
                var t = touches[i];
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) touches.RemoveAt(i);
                else { t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; touches[i] = t; }
            }
        }
        internal static void Reset() { held.Clear(); down.Clear(); up.Clear(); axes.Clear(); touches.Clear(); }
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum RuntimePlatform { LinuxPlayer = 13, Android = 11 }

    public static class Application
    {
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string version { get; set; } = "1.0";
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
        public static void Quit() { Engine.quit = true; Debug.Log("Application.Quit"); }
        public static void LoadLevelAdditive(string name) => LoadLevelAdditiveAsync(name);
        public static AsyncOperation LoadLevelAdditiveAsync(string name)
        {
            var op = new AsyncOperation();
            Engine.pendingLoads.Add((name, op));
            return op;
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float s) { seconds = s; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public static class Debug
    {
        public static bool isDebugBuild { get; set; } = true;
        static void Write(string kind, object m) => EngineHost.LogHandler?.Invoke(kind + (m == null ? "Null" : m.ToString()));
        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogException(Exception e) => Write("Exception: ", e);
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    /// <summary>Kept in a file (path settable by the host), written on every change.</summary>
    public static class PlayerPrefs
    {
        public static string FilePath = Path.Combine(Path.GetTempPath(), "zion-playerprefs.txt");
        static Dictionary<string, string> data;
        static Dictionary<string, string> Data
        {
            get
            {
                if (data != null) return data;
                data = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    { int i = line.IndexOf('\t'); if (i > 0) data[line.Substring(0, i)] = line.Substring(i + 1); }
                return data;
            }
        }
        /// <summary>
        /// Every set writes the whole file at once here, while Unity writes changes to disk on Save
        /// or when the application quits.
        /// </summary>
        static void Set(string k, string v) { Data[k] = v; Save(); }
        public static void Save() => File.WriteAllLines(FilePath, Data.Select(kv => kv.Key + "\t" + kv.Value));
        public static bool HasKey(string k) => Data.ContainsKey(k);
        public static void SetInt(string k, int v) => Set(k, v.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string k, float v) => Set(k, v.ToString("R", CultureInfo.InvariantCulture));
        public static int GetInt(string k, int d = 0) => Data.TryGetValue(k, out var v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var r) ? r : d;
        public static float GetFloat(string k, float d = 0f) => Data.TryGetValue(k, out var v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var r) ? r : d;
        public static string GetString(string k, string d = "") => Data.TryGetValue(k, out var v) ? v : d;
    }

    /// <summary>Assets the host registers by path; art that is not registered is a blank placeholder.</summary>
    public static class Resources
    {
        public static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type type)
        {
            if (assets.TryGetValue(path, out var a) && type.IsInstanceOfType(a)) return a;
            if (type == typeof(TextAsset))
            {
                var f = Path.Combine(AppContext.BaseDirectory, "Resources", path);
                foreach (var ext in new[] { "", ".txt", ".json", ".bytes" })
                    if (File.Exists(f + ext)) return new TextAsset(File.ReadAllBytes(f + ext)) { name = Path.GetFileName(path) };
                return null;
            }
            // Missing art comes back as a blank named instance, unlike Unity, which returns null
            // for a path with no asset. Objects, game objects, components and abstract types still
            // give null.
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type.IsAbstract) return null;
            var blank = (Object)Activator.CreateInstance(type, true);
            blank.name = Path.GetFileName(path);
            return blank;
        }
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true, progress = 1 };
    }

    public static class Random
    {
        static readonly System.Random rng = new System.Random();
        public static float value => (float)rng.NextDouble();
        public static float Range(float min, float max) => min + (max - min) * value;
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
        public static Quaternion rotationUniform => Quaternion.Euler(Range(-90f, 90f), Range(0f, 360f), Range(0f, 360f));
    }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public int value { get; set; }
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        public static int NameToLayer(string n) { int i = Array.IndexOf(names, n); return i >= 0 ? i : -1; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Transform transform => collider?.transform;
    }

    public class Rigidbody : Component { public bool freezeRotation { get; set; } }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        public static bool Raycast(Ray ray, out RaycastHit hit) => Raycast(ray, out hit, float.PositiveInfinity, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) => Raycast(ray, out hit, maxDistance, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            var all = RaycastAll(ray, maxDistance, layerMask);
            hit = all.Length > 0 ? all[0] : default;
            return all.Length > 0;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Raycast(new Ray(origin, direction), out _, maxDistance, layerMask);
        /// <summary>Every enabled collider of an active object on the mask that the ray meets, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (var g in Engine.objects.ToList())
            {
                if (!g.InScene || !g.activeInHierarchy || (layerMask & (1 << g.layer)) == 0) continue;
                foreach (var c in g.GetComponents<Collider>())
                    if (c.enabled && c.Intersect(ray, out var h) && h.distance <= maxDistance) hits.Add(h);
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual Vector3 LocalSize => Vector3.one;
        public Bounds bounds
        {
            get
            {
                var m = transform.localToWorldMatrix;
                var b = new Bounds(m.MultiplyPoint3x4(LocalCenter), Vector3.zero);
                var e = LocalSize * 0.5f;
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(m.MultiplyPoint3x4(LocalCenter + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return b;
            }
        }
        // the ray in the collider's local space against its box (slab test), distance measured in world space
        internal virtual bool Intersect(Ray ray, out RaycastHit hit)
        {
            hit = default;
            var inv = transform.worldToLocalMatrix;
            Vector3 o = inv.MultiplyPoint3x4(ray.origin), d = inv.MultiplyVector(ray.direction);
            Vector3 min = LocalCenter - LocalSize * 0.5f, max = LocalCenter + LocalSize * 0.5f;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-8f) { if (o[i] < min[i] || o[i] > max[i]) return false; continue; }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                tmin = Mathf.Max(tmin, Mathf.Min(t1, t2)); tmax = Mathf.Min(tmax, Mathf.Max(t1, t2));
            }
            if (tmax < Mathf.Max(tmin, 0f)) return false;
            float t = tmin >= 0 ? tmin : tmax;
            var p = transform.localToWorldMatrix.MultiplyPoint3x4(o + d * t);
            // The normal is always the reversed ray direction, not the surface normal Unity
            // reports.
            hit = new RaycastHit { collider = this, point = p, distance = Vector3.Distance(ray.origin, p), normal = -ray.direction };
            return true;
        }
    }
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => size;
    }
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Vector3 LocalCenter => center;
        /// <summary>
        /// The sphere is tested as the box that bounds it, so a ray that misses the sphere but
        /// crosses a corner of the box still hits, unlike in Unity.
        /// </summary>
        internal override Vector3 LocalSize => Vector3.one * radius * 2;
    }
    /// <summary>
    /// No mesh test here: the shared mesh is ignored and the collider acts as a unit box at the
    /// object's origin.
    /// </summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public class Camera : Behaviour
    {
        static readonly List<Camera> all = new List<Camera>();
        public Camera() { all.Add(this); }
        public static Camera main => all.FirstOrDefault(c => c && c.isActiveAndEnabled && c.owner.InScene && c.CompareTag("MainCamera"));
        public static Camera current => main;
        public int cullingMask { get; set; } = -1;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        float? aspectValue;
        public float aspect { get => aspectValue ?? (float)pixelWidth / pixelHeight; set => aspectValue = value; }
        public void ResetAspect() => aspectValue = null;
        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public RenderTexture targetTexture { get; set; }
        public bool orthographic { get; set; }
        /// <summary>
        /// Always the full screen size, ignoring rect and targetTexture, which Unity takes into
        /// account.
        /// </summary>
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public Ray ViewportPointToRay(Vector3 p)
        {
            float th = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            // Always a perspective ray from the camera's position. Unity starts it on the near
            // plane, and for orthographic cameras sends parallel rays.
            var dir = new Vector3((p.x * 2 - 1) * th * aspect, (p.y * 2 - 1) * th, 1f);
            return new Ray(transform.position, transform.rotation * dir.normalized);
        }
        public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(new Vector3(p.x / pixelWidth, p.y / pixelHeight, 0));
        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            var l = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            float th = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(l.x / (l.z * th * aspect) * 0.5f + 0.5f, l.y / (l.z * th) * 0.5f + 0.5f, l.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 w) { var v = WorldToViewportPoint(w); return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z); }
        public void Render() { }
    }
}

namespace UnityEngine.Assertions
{
    // The app names this namespace (ZionSubtitleProvider) without calling into it.
    public static class Assert
    {
        public static void IsTrue(bool condition, string message = null) { if (!condition) Debug.LogError("Assertion failed: " + message); }
    }
}
