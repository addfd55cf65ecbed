// Stand-in for DOTween's enums and callback type (the library is not available here).
using System;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// These are thirteen of DOTween's ease types, numbered from zero here. DOTween's own enum
    /// starts with Unset and has more members, so the numbers differ.
    /// </summary>
    public enum Ease { Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCirc, OutCirc, InOutCirc, OutBack, InOutBack, OutElastic }

    public enum LoopType { Restart, Yoyo, Incremental }

    /// <summary>
    /// DOTween also has FastBeyond360, placed between Fast and WorldAxisAdd.
    /// </summary>
    public enum RotateMode { Fast, WorldAxisAdd, LocalAxisAdd }

    static class EaseCurve
    {
        // Robert Penner's easing equations; x = elapsed / duration in [0, 1], duration in seconds (for the elastic period).
        internal static float Evaluate(Ease ease, float x, float duration, float overshoot, float period)
        {
            const float Pi = MathF.PI;
            switch (ease)
            {
                case Ease.Linear: return x;
                case Ease.InSine: return 1 - MathF.Cos(x * Pi / 2);
                case Ease.OutSine: return MathF.Sin(x * Pi / 2);
                case Ease.InOutSine: return -(MathF.Cos(Pi * x) - 1) / 2;
                case Ease.InQuad: return x * x;
                case Ease.OutQuad: return -x * (x - 2);
                case Ease.InOutQuad: return x < 0.5f ? 2 * x * x : 1 - (2 - 2 * x) * (2 - 2 * x) / 2;
                case Ease.InCirc: return 1 - MathF.Sqrt(MathF.Max(0, 1 - x * x));
                case Ease.OutCirc: return MathF.Sqrt(MathF.Max(0, 1 - (x - 1) * (x - 1)));
                case Ease.InOutCirc:
                    return x < 0.5f ? (1 - MathF.Sqrt(MathF.Max(0, 1 - 4 * x * x))) / 2
                                    : (MathF.Sqrt(MathF.Max(0, 1 - (2 * x - 2) * (2 * x - 2))) + 1) / 2;
                case Ease.OutBack: { float u = x - 1; return u * u * ((overshoot + 1) * u + overshoot) + 1; }
                case Ease.InOutBack:
                {
                    float s = overshoot * 1.525f, u = 2 * x;
                    if (u < 1) return u * u * ((s + 1) * u - s) / 2;
                    u -= 2;
                    return (u * u * ((s + 1) * u + s) + 2) / 2;
                }
                case Ease.OutElastic:
                {
                    if (x <= 0) return 0;
                    if (x >= 1) return 1;
                    float p = period != 0 ? period : duration * 0.3f, a = overshoot, s;
                    if (a < 1) { a = 1; s = p / 4; }
                    else s = p / (2 * Pi) * MathF.Asin(1 / a);
                    return a * MathF.Pow(2, -10 * x) * MathF.Sin((x * duration - s) * 2 * Pi / p) + 1;
                }
            }
            return x;
        }
    }
}
