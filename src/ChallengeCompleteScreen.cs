/*
 * Screen that records an "ftue" "over" counter after showing, clears the ftue flag and unloads
 * that asset bundle on hide, and ignores the back button.
 */
using UnityEngine;
using ObsaRioEngine;
using UnityEngine.UI;
using TMPro;

public class ChallengeCompleteScreen : TweenedScreen
{
    public override void PostShow()
    {
        Track.TrackCounter("ftue", "", "over", "", "", "", "", "", "");
    }
    public override bool CheckHide()
    {
        // The guard and the cleared flag make repeated hide checks skip the unload.
        if (ScreenManager.isFtueRunning)
        {
            ScreenManager.isFtueRunning = false;

            WordOnAssetLoader.instance.UnloadFtueAssetBundle();
        }
        return base.CheckHide();
    }

    public override void HardwareBackButtonPressed()
    {
        return;
    }
}
