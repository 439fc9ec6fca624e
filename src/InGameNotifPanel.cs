/*
 * Base for a notification banner. Init fills in the text, click action, type and profile, then
 * slides the shared container down, holds it and slides it back. InitUI runs last, so subclasses
 * can read fields that are already set. When the return slide ends, the panel deactivates itself
 * and raises the controller's closed event, which lets the next notification show.
 */
using DG.Tweening;
using WELREREN;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public abstract class InGameNotifPanel : MonoBehaviour
{
    /// <summary>
    /// Both tweens start at the same moment: the container reaches Y -195 at 0.5 s, begins
    /// returning at 3 s because of the delay, and is back at Y 0 at 3.5 s.
    /// </summary>
    private const float NOTIF_ANIMATION_DURATION = 0.5f;
    private const float FINAL_NOTIF_POS = -195f;
    private const float STARTING_NOTIF_POS = 0;
    private const float NOTIF_STAY_DURATION = 3f;

    [SerializeField] private Button button;
    [SerializeField] private WELRERENText inGameNotifText;

    /// <summary>
    /// After a play, this holds only the close tween, because the show tween's reference is
    /// overwritten right after it starts.
    /// </summary>
    private Tween notifTween;

    private RectTransform notifContainerRectTransform;

    private UnityAction _onInGameNotifClicked;

    protected InGameNotifType _notifType;

    protected ProfileData _profileData;

    public void Init(InGameNotifType notifType, string notifText, RectTransform rt, UnityAction onInGameNotifClicked = null, ProfileData pd = null)
    {
        gameObject.SetActive(true);
        // Listeners are cleared before the new one is added, so a reused panel runs only the
        // current click action.
        button.onClick.RemoveAllListeners();
        inGameNotifText.text = notifText;

        notifContainerRectTransform = rt;
        _notifType = notifType;
        _onInGameNotifClicked = onInGameNotifClicked;
        _profileData = pd;

        AssignOnClick();
        PlayInGameNotifAnimation();
        InitUI();
    }
    
    //not in use currently
    private void CheckAndSetImageInNotifPanel()
    {
        switch (_notifType)
        {
            case InGameNotifType.Nudge:
            case InGameNotifType.Chat:
            case InGameNotifType.Move:
                break;
            
            case InGameNotifType.Internet:
                break;
            
            case InGameNotifType.Error:
                break;
            
            default:
                Debug.LogError("Something went wrong. PLease fix issue");
                break;
        }
    }

    public abstract void InitUI();

    private void AssignOnClick()
    {
        button.onClick.AddListener(_onInGameNotifClicked);
    }

    private void PlayInGameNotifAnimation()
    {
        // Both tweens target the same anchor; the close tween is delayed by the stay duration, so
        // it takes over once the show tween has finished. The previous notification's close tween
        // is killed first, so it cannot close this one early.
        notifTween?.Kill();
        ShowInGameNotif();
        CloseInGameNotif();
    }

    private void ShowInGameNotif()
    {
        notifTween = notifContainerRectTransform.DOAnchorPosY(FINAL_NOTIF_POS, NOTIF_ANIMATION_DURATION);
    }
    
    private void CloseInGameNotif()
    {
            notifTween = notifContainerRectTransform.DOAnchorPosY(STARTING_NOTIF_POS, NOTIF_ANIMATION_DURATION)
            .SetDelay(NOTIF_STAY_DURATION);
        // When the container is back up, the panel deactivates itself and raises the closed event
        // with false, which clears the controller's in-view flag.
        notifTween.OnComplete(() =>
        {
            gameObject.SetActive(false);
            InGameNotifController.RaiseOnInGameNotifClosed(false);
        });
    }
}
