// Stand-in for the Unity engine's player loop: object registry, Awake/OnEnable/Start/Update/
// LateUpdate/OnDisable/OnDestroy in Unity's order, coroutines, Invoke, Instantiate (hierarchy clone
// with references remapped), Destroy, SendMessage, scene loading; EngineHost is the host-facing part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>What the host program calls: scenes, frames, pause, reset.</summary>
    public static class EngineHost
    {
        /// <summary>Registers the code that builds a scene, for Application.LoadLevelAdditive(Async).</summary>
        public static void RegisterScene(string name, Action builder) => Engine.scenes[name] = builder;
        /// <summary>Builds a scene now: objects made inside get Awake/OnEnable when it is complete.</summary>
        public static void LoadScene(string name) => Engine.LoadNow(name);
        /// <summary>Runs one frame of dt seconds.</summary>
        public static void Step(float dt) => Engine.Step(dt);
        /// <summary>A template object (like a prefab asset): never receives messages, clones are live.</summary>
        public static GameObject CreatePrefab(string name) { var g = new GameObject(name); g.isAsset = true; return g; }
        public static void Pause(bool paused) => Engine.Broadcast("OnApplicationPause", paused);
        public static bool QuitRequested => Engine.quit;
        public static IEnumerable<GameObject> SceneObjects => Engine.objects.Where(g => g.InScene);
        /// <summary>Destroys every object and clears the engine's state (between tests).</summary>
        public static void Reset()
        {
            foreach (var g in Engine.objects.ToList()) if (g.transform.parent == null) Engine.DestroyNow(g);
            Engine.objects.Clear(); Engine.routines.Clear(); Engine.invokes.Clear(); Engine.awake.Clear();
            Engine.started.Clear(); Engine.pendingDestroy.Clear(); Engine.pendingLoads.Clear(); Engine.quit = false;
            Time.Reset(); Input.Reset();
        }
        public static Action<string> LogHandler = Console.WriteLine;
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        internal static readonly HashSet<Component> awake = new HashSet<Component>();
        internal static readonly HashSet<Component> started = new HashSet<Component>();
        internal static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        internal static readonly List<(string name, AsyncOperation op)> pendingLoads = new List<(string, AsyncOperation)>();
        internal static bool quit;
        static int building;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal class PendingInvoke { public MonoBehaviour target; public string method; public float at, repeat; }

        internal static MethodInfo FindMethod(Type t, string name)
        {
            if (methods.TryGetValue((t, name), out var m)) return m;
            for (var x = t; x != null && m == null; x = x.BaseType)
                m = x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .Where(i => i.Name == name && i.GetParameters().Length <= 1).OrderBy(i => i.GetParameters().Length).FirstOrDefault();
            return methods[(t, name)] = m;
        }

        internal static object Call(Component c, string name, params object[] args)
        {
            var m = FindMethod(c.GetType(), name);
            if (m == null) return null;
            try
            {
                var ps = m.GetParameters();
                var r = m.Invoke(c, ps.Length == 0 ? null : new[] { args.Length > 0 ? args[0] : null });
                if (r is IEnumerator e && c is MonoBehaviour mb) StartRoutine(mb, e, null);
                return r;
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            catch (ArgumentException ex) { Debug.LogException(ex); }
            return null;
        }

        internal static Component Attach(GameObject g, Type t)
        {
            var c = (Component)Activator.CreateInstance(t, true);
            c.owner = g;
            g.components.Add(c);
            return c;
        }

        internal static bool IsAwake(Component c) => awake.Contains(c);

        internal static void Awaken(Component c)
        {
            if (building > 0 || c.destroyed || !c.owner.InScene || !c.owner.activeInHierarchy || awake.Contains(c)) return;
            awake.Add(c);
            Call(c, "Awake");
            if (c is Behaviour b && b.enabled && !c.destroyed && c.owner.activeInHierarchy) Call(c, "OnEnable");
        }

        internal static void Walk(Transform t, Action<GameObject> f)
        {
            f(t.gameObject);
            foreach (var c in t.children.ToList()) Walk(c, f);
        }

        internal static void ActiveChanged(GameObject g, bool was)
        {
            bool now = g.activeInHierarchy;
            if (now == was || building > 0 || !g.InScene) return;
            if (now)
                Walk(g.transform, x =>
                {
                    if (!x.activeInHierarchy) return;
                    foreach (var c in x.components.ToList())
                        if (!awake.Contains(c)) Awaken(c);
                        else if (c is Behaviour b && b.enabled) Call(c, "OnEnable");
                });
            else
                Walk(g.transform, x =>
                {
                    if (!WasActive(x, g)) return;
                    foreach (var c in x.components.ToList())
                        if (c is Behaviour b && b.enabled && awake.Contains(c)) Call(c, "OnDisable");
                    foreach (var r in routines) if (r.owner != null && r.owner.owner == x) r.done = true;
                });
        }

        // whether x was active before g (an ancestor or x itself) changed: every activeSelf from x up to g's parent
        static bool WasActive(GameObject x, GameObject g)
        {
            for (var t = x.transform; t != null && t.gameObject != g; t = t.parent) if (!t.gameObject.activeSelf) return false;
            return true;
        }

        internal static void Send(GameObject g, string method, object value, SendMessageOptions options, bool broadcast)
        {
            bool found = false;
            Action<GameObject> f = x =>
            {
                if (!x.activeInHierarchy) return;
                foreach (var c in x.components.ToList())
                    if (c is MonoBehaviour && FindMethod(c.GetType(), method) != null) { found = true; Call(c, method, value); }
            };
            if (broadcast) Walk(g.transform, f); else f(g);
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + method + " has no receiver!");
        }

        internal static void Broadcast(string method, object value)
        {
            foreach (var c in Behaviours()) if (c.isActiveAndEnabled) Call(c, method, value);
        }

        static List<Behaviour> Behaviours() =>
            objects.Where(g => g.InScene).SelectMany(g => g.components).OfType<Behaviour>().Where(c => !c.destroyed).ToList();

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            var co = new Coroutine { owner = owner, methodName = name };
            if (routine == null) { co.done = true; return co; }
            co.stack.Push(routine);
            routines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); co.done = true; break; }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                var cur = top.Current;
                if (cur is IEnumerator e) { co.stack.Push(e); continue; }
                co.waitFor = cur;
                co.yieldFrame = Time.frameCount;
                co.resumeAt = cur is WaitForSeconds w ? Time.time + w.seconds : 0f;
                break;
            }
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            if (co.owner == null || !co.owner.gameObject.activeInHierarchy) { co.done = true; return false; }
            switch (co.waitFor)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds _: return !endOfFrame && Time.time >= co.resumeAt;
                case Coroutine c: return !endOfFrame && c.done;
                case AsyncOperation op: return !endOfFrame && op.isDone;
                // Every other yielded value is treated like null and resumes after Update on a
                // later frame; in Unity a yielded WaitForFixedUpdate instead waits for the next
                // fixed physics step.
                default: return !endOfFrame && Time.frameCount > co.yieldFrame;
            }
        }

        static void RunRoutines(bool endOfFrame)
        {
            foreach (var co in routines.ToList())
                if (!co.done && Ready(co, endOfFrame)) Advance(co);
            routines.RemoveAll(c => c.done);
        }

        internal static void LoadNow(string name)
        {
            if (!scenes.TryGetValue(name, out var build)) { Debug.LogError("Scene '" + name + "' couldn't be loaded"); return; }
            int first = objects.Count;
            building++;
            try { build(); } finally { building--; }
            foreach (var g in objects.Skip(first).ToList())
                if (g.InScene && g.activeInHierarchy)
                    foreach (var c in g.components.ToList()) Awaken(c);
        }

        /// <summary>
        /// Step runs no FixedUpdate and no OnGUI; a Unity frame also calls FixedUpdate on its fixed
        /// timestep and OnGUI for each GUI event, so code relying on those gets no calls here.
        /// </summary>
        internal static void Step(float dt)
        {
            Time.Advance(dt);
            var all = Behaviours();
            foreach (var b in all)
                if (!started.Contains(b) && awake.Contains(b) && b.isActiveAndEnabled && !b.destroyed) { started.Add(b); Call(b, "Start"); }
            foreach (var b in all)
                if (started.Contains(b) && b.isActiveAndEnabled && !b.destroyed) Call(b, "Update");
            foreach (var inv in invokes.Where(i => Time.time >= i.at).ToList())
            {
                if (inv.repeat >= 0) inv.at += Math.Max(inv.repeat, 0.0001f); else invokes.Remove(inv);
                if (inv.target != null && inv.target.gameObject.activeInHierarchy) Call(inv.target, inv.method);
            }
            RunRoutines(false);
            foreach (var b in all)
                if (started.Contains(b) && b.isActiveAndEnabled && !b.destroyed) Call(b, "LateUpdate");
            RunRoutines(true);
            foreach (var d in pendingDestroy.Where(p => Time.time >= p.at).ToList()) { pendingDestroy.Remove(d); DestroyNow(d.obj); }
            // Each queued asynchronous load is built in full at the end of the next frame, with
            // isDone set and progress jumping straight to 1; Unity loads in the background, so its
            // progress can rise over several frames first.
            foreach (var l in pendingLoads.ToList()) { pendingLoads.Remove(l); LoadNow(l.name); l.op.isDone = true; l.op.progress = 1f; }
            Input.EndFrame();
        }

        internal static void ScheduleDestroy(Object obj, float t) => pendingDestroy.Add((obj, Time.time + t));

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject g)
            {
                foreach (var child in g.transform.children.ToList()) DestroyNow(child.gameObject);
                bool active = g.activeInHierarchy && g.InScene;
                foreach (var c in g.components.ToList())
                {
                    if (active && c is Behaviour b && b.enabled && awake.Contains(c)) Call(c, "OnDisable");
                    if (awake.Contains(c)) Call(c, "OnDestroy");
                    Forget(c);
                }
                g.transform.parentValue?.children.Remove(g.transform);
                g.destroyed = true;
                objects.Remove(g);
            }
            else if (obj is Component c)
            {
                // Destroying a Transform is silently skipped in this stub; Unity also keeps the
                // Transform but logs an error that destroying it is not permitted.
                if (c is Transform) return;
                if (c is Behaviour b && b.isActiveAndEnabled && awake.Contains(c)) Call(c, "OnDisable");
                if (awake.Contains(c)) Call(c, "OnDestroy");
                c.owner.components.Remove(c);
                Forget(c);
            }
            else obj.destroyed = true;
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            awake.Remove(c); started.Remove(c);
            invokes.RemoveAll(i => i.target == c);
            foreach (var r in routines) if (r.owner == c) r.done = true;
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent, bool place, Vector3 pos, Quaternion rot)
        {
            if (original is GameObject || original is Component)
            {
                var srcGo = original is GameObject og ? og : ((Component)original).gameObject;
                var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                building++;
                GameObject copy;
                try
                {
                    copy = CloneTree(srcGo, map);
                    foreach (var kv in map.ToList())
                        if (kv.Key is Component sc) CopyFields(sc, (Component)kv.Value, map);
                    copy.name = srcGo.name + "(Clone)";
                    if (parent != null) copy.transform.SetParent(parent, false);
                    if (place) { copy.transform.position = pos; copy.transform.rotation = rot; }
                }
                finally { building--; }
                Walk(copy.transform, x => { if (x.activeInHierarchy) foreach (var c in x.components.ToList()) Awaken(c); });
                return original is GameObject ? copy : (Object)map[original];
            }
            var o = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, o, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
            o.name = original.name + "(Clone)";
            return o;
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var types = src.components.Where(c => !c.destroyed).Select(c => c.GetType()).ToArray();
            var g = new GameObject(src.name, types.Where(t => typeof(Transform).IsAssignableFrom(t)).ToArray());
            g.layer = src.layer; g.tag = src.tag; g.activeSelfValue = src.activeSelfValue;
            map[src] = g;
            map[src.transform] = g.transform;
            foreach (var c in src.components.Where(c => !c.destroyed && !(c is Transform)))
                map[c] = Attach(g, c.GetType());
            g.transform.localPosition = src.transform.localPosition;
            g.transform.localRotation = src.transform.localRotation;
            g.transform.localScale = src.transform.localScale;
            foreach (var child in src.transform.children)
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform.parentValue = g.transform;
                g.transform.children.Add(cc.transform);
            }
            return g;
        }

        static readonly Assembly engineAssembly = typeof(Engine).Assembly;

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Transform) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    bool serialized = t.Assembly == engineAssembly || f.IsPublic || f.GetCustomAttributes().Any(a => a.GetType().Name == "SerializeField");
                    if (!serialized) continue;
                    var v = f.GetValue(src);
                    if (!Copyable(v, t.Assembly == engineAssembly)) continue;
                    f.SetValue(dst, CopyValue(v, map));
                }
        }

        static bool Copyable(object v, bool engineType) =>
            v == null || v is Object || v is string || v.GetType().IsValueType || v is Array || v is IList || engineType || v.GetType().IsDefined(typeof(SerializableAttribute), false) || v.GetType().Assembly == engineAssembly;

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v.GetType().IsValueType) return v;
            if (v is Delegate) return null;
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array a)
            {
                var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                return na;
            }
            if (v is IList l && v.GetType().IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(v.GetType());
                if (!typeof(Delegate).IsAssignableFrom(v.GetType().GetGenericArguments()[0]))
                    foreach (var x in l) nl.Add(CopyValue(x, map));
                return nl;
            }
            if (v.GetType().Assembly == engineAssembly || v.GetType().IsDefined(typeof(SerializableAttribute), false))
            {
                if (v.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return v;
                var n = Activator.CreateInstance(v.GetType(), true);
                map[v] = n;
                CopyFields(v, n, map);
                return n;
            }
            return v;
        }
    }
}
