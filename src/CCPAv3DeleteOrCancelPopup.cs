/*
 * Slide-up popup for a pending account deletion that shows how long remains to cancel it and
 * forwards the cancel press to CCPAv3. Three seconds after it starts hiding, it hands off to the
 * CCPAv3 lock screen handling.
 */
using System;
using commonInfra.Unity;
using DG.Tweening;
using ObsaRioEngine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CCPAv3DeleteOrCancelPopup : PopupScreen
{
    [SerializeField]
    private Image blackOverlay;

    [SerializeField]
    private RectTransform panel;
    
    [SerializeField]
    private TMP_Text timerText;

    [SerializeField] 
    private GameObject deleteButtonGo;
    
    /// <summary>
    /// Placeholders are swapped with Replace, so 2 days, 5 hours and 30 minutes gives "You have - 2
    /// days: 5 hrs : 30 min to cancel the deletion request".
    /// </summary>
    private const string TIMER_TEXT = "You have - %d days: %h hrs : %m min to cancel the deletion request";

    public override BaseScreen Initialize(params object[] parameters)
    {
        if (parameters != null && parameters.Length != 0)
        {
            // parameters[0] must be a boxed bool and parameters[1] a boxed long, because unboxing
            // casts need the exact type. The bool shows or hides both the delete button and the
            // timer.
            bool show = (bool)parameters[0];
            deleteButtonGo.SetActive(show);
            timerText.gameObject.SetActive(show);
            Debug.LogError("CCPA: Deletion timestamp: " + (long)parameters[1]);
            // The remaining time is the target timestamp minus the current one, read as seconds.
            TimeSpan timeSpan = System.TimeSpan.FromSeconds((long)parameters[1] - PSUtil.GetCurrentTimestamp());
            Debug.LogError(timeSpan.Days + ":" + timeSpan.Hours + ":" + timeSpan.Minutes);
            timerText.text = TIMER_TEXT.Replace("%d", "" + timeSpan.Days).Replace("%h", "" + timeSpan.Hours).Replace("%m", "" + timeSpan.Minutes);
        }
        
        return base.Initialize(parameters);
    }

    public override void IntroAnimation()
    {
        AnimationManager.instance.AnimateSlideupPopupNew(panel,blackOverlay);
    }

    public override void OutroAnimation(Action outroCallback)
    {
        AnimationManager.instance.CloseSlideupPopupNew(panel,blackOverlay).OnComplete(outroCallback.Invoke);
    }

    public void CancelAccountDeletionPressed()
    {
        CCPAv3.TriggerCancelDeletion();
    }

    public override void DoBeforeHide()
    {
        PSThreadDispatcher.RunOnMainThread(DoBeforeHideEnum());
    }

    private System.Collections.IEnumerator DoBeforeHideEnum()
    {
        yield return new WaitForSeconds(3f);
        CCPAv3.HandleLockScreen();
    }

    public override void HardwareBackButtonPressed()
    {
        
    }
}
