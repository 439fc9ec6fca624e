/*
 * Popup that shows one first-time-user step, chosen by a number passed at initialization. It
 * activates that step's view, logs the step's analytics counters and lets Continue complete a
 * pending wait action. When the last screens hide, it ends the FTUE and unloads its asset bundle.
 */
using DG.Tweening;
using ObsaRioEngine;
using UnityEngine;
using UnityEngine.UI;

public class FtueInstructionsPopup : PopupScreen
{
    /// <summary>
    /// Step number of the coin introduction, the only screen whose hiding also raises the login
    /// response.
    /// </summary>
    public const int COIN_INTRO_INDEX = 14;
    public const int CHALLENGE_COMPLETE_INDEX = 11;
    
    [SerializeField] 
    GameObject[] ftueScreens;

    [SerializeField] 
    GameObject coinIntroScreen;

    private int screenNumber;
    public override BaseScreen Initialize(params object[] parameters)
    {
        string screenString = (string) parameters[0];
        // parameters[0] must be a string. Text that doesn't parse leaves screenNumber at 0, which
        // shows no step view and sends no tracking.
        int.TryParse(screenString, out screenNumber);
        
        return base.Initialize(parameters);
    }

    public override void PostShow()
    {
        // Numbers are 1-based, so 3 activates ftueScreens[2], and numbers outside 1..Length skip
        // this view.
        if (screenNumber > 0 && screenNumber <= ftueScreens.Length)
        {    
            ftueScreens[screenNumber - 1].SetActive(true);
        }
        
        if (screenNumber == COIN_INTRO_INDEX)
        {
            coinIntroScreen.SetActive(true);
        }

        SendTracking();
    }

    /// <summary>
    /// Send tracking for each screen shown in ftue
    /// </summary>
    private void SendTracking()
    {
        // Steps 1 to 11 map to counters: 6 closes step 2 and opens step 3, 11 also logs the end of
        // the FTUE, and any other number logs nothing.
        switch (screenNumber)
        {
            case 1:
                Track.TrackCounter("ftue", "step_1", "view", "", "", "", "", "","");
                break;
            case 2:
                Track.TrackCounter("ftue", "step_1", "word", "", "", "", "", "","");
                break;
            case 3:
                Track.TrackCounter("ftue", "step_1", "play", "", "", "", "", "","");
                break;
            case 4:
                Track.TrackCounter("ftue", "step_2", "view", "", "", "", "", "","");
                break;
            case 5:
                Track.TrackCounter("ftue", "step_2", "word", "", "", "", "", "","");
                break;
            case 6:
                Track.TrackCounter("ftue", "step_2", "swap", "", "", "", "", "","");
                Track.TrackCounter("ftue", "step_3", "view", "", "", "", "", "","");
                break;
            case 7:
                Track.TrackCounter("ftue", "step_3", "word", "", "", "", "", "","");
                break;
            case 8:
                Track.TrackCounter("ftue", "step_3", "swap", "", "", "", "", "","");
                break;
            case 9:
                Track.TrackCounter("ftue", "step_4", "view", "", "", "", "", "","");
                break;
            case 10:
                Track.TrackCounter("ftue", "step_4", "word", "", "", "", "", "","");
                break;
            case 11:
                Track.TrackCounter("ftue", "step_4", "play", "", "", "", "", "","");
                Track.TrackCounter("ftue", "", "over", "", "", "", "", "","");
                break;
        }
    }

    public void ContinueButton()
    {
        SoundController.instance.PlayTapSound();
        ActionSequenceManager actionSequenceManager = ActionSequenceManager.instance;
        IGameAction gameAction = actionSequenceManager.CurrentlyActiveGameAction;

        // Continue only acts while the active game action is a WaitForNextGameAction, which it
        // completes; otherwise it just plays the tap sound.
        if (gameAction is WaitForNextGameAction)
        {
            WaitForNextGameAction action = gameAction as WaitForNextGameAction;
            action.CompleteAction();
        } 
    }

    public override bool CheckHide()
    {
        // Both branches clear isFtueRunning, so this cleanup runs once per FTUE even if the popup
        // hides again. Only the coin intro also raises the login response with the deep-link data.
        if (screenNumber == COIN_INTRO_INDEX && ScreenManager.isFtueRunning)
        {
            ScreenManager.isFtueRunning = false;
            WordOnAssetLoader.instance.UnloadFtueAssetBundle();
            
            User.RaiseOnSuccessfullLoginResponse(User.EncodeDataForDeepLink(), true);
        }
        else if (screenNumber == CHALLENGE_COMPLETE_INDEX && ScreenManager.isFtueRunning)
        {
            ScreenManager.isFtueRunning = false;
            WordOnAssetLoader.instance.UnloadFtueAssetBundle();
        }
        
        return base.CheckHide();
    }

    /// <summary>
    /// The empty override replaces the base back-button handling with no action.
    /// </summary>
    public override void HardwareBackButtonPressed()
    {
        
    }
}
