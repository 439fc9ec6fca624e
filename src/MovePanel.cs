/*
 * Base behaviour for one row in the game lists, bound to either a multiplayer game or a match of
 * the day. Init takes that object as its first argument, resolves the opponent profile and
 * computes the time since the last move. It then fills the profile image and status line, wires
 * the panel button to the subclass's OnPanelButtonClicked, and finally calls the subclass's
 * InitPanel. Subclasses share the fields _mpGame, _oppProfileData, _timeSpan and _motd, and
 * GetLastPlayedTime formats _timeSpan as a compact age.
 */
using System;
using System.Text;
using WELREREN;
using UnityEngine;
using UnityEngine.UI;

public abstract class MovePanel : MonoBehaviour
{
    [Space] [Header("GAMEOBJECT REFRENCES")] [SerializeField]
    protected MovePanelType movePanelType;

    [SerializeField] protected MovePanelObjects movePanelObjects;
    [SerializeField] protected Button _panelButton;
    [SerializeField] protected GameObject borderLine;

    protected ProfileData _oppProfileData;
    protected MultiPlayerGame _mpGame;
    /// <summary>
    /// Time since the game was last played. Init sets it only for non-MotD panels, and the
    /// subclasses' UpdateTime methods recompute it.
    /// </summary>
    protected TimeSpan _timeSpan;

    protected MatchOfTheDay _motd;


    public abstract void OnPanelButtonClicked();
    public abstract void InitPanel();


    public MultiPlayerGame MpGame => _mpGame;

    public MovePanelType MovePanelType => movePanelType;

    public MatchOfTheDay Motd => _motd;


    /// <summary>
    /// Only args[0] is read, and any extra arguments are ignored. A MatchOfTheDay clears _mpGame
    /// and looks up the opponent by the MotD's RefId, while a MultiPlayerGame is stored in _mpGame.
    /// </summary>
    public void Init(params object[] args)
    {
        //Determining kind of panel being instantiated

        if(args[0] is MultiPlayerGame)
             _mpGame = (MultiPlayerGame)args[0];
        else if (args[0] is MatchOfTheDay)
        {
            _mpGame = null;
            _motd = (MatchOfTheDay)args[0];

            _oppProfileData = ProfileManager.profileManager.GetProfile(_motd.RefId);

        }

        // In case motdPanel is not being instantiated , then set mpGame vars
        if(movePanelType != MovePanelType.MotdPanel)
        {
            // A non-MotD panel that did not receive a MultiPlayerGame logs and stops here, so no
            // UI or button setup happens.
            if (_mpGame == null)
            {
                Debug.LogError("Something went wrong.. : Please fix the issue");
                return;
            }
            _timeSpan = Util.GetTimeSpan(_mpGame.LastPlayed);
            _oppProfileData = ProfileManager.profileManager.GetProfile(_mpGame.GetOpponentRefId());
            // If the profile manager has no entry, a minimal profile is built from the game's own
            // opponent ids and name so the profile image can still be set up.
            if (_oppProfileData == null)
            {
                //creating dummy opp profile
                _oppProfileData = new ProfileData(_mpGame.GetOpponentRefId(), _mpGame.GetOpponentFbId(), _mpGame.GetOpponentName());
            }
           
        }
        // In case motdPanel is being instantiated , but opp profile does not load due to an error .. destroy the object and return
        else if(movePanelType == MovePanelType.MotdPanel && _oppProfileData == null)
        {
            Destroy(gameObject);
            return;
        }


        // Order matters: InitUI needs _oppProfileData, and the subclass's InitPanel runs last so
        // it can rely on every base field being set.
        InitUI();
        AssignOnClickOnPanelButton();
        InitPanel();
    }


    private void AssignOnClickOnPanelButton()
    {
        // Clearing the listeners first stops repeated Init calls from stacking duplicate click
        // handlers.
        _panelButton.onClick.RemoveAllListeners();
        _panelButton.onClick.AddListener(OnPanelButtonClicked);
    }


    private void InitUI()
    {
        movePanelObjects.profileImage.Setup(_oppProfileData, false);
        CheckAndShowResultRoundText();
    }


    /// <summary>
    /// Does nothing if the prefab has no status text. A panel type not listed below keeps the
    /// prefab's existing text.
    /// </summary>
    public void CheckAndShowResultRoundText()
    {
        if(movePanelObjects.resultRoundText == null)
            return;
        switch (movePanelType)
        {
            case MovePanelType.YourMovePanel:
            case MovePanelType.TheirMovePanel:
                movePanelObjects.resultRoundText.text = GetRoundNoText();
                break;

            case MovePanelType.AcceptDeclinePanel:
                movePanelObjects.resultRoundText.text = GetAcceptRequestTypeText();
                break;

            case MovePanelType.ResultPanel:
            case MovePanelType.CompletedPanel:
                movePanelObjects.resultRoundText.text = GetResultText();
                break;
            
            case MovePanelType.MotdPanel:
                movePanelObjects.resultRoundText.text = "MATCH OF THE DAY";
                break;
        }

    }


