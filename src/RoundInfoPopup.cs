/*
 * Popup that announces the current round out of the game's maximum number of rounds. The game is
 * taken from the first Initialize parameter only when it is a MultiPlayerGame, and PostShow writes
 * both texts from it. A back press is ignored unless AutoHidePopup has set the flag, which each
 * new showing resets.
 */
using DG.Tweening;
using ObsaRioEngine;
using WELREREN;
using UnityEngine;
using UnityEngine.UI;

public class RoundInfoPopup : PopupScreen
{
    // #########################################################################

    private float TIME_TO_AUTO_HIDE_POPUP = 2f;

    // #########################################################################

    [Space]
    [Header("GAMEOBJECT REFERENCES")]
    [SerializeField] private WELRERENText currentRoundNoText;
    [SerializeField] private WELRERENText totalNoOfRoundsText;

    // #########################################################################

    private bool hidePopup = false;
    MultiPlayerGame mpGame;

    public override BaseScreen Initialize(params object[] parameters)
    {
        if(parameters[0] is MultiPlayerGame)
        {
            mpGame = (MultiPlayerGame)parameters[0];
        }
        return base.Initialize(parameters);
    }

    #region WELREREN_METHODS

    public override void PostShow()
    {
        base.PostShow();

        hidePopup = false;
        InitUI();
    }

    #endregion

    // #########################################################################

    private void InitUI()
    {
        // The round shown is one higher than RoundNo, so a RoundNo of 2 displays as 3.
        currentRoundNoText.text = (mpGame.RoundNo + 1).ToString();
        totalNoOfRoundsText.text = MultiPlayerGame.MAX_NO_OF_ROUNDS.ToString();
    }

    // #########################################################################

    public void AutoHidePopup()
    {
        hidePopup = true;
        HardwareBackButtonPressed();
    }

    public override void HardwareBackButtonPressed()
    {
        // The popup closes here only after AutoHidePopup has set the flag; otherwise the back
        // button has no effect.
        if (hidePopup)
        {
            base.HardwareBackButtonPressed();
        }
        
    }
}
