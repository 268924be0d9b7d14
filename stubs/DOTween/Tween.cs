// Stand-in for DOTween's DG.Tweening.Tween, Tweener and Sequence (not DOTween's code): tweens driven by the stand-in engine's frame clock.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public enum Ease { OutQuad, InOutSine, InExpo, OutExpo, Flash, InFlash, OutFlash }

    public enum RotateMode { Fast, FastBeyond360 }

    public abstract class Tween
    {
        internal float delay, duration, t;
        internal bool autoKill = true, playing = true, backwards, started, completed, killed, relative;
        internal Ease ease = Ease.OutQuad;
        internal Sequence parent;
        internal Action onStart, onUpdate, onComplete, onRewind;

        protected Tween() { DOTween.Add(this); }

        internal float Full => delay + duration;

        public float position => Math.Max(0f, t - delay);

        protected virtual bool Gone => false;
        protected virtual void Startup() { }
        protected abstract void Apply(float local, float prev);

        internal void Move(float nt)
        {
            nt = Math.Clamp(nt, 0f, Full);
            if (Gone) {
                if (parent == null) Kill();
                return;
            }
            float prev = t;
            t = nt;
            if (nt < Full) completed = false;
            if (!started) {
                if (nt <= delay && Full > 0) return;
                started = true;
                Startup();
                onStart?.Invoke();
            }
            Apply(nt - delay, prev - delay);
            onUpdate?.Invoke();
        }

        internal void Tick(float dt)
        {
            float prev = t;
            Move(backwards ? t - dt : t + dt);
            if (killed) return;
            if (!backwards && t >= Full) Finish();
            else if (backwards && t <= 0) {
                playing = false;
                if (prev > 0) onRewind?.Invoke();
            }
        }

        internal void Finish()
        {
            playing = false;
            if (completed) return;
            completed = true;
            onComplete?.Invoke();
            if (autoKill && parent == null) Kill();
        }

        public bool IsPlaying() => playing && !killed;

        public void Kill()
        {
            killed = true;
            playing = false;
        }

        public void Complete()
        {
            if (killed) return;
            Move(Full);
            if (!killed) Finish();
        }

        public void Goto(float to, bool andPlay = false)
        {
            if (killed) return;
            Move(delay + to);
            playing = andPlay;
        }

        /// <summary>
        /// includeDelay is ignored here: time always goes back to 0, before the delay, which
        /// DOTween does only when includeDelay is true.
        /// </summary>
        public void Rewind(bool includeDelay = true)
        {
            if (killed) return;
            Move(0);
            playing = false;
            onRewind?.Invoke();
        }

        public void PlayForward()
        {
            backwards = false;
            playing = !killed && !completed;
        }

        public void PlayBackwards()
        {
            backwards = true;
            playing = !killed && t > 0;
        }

        internal static float Eval(Ease e, float x)
        {
            switch (e) {
                // Here Flash is linear, InFlash is quadratic and OutFlash falls through to the
                // OutQuad curve. DOTween's flash eases swing back and forth a set number of times
                // instead.
                case Ease.Flash: return x;
                case Ease.InFlash: return x * x;
                case Ease.InOutSine: return (float)(1 - Math.Cos(Math.PI * x)) / 2;
                case Ease.InExpo: return x <= 0 ? 0 : (float)Math.Pow(2, 10 * (x - 1));
                case Ease.OutExpo: return x >= 1 ? 1 : 1 - (float)Math.Pow(2, -10 * x);
                default: return x * (2 - x);
            }
        }
    }

    public class Tweener : Tween
    {
        internal UnityEngine.Object target;
        internal bool hasTarget;
        internal Action startup;
        internal Action<float> apply;

        protected override bool Gone => hasTarget && target == null;
        protected override void Startup() => startup();

        protected override void Apply(float local, float prev)
        {
            apply(Eval(ease, duration <= 0 ? 1 : Math.Clamp(local / duration, 0f, 1f)));
        }
    }

    public class Sequence : Tween
    {
        readonly List<(Tween tw, float at)> kids = new List<(Tween, float)>();
        readonly List<(Action cb, float at)> calls = new List<(Action, float)>();
        float lastStart;

        public Sequence Append(Tween tw) => Insert(duration, tw);

        public Sequence Join(Tween tw) => Insert(lastStart, tw);

        public Sequence AppendCallback(Action cb)
        {
            calls.Add((cb, duration));
            return this;
        }

        Sequence Insert(float at, Tween tw)
        {
            tw.parent = this;
            tw.playing = false;
            DOTween.Remove(tw);
            kids.Add((tw, at));
            lastStart = at;
            duration = Math.Max(duration, at + tw.Full);
            return this;
        }

        protected override void Apply(float local, float prev)
        {
            bool fwd = local >= prev;
            for (int k = 0; k < kids.Count; k++) {
                var (c, s) = kids[fwd ? k : kids.Count - 1 - k];
                if (!c.started && local <= s) continue;
                float ct = Math.Clamp(local - s, 0f, c.Full);
                if (c.started && ct == c.t) continue;
                c.Move(ct);
                if (fwd && ct >= c.Full) c.Finish();
            }
            if (!fwd) return;
            foreach (var (cb, at) in calls.ToArray()) {
                if ((at > prev && at <= local) || (at == 0 && prev == 0 && local > 0)) cb();
            }
        }
    }
}
