/*
 * Friends tab screen that, on each show, lays out the Facebook friends who play or a Facebook
 * connect button, then adds recommended bot cards. Its buttons start a Facebook login, share an
 * invite link or start an instant game, and each one logs a footer counter.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;
using WELREREN;
using ObsaRioEngine;

public class FriendScreen : TweenedScreen
{
    /// <summary>
    /// Number of recommended cards added on each show.
    /// </summary>
    const int MAX_BOTS_TO_SHOW = 4;

    [Space]
    [Header("GAMEOBJECT REFERENCES")]
    [SerializeField] private Transform recommendedContent;
    [SerializeField] private GameObject yourFriendTitle;
    [SerializeField] private GameObject friendCardsContainer;
    [SerializeField] private GameObject facebookConnectButton;

    [Space]
    [Header("GAMEOBJECT REFERENCES")]
    [SerializeField] private GameObject friendCardPrefab;
    [SerializeField] private GameObject recommendedCardPrefab;

    private List<Library.PlayerInfo> fbPlayingFriends = new List<Library.PlayerInfo>();

   
    public override BaseScreen Initialize(params object[] parameters)
    {
        // The list reference is read from FriendsDataManager every time the screen is initialized.
        fbPlayingFriends = FriendsDataManager.fbPlayingFriendsInfo;
        return base.Initialize(parameters);
    }

    public override void PostShow()
    {
        base.PostShow();
        Setup(Util.IsFbLoggedIn());
        Track.TrackCounter("main", "footer", "friends", "view", "", "", "", "", "");
    }

    private void Setup(bool isFbLogin)
    {
        // There are three cases: not logged in shows the connect button and hides the friends
        // section; logged in with no playing friends hides both; logged in with friends hides the
        // button and builds the section.
        if (!isFbLogin || fbPlayingFriends.Count == 0)
        {
            if (isFbLogin)
            {
                facebookConnectButton.SetActive(false);
            }
            else
            {
                facebookConnectButton.SetActive(true);
            }
            yourFriendTitle.SetActive(false);
            friendCardsContainer.SetActive(false);
        }
        else
        {
            // Connect fb button must remove
            facebookConnectButton.SetActive(false);
            yourFriendTitle.SetActive(true);
            friendCardsContainer.SetActive(true);

            //create friends card
            foreach (Library.PlayerInfo info in fbPlayingFriends)
            {
                // One card is made per friend, and each is set up through FriendPanel.Init with
                // that friend's info.
                GameObject card = Instantiate(friendCardPrefab, friendCardsContainer.transform);
                card.GetComponent<FriendPanel>().Init(info);
                card.SetActive(true);
            }
        }

        // Recommended cards are added in every case, after the friends section.
        ShowRecommendedSection();
    }

    private void ShowRecommendedSection()
    {
        // Each of the four picks draws its own random index into the bot stats list, and nothing
        // checks it against earlier picks, so the same bot can be picked twice.
        for (int i = 0; i < MAX_BOTS_TO_SHOW; i++)
        {
            BotStats botStats = WordOnAssetLoader.instance.BotStatsScriptableObject;
            int firendRefIdIndex = PSUtil.getRandomIntInRange(0, botStats.stats.Count);
            Stat stat = botStats.stats[firendRefIdIndex];

            GameObject card = Instantiate(recommendedCardPrefab, recommendedContent);
            // The card gets the stored profile for the picked bot's refId.
            card.GetComponent<BestMatchCardSmall>().Init(ProfileManager.profileManager.GetProfile(stat.refId, false), -1);
        }
    }

    public void ConnectFaceBookClicked()
    {
        SoundController.instance.PlayTapSound();
        PSGameManager.gameManager.DoFBLogin();
        Track.TrackCounter("main", "footer", "friends", "fb_connect", "", "", "", "", "");
    }

    public void InviteFriendClicked()
    {
        SoundController.instance.PlayTapSound();
        Util.ShareTo(PlayerPrefs.GetString("CHALLENGE_DYNAMIC_LINK"), "Can you beat me in a game of Word Bingo?" + "\n" + "Download now for free! ", "", "");
        Track.TrackCounter("main", "footer", "friends", "invite", "", "", "", "", "");
    }

    public void QuickGameClicked()
    {
        SoundController.instance.PlayTapSound();
        MultiplayerGameDataManager.instance.CreateNewInstantGame();
        Track.TrackCounter("main", "footer", "friends", "play", "", "", "", "", "");
    }
}
