// Stand-in for DOTween's settings, control and sequence extension methods and its DOTween class (the library is not available here).
using System;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();

        // Nothing here pauses a tween, so every active tween is also playing.
        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false) => TweenManager.IsTweening(targetOrId);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween { t.ease = ease; t.overshoot = overshoot; return t; }
        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween { t.ease = ease; t.overshoot = amplitude; t.period = period; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loopType = loopType; return t.SetLoops(loops); }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = Math.Max(0, delay); return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }

        public static Sequence Append(this Sequence s, Tween t) { s.Insert(s.duration, t); return s; }
        public static Sequence AppendInterval(this Sequence s, float interval) { s.duration += Math.Max(0, interval); return s; }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active) return;
            t.active = false;
            if (complete) t.Complete();
        }

        // Tweens play from the moment they are made and nothing here pauses them: there is nothing to resume.
        public static T Play<T>(this T t) where T : Tween => t;
    }
}
