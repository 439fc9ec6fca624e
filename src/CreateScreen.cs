/*
 * Create tab screen that runs three steps after each show: it refreshes the friends count in the
 * title, fills a best-match section from RandomPlayersDataManager, and logs a view counter. Its
 * buttons open the friend screen, share a challenge link or start an instant game.
 */
using System.Collections.Generic;
using UnityEngine;
using WELREREN;
using ObsaRioEngine;

public class CreateScreen : TweenedScreen
{
    [SerializeField] private WELRERENText friendsButtonTitle;
    [SerializeField] private Transform content;
    [SerializeField] private GameObject bestMatchCardsContainer;
    private GameObject bestMatchContainer;

   
    private readonly string BEST_MATCH_CONTAINER = "BestMatchContainer";

    private const string FRIENDS_TITLE = "Friends ({})";

    /// <summary>
    /// Loads the container prefab from the "prefabbundle" asset bundle only when none is assigned
    /// in the Inspector, then keeps it in the serialized field so later reads skip the load.
    /// </summary>
    private GameObject BestMatchContainerPrefabGetter
    {
        get
        {
            if(bestMatchCardsContainer == null)
            {
                bestMatchCardsContainer = (GameObject) WordOnAssetLoader.LoadAsset(bestMatchCardsContainer, PSAssetLoader.AssetTypes.ASSET_TYPE_GAMEOBJECT, BEST_MATCH_CONTAINER, "prefabbundle");
            }

            return bestMatchCardsContainer;
        }
    }

    public override void PostShow()
    {
        base.PostShow();

        if (FriendsDataManager.FriendsDataManagerInstance != null)
        {
            // A count of 3, for example, gives "Friends (3)"; the title stays unchanged when no
            // FriendsDataManager instance exists.
            friendsButtonTitle.text = FRIENDS_TITLE.Replace("{}", FriendsDataManager.FriendsDataManagerInstance.FriendsCountToShow().ToString());
        }

        SetupBestMatchSection();

        Track.TrackCounter("main", "footer", "create", "view", "", "","", "", "");
    }

    private void SetupBestMatchSection()
    {
        List<ProfileData> bestMatches = new List<ProfileData>(RandomPlayersDataManager.instance.MakeBestMatchList());

        // With no matches the section is left alone, so a container built on an earlier show keeps
        // its previous state.
        if(bestMatches == null || bestMatches.Count == 0)
        { 
            return;
        }

        // The container is instantiated under content once and then reused, and each show calls
        // Init again with the new list.
        if(bestMatchContainer == null)
        {
            bestMatchContainer = Instantiate(BestMatchContainerPrefabGetter, content);
        }

        bestMatchContainer.SetActive(true);
        bestMatchContainer.GetComponent<BestMatchContainer>().Init(bestMatches);
    }

    public void FriendsButtonClicked()
    {
        SoundController.instance.PlayTapSound();
        PSScreenManager.ShowScreen<FriendScreen>();
        Track.TrackCounter("main", "footer", "create", "friends", "", "", "", "", "");
    }

    public void ChallengeFriendClicked()
    {
        SoundController.instance.PlayTapSound();
        // The shared link is read from the CHALLENGE_DYNAMIC_LINK PlayerPrefs entry.
        Util.ShareTo(PlayerPrefs.GetString("CHALLENGE_DYNAMIC_LINK"), "Can you beat me in a game of Word Bingo?" + "\n" + "Download now for free! ", "", "");
    }

    public void StartQuickGame()
    {
        SoundController.instance.PlayTapSound();
        MultiplayerGameDataManager.instance.CreateNewInstantGame();
        Track.TrackCounter("main", "footer", "create", "instant_game", "", "", "", "", "");
    }

}
