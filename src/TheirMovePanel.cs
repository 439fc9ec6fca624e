/*
 * Row for a game waiting on the opponent. It shows how long ago the last move was made, a
 * match-of-the-day tag for early rounds, and a nudge button. The container's timer refresh calls
 * UpdateTime to recompute the age.
 */
using DG.Tweening;
using ObsaRioEngine;
using WELREREN;
using TMPro;
using UnityEngine;

public class TheirMovePanel : MovePanel
{
    [Space] [Header("GAMOBJECT REFERENCES")] [SerializeField]
    private WELRERENText timerText;

    [SerializeField] private PSButton nudgeButton;
    [SerializeField] private GameObject motdTag;


    public override void OnPanelButtonClicked()
    {
        Track.TrackCounter("main", "footer", "game", "their_move");
        // Sets the currently played game but, unlike the your-move panel, raises no click event.
        StateMachine.StateMachineManager.Instance.CurrentlyPlayedGame = _mpGame;

        Debug.Log("YM panel clicked");
    }

    public override void InitPanel()
    {
        SetTimer();
        CheckAndShowMotdTag();
    }


    private void SetTimer()
    {
        timerText.text = GetLastPlayedTime();
    }

    private void CheckAndShowMotdTag()
    {
            // The tag only shows for match-of-the-day games in stored rounds 0..2, which are
            // displayed as rounds 1 to 3.
            motdTag.SetActive(_mpGame.GetGameType == MultiPlayerGame.GameType.MATCH_OF_THE_DAY && _mpGame.RoundNo +1 <= 3);
            
    }
    public void NudgeButtonClicked()
    {
        //tracking
        Track.TrackCounter("main", "footer", "game", "nudge");


        // The offline check comes after tracking, so the tap is counted even when no nudge can be
        // sent.
        if (!UIController.instance.CheckForInternet(false))
        {
            GameEvents.RaiseOnInGameNotifTrigger(InGameNotifType.Internet, "You are offline. Please check your internet.");
            return;
        }
        // Sending disables the button. While the button is disabled, a press shows a notification
        // with the opponent's first name instead of sending again.
        if (nudgeButton.ButtonEnabled)
        {
            nudgeButton.DisableButton(true);
            Game.GameInstance.SendNudgeNotif(_mpGame.GameId, _oppProfileData.RefId);
        }
        else
        {
            var nudgeMessage = new System.Text.StringBuilder("%NAME% was recently nudged, please try after some time" );
            nudgeMessage.Replace("%NAME%", Util.GetFirstName(_oppProfileData.Name));
                GameEvents.RaiseOnInGameNotifTrigger(InGameNotifType.Nudge, nudgeMessage.ToString() , 
                    pd:  _oppProfileData);
        }
    }


    /// <summary>
    /// Recomputes the age from LastPlayed before redrawing the label.
    /// </summary>
    public void UpdateTime()
    {
        _timeSpan = Util.GetTimeSpan(_mpGame.LastPlayed);
        SetTimer();
    }
}
