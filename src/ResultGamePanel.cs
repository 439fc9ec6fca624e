/*
 * Result row for a finished game. It shows the local user's profile beside the opponent's, places
 * a winner tag on the winner's picture, and offers either opening the game or starting a rematch.
 * Both actions mark the game completed, make it the currently selected game, and save and sync it.
 */
using ObsaRioEngine;
using WELREREN;
using UnityEngine;

public class ResultGamePanel : MovePanel
{
    [Space] [Header("GAMEOBJECT_REFERENCES")]
    //move panel for player and opp
    [SerializeField] private ProfileImage userProfileImage;
   
    [SerializeField] private GameObject wonLostTag;


    
    public override void OnPanelButtonClicked()
    {        
        _mpGame.SetCurrentGameAsCompleted();

        StateMachine.StateMachineManager.Instance.CurrentlySelectedGame = _mpGame;
        _mpGame.SaveAndSyncGame();
        GameEvents.RaiseOnMultiplayerGameClicked(_mpGame);
        
    }

    public override void InitPanel()
    {
        userProfileImage.Setup(ProfileManager.profileManager.GetProfile(User.UserInstance.SyncId), false);
        CheckAndSetWinnerTag();
    }

    public void RematchButtonClicked()
    {
        // With no internet, the player gets an offline notification and nothing is tracked or
        // created.
        if(!UIController.instance.CheckForInternet(false))
        {
            GameEvents.RaiseOnInGameNotifTrigger(InGameNotifType.Internet,"You are offline. Please check your internet.");
            return;
        }
        
        //tracking
        Track.TrackCounter("main", "footer", "game", "rematch");
        Track.TrackCounter("game", _mpGame.GameId, "rematch", "game_screen", "", "", _mpGame.GetOpponentRefId());


        string mode = "rematch", screen = "main";
        var friendType = FriendsDataManager.FriendsDataManagerInstance.TypeOfFriend(_mpGame.GetOpponentRefId());

        // The rematch game is created before the old game is marked completed and saved.
        MultiPlayerGame.CreateNewGame(_oppProfileData, MultiPlayerGame.GameType.REMATCH,
            true, mode, screen, friendType);
        
        _mpGame.SetCurrentGameAsCompleted();
        StateMachine.StateMachineManager.Instance.CurrentlySelectedGame = _mpGame;
        _mpGame.SaveAndSyncGame();
        
    }

    
    private void CheckAndSetWinnerTag()
    {
        /**
         give a winner tag to the winner
         */

        
            if (_mpGame.CurrentPlayer.GameStatus == StateMachine.StateMachineManager.GameStates.GameWonState)
                wonLostTag.transform.SetParent(userProfileImage.transform);
            else
                wonLostTag.transform.SetParent(movePanelObjects.profileImage.transform);

            // SetParent keeps the tag's world position, so resetting the anchored position snaps
            // it onto the new parent's anchor.
            wonLostTag.transform.GetComponent<RectTransform>().anchoredPosition = Constants.VECTOR3_ZERO;

            
        
    }

}
