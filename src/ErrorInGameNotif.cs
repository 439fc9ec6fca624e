/*
 * Picks the error panel's icon from the current sprite atlas by notification type: a sad face for
 * general errors and a no-internet icon for connectivity problems.
 */
using UnityEngine;
using UnityEngine.UI;

public class ErrorInGameNotif : InGameNotifPanel
{
    [Space]
    [Header("ERROR NOTIF REFERENCES")]
    [SerializeField] private Image errorIcon;
    private readonly string NO_INTERNET_SPRITE = "NoInternetIcon";
    private readonly string ERROR_SPRITE = "SadFaceIcon";
    public override void InitUI()
    {
        switch (_notifType)
        {
            case InGameNotifType.Error:
                errorIcon.sprite = WordOnAssetLoader.LoadSpriteAssetFromCurrentAtlas(ERROR_SPRITE);
                break;
            case InGameNotifType.Internet:
                errorIcon.sprite = WordOnAssetLoader.LoadSpriteAssetFromCurrentAtlas(NO_INTERNET_SPRITE);
                break;
            // Any other notification type leaves the icon unchanged and only logs an error.
            default:
                Debug.LogError("Something went wrong");
                break;
        }
    }
}
