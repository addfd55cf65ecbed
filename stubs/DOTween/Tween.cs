// Stand-in for DOTween's tweens, sequences and their update loop (the library is not available here).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal const float Epsilon = 1e-4f; // float sums of frame times stay this close to a whole duration
        internal object target;
        internal float delay, duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease;
        internal float overshoot = 1.70158f, period;
        internal bool unscaled, active = true, started;
        internal TweenCallback onComplete;
        float waited, elapsed;

        internal Tween(object target, float duration, Ease ease)
        {
            this.target = target;
            this.duration = Math.Max(0, duration);
            this.ease = ease;
            TweenManager.Add(this);
        }

        internal bool TargetGone => target is UnityEngine.Object o && o == null;
        internal float Span => delay + duration * Math.Max(loops, 1);
        internal float Eased(float x) => duration > 0 ? EaseCurve.Evaluate(ease, x, duration, overshoot, period) : x;

        internal abstract void Startup();
        internal abstract void Render(int loop, float x);

        // Standalone: one frame's worth of time. The delay runs first, then the start values are read.
        internal void Advance(float dt)
        {
            if (TargetGone) { active = false; return; }
            if (!started)
            {
                waited += dt;
                if (waited < delay - Epsilon) return;
                dt = Math.Max(0, waited - delay);
                started = true;
                Startup();
            }
            elapsed += dt;
            bool done = duration <= 0 || loops >= 0 && elapsed >= duration * loops - Epsilon;
            Goto(elapsed, done);
            if (done) { active = false; onComplete?.Invoke(); }
        }

        // Kill(true): jump to the end (of the current loop when it loops forever) and call back.
        internal void Complete()
        {
            if (TargetGone) return;
            if (!started) { started = true; Startup(); }
            Goto(elapsed, true);
            onComplete?.Invoke();
        }

        // Inside a sequence: time t since the tween's place in it, delay included, within [0, Span].
        internal void Show(float t)
        {
            if (TargetGone) return;
            float time = t - delay;
            if (time < 0) { if (!started) return; time = 0; }
            if (!started) { started = true; Startup(); }
            float total = duration * Math.Max(loops, 1);
            Goto(Math.Min(time, total), time >= total - Epsilon);
        }

        void Goto(float time, bool end)
        {
            int loop = duration > 0 ? (int)(time / duration) : 0;
            float x = duration > 0 ? time / duration - loop : 1;
            if (end) { if (loops > 0) loop = loops - 1; x = 1; }
            if (loopType == LoopType.Yoyo && loop % 2 == 1) x = 1 - x;
            Render(loop, x);
        }
    }

    public class Tweener : Tween
    {
        readonly Func<Action<float>> setup;
        Action<float> apply;

        // setup reads the start values and returns what sets the target at progress p (0 = start, 1 = end).
        internal Tweener(object target, float duration, Func<Action<float>> setup) : base(target, duration, Ease.OutQuad) { this.setup = setup; }

        internal override void Startup() => apply = setup();
        internal override void Render(int loop, float x) => apply((loopType == LoopType.Incremental ? loop : 0) + Eased(x));
    }

    public class Sequence : Tween
    {
        class Entry { public Tween tween; public float start, span, pos = -1; }
        readonly List<Entry> entries = new List<Entry>();
        float seqPos;
        int seqLoop;

        internal Sequence() : base(null, 0, Ease.Linear) { }

        internal void Insert(float at, Tween t)
        {
            TweenManager.Remove(t);
            var e = new Entry { tween = t, start = at, span = t.Span };
            entries.Add(e);
            duration = Math.Max(duration, at + e.span);
        }

        internal override void Startup() { }

        // Incremental loops are played as Restart loops: only tweeners add up their change.
        internal override void Render(int loop, float x)
        {
            float pos = Eased(x) * duration;
            if (loop != seqLoop)
            {
                bool yoyo = loopType == LoopType.Yoyo;
                RenderRange(yoyo && seqLoop % 2 == 1 ? 0 : duration);
                if (!yoyo) RenderRange(0);
                seqLoop = loop;
            }
            RenderRange(pos);
        }

        // Moves the sequence's playhead to `to`: forward, the tweens reached are shown in order (each reads its
        // start values when first reached); backward, in reverse order, so the earliest one's values win.
        void RenderRange(float to)
        {
            if (to >= seqPos)
            {
                foreach (var e in entries)
                {
                    if (e.start > to) continue;
                    float t = to >= duration - Epsilon ? e.span : Math.Min(to - e.start, e.span);
                    if (t <= e.pos) continue;
                    bool finishes = t >= e.span && e.pos < e.span;
                    e.pos = t;
                    e.tween.Show(t);
                    if (finishes && !e.tween.TargetGone) e.tween.onComplete?.Invoke();
                }
            }
            else
            {
                for (int i = entries.Count - 1; i >= 0; i--)
                {
                    var e = entries[i];
                    float t = Math.Clamp(to - e.start, 0, e.span);
                    if (e.pos < 0 || t >= e.pos) continue;
                    e.pos = t;
                    e.tween.Show(t);
                }
            }
            seqPos = to;
        }
    }

    static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();

        static TweenManager()
        {
            Engine.Framed += Update;
            Engine.SceneUnloading += KillAll;
        }

        internal static void Add(Tween t) => tweens.Add(t);
        internal static void Remove(Tween t) => tweens.Remove(t);

        // Tweens created during this call (by a callback) wait for the next one. A tween that throws is killed, the error printed.
        static void Update(float deltaTime, float unscaledDeltaTime)
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.active) continue;
                try { t.Advance(t.unscaled ? unscaledDeltaTime : deltaTime); }
                catch (Exception e)
                {
                    t.active = false;
                    Engine.Print("Exception: " + e.GetType().Name + ": " + e.Message + Environment.NewLine + e.StackTrace);
                }
            }
            tweens.RemoveAll(t => !t.active);
        }

        static void KillAll()
        {
            foreach (var t in tweens) t.active = false;
            tweens.Clear();
        }

        // Tweens nested in a sequence are the sequence's: they are neither found nor killed by target.
        internal static int Kill(object target, bool complete)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || !ReferenceEquals(t.target, target)) continue;
                t.active = false;
                if (complete) t.Complete();
                n++;
            }
            return n;
        }

        internal static bool IsTweening(object target) => tweens.Exists(t => t.active && ReferenceEquals(t.target, target));
    }
}
