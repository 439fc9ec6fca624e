/*
 * Runs the first login screen, which offers Facebook login, an Apple button on iOS only, and guest
 * login. On enable it may show three bot profiles as waiting players. It then shows the invite
 * flow at once for a dynamic link that has already arrived, or subscribes to be called when one
 * does; OnDestroy removes that subscription. A Facebook click calls the wrapper and records the
 * click type in a static and an instance field, while a guest click opens a confirmation popup.
 * The hardware back button does nothing here.
 */
using System;
using System.Collections.Generic;
using ObsaRioEngine;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using WELREREN;

public class FbLogin : TweenedScreen
{
    #region Singleton

    public static FbLogin instance;

    #endregion
    
    
    #region Gameobject References

    [Space] [Header("Gameobject References")]
    [SerializeField] private GameObject instrctionsScreen;
    [SerializeField] private GameObject inviteGameSection;
    [SerializeField] private WELRERENText inviteText;
    [SerializeField] private GameObject appleLoginButton;
    [SerializeField] private VerticalLayoutGroup layoutGroup;
    
    #endregion
    
    [SerializeField] private ProfileImage oppProfileImage;
    [SerializeField] private ProfileImage[] profileImages;
    #region Public Variables
    /// <summary>
    /// Last button pressed on this instance: -1 before any click, then CLICK_TYPE_FACEBOOK or
    /// CLICK_TYPE_GUEST.
    /// </summary>
    public int clickType = -1;
    private const int CLICK_TYPE_FACEBOOK = 1;
    private const int CLICK_TYPE_GUEST = 2;
    #endregion

    #region Public Static Variables
    /// <summary>
    /// Reset to false whenever an instance awakes; AnonymousLogin sets it to true after it accepts
    /// a guest name.
    /// </summary>
    public static bool loginDone = false;
    #endregion

    #region Private Static Variables
    /// <summary>
    /// Static, so it outlives single screen instances; only the Facebook button sets it, to
    /// CLICK_TYPE_FACEBOOK.
    /// </summary>
    private static int loginButtonClick = 0;
    #endregion

    public void Awake()
    {
        instance = this;
        loginDone = false;
    }
    public static int LoginButtonClick
    {
        get
        {
            return loginButtonClick;
        }
        set
        {
            loginButtonClick = value;
        }
    }
    protected override void Start()
    {
        SetupButtonSection();
    }
    
    private void OnEnable()
    {
        // Bot players are shown only when the experiment flag is off and the named FTUE sequence
        // has been played.
        if (!Experiments.WO_loginflow && FTUEManager.Instance.isFTUEPlayed("FTUE_Action_Sequence_1"))
        {
            ShowBotGames();
        }
        // A link that arrived before enable is handled right away; otherwise the handler waits for
        // the event.
        if (FirebaseDynamicLinks.LinkReceived)
        {
            string url = FirebaseDynamicLinks.instance.GetDataFromReceivedURL();
            ShowInviteLoginFlow(url);
        }
        else
        {
            // Removed first, so repeated enables keep a single handler.
            FirebaseDynamicLinks.onSuccessfullDynamicLinkReceived -= ShowInviteLoginFlow;
            FirebaseDynamicLinks.onSuccessfullDynamicLinkReceived += ShowInviteLoginFlow;
        }
        
        Track.TrackCounter("home", "view", Util.getCountry(), "", "", "", "", "", "");
    }

    /// <summary>
    /// Reads the first three entries of botStats.stats, so it needs at least three. profileImages
    /// is indexed into the three-item list, so it can hold at most three images; a null profile
    /// leaves its image untouched.
    /// </summary>
    private void ShowBotGames()
    {
        if (instrctionsScreen != null)
        {
            PrepareLoginScreen(true);
        }
        inviteGameSection.SetActive(true);
        BotStats botStats = WordOnAssetLoader.instance.BotStatsScriptableObject;
        List<ProfileData> botsProfile = new List<ProfileData>(3);
        for (int i = 0; i < 3; i++)
        {
            var refId = botStats.stats[i].refId;
            botsProfile.Add(ProfileManager.profileManager.GetProfile(refId, false));
        }

        for (int i = 0; i < profileImages.Length; i++)
        {
            if (botsProfile[i] != null)
            {
                profileImages[i].gameObject.SetActive(true);
                profileImages[i].Setup(botsProfile[i], false);
            }
        }
        inviteText.text = "Players are waiting for you, Login and start playing!";
    }
    
