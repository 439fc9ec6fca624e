// Stand-in for DOTween's ShortcutExtensions: the Transform tweens the scripts use (move, local
// move, scale, rotation, punch). Each tween's target is the Transform, so it stops when the
// Transform is destroyed.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        // Oscillations a second of a punch.
        const int PunchVibrato = 10;

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Create(target, () => target.position, x => target.position = x, endValue, duration);

        public static Tweener DOMoveX(this Transform target, float endValue, float duration) =>
            DOTween.Create(target, () => target.position.x, x =>
            {
                var p = target.position;
                p.x = x;
                target.position = p;
            }, endValue, duration);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration) =>
            DOTween.Create(target, () => target.position.y, y =>
            {
                var p = target.position;
                p.y = y;
                target.position = p;
            }, endValue, duration);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Create(target, () => target.localPosition, x => target.localPosition = x, endValue, duration);

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration) =>
            DOTween.Create(target, () => target.localPosition.x, x =>
            {
                var p = target.localPosition;
                p.x = x;
                target.localPosition = p;
            }, endValue, duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Create(target, () => target.localScale, x => target.localScale = x, endValue, duration);

        public static Tweener DOScaleY(this Transform target, float endValue, float duration) =>
            DOTween.Create(target, () => target.localScale.y, y =>
            {
                var s = target.localScale;
                s.y = y;
                target.localScale = s;
            }, endValue, duration);

        // Turns to the given world euler angles the short way round.
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Play(new TweenerCore<Vector3>(target, () => target.eulerAngles, x => target.eulerAngles = x,
                endValue, duration, TweenValues.LerpAngles, (a, b) => a + b));

        // Pushes the scale by punch, then swings back and forth around the starting scale with a
        // shrinking size until it rests on it again.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration)
        {
            int swings = Math.Max(1, (int)(PunchVibrato * duration));
            return DOTween.Play(new TweenerCore<Vector3>(target, () => target.localScale, x => target.localScale = x,
                punch, duration,
                (start, strength, t) => start + strength * ((1f - t) * (float)Math.Sin(Math.PI * swings * t)),
                (a, b) => a + b));
        }
    }
}
