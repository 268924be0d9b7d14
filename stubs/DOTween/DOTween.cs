// Stand-in for DOTween's DG.Tweening.DOTween and its extension methods (not DOTween's code): creates tweens and ticks them each engine frame.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTween
    {
        static readonly List<Tween> active = new List<Tween>();

        static DOTween()
        {
            EngineHost.FrameUpdate += Update;
            EngineHost.Resetting += active.Clear;
        }

        internal static void Add(Tween tw) => active.Add(tw);
        internal static void Remove(Tween tw) => active.Remove(tw);

        static void Update()
        {
            foreach (var tw in active.ToArray()) {
                if (tw.playing && !tw.killed) tw.Tick(Time.deltaTime);
            }
            active.RemoveAll(tw => tw.killed);
        }

        public static void SetTweensCapacity(int tweeners, int sequences)
        {
            active.Capacity = Math.Max(active.Capacity, tweeners + sequences);
        }

        public static void Kill(object target)
        {
            foreach (var tw in active.ToArray()) {
                if (tw is Tweener w && (object)w.target == target) w.Kill();
            }
        }

        public static Sequence Sequence() => new Sequence();

        public static Tweener To(Func<Vector2> getter, Action<Vector2> setter, Vector2 endValue, float duration)
            => Make(null, getter, setter, endValue, duration, (a, b, r) => a + (b - a) * r, (a, e, rel) => rel ? a + e : e);

        internal static Tweener Make<T>(UnityEngine.Object target, Func<T> get, Action<T> set, T end, float duration,
            Func<T, T, float, T> lerp, Func<T, T, bool, T> dest)
        {
            var tw = new Tweener { target = target, hasTarget = (object)target != null, duration = duration };
            T from = default, to = end;
            tw.startup = () => {
                from = get();
                to = dest(from, end, tw.relative);
            };
            tw.apply = r => set(lerp(from, to, r));
            return tw;
        }

        internal static Tweener Float(UnityEngine.Object target, Func<float> get, Action<float> set, float end, float duration)
            => Make(target, get, set, end, duration, (a, b, r) => a + (b - a) * r, (a, e, rel) => rel ? a + e : e);

        internal static Tweener Vec3(UnityEngine.Object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration,
            bool snap = false, Func<Vector3, Vector3, Vector3> fix = null)
            => Make(target, get, set, end, duration, (a, b, r) => {
                var v = a + (b - a) * r;
                return snap ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;
            }, (a, e, rel) => rel ? a + e : fix != null ? fix(a, e) : e);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetRelative<T>(this T t, bool relative = true) where T : Tween { t.relative = relative; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKill = true) where T : Tween { t.autoKill = autoKill; return t; }
        public static T Pause<T>(this T t) where T : Tween { t.playing = false; return t; }
        public static T Play<T>(this T t) where T : Tween { t.playing = !t.killed; return t; }
        public static T OnStart<T>(this T t, Action a) where T : Tween { t.onStart = a; return t; }
        public static T OnUpdate<T>(this T t, Action a) where T : Tween { t.onUpdate = a; return t; }
        public static T OnComplete<T>(this T t, Action a) where T : Tween { t.onComplete = a; return t; }
        public static T OnRewind<T>(this T t, Action a) where T : Tween { t.onRewind = a; return t; }
    }

    public static class ShortcutExtensions
    {
        static Tweener Fade(UnityEngine.Object target, Func<Color> get, Action<Color> set, float end, float duration)
            => DOTween.Float(target, () => get().a, a => {
                var c = get();
                c.a = a;
                set(c);
            }, end, duration);

        public static Tweener DOFade(this Image target, float endValue, float duration)
            => Fade(target, () => target.color, c => target.color = c, endValue, duration);

        public static Tweener DOFade(this Text target, float endValue, float duration)
            => Fade(target, () => target.color, c => target.color = c, endValue, duration);

        public static Tweener DOColor(this Image target, Color endValue, float duration)
            => DOTween.Make(target, () => target.color, c => target.color = c, endValue, duration,
                (a, b, r) => new Color(a.r + (b.r - a.r) * r, a.g + (b.g - a.g) * r, a.b + (b.b - a.b) * r, a.a + (b.a - a.a) * r),
                (a, e, rel) => e);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => DOTween.Vec3(target, () => target.localScale, v => target.localScale = v, endValue, duration);

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => DOTween.Vec3(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => DOTween.Vec3(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, false, Turn(mode));

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => DOTween.Vec3(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration, false, Turn(mode));

        // Fast takes the shortest way round on each axis; FastBeyond360 goes to the given angles as they are.
        static Func<Vector3, Vector3, Vector3> Turn(RotateMode mode)
        {
            if (mode == RotateMode.FastBeyond360) return null;
            return (a, e) => a + new Vector3(Delta(a.x, e.x), Delta(a.y, e.y), Delta(a.z, e.z));
        }

        static float Delta(float from, float to) => (((to - from) % 360f) + 540f) % 360f - 180f;

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
            => DOTween.Float(target, () => target.anchoredPosition.x, x => {
                var p = target.anchoredPosition;
                p.x = x;
                target.anchoredPosition = p;
            }, endValue, duration);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
            => DOTween.Float(target, () => target.anchoredPosition.y, y => {
                var p = target.anchoredPosition;
                p.y = y;
                target.anchoredPosition = p;
            }, endValue, duration);
    }
}
