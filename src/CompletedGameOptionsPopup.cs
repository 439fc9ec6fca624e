/*
 * Options popup for a finished multiplayer game. It stores the game passed in when the popup
 * opens, slides a panel in and out, and turns its buttons into review, rematch and delete actions
 * on that game. Initialize must run before any button handler, because every handler reads the
 * stored game.
 */
using DG.Tweening;
using ObsaRioEngine;
using UnityEngine;
using UnityEngine.UI;

public class CompletedGameOptionsPopup : PopupScreen
{
    [Space(20)]
    [Header("FOR ANIMATION")]    
    [SerializeField] private GameObject panel;
    [SerializeField] private Image backgroundImage;
    private MultiPlayerGame mpGame;

    public override BaseScreen Initialize(params object[] parameters)
    {
        // If the first parameter is any other type, mpGame stays unset, but the base class still
        // receives the whole parameter array.
        if (parameters[0] is MultiPlayerGame)
        {
            mpGame = (MultiPlayerGame)parameters[0];
        }

        return base.Initialize(parameters);
    }

    public override void IntroAnimation()
    {
        base.IntroAnimation();
        AnimationManager.instance.AnimateSlideupPopupNew(panel, backgroundImage);
    }

    public override void OutroAnimation(System.Action outroCallback)
    {
        var sequence = AnimationManager.instance.CloseSlideupPopupNew(panel, backgroundImage);
        // The caller's callback runs when the close sequence is killed. DOTween kills a sequence
        // on completion by default, so the caller hears back only after the slide-down finishes.
        sequence.OnKill(() => {
            outroCallback?.Invoke();
        });
    }

    public void ReviewButtonClicked()
    {
        GameEvents.RaiseOnMultiplayerGameClicked(mpGame);
    }

    public void RematchButtonClicked()
    {
        Track.TrackCounter("game", mpGame.GameId, "rematch", "game_screen", "", "", mpGame.GetOpponentRefId(), "", "");
        string gameLocation = "rematch";
        string screenLocation = "main";
        string friendType = FriendsDataManager.FriendsDataManagerInstance.TypeOfFriend(mpGame.GetOpponentRefId());

        MultiPlayerGame.CreateNewGame(ProfileManager.profileManager.GetProfile(mpGame.GetOpponentRefId(), false), MultiPlayerGame.GameType.REMATCH, true, gameLocation, screenLocation, friendType);
    }

    public void DeleteButtonClicked()
    {
        // The game is first dropped from the completed list. Panels are then told by game id to
        // remove themselves, and last the popup closes itself through the back-button path.
        MultiplayerGameDataManager.instance.RemoveGameFromCompletedList(mpGame);
        GameEvents.RaiseOnGamePanelDestroyed(mpGame.GameId);
        HardwareBackButtonPressed();
    }
}
