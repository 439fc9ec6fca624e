/*
 * Lets the player swipe a notification sideways to dismiss it. Init recentres the scroll position
 * and resets the offsets. On release, a position below 0.4 tweens to 0 and one above 0.6 tweens to
 * 1, and both then raise the closed event. Anything in between snaps back to 0.5. For example, a
 * release at 0.35 tweens to 0 over 0.25 s and then reports the close.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class InGameNotifSliderController : MonoBehaviour
{
    private const float CENTER_POS_VALUE = 0.5f;
    private const float LEFT_DIRECTION_SCROLL_BEGIN_VALUE = 0.4f;
    private const float RIGHT_DIRECTION_SCROLL_BEGIN_VALUE = 0.6f;
    private const float NOTIF_CLOSE_DURATION = 0.25f;
    
    #region GameObject references

    [Space] [Header("GAMEOBJECT REFERENCES")] [SerializeField]
    private ScrollRect scrollRect;

    [SerializeField] private RectTransform rectTransform;
    
    #endregion

    public void Init()
    {
        scrollRect.horizontalNormalizedPosition = CENTER_POS_VALUE;
        // Zero offsets make the rect fill its parent's anchors again after any earlier change.
        rectTransform.offsetMax = Vector2.zero;
        rectTransform.offsetMin = Vector2.zero;
    }
    
    public void OnBeginDrag()
    {
        // Disables the click for the rest of the drag so a swipe is not read as a tap; OnEndDrag
        // turns it back on.
        GetComponent<Button>().interactable = false;
    }
    
    public void OnEndDrag()
    {
        GetComponent<Button>().interactable = true;
        if (scrollRect.horizontalNormalizedPosition < LEFT_DIRECTION_SCROLL_BEGIN_VALUE)
        {
            scrollRect.DOHorizontalNormalizedPos(0, NOTIF_CLOSE_DURATION)
                .OnComplete(NotifClosed);
        }
        else if (scrollRect.horizontalNormalizedPosition > RIGHT_DIRECTION_SCROLL_BEGIN_VALUE)
        {
            scrollRect.DOHorizontalNormalizedPos(1, NOTIF_CLOSE_DURATION)
                .OnComplete(NotifClosed);
        }
        else
        {
            // Snapping back raises no closed event, so the notification stays in view.
            scrollRect.DOHorizontalNormalizedPos(CENTER_POS_VALUE, NOTIF_CLOSE_DURATION);
        }
    }

    public void NotifClosed()
    {
        InGameNotifController.RaiseOnInGameNotifClosed(false);
    }
}
