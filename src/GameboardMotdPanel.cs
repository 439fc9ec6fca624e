/*
 * Match-of-the-day card: a click closes the popup, starts a match-of-the-day game against the
 * stored opponent, then announces that the card was removed.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameboardMotdPanel : MovePanel
{
    public override void OnPanelButtonClicked()
    {
        GameboardMoreGamesPopup.RaiseOnMoreGamesMovePanelClicked();
        MultiPlayerGame.CreateNewGame(_oppProfileData, MultiPlayerGame.GameType.MATCH_OF_THE_DAY, true);
        GameEvents.RaiseOnGamePanelDestroyed(_motd.RefId);
    }

    public override void InitPanel()
    {
        
    }
}
