/*
 * List row for a completed game, built on MovePanel's stored game. Init shows the local user's
 * avatar and moves a won/lost tag onto the winner's avatar. A tap marks the game as the one
 * currently played, and the hamburger icon opens the options popup for it.
 */
using UnityEngine;
using UnityEngine.UI;

public class CompletedGamePanel : MovePanel
{
    [Space(20)]
    [Header("GAMEOBJECT_REFERENCES")]
    [SerializeField] ProfileImage userProfileImage;
    [SerializeField] GameObject wonLostTag;

    public override void OnPanelButtonClicked()
    {
        StateMachine.StateMachineManager.Instance.CurrentlyPlayedGame = _mpGame;
    }

    public override void InitPanel()
    {
        userProfileImage.Setup(ProfileManager.profileManager.GetProfile(User.UserInstance.SyncId, false), false);
        CheckAndSetWinnerTag();
    }

    public void HamburgerIconClicked()
    {
        PSScreenManager.ShowPopup<CompletedGameOptionsPopup>(_mpGame);
    }

    void CheckAndSetWinnerTag()
    {
        // An opponent's decline counts as a win here. Every other completion type puts the tag on
        // the opponent's image.
        var gameCompletionType = _mpGame.DetermineGameCompletionType();
        //we want a tag on user's profile image if user won 
        if (gameCompletionType == MultiPlayerGame.GameCompletionType.WON ||
            gameCompletionType == MultiPlayerGame.GameCompletionType.WON_BY_RESIGN ||
            gameCompletionType== MultiPlayerGame.GameCompletionType.WON_BY_TIMEOUT||
            gameCompletionType== MultiPlayerGame.GameCompletionType.OPPONENT_DECLINED)
        {
            wonLostTag.transform.SetParent(userProfileImage.transform);
        }
        else//we want a tag on opponent's profil image if we lost
        {
            wonLostTag.transform.SetParent(movePanelObjects.profileImage.transform);
        }
        // Reparenting keeps the tag's old offset, so its anchored position is reset to place it at
        // the new avatar's anchor.
        wonLostTag.transform.GetComponent<RectTransform>().anchoredPosition = Constants.VECTOR3_ZERO;
    }
}
