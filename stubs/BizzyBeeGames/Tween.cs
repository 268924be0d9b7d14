// Stand-in for BizzyBeeGames.ColorByNumbers' Tween helper (not its code): eases a transform's scale or position axis over milliseconds of engine time.
using System.Collections.Generic;
using UnityEngine;

namespace BizzyBeeGames.ColorByNumbers
{
    public class Tween
    {
        public enum TweenStyle { EaseOut }
        public enum LoopType { None }
        enum Kind { ScaleX, ScaleY, PositionX, PositionY }

        static readonly List<Tween> running = new List<Tween>();

        static Tween()
        {
            EngineHost.FrameUpdate += Update;
            EngineHost.Resetting += running.Clear;
        }

        Transform target;
        Kind kind;
        float from, to, duration, elapsed;
        bool anchored;

        public static Tween ScaleX(Transform target, TweenStyle style, float from, float to, float durationMs, LoopType loopType)
            => Start(target, Kind.ScaleX, from, to, durationMs, false);

        public static Tween ScaleY(Transform target, TweenStyle style, float from, float to, float durationMs, LoopType loopType)
            => Start(target, Kind.ScaleY, from, to, durationMs, false);

        public static Tween PositionX(Transform target, TweenStyle style, float from, float to, float durationMs, bool anchored, LoopType loopType)
            => Start(target, Kind.PositionX, from, to, durationMs, anchored);

        public static Tween PositionY(Transform target, TweenStyle style, float from, float to, float durationMs, bool anchored, LoopType loopType)
            => Start(target, Kind.PositionY, from, to, durationMs, anchored);

        // A new tween of the same axis on the same target replaces the running one.
        static Tween Start(Transform target, Kind kind, float from, float to, float durationMs, bool anchored)
        {
            running.RemoveAll(tw => tw.target == target && tw.kind == kind);
            var tween = new Tween { target = target, kind = kind, from = from, to = to, duration = durationMs / 1000f, anchored = anchored };
            running.Add(tween);
            tween.Set(from);
            return tween;
        }

        void Set(float v)
        {
            if (kind == Kind.ScaleX || kind == Kind.ScaleY) {
                var s = target.localScale;
                if (kind == Kind.ScaleX) s.x = v; else s.y = v;
                target.localScale = s;
            } else if (anchored) {
                var rt = (RectTransform)target;
                var p = rt.anchoredPosition;
                if (kind == Kind.PositionX) p.x = v; else p.y = v;
                rt.anchoredPosition = p;
            } else {
                var p = target.localPosition;
                if (kind == Kind.PositionX) p.x = v; else p.y = v;
                target.localPosition = p;
            }
        }

        static void Update()
        {
            foreach (var tw in running.ToArray()) {
                if (tw.target == null) {
                    running.Remove(tw);
                    continue;
                }
                tw.elapsed += Time.deltaTime;
                float r = tw.duration <= 0 ? 1 : Mathf.Min(1f, tw.elapsed / tw.duration);
                tw.Set(tw.from + (tw.to - tw.from) * (1 - (1 - r) * (1 - r)));
                if (r >= 1) running.Remove(tw);
            }
        }
    }
}
