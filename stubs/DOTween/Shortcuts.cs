// Stand-in for DOTween's shortcut methods on engine components (the library is not available here).
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static Tweener To(object target, float duration, Func<Action<float>> setup) => new Tweener(target, duration, setup);
        static float L(float a, float b, float p) => a + (b - a) * p;
        static Vector3 L(Vector3 a, Vector3 b, float p) => new Vector3(L(a.x, b.x, p), L(a.y, b.y, p), L(a.z, b.z, p));
        static Vector2 L(Vector2 a, Vector2 b, float p) => new Vector2(L(a.x, b.x, p), L(a.y, b.y, p));
        static Color L(Color a, Color b, float p) => new Color(L(a.r, b.r, p), L(a.g, b.g, p), L(a.b, b.b, p), L(a.a, b.a, p));
        static Vector3 Snap(Vector3 v, bool snapping) => snapping ? new Vector3(MathF.Round(v.x), MathF.Round(v.y), MathF.Round(v.z)) : v;

        public static int DOKill(this Component target, bool complete = false) => TweenManager.Kill(target, complete);

        // Transform
        public static Tweener DOMoveX(this Transform t, float endValue, float duration) =>
            To(t, duration, () => { float from = t.position.x; return p => { var v = t.position; v.x = L(from, endValue, p); t.position = v; }; });
        public static Tweener DOMoveY(this Transform t, float endValue, float duration) =>
            To(t, duration, () => { float from = t.position.y; return p => { var v = t.position; v.y = L(from, endValue, p); t.position = v; }; });
        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration) =>
            To(t, duration, () => { var from = t.localPosition; return p => t.localPosition = L(from, endValue, p); });
        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration) =>
            To(t, duration, () => { float from = t.localPosition.x; return p => { var v = t.localPosition; v.x = L(from, endValue, p); t.localPosition = v; }; });
        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration) =>
            To(t, duration, () => { float from = t.localPosition.y; return p => { var v = t.localPosition; v.y = L(from, endValue, p); t.localPosition = v; }; });
        public static Tweener DOScale(this Transform t, float endValue, float duration) => t.DOScale(new Vector3(endValue, endValue, endValue), duration);
        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) =>
            To(t, duration, () => { var from = t.localScale; return p => t.localScale = L(from, endValue, p); });
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) => Rotate(t, false, endValue, duration, mode);
        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) => Rotate(t, true, endValue, duration, mode);

        // Euler angles are tweened: Fast turns each axis the short way to endValue; the AxisAdd modes turn by endValue
        // from where the rotation starts (the game only turns about z, where the local and the world axis agree).
        static Tweener Rotate(Transform t, bool local, Vector3 endValue, float duration, RotateMode mode) => To(t, duration, () =>
        {
            var from = local ? t.localEulerAngles : t.eulerAngles;
            // Every mode other than Fast adds endValue to the start angles here; DOTween's
            // FastBeyond360 instead runs straight to endValue as given, going past a full turn if
            // the numbers ask for it.
            var to = mode == RotateMode.Fast
                ? new Vector3(from.x + Shortest(endValue.x - from.x), from.y + Shortest(endValue.y - from.y), from.z + Shortest(endValue.z - from.z))
                : from + endValue;
            return p =>
            {
                var q = Quaternion.Euler(L(from, to, p));
                if (local) t.localRotation = q; else t.rotation = q;
            };
        });

        static float Shortest(float delta)
        {
            delta %= 360;
            return delta > 180 ? delta - 360 : delta < -180 ? delta + 360 : delta;
        }

        // Springs from the start toward start + punch and back, vibrato half-swings a second, the swings past the start
        // scaled by elasticity, dying out to the start.
        public static Tweener DOPunchPosition(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1, bool snapping = false) =>
            To(t, duration, () =>
            {
                var from = t.localPosition;
                int swings = Math.Max(1, (int)MathF.Round(vibrato * duration));
                return p =>
                {
                    float s = MathF.Sin(MathF.PI * swings * p) * (1 - p);
                    if (s < 0) s *= elasticity;
                    t.localPosition = Snap(from + punch * s, snapping);
                };
            });

        // Jumps between random offsets in the x-y plane (each turned about half a turn, +- randomness degrees, from the last),
        // vibrato of them a second, shrinking to nothing when fadeOut; ends where it started.
        public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true) =>
            To(t, duration, () =>
            {
                var from = t.localPosition;
                int n = Math.Max(2, (int)MathF.Round(vibrato * duration));
                var offsets = new Vector3[n + 1];
                float angle = UnityEngine.Random.value * 360;
                for (int i = 1; i < n; i++)
                {
                    angle += 180 + (UnityEngine.Random.value * 2 - 1) * randomness;
                    float r = strength * (fadeOut ? 1 - (float)i / n : 1), a = angle * MathF.PI / 180;
                    offsets[i] = new Vector3(MathF.Cos(a) * r, MathF.Sin(a) * r, 0);
                }
                return p =>
                {
                    float x = Math.Clamp(p, 0, 1) * n;
                    int i = Math.Min((int)x, n - 1);
                    t.localPosition = Snap(from + L(offsets[i], offsets[i + 1], x - i), snapping);
                };
            });

        // RectTransform
        public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration) =>
            To(t, duration, () => { var from = t.anchoredPosition; return p => t.anchoredPosition = L(from, endValue, p); });
        public static Tweener DOAnchorPosY(this RectTransform t, float endValue, float duration) =>
            To(t, duration, () => { float from = t.anchoredPosition.y; return p => { var v = t.anchoredPosition; v.y = L(from, endValue, p); t.anchoredPosition = v; }; });

        // SpriteRenderer, Graphic (Image, Text), Image, CanvasGroup
        public static Tweener DOColor(this SpriteRenderer r, Color endValue, float duration) =>
            To(r, duration, () => { var from = r.color; return p => r.color = L(from, endValue, p); });
        public static Tweener DOFade(this SpriteRenderer r, float endValue, float duration) =>
            To(r, duration, () => { float from = r.color.a; return p => { var c = r.color; c.a = L(from, endValue, p); r.color = c; }; });
        public static Tweener DOColor(this Graphic g, Color endValue, float duration) =>
            To(g, duration, () => { var from = g.color; return p => g.color = L(from, endValue, p); });
        public static Tweener DOFade(this Graphic g, float endValue, float duration) =>
            To(g, duration, () => { float from = g.color.a; return p => { var c = g.color; c.a = L(from, endValue, p); g.color = c; }; });
        public static Tweener DOFillAmount(this Image i, float endValue, float duration) =>
            To(i, duration, () => { float from = i.fillAmount, to = Math.Clamp(endValue, 0, 1); return p => i.fillAmount = L(from, to, p); });
        public static Tweener DOFade(this CanvasGroup g, float endValue, float duration) =>
            To(g, duration, () => { float from = g.alpha; return p => g.alpha = L(from, endValue, p); });
    }
}
