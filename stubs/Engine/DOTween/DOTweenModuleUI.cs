// Stand-in for DOTween's UI module (DOTweenModuleUI): tweens of a CanvasGroup's alpha, an Image's
// color and alpha, a RectTransform's anchored position, anchors and pivot, and a ScrollRect's
// horizontal position. Each tween's target is the component it changes.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            DOTween.Create(target, () => target.alpha, x => target.alpha = x, endValue, duration);

        public static Tweener DOColor(this Image target, Color endValue, float duration) =>
            DOTween.Create(target, () => target.color, x => target.color = x, endValue, duration);

        public static Tweener DOFade(this Image target, float endValue, float duration) =>
            DOTween.Create(target, () => target.color.a, a =>
            {
                var c = target.color;
                c.a = a;
                target.color = c;
            }, endValue, duration);

        /// <summary>
        /// Unlike DOTween, whose position tweens take an optional snapping flag that rounds values
        /// to whole numbers, these take no such argument.
        /// </summary>
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration) =>
            DOTween.Create(target, () => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration);

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration) =>
            DOTween.Create(target, () => target.anchoredPosition.x, x =>
            {
                var p = target.anchoredPosition;
                p.x = x;
                target.anchoredPosition = p;
            }, endValue, duration);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration) =>
            DOTween.Create(target, () => target.anchoredPosition.y, y =>
            {
                var p = target.anchoredPosition;
                p.y = y;
                target.anchoredPosition = p;
            }, endValue, duration);

        public static Tweener DOAnchorMin(this RectTransform target, Vector2 endValue, float duration) =>
            DOTween.Create(target, () => target.anchorMin, x => target.anchorMin = x, endValue, duration);

        public static Tweener DOAnchorMax(this RectTransform target, Vector2 endValue, float duration) =>
            DOTween.Create(target, () => target.anchorMax, x => target.anchorMax = x, endValue, duration);

        public static Tweener DOPivot(this RectTransform target, Vector2 endValue, float duration) =>
            DOTween.Create(target, () => target.pivot, x => target.pivot = x, endValue, duration);

        public static Tweener DOHorizontalNormalizedPos(this ScrollRect target, float endValue, float duration) =>
            DOTween.Create(target, () => target.horizontalNormalizedPosition, x => target.horizontalNormalizedPosition = x, endValue, duration);
    }
}
