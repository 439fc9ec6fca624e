// Stand-in for DOTween's tween types (DG.Tweening.Tween, Tweener, Sequence). A tween waits out its
// delay, reads its start value when it starts (then OnStart), moves from there to its end value
// with its ease over each loop (Restart, or Yoyo going back), sets the end value at the end and
// calls OnComplete; the loop kills it afterwards (OnKill). A Sequence plays its parts on one
// timeline: Append after the current end, Join at the previous part's position, Insert at a time.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public abstract class Tween
    {
        // Frame times add up with float error; a tween this close to its end has reached it.
        internal const float TimeTolerance = 0.0001f;

        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease;
        internal float overshoot = 1.70158f;
        internal bool isRelative;
        internal TweenCallback onStart;
        internal TweenCallback onComplete;
        internal TweenCallback onKill;

        internal bool active = true;
        internal bool startupDone;
        internal bool playedOnce;
        internal bool completed;
        float elapsed;

        // The length of one loop, without the delay.
        internal abstract float CycleDuration { get; }

        // From the start of the delay to the end of the last loop.
        internal float FullSpan => loops < 0 ? float.PositiveInfinity : delay + CycleDuration * loops;

        internal virtual bool TargetDestroyed => false;

        internal abstract void Startup();

        internal abstract void Apply(int cycle, float cyclePosition, bool callbacks);

        // Moves a playing tween by one update; true when it is done and must be killed.
        internal bool Advance(float deltaTime)
        {
            if (DOTween.useSafeMode && TargetDestroyed) return true;
            elapsed += deltaTime;
            Goto(elapsed, true);
            return completed;
        }

        // Puts the tween at the given time since it began (its delay included).
        internal void Goto(float time, bool callbacks)
        {
            if (time < delay && !startupDone) return;
            float position = Math.Max(0f, time - delay);
            if (!startupDone)
            {
                startupDone = true;
                Startup();
            }
            if (callbacks && !playedOnce)
            {
                playedOnce = true;
                DOTween.Call(onStart);
            }

            float duration = CycleDuration;
            int cycle;
            float cyclePosition;
            bool atEnd = false;
            if (duration <= 0f)
            {
                cycle = loops < 0 ? 0 : loops - 1;
                cyclePosition = 0f;
                atEnd = true;
            }
            else if (loops >= 0 && position >= duration * loops - TimeTolerance)
            {
                cycle = loops - 1;
                cyclePosition = duration;
                atEnd = true;
            }
            else
            {
                cycle = (int)(position / duration);
                cyclePosition = position - cycle * duration;
            }
            Apply(cycle, cyclePosition, callbacks);

            if (atEnd && callbacks && !completed)
            {
                completed = true;
                DOTween.Call(onComplete);
            }
        }

        internal bool IsBackwards(int cycle) => loopType == LoopType.Yoyo && cycle % 2 == 1;
    }

    public abstract class Tweener : Tween
    {
        internal Tweener()
        {
            ease = Ease.OutQuad;
        }
    }

    // A tween of one value of type T through a getter and a setter.
    sealed class TweenerCore<T> : Tweener
    {
        readonly Object target;
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly T endValue;
        readonly float duration;
        readonly Func<T, T, float, T> interpolate;
        readonly Func<T, T, T> add;
        T startValue;
        T finalValue;

        internal TweenerCore(Object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
            Func<T, T, float, T> interpolate, Func<T, T, T> add)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.interpolate = interpolate;
            this.add = add;
        }

        internal override float CycleDuration => duration;

        internal override bool TargetDestroyed => !ReferenceEquals(target, null) && target == null;

        internal override void Startup()
        {
            startValue = getter();
            finalValue = isRelative ? add(startValue, endValue) : endValue;
        }

        internal override void Apply(int cycle, float cyclePosition, bool callbacks)
        {
            float time = IsBackwards(cycle) ? duration - cyclePosition : cyclePosition;
            float normalized = duration > 0f ? time / duration : 1f;
            setter(interpolate(startValue, finalValue, EaseCurves.Evaluate(ease, normalized, overshoot)));
        }
    }

    public sealed class Sequence : Tween
    {
        sealed class Part
        {
            internal Tween tween;
            internal float start;
            internal bool done;
        }

        readonly List<Part> parts = new List<Part>();
        List<Part> timeline;
        float duration;
        float lastInsertTime;
        int playCycle;
        float playhead;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        internal override float CycleDuration => duration;

        internal void Add(Tween tween, float at)
        {
            DOTween.Nest(tween);
            parts.Add(new Part { tween = tween, start = at });
            lastInsertTime = at;
            duration = Math.Max(duration, at + tween.FullSpan);
        }

        internal float EndTime => duration;

        internal float LastInsertTime => lastInsertTime;

        internal override void Startup()
        {
            // Parts run in the order of their start times; those starting together in the order
            // they were added.
            timeline = parts.OrderBy(p => p.start).ToList();
        }

        internal override void Apply(int cycle, float cyclePosition, bool callbacks)
        {
            while (playCycle < cycle)
            {
                MoveTo(IsBackwards(playCycle) ? 0f : duration, callbacks);
                playCycle++;
                if (loopType == LoopType.Restart) Rewind();
            }
            float normalized = duration > 0f ? cyclePosition / duration : 1f;
            float position = EaseCurves.Evaluate(ease, normalized, overshoot) * duration;
            MoveTo(IsBackwards(cycle) ? duration - position : position, callbacks);
        }

        void MoveTo(float position, bool callbacks)
        {
            if (position >= playhead)
            {
                foreach (var part in timeline.ToArray())
                {
                    if (part.done || part.start > position || !part.tween.active) continue;
                    if (DropIfTargetDestroyed(part)) continue;
                    float span = part.tween.FullSpan;
                    bool reachesEnd = position >= part.start + span - TimeTolerance;
                    part.tween.Goto(reachesEnd ? span : position - part.start, callbacks);
                    if (reachesEnd) part.done = true;
                }
            }
            else
            {
                for (int i = timeline.Count - 1; i >= 0; i--)
                {
                    var part = timeline[i];
                    if (!part.tween.startupDone || !part.tween.active || position >= part.start + part.tween.FullSpan) continue;
                    if (DropIfTargetDestroyed(part)) continue;
                    part.tween.Goto(Math.Max(0f, position - part.start), false);
                    part.done = false;
                    part.tween.completed = false;
                }
            }
            playhead = position;
        }

        // A new Restart loop puts every part back at its start before playing again.
        void Rewind()
        {
            for (int i = timeline.Count - 1; i >= 0; i--)
            {
                var part = timeline[i];
                if (part.tween.startupDone && part.tween.active && !DropIfTargetDestroyed(part)) part.tween.Goto(0f, false);
                part.done = false;
                part.tween.completed = false;
            }
            playhead = 0f;
        }

        bool DropIfTargetDestroyed(Part part)
        {
            if (!DOTween.useSafeMode || !part.tween.TargetDestroyed) return false;
            DOTween.Kill(part.tween);
            return true;
        }

        internal void KillParts()
        {
            foreach (var part in parts) DOTween.Kill(part.tween);
        }
    }

    static class TweenValues
    {
        internal static float Lerp(float a, float b, float t) => t == 1f ? b : a + (b - a) * t;

        internal static Vector2 Lerp(Vector2 a, Vector2 b, float t) => t == 1f ? b : a + (b - a) * t;

        internal static Vector3 Lerp(Vector3 a, Vector3 b, float t) => t == 1f ? b : a + (b - a) * t;

        internal static Color Lerp(Color a, Color b, float t) => t == 1f ? b : a + (b - a) * t;

        // Euler angles turned the short way round on each axis, ending exactly on the end value.
        internal static Vector3 LerpAngles(Vector3 a, Vector3 b, float t) =>
            new Vector3(LerpAngle(a.x, b.x, t), LerpAngle(a.y, b.y, t), LerpAngle(a.z, b.z, t));

        static float LerpAngle(float a, float b, float t)
        {
            float delta = ((b - a) % 360f + 540f) % 360f - 180f;
            return b - delta * (1f - t);
        }
    }

    static class EaseCurves
    {
        const float ElasticPeriod = 0.3f;

        internal static float Evaluate(Ease ease, float t, float overshootOrAmplitude)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            switch (ease)
            {
                case Ease.InSine:
                    return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.InQuad:
                    return t * t;
                case Ease.OutQuad:
                    return t * (2f - t);
                case Ease.InCubic:
                    return t * t * t;
                case Ease.OutCubic:
                {
                    float u = 1f - t;
                    return 1f - u * u * u;
                }
                case Ease.InOutCubic:
                {
                    if (t < 0.5f) return 4f * t * t * t;
                    float u = 2f - 2f * t;
                    return 1f - u * u * u / 2f;
                }
                case Ease.OutElastic:
                    return OutElastic(t, overshootOrAmplitude);
                case Ease.OutBounce:
                    return OutBounce(t);
                default:
                    return t;
            }
        }

        // A decaying sine around the end value; the amplitude (at least 1) sets how far the first
        // swing overshoots.
        static float OutElastic(float t, float amplitude)
        {
            double shift;
            if (amplitude < 1f)
            {
                amplitude = 1f;
                shift = ElasticPeriod / 4;
            }
            else
            {
                shift = ElasticPeriod / (2 * Math.PI) * Math.Asin(1 / amplitude);
            }
            return (float)(amplitude * Math.Pow(2, -10 * t) * Math.Sin((t - shift) * (2 * Math.PI) / ElasticPeriod) + 1);
        }

        // Four falling arcs, each bounce lower than the last.
        static float OutBounce(float t)
        {
            const float k = 7.5625f;
            if (t < 1f / 2.75f) return k * t * t;
            if (t < 2f / 2.75f)
            {
                t -= 1.5f / 2.75f;
                return k * t * t + 0.75f;
            }
            if (t < 2.5f / 2.75f)
            {
                t -= 2.25f / 2.75f;
                return k * t * t + 0.9375f;
            }
            t -= 2.625f / 2.75f;
            return k * t * t + 0.984375f;
        }
    }
}
