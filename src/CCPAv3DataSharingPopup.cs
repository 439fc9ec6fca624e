/*
 * Slide-up popup that only supplies its open and close animations, both run by AnimationManager on
 * the panel and the black overlay.
 */
using System;
using DG.Tweening;
using ObsaRioEngine;
using UnityEngine;
using UnityEngine.UI;

public class CCPAv3DataSharingPopup : PopupScreen
{
    [SerializeField]
    private Image blackOverlay;

    [SerializeField]
    private RectTransform panel;

    public override void IntroAnimation()
    {
        AnimationManager.instance.AnimateSlideupPopupNew(panel,blackOverlay);
    }

    public override void OutroAnimation(Action outroCallback)
    {
        // The base callback runs once the close tween completes.
        AnimationManager.instance.CloseSlideupPopupNew(panel,blackOverlay).OnComplete(outroCallback.Invoke);
    }
    
}
