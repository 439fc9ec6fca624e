/*
 * Shows a slide-up options popup with resign and skip-turn actions for a multiplayer game.
 * PostShow enables skip only on the player's turn. Each button logs a tracking counter with the
 * opponent id, raises a static GameboardScreen event and then closes the popup through the
 * back-button path.
 */
using DG.Tweening;
using ObsaRioEngine;
using WELREREN;
using System;
using UnityEngine;

using UnityEngine.UI;

public class GameboardOptionsPopup : PopupScreen
{
    [Space, Header("FOR ANIMATION")]
    [SerializeField] GameObject popupPanel;
    [SerializeField] WELRERENImage backgroundImage;
    private MultiPlayerGame mpGame;
    [SerializeField] private PSButton skipTurnButton;
    public override BaseScreen Initialize(params object[] parameters)
    {
        // PostShow and the button handlers all call mpGame, so parameters[0] is expected to be a
        // MultiPlayerGame.
        if (parameters[0] is MultiPlayerGame)
        {
            mpGame = (MultiPlayerGame)parameters[0];
        }

        return base.Initialize(parameters);
    }

    public override void PostShow()
    {
        base.PostShow();
        InitSkipTurnButton();
        Track.TrackCounter("dialog", "", "", "more", "view", "", "", mpGame.GetOpponentRefId());
    }

    private void InitSkipTurnButton()
    {
        if(!mpGame.IsMyTurn())
        {
            skipTurnButton.DisableButton();
        }
        else
        {
            skipTurnButton.EnableButton();
        }
    }

    public override void IntroAnimation()
    {
        base.IntroAnimation();
        AnimationManager.instance.AnimateSlideupPopupNew(popupPanel, backgroundImage);
    }

    public override void OutroAnimation(Action outroCallback)
    {
        Sequence seq = AnimationManager.instance.CloseSlideupPopupNew(popupPanel, backgroundImage);
        // The callback runs when the close sequence is killed, which also happens when it
        // completes.
        seq.OnKill(delegate
        {
            outroCallback?.Invoke();
        });
    }

    public void ResignButtonClicked()
    {
        Track.TrackCounter("dialog", "", "", "more", "resign", "", "", mpGame.GetOpponentRefId());
        GameboardScreen.RaiseOnResignClicked();
        CloseButtonClicked();
    }

    public void SkipTurnButtonClicked()
    {
        Track.TrackCounter("dialog", "", "", "more", "pass", "", "", mpGame.GetOpponentRefId());
        GameboardScreen.RaiseOnSkipTurnClicked();
        CloseButtonClicked();
    }

    public void CloseButtonClicked()
    {
        // Closing goes through the back-button handling, so the outro animation and callback are
        // shared.
        HardwareBackButtonPressed();
    }
}
