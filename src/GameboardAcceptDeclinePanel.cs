/*
 * Declining flags the pending game, announces its removal by id and destroys this card; accepting
 * marks the game accepted, closes the more-games popup and opens the game.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameboardAcceptDeclinePanel : MovePanel
{
    public override void OnPanelButtonClicked()
    {
    }

    public override void InitPanel()
    {
        
    }

    public void DeclineButtonClicked()
    {
        _mpGame.SetPsuedoDecline(true);
        GameEvents.RaiseOnGamePanelDestroyed(_mpGame.GameId);
        Destroy(gameObject);
    }

    public void AcceptButtonClicked()
    {
        _mpGame.AcceptedGame = true;
        GameboardMoreGamesPopup.RaiseOnMoreGamesMovePanelClicked();
        GameEvents.RaiseOnMultiplayerGameClicked(_mpGame);
    }
}
