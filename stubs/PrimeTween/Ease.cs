// Stand-in for PrimeTween's Ease and CycleMode enums, with the standard easing formulas of the eases src/ uses.
using System;

namespace PrimeTween
{
    /// <summary>
    /// Only these eases exist; PrimeTween's Ease also has out-only variants such as OutSine,
    /// OutQuad and OutCubic.
    /// </summary>
    public enum Ease
    {
        Default,
        Linear,
        InSine,
        InOutSine,
        InQuad,
        InOutQuad,
        InOutCubic,
        InQuart,
        InOutQuint,
        InOutCirc,
        OutBack,
        InOutBack,
        InElastic,
        OutElastic,
        InOutElastic,
        InBounce,
        OutBounce
    }

    /// <summary>
    /// PrimeTween also has an Incremental mode, which is missing here.
    /// </summary>
    public enum CycleMode
    {
        Restart,
        Yoyo,
        Rewind
    }

    internal static class Easing
    {
        private const double BackC1 = 1.70158;
        private const double BackC2 = BackC1 * 1.525;
        private const double BackC3 = BackC1 + 1;
        private const double ElasticC4 = 2 * Math.PI / 3;
        private const double ElasticC5 = 2 * Math.PI / 4.5;

        // Progress t in [0, 1] to eased progress; 0 and 1 map exactly to 0 and 1.
        internal static float Evaluate(Ease ease, float t)
        {
            if (t <= 0f)
            {
                return 0f;
            }
            if (t >= 1f)
            {
                return 1f;
            }
            double x = t;
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InSine:
                    return (float)(1 - Math.Cos(x * Math.PI / 2));
                case Ease.InOutSine:
                    return (float)(-(Math.Cos(Math.PI * x) - 1) / 2);
                case Ease.InQuad:
                    return (float)(x * x);
                case Ease.InOutQuad:
                    return (float)(x < 0.5 ? 2 * x * x : 1 - Math.Pow(-2 * x + 2, 2) / 2);
                case Ease.InOutCubic:
                    return (float)(x < 0.5 ? 4 * x * x * x : 1 - Math.Pow(-2 * x + 2, 3) / 2);
                case Ease.InQuart:
                    return (float)(x * x * x * x);
                case Ease.InOutQuint:
                    return (float)(x < 0.5 ? 16 * Math.Pow(x, 5) : 1 - Math.Pow(-2 * x + 2, 5) / 2);
                case Ease.InOutCirc:
                    return (float)(x < 0.5
                        ? (1 - Math.Sqrt(1 - Math.Pow(2 * x, 2))) / 2
                        : (Math.Sqrt(1 - Math.Pow(-2 * x + 2, 2)) + 1) / 2);
                case Ease.OutBack:
                    return (float)(1 + BackC3 * Math.Pow(x - 1, 3) + BackC1 * Math.Pow(x - 1, 2));
                case Ease.InOutBack:
                    return (float)(x < 0.5
                        ? Math.Pow(2 * x, 2) * ((BackC2 + 1) * 2 * x - BackC2) / 2
                        : (Math.Pow(2 * x - 2, 2) * ((BackC2 + 1) * (x * 2 - 2) + BackC2) + 2) / 2);
                case Ease.InElastic:
                    return (float)(-Math.Pow(2, 10 * x - 10) * Math.Sin((x * 10 - 10.75) * ElasticC4));
                case Ease.OutElastic:
                    return (float)(Math.Pow(2, -10 * x) * Math.Sin((x * 10 - 0.75) * ElasticC4) + 1);
                case Ease.InOutElastic:
                    return (float)(x < 0.5
                        ? -(Math.Pow(2, 20 * x - 10) * Math.Sin((20 * x - 11.125) * ElasticC5)) / 2
                        : Math.Pow(2, -20 * x + 10) * Math.Sin((20 * x - 11.125) * ElasticC5) / 2 + 1);
                case Ease.InBounce:
                    return (float)(1 - OutBounce(1 - x));
                case Ease.OutBounce:
                    return (float)OutBounce(x);
                // This is fixed here, whereas PrimeTween resolves Default through
                // PrimeTweenConfig.defaultEase, which starts as OutQuad.
                default:
                    // Default: out-quad.
                    return (float)(1 - (1 - x) * (1 - x));
            }
        }

        private static double OutBounce(double x)
        {
            const double n1 = 7.5625;
            const double d1 = 2.75;
            if (x < 1 / d1)
            {
                return n1 * x * x;
            }
            if (x < 2 / d1)
            {
                x -= 1.5 / d1;
                return n1 * x * x + 0.75;
            }
            if (x < 2.5 / d1)
            {
                x -= 2.25 / d1;
                return n1 * x * x + 0.9375;
            }
            x -= 2.625 / d1;
            return n1 * x * x + 0.984375;
        }
    }
}
