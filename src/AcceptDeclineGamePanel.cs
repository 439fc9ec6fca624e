/*
 * Shows either the accept and decline buttons or the undo button for the multiplayer game held in
 * _mpGame, and handles their clicks. InitPanel picks the buttons from the game state. Declining
 * sets the pseudo-decline flag and refreshes the panel, which swaps in the undo button. Accepting
 * or undoing clears that flag, marks the game accepted and raises the game-clicked,
 * panel-destroyed and YOUR_MOVE list update events.
 */
using UnityEngine;

public class AcceptDeclineGamePanel : MovePanel
{
    [Space]
    [Header("GAMEOBJECT_REFERENCES")]
    [SerializeField] GameObject acceptButton; 
    [SerializeField] GameObject declineButton;

    [SerializeField] UnityEngine.UI.Button undoButton;
    
    public override void OnPanelButtonClicked()
    { 
        // no implementation done
    }

    public override void InitPanel()
    {
        bool showAcceptDeclineButton = CanShowAcceptDeclineButton();
        
        acceptButton.SetActive(showAcceptDeclineButton);
        declineButton.SetActive(showAcceptDeclineButton);
        
        this.undoButton.gameObject.SetActive(!showAcceptDeclineButton);
    }

    /// <summary>
    /// True only when playing as the opponent, the current player's status is PlayerTurnState and
    /// the game is not pseudo-declined. Every other case gives false, so the undo button shows
    /// instead.
    /// </summary>
    private bool CanShowAcceptDeclineButton()
    {
        bool showAcceptDeclineButton = false;

        if (_mpGame.IsPlayingAsOpponent)
        {
            if(_mpGame.CurrentPlayer.GameStatus == StateMachine.StateMachineManager.GameStates.PlayerTurnState)
            {
                if (_mpGame.IsPseudoDecline)
                {
                    showAcceptDeclineButton = false;
                }
                else
                {
                    showAcceptDeclineButton = true;
                }
            }
        }

        return showAcceptDeclineButton;
    }
    
    public void DeclineButtonClicked()
    {
        Track.TrackCounter("game", _mpGame.GameId , "decline", "","",_mpGame.GetOpponentRefId(),"","","");
        
        _mpGame.SetPsuedoDecline(true);
        
        InitPanel();
        
        CheckAndShowResultRoundText();
    }

    public void AcceptButtonClicked()
    {
        Track.TrackCounter("game", _mpGame.GameId , "accept", "","",_mpGame.GetOpponentRefId(),"","","");
        
        _mpGame.AcceptedGame = true;
        _mpGame.SetPsuedoDecline(false);
        
        GameEvents.RaiseOnMultiplayerGameClicked(_mpGame);
        
        GameEvents.RaiseOnGamePanelDestroyed(_mpGame.GameId);

        GameEvents.RaiseOnSuccessfullMpGameUpdate(MultiplayerGameDataManager.MpListType.YOUR_MOVE, _mpGame);
    }

    public void	UndoButtonClicked()
    {
        // Undo runs the whole accept path rather than only swapping the buttons back.
        AcceptButtonClicked();
    }
}
