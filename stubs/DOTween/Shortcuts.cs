// Stand-in for DOTween's shortcut extensions: tweens of a Transform's position, scale and
// rotation and of the color/alpha of a Material or a UI Graphic, with that object as the target.
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static Tweener Make<T>(object target, System.Func<T> getter, System.Action<T> setter, T end, float duration, System.Func<T, T, float, T> lerp) =>
            DOTween.Register(new ValueTweener<T>(target, getter, setter, default, end, duration, lerp));

        static Color WithAlpha(Color c, float a) { c.a = a; return c; }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            Make(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, Vector3.LerpUnclamped);

        public static Tweener DOMoveX(this Transform target, float endValue, float duration) =>
            Make(target, () => target.position.x, x => { Vector3 p = target.position; p.x = x; target.position = p; }, endValue, duration, Mathf.LerpUnclamped);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            Make(target, () => target.localScale, v => target.localScale = v, endValue, duration, Vector3.LerpUnclamped);

        // Fast: each Euler angle turns the short way (never more than 180 degrees).
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Make(target, () => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v), endValue, duration,
                (a, b, t) => new Vector3(a.x + Mathf.DeltaAngle(a.x, b.x) * t, a.y + Mathf.DeltaAngle(a.y, b.y) * t, a.z + Mathf.DeltaAngle(a.z, b.z) * t));

        public static Tweener DOFade(this Material target, float endValue, float duration) =>
            Make(target, () => target.color.a, a => target.color = WithAlpha(target.color, a), endValue, duration, Mathf.LerpUnclamped);

        public static Tweener DOColor(this Material target, Color endValue, float duration) =>
            Make(target, () => target.color, c => target.color = c, endValue, duration, LerpColor);

        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            Make(target, () => target.color.a, a => target.color = WithAlpha(target.color, a), endValue, duration, Mathf.LerpUnclamped);

        public static Tweener DOColor(this Graphic target, Color endValue, float duration) =>
            Make(target, () => target.color, c => target.color = c, endValue, duration, LerpColor);

        static Color LerpColor(Color a, Color b, float t) =>
            new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }
}
