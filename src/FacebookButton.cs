/*
 * Footer Facebook button with two states chosen by Util.IsFbLoggedIn. Logged-in players see a
 * Facebook Friends button that opens the friend screen, and everyone else sees a reward ribbon and
 * a Login button that starts the Facebook login.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using WELREREN;
using System.Text;

public class FacebookButton : MonoBehaviour
{
    const string FB_LOGIN_REWARD = "100";
    [Space]
    [Header("GAMEOBJECT REFERENCES")]
    [SerializeField] GameObject ribbon;
    [SerializeField] private WELRERENText rewardText;
    [SerializeField] private Button fbButton;
    [SerializeField] private WELRERENText buttonText;


    public void Init()
    {
        if (Util.IsFbLoggedIn())
        {
            HideRibbon();
        }
        else
        {
            ShowRibbon();
        }
    }

    private void HideRibbon()
    {
        ribbon.gameObject.SetActive(false);

        StringBuilder sb = new StringBuilder();
        sb.Append("FACEBOOK");
        sb.Append('\n');
        sb.Append("FRIENDS");
        buttonText.text = sb.ToString();

        // Listeners are cleared first, so calling Init again swaps the action instead of stacking
        // a second one.
        fbButton.onClick.RemoveAllListeners();
        fbButton.onClick.AddListener (() =>
        {
            Track.TrackCounter("main", "footer", "game", "friends", "", "", "", "", "");
            PSScreenManager.ShowScreen<FriendScreen>();
        });
    }

    private void ShowRibbon()
    {
        ribbon.gameObject.SetActive(true);

        StringBuilder sb = new StringBuilder();
        sb.Append("FREE");
        sb.Append('\n');
        // The ribbon text is "FREE", a line break, then the reward amount, giving "FREE\n100".
        sb.Append(FB_LOGIN_REWARD);
        rewardText.text = sb.ToString();
       
        buttonText.text = "Login";

        fbButton.onClick.RemoveAllListeners();
        fbButton.onClick.AddListener(()=>
        {
            Track.TrackCounter("main", "footer", "game", "fb_connect", "", "", "", "", "");
            FacebookWrappper.Login();
        });
    }   
}
