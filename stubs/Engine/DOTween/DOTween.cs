// Stand-in for DOTween's entry point (DG.Tweening.DOTween) and its small public types: Ease,
// LoopType, LogBehaviour and the callback, getter and setter delegates. Tweens run on the player
// loop from the Update of a hidden "[DOTween]" object created on first use; each update moves
// every playing tween by the frame's delta time, then kills the ones that completed (OnKill).
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease
    {
        Linear,
        InSine,
        InQuad,
        OutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        OutElastic,
        OutBounce
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public enum LogBehaviour
    {
        ErrorsOnly
    }

    public static class DOTween
    {
        // Safe mode: a tween whose target was destroyed is killed instead of failing, and an
        // exception thrown by a tween callback is logged instead of breaking the update.
        internal static bool useSafeMode = true;

        static readonly List<Tween> activeTweens = new List<Tween>();
        static DOTweenComponent component;

        public static void Init(bool? recycleAllByDefault, bool? useSafeMode, LogBehaviour? logBehaviour)
        {
            // Tweens are never pooled here, so recycling changes nothing; errors are the only
            // thing logged either way.
            if (useSafeMode.HasValue) DOTween.useSafeMode = useSafeMode.Value;
            EnsureComponent();
        }

        public static Sequence Sequence() => Play(new Sequence());

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            Create(null, getter, setter, endValue, duration);

        internal static Tweener Create(Object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Play(new TweenerCore<float>(target, getter, setter, endValue, duration, TweenValues.Lerp, (a, b) => a + b));

        internal static Tweener Create(Object target, DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) =>
            Play(new TweenerCore<Vector2>(target, getter, setter, endValue, duration, TweenValues.Lerp, (a, b) => a + b));

        internal static Tweener Create(Object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            Play(new TweenerCore<Vector3>(target, getter, setter, endValue, duration, TweenValues.Lerp, (a, b) => a + b));

        internal static Tweener Create(Object target, DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
            Play(new TweenerCore<Color>(target, getter, setter, endValue, duration, TweenValues.Lerp, (a, b) => a + b));

        // A new tween plays from the next update of the loop.
        internal static T Play<T>(T tween) where T : Tween
        {
            EnsureComponent();
            activeTweens.Add(tween);
            return tween;
        }

        // A tween put in a Sequence is driven by the Sequence, not by the loop.
        internal static void Nest(Tween tween) => activeTweens.Remove(tween);

        internal static void Kill(Tween tween)
        {
            if (!tween.active) return;
            tween.active = false;
            activeTweens.Remove(tween);
            Call(tween.onKill);
            if (tween is Sequence sequence) sequence.KillParts();
        }

        internal static void Call(TweenCallback callback)
        {
            if (callback == null) return;
            if (!useSafeMode)
            {
                callback();
                return;
            }
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: an error inside a tween callback was taken care of: " + e);
            }
        }

        internal static void Update(float deltaTime)
        {
            var finished = new List<Tween>();
            foreach (var tween in activeTweens.ToArray())
            {
                if (!tween.active) continue;
                if (tween.Advance(deltaTime)) finished.Add(tween);
            }
            foreach (var tween in finished) Kill(tween);
        }

        static void EnsureComponent()
        {
            if (component != null) return;
            var go = new GameObject("[DOTween]");
            go.hideFlags = HideFlags.HideAndDontSave;
            Object.DontDestroyOnLoad(go);
            component = go.AddComponent<DOTweenComponent>();
        }
    }
}

namespace DG.Tweening.Core
{
    // The hidden behaviour whose Update drives every tween.
    sealed class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            DOTween.Update(Time.deltaTime);
        }
    }
}
