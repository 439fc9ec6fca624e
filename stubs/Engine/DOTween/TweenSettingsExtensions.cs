// Stand-in for DOTween's TweenSettingsExtensions and TweenExtensions: the chained settings of a
// tween (ease, delay, loops, relative end value, OnStart/OnComplete/OnKill, each replacing the
// callback set before), a Sequence's Append/Join/Insert, Duration, WaitForCompletion and Kill.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        // The overshoot only shapes the eases that overshoot (the elastic one's amplitude).
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            t.ease = ease;
            t.overshoot = overshoot;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        // -1 loops forever.
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetRelative<T>(this T t) where T : Tween
        {
            t.isRelative = true;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onKill = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Add(t, s.EndTime);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            s.Add(t, s.LastInsertTime);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            s.Add(t, atPosition);
            return s;
        }
    }

    public static class TweenExtensions
    {
        // All loops, without the delay; infinite loops give infinity.
        public static float Duration(this Tween t)
        {
            if (t.loops < 0) return float.PositiveInfinity;
            return t.CycleDuration * t.loops;
        }

        // Stops the tween where it is, without completing it; its OnKill is called.
        public static void Kill(this Tween t) => DOTween.Kill(t);

        // Lets a coroutine wait until the tween completes or is killed.
        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new WaitForTweenCompletion(t);

        sealed class WaitForTweenCompletion : CustomYieldInstruction
        {
            readonly Tween tween;

            internal WaitForTweenCompletion(Tween tween)
            {
                this.tween = tween;
            }

            public override bool keepWaiting => tween.active && !tween.completed;
        }
    }
}