    private string GetRoundNoText()
    {
        StringBuilder sb = new StringBuilder();
        // RoundNo is zero-based. With a maximum of N rounds, RoundNo 0 shows Round 1, and RoundNo
        // N-1, the last one, shows Final Round.
        if (_mpGame.RoundNo + 1 < MultiPlayerGame.MAX_NO_OF_ROUNDS)
        {
            sb.Append("Round");
            sb.Append(' ');
            sb.Append((_mpGame.RoundNo + 1));
        }
        else
        {
            sb.Append("Final Round");
        }

        return sb.ToString();
    }


    /// <summary>
    /// Returns an empty string unless the game is played as opponent and it is the player's turn.
    /// Among those cases, a pseudo-decline wins over a rematch, and a rematch wins over a plain new
    /// request.
    /// </summary>
    private string GetAcceptRequestTypeText()
    {
        string reqText = String.Empty;
        if (_mpGame.IsPlayingAsOpponent )
        {
            if (_mpGame.CurrentPlayer.GameStatus == StateMachine.StateMachineManager.GameStates.PlayerTurnState)
            {

                if (_mpGame.IsPseudoDecline)
                {
                    reqText = "You Declined the Request";
                }
                else if (_mpGame.GetGameType == MultiPlayerGame.GameType.REMATCH)
                {
                    reqText = "Rematch Request";
                }
                else
                {
                    reqText = "New Request";
                }
            }
        }

        return reqText;
    }

    private string GetResultText()
    {
        StringBuilder text = new StringBuilder();

        // A win or loss shows the user's score followed by the opponent's. Resign, timeout and
        // decline outcomes each get a fixed phrase, and any other completion type yields an empty
        // string.
        switch (_mpGame.CurrentPlayer.GameCompletionStatus)
        {
            case MultiPlayerGame.GameCompletionType.WON:
            case MultiPlayerGame.GameCompletionType.LOST:
                text.Append(_mpGame.GetUserScore());
                text.Append(' ');
                text.Append("Vs");
                text.Append(_mpGame.GetOpponentScore());
                break;
            case MultiPlayerGame.GameCompletionType.WON_BY_RESIGN:
                text.Append("They resigned");
                break;
            case MultiPlayerGame.GameCompletionType.LOSS_BY_RESIGN:
                text.Append("You resigned");
                break;
            case MultiPlayerGame.GameCompletionType.WON_BY_TIMEOUT:
                text.Append("They timed out");
                break;
            case MultiPlayerGame.GameCompletionType.LOSS_BY_TIMEOUT:
                text.Append("You timed out");
                break;
            case MultiPlayerGame.GameCompletionType.PLAYER_DECLINED:
                text.Append("You declined");
                break;
            case MultiPlayerGame.GameCompletionType.OPPONENT_DECLINED:
                text.Append("They declined");
                break;

        }

        return text.ToString();
    }

    protected string GetLastPlayedTime()
    {
        StringBuilder sb = new StringBuilder();
        // Only the largest non-zero unit is shown. For example, 1 day 5 hours gives 1d, and 3
        // hours 20 minutes gives 3h. A span under one second gives an empty string.
        if (_timeSpan.Days > 0)
        {
            sb.Append(_timeSpan.Days);
            sb.Append('d');
        }
        else if (_timeSpan.Hours > 0)
        {
            sb.Append(_timeSpan.Hours);
            sb.Append('h');
        }
        else if (_timeSpan.Minutes > 0)
        {
            sb.Append(_timeSpan.Minutes);
            sb.Append('m');
        }
        else if (_timeSpan.Seconds > 0)
        {
            sb.Append(_timeSpan.Seconds);
            sb.Append('s');
        }

        return sb.ToString();
    }


    public void ToggleBorderLine(bool showBorder = true)
    {

        // Prefabs without a border line are allowed, and the call then does nothing.
        if (borderLine == null)
            return;
        borderLine.SetActive(showBorder);
    }


    /// <summary>
    /// Serialized group of the UI references every panel prefab fills in; resultRoundText may be
    /// left empty.
    /// </summary>
    [Serializable]
    public struct MovePanelObjects
    {
        public ProfileImage profileImage;
        public WELRERENText resultRoundText;
    }
}
