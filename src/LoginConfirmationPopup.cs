using UnityEngine;
using ObsaRioEngine;

/// <summary>
/// Asks a guest player to connect Facebook, falling back to the anonymous login popup.
/// </summary>
public class LoginConfirmationPopup : PopupScreen
{
    [SerializeField] private RectTransform panelRect = null;
    [SerializeField] private WELREREN.WELRERENImage overlay = null;

    public override void PostShow()
    {
        Track.TrackCounter("dialog", "", "", "guest_confirm", "view", "", "", "", "");
    }

    public override void IntroAnimation()
    {
        AnimationManager.instance.AnimateSlideupPopupNew(panelRect, overlay);
    }

    /// <summary>
    /// Do FB login through the game manager.
    /// </summary>
    public void FacebookLoginClicked()
    {
        PSGameManager.gameManager.DoFBLogin();
        Track.TrackCounter("dialog", "", "", "guest_confirm", "fb_connect", "", "", "", "");

    }

    /// <summary>
    /// Hide the pop-up and show the anonymous login popup.
    /// </summary>
    public void NotNowClicked()
    {
        // This popup is hidden before the anonymous login popup is shown.
        CheckHide();
        PSScreenManager.ShowPopup<AnonymousLogin>();
        Track.TrackCounter("dialog", "", "", "guest_confirm", "guest", "", "", "", "");


    }

}
