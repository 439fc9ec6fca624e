/*
 * Your-move card: a click logs a play event, closes the more-games popup, then opens the card's
 * game.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameboardYourMovePanel : MovePanel
{
    public override void OnPanelButtonClicked()
    {
        Track.TrackCounter("dialog", "", "", "next_game", "play", "", "", "", "");
        GameboardMoreGamesPopup.RaiseOnMoreGamesMovePanelClicked();
        GameEvents.RaiseOnMultiplayerGameClicked(_mpGame);
    }

    public override void InitPanel()
    {

    }
}
