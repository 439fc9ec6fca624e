/*
 * Routes in-game notification requests to one of two panels and lets only one notification show at
 * a time. A flag set when a notification starts blocks new requests until the static closed event
 * reports false. The panel raises that event when its close slide ends, and the slider raises it
 * when the banner is swiped away. Awake subscribes to both events and OnDestroy removes both
 * subscriptions.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
public class InGameNotifController : MonoBehaviour
{
    #region Delegates

    public delegate void OnInGameNotifClosed(bool isNotifInView);

    #endregion
    
    
    #region GameObject References

    [Space] [Header("GAMEOBJECT REFERENCES")] [SerializeField]
    private InGameNotifPanel commonNotifPanel;

    [SerializeField] private InGameNotifPanel errorAndInternetNotifPanel;
    [SerializeField] private RectTransform inGameNotifContainerRt;

    [SerializeField] private InGameNotifSliderController inGameNotifSliderController;

    #endregion
    

    #region Actions

    /// <summary>
    /// Static, so panels and the slider can report a close without holding a reference to this
    /// controller.
    /// </summary>
    public static OnInGameNotifClosed onInGameNotifClosed;

    public static void RaiseOnInGameNotifClosed(bool isNotifInView)
    {
        onInGameNotifClosed?.Invoke(isNotifInView);
    }

    #endregion

    private bool isInGameNotifInView = false;
    
    private void Awake()
    {
        GameEvents.onInGameNotifTrigger += TriggerIngameNotif;
        onInGameNotifClosed += SetInGameNotifValue;
    }

    private void SetInGameNotifValue(bool isNoitfInView)
    {
        isInGameNotifInView = isNoitfInView;
    }

    private void TriggerIngameNotif(InGameNotifType inGameNotifType, string notifText = "",
        UnityAction onIngameNotifClicked = null, ProfileData profileData = null)
    {
        // A request that arrives while a notification is showing is dropped, not queued.
        if (isInGameNotifInView) return;
       
        isInGameNotifInView = true;

        // Recentres the swipe slider, so a container swiped away earlier is visible again.
        inGameNotifSliderController.Init();

        switch (inGameNotifType)
        {
            case InGameNotifType.Nudge:
            case InGameNotifType.Chat:
            case InGameNotifType.Move:
                commonNotifPanel.Init(inGameNotifType, notifText, inGameNotifContainerRt, onIngameNotifClicked, profileData);
                break;
            
            case InGameNotifType.Error:
            case InGameNotifType.Internet:
                // Error and Internet panels get no click action and no profile.
                errorAndInternetNotifPanel
                    .Init(inGameNotifType, notifText, inGameNotifContainerRt);
                break;
        }
    }

    private void OnDestroy()
    {
        GameEvents.onInGameNotifTrigger -= TriggerIngameNotif;
        onInGameNotifClosed -= SetInGameNotifValue;
    }
}
