/*
 * Info popup that shows the current round against the game's maximum number of rounds. Initialize
 * keeps the game only when it is the first parameter, and PostShow fills the texts from it.
 * Pressing back does nothing until AutoHidePopup sets the flag, and every showing clears the flag
 * again.
 */
using DG.Tweening;
using ObsaRioEngine;
using WELREREN;
using UnityEngine;
using UnityEngine.UI;

public class MultiplierInfoPopup : PopupScreen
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
        // The displayed round is RoundNo plus one, so a RoundNo of 0 shows as 1.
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
        // The base close runs only after AutoHidePopup has set the flag; a plain back press during
        // the showing is swallowed.
        if (hidePopup)
        {
            base.HardwareBackButtonPressed();
        }
        
    }
}
