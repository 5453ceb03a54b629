// Stand-in for DOTween (DG.Tweening): tweens and sequences that really interpolate over time.
// A hidden MonoBehaviour (kept across scene loads) advances every running tween by
// Time.deltaTime on the engine's frame loop; a tween made during a frame starts moving on the
// next DOTween update. Start values are read when a tween starts (after its delay), as DOTween does.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only these nine eases exist in this stub, whereas DOTween's Ease enum has many more, such as
    /// the Sine, Elastic and Bounce families.
    /// </summary>
    public enum Ease { Unset, Linear, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, OutExpo }

    /// <summary>
    /// Only Fast exists here, whereas DOTween's RotateMode also has FastBeyond360, WorldAxisAdd and
    /// LocalAxisAdd.
    /// </summary>
    public enum RotateMode { Fast }

    public abstract class Tween
    {
        internal object id, target;
        internal float delay, delayElapsed, duration, elapsed;
        internal Ease ease;
        internal bool autoKill = true, playing = true, alive = true, started, completed;
        internal TweenCallback onComplete, onKill;
        internal Sequence parent;
        internal int createdTick;

        internal abstract void Startup();
        // Puts the tween at `position` seconds (0..duration) of its own timeline.
        internal abstract void GoTo(float position);
        // Puts an already started tween back at its beginning.
        internal abstract void Rewind();

        internal bool TargetDestroyed => target is UnityEngine.Object o && o == null;
        internal bool Matches(object x) =>
            x != null && (ReferenceEquals(target, x) || ReferenceEquals(id, x) || (!(id is UnityEngine.Object) && Equals(id, x)));
    }

    public abstract class Tweener : Tween { }

    // A tween of one value from a start (fixed, or read from the getter at start) to an end.
    sealed class ValueTweener<T> : Tweener
    {
        readonly Func<T> getter;
        readonly Action<T> setter;
        readonly Func<T, T, float, T> lerp;
        T start;
        readonly T end;

        internal ValueTweener(object target, Func<T> getter, Action<T> setter, T start, T end, float duration, Func<T, T, float, T> lerp)
        {
            this.target = target; this.getter = getter; this.setter = setter;
            this.start = start; this.end = end; this.duration = duration; this.lerp = lerp;
            ease = DOTween.defaultEaseType;
        }

        internal override void Startup() { if (getter != null) start = getter(); }
        internal override void GoTo(float position) =>
            setter(lerp(start, end, DOTween.Evaluate(ease, duration > 0f ? position / duration : 1f)));
        internal override void Rewind() => setter(start);
    }

    public sealed class Sequence : Tween
    {
        sealed class Item { public float at; public Tween tween; public TweenCallback callback; public bool fired; }
        readonly List<Item> items = new List<Item>();

        internal Sequence() { ease = Ease.Linear; }

        internal Sequence Add(float at, Tween t, TweenCallback cb)
        {
            if (t != null)
            {
                if (!t.alive || t.parent != null) return this;
                DOTween.tweens.Remove(t);
                t.parent = this;
                duration = Math.Max(duration, at + t.delay + t.duration);
            }
            else duration = Math.Max(duration, at);
            items.Add(new Item { at = at, tween = t, callback = cb });
            return this;
        }

        internal override void Startup() { }

        internal override void GoTo(float position)
        {
            float p = duration > 0f ? DOTween.Evaluate(ease, position / duration) * duration : 0f;
            if (position >= duration) p = duration;
            foreach (var it in items)
            {
                if (p < it.at) continue;
                if (it.callback != null)
                {
                    if (!it.fired) { it.fired = true; it.callback(); }
                    continue;
                }
                Tween t = it.tween;
                if (!t.alive || t.TargetDestroyed) continue;
                float local = p - it.at - t.delay;
                if (local < 0f) continue;
                if (!t.started) { t.started = true; t.Startup(); }
                t.elapsed = Math.Min(local, t.duration);
                t.GoTo(t.elapsed);
                if (t.elapsed >= t.duration && !t.completed) { t.completed = true; t.onComplete?.Invoke(); }
            }
        }

        internal override void Rewind()
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                Item it = items[i];
                it.fired = false;
                if (it.tween == null) continue;
                if (it.tween.started && !it.tween.TargetDestroyed) it.tween.Rewind();
                it.tween.elapsed = 0f; it.tween.completed = false;
            }
        }

    }

    public static class DOTween
    {
        /// <summary>
        /// This stub never reads this field. A tween whose Unity target has been destroyed, or
        /// whose step throws, is killed with a warning whatever its value, whereas DOTween does
        /// that only in safe mode.
        /// </summary>
        public static bool useSafeMode = true;
        internal static Ease defaultEaseType = Ease.OutQuad;
        internal static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent runner;
        static int tick;

        // The hidden object whose Update drives the tweens.
        sealed class DOTweenComponent : MonoBehaviour
        {
            void Update() => DOTween.Advance(Time.deltaTime);
        }

        internal static T Register<T>(T t) where T : Tween
        {
            if (runner == null)
            {
                // A new engine world (first tween, or the old one was torn down): old tweens go.
                tweens.Clear();
                var go = new GameObject("[DOTween]");
                go.hideFlags = HideFlags.HideInHierarchy;
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<DOTweenComponent>();
            }
            t.createdTick = tick;
            tweens.Add(t);
            return t;
        }

        static void Advance(float dt)
        {
            tick++;
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.alive || t.parent != null || t.createdTick >= tick || !t.playing || t.completed) continue;
                try
                {
                    if (t.TargetDestroyed) { KillTween(t); continue; }
                    float step = dt;
                    if (t.delayElapsed < t.delay)
                    {
                        t.delayElapsed += step;
                        if (t.delayElapsed < t.delay) continue;
                        step = t.delayElapsed - t.delay;
                        t.delayElapsed = t.delay;
                    }
                    if (!t.started) { t.started = true; t.Startup(); }
                    t.elapsed = Math.Min(t.elapsed + step, t.duration);
                    t.GoTo(t.elapsed);
                    if (t.elapsed >= t.duration) Finish(t);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("DOTween: a tween failed and was killed: " + e);
                    KillTween(t);
                }
            }
        }

        static void Finish(Tween t)
        {
            if (!t.alive || t.completed) return;
            t.completed = true;
            t.onComplete?.Invoke();
            if (t.autoKill) KillTween(t);
        }

        internal static void CompleteTween(Tween t)
        {
            if (!t.alive || t.completed) return;
            if (!t.TargetDestroyed)
            {
                t.delayElapsed = t.delay;
                if (!t.started) { t.started = true; t.Startup(); }
                t.elapsed = t.duration;
                t.GoTo(t.duration);
            }
            Finish(t);
        }

        internal static void KillTween(Tween t)
        {
            if (!t.alive) return;
            t.alive = false;
            t.playing = false;
            tweens.Remove(t);
            t.onKill?.Invoke();
        }

        internal static void Restart(Tween t, bool includeDelay)
        {
            if (!t.alive) return;
            if (t.started && !t.TargetDestroyed) t.Rewind();
            t.elapsed = 0f;
            t.delayElapsed = includeDelay ? 0f : t.delay;
            t.completed = false;
            t.playing = true;
        }

        static List<Tween> Find(object targetOrId) => tweens.FindAll(t => t.alive && t.Matches(targetOrId));

        // Tweens a value from startValue to endValue through the setter.
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration) =>
            Register(new ValueTweener<float>(null, null, v => setter(v), startValue, endValue, duration, Mathf.LerpUnclamped));

        // Tweens what the getter reads (when the tween starts) to endValue through the setter.
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Register(new ValueTweener<float>(null, () => getter(), v => setter(v), 0f, endValue, duration, Mathf.LerpUnclamped));

        public static Sequence Sequence() => Register(new Sequence());

        public static int Kill(object targetOrId, bool complete = false)
        {
            var list = Find(targetOrId);
            foreach (var t in list) { if (complete) CompleteTween(t); KillTween(t); }
            return list.Count;
        }

        public static int Complete(object targetOrId)
        {
            var list = Find(targetOrId);
            foreach (var t in list) CompleteTween(t);
            return list.Count;
        }

        public static bool IsTweening(object targetOrId) => Find(targetOrId).Count > 0;

        internal static float Evaluate(Ease ease, float t)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            switch (ease == Ease.Unset ? defaultEaseType : ease)
            {
                case Ease.Linear: return t;
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return t * (2f - t);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - (2f - 2f * t) * (2f - 2f * t) / 2f;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: { float u = 1f - t; return 1f - u * u * u; }
                case Ease.InOutCubic: { if (t < 0.5f) return 4f * t * t * t; float u = 2f - 2f * t; return 1f - u * u * u / 2f; }
                case Ease.OutExpo: return 1f - (float)Math.Pow(2, -10 * t);
                default: return t;
            }
        }
    }

    // Settings and controls, chained on the tween they return.
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (!t.started) t.delay = delay; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t) => s.Add(atPosition, t, null);
        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback) => s.Add(atPosition, null, callback);
        public static Sequence AppendInterval(this Sequence s, float interval) { s.duration += interval; return s; }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) => s.Add(s.duration, null, callback);
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) { if (complete) DOTween.CompleteTween(t); DOTween.KillTween(t); }
        public static void Complete(this Tween t) => DOTween.CompleteTween(t);
        public static T Play<T>(this T t) where T : Tween { t.playing = true; return t; }
        public static T Pause<T>(this T t) where T : Tween { t.playing = false; return t; }
        public static void Restart(this Tween t, bool includeDelay = true) => DOTween.Restart(t, includeDelay);
    }
}
