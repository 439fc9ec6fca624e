/*
 * Row for a game where it is the user's turn: shows the age of the last move and raises the
 * game-clicked event when tapped.
 */
using ObsaRioEngine;
using WELREREN;
using UnityEngine;
using UnityEngine.UI;

public class YourMovePanel : MovePanel
{
    [Space] [Header("GAMEOBJECT REFERENCES")] [SerializeField]
    private WELRERENText timerText;

    public override void InitPanel()
    {
        timerText.text = GetLastPlayedTime();
    }


    public override void OnPanelButtonClicked()
    {
        Track.TrackCounter("main", "footer", "game", "your_move");
        GameEvents.RaiseOnMultiplayerGameClicked(_mpGame);
        Debug.Log("YM panel clicked");
    }


    /// <summary>
    /// Recomputes the age from LastPlayed, then reuses InitPanel to redraw the label.
    /// </summary>
    public void UpdateTime()
    { 
        _timeSpan = Util.GetTimeSpan(_mpGame.LastPlayed);
        InitPanel();
    }
}
