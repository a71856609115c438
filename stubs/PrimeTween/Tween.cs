// Stand-in for PrimeTween.Tween: the tween handle (isAlive, Stop) and the static tween, shake and punch calls src/ makes.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PrimeTween
{
    /// <summary>
    /// This handle has only isAlive and Stop; the PrimeTween Tween also has Complete, progress and
    /// OnComplete, among others.
    /// </summary>
    public struct Tween
    {
        private readonly TweenRunner.Running running;

        internal Tween(TweenRunner.Running running)
        {
            this.running = running;
        }

        public bool isAlive => running != null && running.alive;

        public void Stop()
        {
            if (running != null)
            {
                running.alive = false;
            }
        }

        public static Tween Custom(float startValue, float endValue, float duration, Action<float> onValueChange, Ease ease = Ease.Default,
            int cycles = 1, CycleMode cycleMode = CycleMode.Restart, float startDelay = 0, float endDelay = 0, bool useUnscaledTime = false)
        {
            return TweenRunner.Add(null, false, duration, ease, cycles, cycleMode, startDelay, endDelay, useUnscaledTime, null,
                p => onValueChange(Lerp(startValue, endValue, p)));
        }

        public static Tween Custom(Vector2 startValue, Vector2 endValue, float duration, Action<Vector2> onValueChange, Ease ease = Ease.Default,
            int cycles = 1, CycleMode cycleMode = CycleMode.Restart, float startDelay = 0, float endDelay = 0, bool useUnscaledTime = false)
        {
            return TweenRunner.Add(null, false, duration, ease, cycles, cycleMode, startDelay, endDelay, useUnscaledTime, null,
                p => onValueChange(Lerp(startValue, endValue, p)));
        }

        public static Tween Custom(Color startValue, Color endValue, float duration, Action<Color> onValueChange, Ease ease = Ease.Default,
            int cycles = 1, CycleMode cycleMode = CycleMode.Restart, float startDelay = 0, float endDelay = 0, bool useUnscaledTime = false)
        {
            return TweenRunner.Add(null, false, duration, ease, cycles, cycleMode, startDelay, endDelay, useUnscaledTime, null,
                p => onValueChange(Lerp(startValue, endValue, p)));
        }

        public static Tween Position(Transform target, Vector3 endValue, float duration, Ease ease = Ease.Default,
            int cycles = 1, CycleMode cycleMode = CycleMode.Restart, float startDelay = 0, float endDelay = 0, bool useUnscaledTime = false)
        {
            Vector3 startValue = default;
            return TweenRunner.Add(target, true, duration, ease, cycles, cycleMode, startDelay, endDelay, useUnscaledTime,
                () => startValue = target.position, p => target.position = Lerp(startValue, endValue, p));
        }

        public static Tween Position(Transform target, Vector3 startValue, Vector3 endValue, float duration, Ease ease = Ease.Default,
            int cycles = 1, CycleMode cycleMode = CycleMode.Restart, float startDelay = 0, float endDelay = 0, bool useUnscaledTime = false)
        {
            return TweenRunner.Add(target, true, duration, ease, cycles, cycleMode, startDelay, endDelay, useUnscaledTime,
                null, p => target.position = Lerp(startValue, endValue, p));
        }

        public static Tween PositionY(Transform target, float endValue, float duration, Ease ease = Ease.Default,
            int cycles = 1, CycleMode cycleMode = CycleMode.Restart, float startDelay = 0, float endDelay = 0, bool useUnscaledTime = false)
        {
            float startValue = 0f;
            return TweenRunner.Add(target, true, duration, ease, cycles, cycleMode, startDelay, endDelay, useUnscaledTime,
                () => startValue = target.position.y,
                p =>
                {
                    Vector3 position = target.position;
                    position.y = Lerp(startValue, endValue, p);
                    target.position = position;
                });
        }

        public static Tween LocalPosition(Transform target, Vector3 endValue, float duration, Ease ease = Ease.Default,
            int cycles = 1, CycleMode cycleMode = CycleMode.Restart, float startDelay = 0, float endDelay = 0, bool useUnscaledTime = false)
        {
            Vector3 startValue = default;
            return TweenRunner.Add(target, true, duration, ease, cycles, cycleMode, startDelay, endDelay, useUnscaledTime,
                () => startValue = target.localPosition, p => target.localPosition = Lerp(startValue, endValue, p));
        }

        public static Tween Scale(Transform target, Vector3 endValue, float duration, Ease ease = Ease.Default,
            int cycles = 1, CycleMode cycleMode = CycleMode.Restart, float startDelay = 0, float endDelay = 0, bool useUnscaledTime = false)
        {
            Vector3 startValue = default;
            return TweenRunner.Add(target, true, duration, ease, cycles, cycleMode, startDelay, endDelay, useUnscaledTime,
                () => startValue = target.localScale, p => target.localScale = Lerp(startValue, endValue, p));
        }

        public static Tween Scale(Transform target, Vector3 startValue, Vector3 endValue, float duration, Ease ease = Ease.Default,
            int cycles = 1, CycleMode cycleMode = CycleMode.Restart, float startDelay = 0, float endDelay = 0, bool useUnscaledTime = false)
        {
            return TweenRunner.Add(target, true, duration, ease, cycles, cycleMode, startDelay, endDelay, useUnscaledTime,
                null, p => target.localScale = Lerp(startValue, endValue, p));
        }

        public static Tween Rotation(Transform target, Quaternion startValue, Quaternion endValue, float duration, Ease ease = Ease.Default,
            int cycles = 1, CycleMode cycleMode = CycleMode.Restart, float startDelay = 0, float endDelay = 0, bool useUnscaledTime = false)
        {
            return TweenRunner.Add(target, true, duration, ease, cycles, cycleMode, startDelay, endDelay, useUnscaledTime,
                null, p => target.rotation = Lerp(startValue, endValue, p));
        }

        public static Tween LocalRotation(Transform target, Quaternion endValue, float duration, Ease ease = Ease.Default,
            int cycles = 1, CycleMode cycleMode = CycleMode.Restart, float startDelay = 0, float endDelay = 0, bool useUnscaledTime = false)
        {
            Quaternion startValue = Quaternion.identity;
            return TweenRunner.Add(target, true, duration, ease, cycles, cycleMode, startDelay, endDelay, useUnscaledTime,
                () => startValue = target.localRotation, p => target.localRotation = Lerp(startValue, endValue, p));
        }

        // Euler angles in degrees.
        public static Tween LocalRotation(Transform target, Vector3 endValue, float duration, Ease ease = Ease.Default,
            int cycles = 1, CycleMode cycleMode = CycleMode.Restart, float startDelay = 0, float endDelay = 0, bool useUnscaledTime = false)
        {
            return LocalRotation(target, Quaternion.Euler(endValue), duration, ease, cycles, cycleMode, startDelay, endDelay, useUnscaledTime);
        }

        public static Tween Color(Graphic target, Color startValue, Color endValue, float duration, Ease ease = Ease.Default,
            int cycles = 1, CycleMode cycleMode = CycleMode.Restart, float startDelay = 0, float endDelay = 0, bool useUnscaledTime = false)
        {
            return TweenRunner.Add(target, true, duration, ease, cycles, cycleMode, startDelay, endDelay, useUnscaledTime,
                null, p => target.color = Lerp(startValue, endValue, p));
        }

        public static Tween ShakeLocalPosition(Transform target, Vector3 strength, float duration, float frequency = 10, bool enableFalloff = true,
            Ease easeBetweenShakes = Ease.Default, float asymmetryFactor = 0, int cycles = 1, float startDelay = 0, float endDelay = 0, bool useUnscaledTime = false)
        {
            Shake shake = new Shake(false, strength, duration, frequency, enableFalloff, easeBetweenShakes, asymmetryFactor);
            return AddShake(target, shake, duration, cycles, startDelay, endDelay, useUnscaledTime, () => target.localPosition, v => target.localPosition = v);
        }

        public static Tween ShakeScale(Transform target, Vector3 strength, float duration, float frequency = 10, bool enableFalloff = true,
            Ease easeBetweenShakes = Ease.Default, float asymmetryFactor = 0, int cycles = 1, float startDelay = 0, float endDelay = 0, bool useUnscaledTime = false)
        {
            Shake shake = new Shake(false, strength, duration, frequency, enableFalloff, easeBetweenShakes, asymmetryFactor);
            return AddShake(target, shake, duration, cycles, startDelay, endDelay, useUnscaledTime, () => target.localScale, v => target.localScale = v);
        }

        public static Tween PunchScale(Transform target, Vector3 strength, float duration, float frequency = 10, bool enableFalloff = true,
            Ease easeBetweenShakes = Ease.Default, float asymmetryFactor = 0, int cycles = 1, float startDelay = 0, float endDelay = 0, bool useUnscaledTime = false)
        {
            Shake shake = new Shake(true, strength, duration, frequency, enableFalloff, easeBetweenShakes, asymmetryFactor);
            return AddShake(target, shake, duration, cycles, startDelay, endDelay, useUnscaledTime, () => target.localScale, v => target.localScale = v);
        }

        // Strength in Euler degrees.
        public static Tween PunchLocalRotation(Transform target, Vector3 strength, float duration, float frequency = 10, bool enableFalloff = true,
            Ease easeBetweenShakes = Ease.Default, float asymmetryFactor = 0, int cycles = 1, float startDelay = 0, float endDelay = 0, bool useUnscaledTime = false)
        {
            Shake shake = new Shake(true, strength, duration, frequency, enableFalloff, easeBetweenShakes, asymmetryFactor);
            Quaternion startValue = Quaternion.identity;
            Vector3 applied = Vector3.zero;
            return TweenRunner.Add(target, true, duration, Ease.Linear, cycles, CycleMode.Restart, startDelay, endDelay, useUnscaledTime,
                () => startValue = target.localRotation,
                p =>
                {
                    Vector3 offset = shake.Offset(p);
                    Quaternion rotation = target.localRotation * Quaternion.Inverse(Quaternion.Euler(applied)) * Quaternion.Euler(offset);
                    applied = offset;
                    if (p >= 1f && rotation == startValue)
                    {
                        rotation = startValue;
                    }
                    target.localRotation = rotation;
                });
        }

        // Shakes the camera's local position in x and y by strengthFactor.
        public static Tween ShakeCamera(Camera camera, float strengthFactor, float duration = 0.5f, float frequency = 10,
            float startDelay = 0, float endDelay = 0, bool useUnscaledTime = false)
        {
            if (camera == null)
            {
                return default;
            }
            return ShakeLocalPosition(camera.transform, new Vector3(strengthFactor, strengthFactor, 0f), duration, frequency,
                startDelay: startDelay, endDelay: endDelay, useUnscaledTime: useUnscaledTime);
        }

        // Shakes and punches add their offset on top of the current value, so they stack with other
        // tweens, and end where they started.
        private static Tween AddShake(Transform target, Shake shake, float duration, int cycles, float startDelay, float endDelay,
            bool useUnscaledTime, Func<Vector3> get, Action<Vector3> set)
        {
            Vector3 startValue = default;
            Vector3 applied = Vector3.zero;
            return TweenRunner.Add(target, true, duration, Ease.Linear, cycles, CycleMode.Restart, startDelay, endDelay, useUnscaledTime,
                () => startValue = get(),
                p =>
                {
                    Vector3 offset = shake.Offset(p);
                    Vector3 value = get() - applied + offset;
                    applied = offset;
                    if (p >= 1f && (value - startValue).sqrMagnitude < 1e-6f)
                    {
                        value = startValue;
                    }
                    set(value);
                });
        }

        private class Shake
        {
            private readonly bool punch;
            private readonly Vector3 strength;
            private readonly int segments;
            private readonly bool enableFalloff;
            private readonly Ease easeBetweenShakes;
            private readonly float asymmetryFactor;
            private readonly System.Random random = TweenRunner.NewRandom();
            private readonly List<Vector3> points = new List<Vector3>();

            public Shake(bool punch, Vector3 strength, float duration, float frequency, bool enableFalloff, Ease easeBetweenShakes, float asymmetryFactor)
            {
                this.punch = punch;
                this.strength = strength;
                // One segment per half oscillation.
                segments = Math.Max(1, (int)Math.Round(duration * frequency * 2f));
                this.enableFalloff = enableFalloff;
                this.easeBetweenShakes = easeBetweenShakes;
                this.asymmetryFactor = asymmetryFactor;
            }

            // Offset from the start value at progress p; zero at 0 and at 1.
            public Vector3 Offset(float p)
            {
                if (p <= 0f || p >= 1f)
                {
                    return Vector3.zero;
                }
                float phase = p * segments;
                int k = (int)phase;
                float f = Easing.Evaluate(easeBetweenShakes, phase - k);
                Vector3 offset;
                if (punch)
                {
                    // Swings along strength, the backward half-swings shortened by the asymmetry.
                    float s = (float)Math.Sin(Math.PI * (k + f));
                    if (s < 0f)
                    {
                        s *= 1f - asymmetryFactor;
                    }
                    offset = strength * s;
                }
                else
                {
                    Vector3 a = Point(k);
                    offset = a + (Point(k + 1) - a) * f;
                }
                return enableFalloff ? offset * (1f - p) : offset;
            }

            // Random points within strength; the first and last are the start value.
            private Vector3 Point(int k)
            {
                if (k <= 0 || k >= segments)
                {
                    return Vector3.zero;
                }
                while (points.Count < k)
                {
                    points.Add(new Vector3(strength.x * Random11(), strength.y * Random11(), strength.z * Random11()));
                }
                return points[k - 1];
            }

            private float Random11()
            {
                return (float)(random.NextDouble() * 2.0 - 1.0);
            }
        }

        private static float Lerp(float a, float b, float p)
        {
            return p == 1f ? b : a + (b - a) * p;
        }

        private static Vector2 Lerp(Vector2 a, Vector2 b, float p)
        {
            return p == 1f ? b : new Vector2(Lerp(a.x, b.x, p), Lerp(a.y, b.y, p));
        }

        private static Vector3 Lerp(Vector3 a, Vector3 b, float p)
        {
            return p == 1f ? b : new Vector3(Lerp(a.x, b.x, p), Lerp(a.y, b.y, p), Lerp(a.z, b.z, p));
        }

        private static Color Lerp(Color a, Color b, float p)
        {
            return p == 1f ? b : new Color(Lerp(a.r, b.r, p), Lerp(a.g, b.g, p), Lerp(a.b, b.b, p), Lerp(a.a, b.a, p));
        }

        private static Quaternion Lerp(Quaternion a, Quaternion b, float p)
        {
            if (p == 0f)
            {
                return a;
            }
            return p == 1f ? b : Quaternion.SlerpUnclamped(a, b, p);
        }
    }
}