    private void SetupButtonSection()
    {
        // iOS adds the extra sign-in button, so padding and spacing are reduced to fit it.
        if (PSUtil.Platform == PSConstants.CLIENT_IOS)
        {
            appleLoginButton.SetActive(true);
            layoutGroup.padding.bottom = 70;
            layoutGroup.padding.top = 80;
            layoutGroup.spacing = 120f;
        }
        else
        {
            appleLoginButton.SetActive(false);
            layoutGroup.padding.bottom = 100;
            layoutGroup.padding.top = 95;
            layoutGroup.spacing = 155f;
        }
    }

    /// <summary>
    /// Login is called again even when the last click was already Facebook; a repeat click only
    /// adds a log line.
    /// </summary>
    public void FbConnect()
    {
        if (!UIController.instance.CheckForInternet(false)) return;
        
        if (loginButtonClick == CLICK_TYPE_FACEBOOK)
        {
            PSGameUtil.LoggerUtil("FBLogin", "FbConnect: FB already logged in flow");
        }
        FacebookWrappper.Login();
        loginButtonClick = CLICK_TYPE_FACEBOOK;
        clickType = CLICK_TYPE_FACEBOOK;
        Track.TrackCounter("home", "fb_login_play", Util.getCountry(), "", "", "", "", "", "");
    }
    
    /// <summary>
    /// Only opens the confirmation popup and records the choice; the name is entered later, in the
    /// popup flow.
    /// </summary>
    public void AnonymousLogin()
    {
        PSScreenManager.ShowPopup<LoginConfirmationPopup>();
        Track.TrackCounter("home", "play_guest", Util.getCountry(), "", "", "", "", "", "");
        
        clickType = CLICK_TYPE_GUEST;

    }

    /// <summary>
    /// true hides the instructions and false shows them.
    /// </summary>
    private void PrepareLoginScreen(bool isInviteGame = false)
    {
        if (isInviteGame)
        {
            instrctionsScreen.SetActive(false);   
        }
        else
        {
            instrctionsScreen.SetActive(true);
        }
    }

    /// <summary>
    /// Hides only the last profile image; the others keep their state. args must hold at least one
    /// item. For example, fields A, B, C set the photo id to A, the colour to B and the name to C;
    /// extra fields are ignored.
    /// </summary>
    private void ShowInviteLoginFlow(params object[] args)
    {
        if (instrctionsScreen != null)
        {
            PrepareLoginScreen(true);
        }
        
        inviteGameSection.SetActive(true);
        profileImages[profileImages.Length - 1].gameObject.SetActive(false);
        
        string senderName = string.Empty;
        string senderColor = string.Empty;
        string senderPPId = string.Empty;

        if (args[0] is string url)
        {
            // Expects at least three fields: photo id, colour, name. Fewer, or a non-string
            // argument, leave the name empty in the message.
            string[] urlParameters = url.Split(new string[] {Util.DynamicLinkParameterDelimiter}, StringSplitOptions.None);
            if (urlParameters.Length > 2)
            {
                senderPPId = urlParameters[0];
                senderColor = urlParameters[1];
                senderName = urlParameters[2];

                oppProfileImage.Setup(senderName, senderPPId, senderColor);
            }
        }

        // %N% is replaced by the sender name, or by an empty string when no name was parsed.
        string message = Constants.INVITE_GAME_MESSAGE.Replace("%N%", senderName);
        inviteText.text = message;
    }
    
    public override void HardwareBackButtonPressed()
    {
        // ignore any back button clicked on this screen
    }
    
    /// <summary>
    /// Removes the handler so the static event no longer calls into a destroyed screen.
    /// </summary>
    private void OnDestroy()
    {
        FirebaseDynamicLinks.onSuccessfullDynamicLinkReceived -= ShowInviteLoginFlow;
    }
    
    #region Screen Functions

    /// <summary>
    /// The privacy policy check runs again on every show.
    /// </summary>
    public override void PostShow()
    {
        Library.PrivacyPolicy.RecheckAndTriggerPrivacyPolicy();
    }
    
    #endregion
}
