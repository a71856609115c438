// Stand-in for PrimeTween's tween manager: the engine loop calls TweenRunner.Update once a frame to advance every running tween.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PrimeTween
{
    public static class TweenRunner
    {
        // Absorbs float drift when frame times are summed.
        private const float Epsilon = 1e-5f;

        private static readonly List<Running> running = new List<Running>();
        private static int seed;

        internal class Running
        {
            public bool alive = true;
            public Object target;
            public bool hasTarget;
            public float duration;
            public Ease ease;
            public int cycles;
            public CycleMode cycleMode;
            public float startDelay;
            public float endDelay;
            public bool useUnscaledTime;
            public int createdFrame;
            public float elapsed;
            public bool started;
            public bool finished;
            // Reads start values off the target when the start delay is over.
            public Action begin;
            // Writes the value at an eased progress (0 = start value, 1 = end value, exactly).
            public Action<float> apply;

            public void Advance(float deltaTime)
            {
                if (hasTarget && target == null)
                {
                    alive = false;
                    return;
                }
                // The clock starts with the frame after the one the tween was made in.
                if (Time.frameCount == createdFrame)
                {
                    return;
                }
                elapsed += deltaTime;
                Evaluate();
            }

            public void Evaluate()
            {
                if (elapsed + Epsilon < startDelay)
                {
                    return;
                }
                float total = duration * cycles;
                float t = elapsed - startDelay;
                try
                {
                    if (!started)
                    {
                        started = true;
                        begin?.Invoke();
                    }
                    if (t + Epsilon >= total)
                    {
                        if (!finished)
                        {
                            finished = true;
                            bool backwards = cycleMode != CycleMode.Restart && cycles % 2 == 0;
                            apply(backwards ? 0f : 1f);
                        }
                        if (elapsed + Epsilon >= startDelay + total + endDelay)
                        {
                            alive = false;
                        }
                        return;
                    }
                    int cycle = (int)(t / duration);
                    float f = t / duration - cycle;
                    apply(Progress(cycle, f));
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    alive = false;
                }
            }

            private float Progress(int cycle, float f)
            {
                if (cycle % 2 == 1 && cycleMode == CycleMode.Yoyo)
                {
                    return 1f - Easing.Evaluate(ease, f);
                }
                if (cycle % 2 == 1 && cycleMode == CycleMode.Rewind)
                {
                    return Easing.Evaluate(ease, 1f - f);
                }
                return Easing.Evaluate(ease, f);
            }
        }

        /// <summary>Advances every running tween by one frame (scaled and unscaled delta time).</summary>
        public static void Update(float deltaTime, float unscaledDeltaTime)
        {
            foreach (Running r in running.ToArray())
            {
                if (r.alive)
                {
                    r.Advance(r.useUnscaledTime ? unscaledDeltaTime : deltaTime);
                }
            }
            running.RemoveAll(r => !r.alive);
        }

        /// <summary>Drops every tween (engine reset between runs and tests).</summary>
        public static void Reset()
        {
            foreach (Running r in running)
            {
                r.alive = false;
            }
            running.Clear();
            seed = 0;
        }

        internal static System.Random NewRandom()
        {
            return new System.Random(++seed);
        }

        internal static Tween Add(Object target, bool hasTarget, float duration, Ease ease, int cycles, CycleMode cycleMode,
            float startDelay, float endDelay, bool useUnscaledTime, Action begin, Action<float> apply)
        {
            if (hasTarget && target == null)
            {
                return default;
            }
            Running r = new Running
            {
                target = target,
                hasTarget = hasTarget,
                duration = duration,
                ease = ease,
                cycles = cycles,
                cycleMode = cycleMode,
                startDelay = startDelay,
                endDelay = endDelay,
                useUnscaledTime = useUnscaledTime,
                createdFrame = Time.frameCount,
                begin = begin,
                apply = apply
            };
            // A tween with no delay and no duration is applied at once.
            if (startDelay <= 0f && duration <= 0f)
            {
                r.Evaluate();
            }
            if (r.alive)
            {
                running.Add(r);
            }
            return new Tween(r);
        }
    }
}
