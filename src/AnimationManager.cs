/*
 * Moves an object to a local position with a DOTween tween and runs an optional callback once the
 * tween is killed.
 */
using UnityEngine;
using System;
using DG.Tweening;

public class AnimationManager : PSAnimationManager
{
    public static AnimationManager instance;

    private void Awake()
    {
        instance = this;
    }

    public void AnimateLocalPosition(GameObject obj, Vector3 targetPos, float time = 0.5f, Action callBack = null)
    {
        Tween tween = obj.transform.DOLocalMove(targetPos, time);
        // DOTween raises OnKill when the tween is killed, which by default also happens right
        // after it completes.
        tween.OnKill(() =>
        {
            if (callBack != null)
                callBack();
        });
    }
}
