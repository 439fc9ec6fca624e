/*
 * Builds and maintains the scrolling home list of multiplayer games. Section containers are
 * created on demand from one bundled prefab: one each for your-move, their-move, result and
 * completed games. Alongside them sit fixed banner, best-match, button and empty panels. Every
 * object is either under the scroll content or parked inactive in a hidden holder. Each
 * repopulation parks everything, re-sorts and updates games, then reattaches only non-empty
 * sections in a fixed order. Game updates and panel removals arrive through static events. An
 * engine-wide reset drops the container references so the next show rebuilds them from the data
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WELREREN;
using UnityEngine;
using UnityEngine.UI;

public class HomeScreen : ObsaRioEngine.TweenedScreen
{
    [Space(20)]
    [Header("GAMEOBJECT REFERENCES")]
    [SerializeField] Transform scrollContentTransform;
    [SerializeField] GameObject homeBannerCarousel;
    [SerializeField] GameObject emptyPanel;
    [SerializeField] Transform hiddenGameObjectCollection;
    [SerializeField] GameObject buttonPanel;
    [SerializeField] FacebookButton facebookButton;

    [Space(20)]
    [Header("PREFAB REFERENCES")]
    private GameObject movesPanelContainerPrefab;
    /// <summary>
    /// Loaded from the asset bundle on first read and cached, so later reads reuse the same prefab.
    /// </summary>
    GameObject MovesPanelContainerPrefabGetter
    {
        get
        {
            if (movesPanelContainerPrefab == null)
            {
                movesPanelContainerPrefab = (GameObject)WordOnAssetLoader.LoadAsset(movesPanelContainerPrefab, PSAssetLoader.AssetTypes.ASSET_TYPE_GAMEOBJECT, MOVES_PANEL_CONTAINER, "prefabbundle");
            }
            return movesPanelContainerPrefab;
        }
    }

    private GameObject yourMovePanelPrefab;
    GameObject resultGamePanelPrefab;

    private GameObject theirMovePanelPrefab;
    private GameObject bestMatchContainerPrefab;
    GameObject BestMatchContainerPrefabGetter
    {
        get
        {
            if (bestMatchContainerPrefab == null)
            {
                bestMatchContainerPrefab = (GameObject)WordOnAssetLoader.LoadAsset(bestMatchContainerPrefab, PSAssetLoader.AssetTypes.ASSET_TYPE_GAMEOBJECT, BEST_MATCH_CONTAINER, "prefabbundle");
            }
            return bestMatchContainerPrefab;
        }
    }
    private GameObject completedGamePanelPrefab;

    private GameObject acceptDeclineGamePanelPrefab;

    private GameObject motdPanelPrefab;

    MultiplayerGameDataManager mpGameDataManager;

    private readonly string MOVES_PANEL_CONTAINER = "MovesPanelContainer";
    private readonly string YOUR_MOVE_PANEL = "YourMovePanel";
    private readonly string THEIR_MOVE_PANEL = "TheirMovePanel";
    private readonly string RESULT_GAME_PANEL = "ResultGamePanel";
    private readonly string COMPLETED_GAME_PANEL = "CompletedGamePanel";
    private readonly string ACCEPT_DECLINE_GAME_PANEL = "AcceptDeclineGamePanel";
    private readonly string BEST_MATCH_CONTAINER = "BestMatchContainer";
    private readonly string MOTD_PANEL = "MotdPanel";

    GameObject yourMovePanelContainer;
    GameObject theirMovePanelContainer;
    GameObject resultGamePanelContainer;
    GameObject completedGamePanelContainer;
    GameObject bestMatchContainer;

    /// <summary>
    /// Records which container holds each panel type. It is used to refresh headers when a panel is
    /// removed and to toggle border lines. Only the first container seen for a type is stored.
    /// </summary>
    Dictionary<MovePanelType, GameObject> movepanelTypeMovePanelContainerMap = new Dictionary<MovePanelType, GameObject>();
    delegate void OnSuccessfullPanelRemoval(params object[] args);
    /// <summary>
    /// Static, so a removal can be raised without a screen reference. Each HomeScreen subscribes in
    /// Awake and unsubscribes in OnDestroy.
    /// </summary>
    static OnSuccessfullPanelRemoval onSuccessfullPanelRemoval;

    public static System.Action OnListRepopulationComplete;
    public static void RaiseOnSuccessfullPanelRemoval(params object[] args)
    {
        if (onSuccessfullPanelRemoval != null)
        {
            onSuccessfullPanelRemoval(args);
        }
    }
    private static void RaiseOnListRepopulationComplete()
    {
        if(OnListRepopulationComplete != null)
        {
            OnListRepopulationComplete();
        }
    }

    /// <summary>
    /// Incremented on every normal PostShow. Above 1 it allows pseudo-declined games to be
    /// resigned. On multiples of 3, including the initial 0, result games are marked completed.
    /// </summary>
    int screenViewCount = 0;
    /// <summary>
    /// Set by an engine reset so the next PostShow rebuilds panels from data instead of only
    /// re-sorting the existing ones.
    /// </summary>
    bool isReset = false;

    private void Awake()
    {
        mpGameDataManager = MultiplayerGameDataManager.instance;
        GameEvents.onSuccessfullMpgameUpdate += CreateMpGamePanel;
        GameEvents.OnBestMatchListRefresh += CheckAndShowBestMatchSection;
        onSuccessfullPanelRemoval += RemoveEntrtyFromPanelContainerMap;
        PSEngineEvents.onAllEntitiesReset += ResetHomeScreen;
    }

    protected override void Start()
    {
        // Invoke with a zero delay defers the build until after Start has returned, rather than
        // running it inline.
        Invoke("MakePanels", 0f);
        base.Start();
    }

    public override void PostShow()
    {
        // After a reset the container references are null, so MakePanels recreates them. In that
        // branch the view count is not increased and base.PostShow is not called.
        if (isReset)
        {
            MakePanels();
            isReset = false;
        }
        else
        {
            screenViewCount += 1; //to determine the iteration before resigning game(Whenever we get back to this screen we keep on increasing the count)
            RepopulateContent();
            base.PostShow();
        }
        Track.TrackCounter("main", "footer", "game", "view");
    }

    /// <summary>
    /// The call order here only decides when panels are created. The displayed order is set by
    /// FillContent. Every panel created through CreateMpGamePanel also triggers a repopulation, so
    /// the list is rebuilt once per created panel and once more at the end.
    /// </summary>
    private void MakePanels()
    {
        CheckAndShowHomeBannerCarousel();
        CreateMovePanels(MultiplayerGameDataManager.MpListType.WON_GAMES);
        CreateMovePanels(MultiplayerGameDataManager.MpListType.LOST_GAMES);
        CreateMovePanels(MultiplayerGameDataManager.MpListType.YOUR_MOVE);
        CheckAndShowMotdPanel();
        CheckAndShowBestMatchSection();
        CheckAndShowButtonPanel();
        CreateMovePanels(MultiplayerGameDataManager.MpListType.THIER_MOVE);
        CreateMovePanels(MultiplayerGameDataManager.MpListType.COMPLETED_GAMES);
        RepopulateContent();
    }

    void CheckAndShowButtonPanel()
    {
        // worldPositionStays is false so the panel keeps its local layout values under the scroll
        // content instead of keeping its world position.
        buttonPanel.transform.SetParent(scrollContentTransform, false);
        buttonPanel.SetActive(true);
        facebookButton.Init();
    }

    private void CheckAndShowMotdPanel()
    {
        var motd = MatchOfTheDay.Instance.GetMatchOfTheDay();
        if (motd == null)
        {
            //do not create index 0 in list as motd panel, as there is no motd to show.
            Debug.LogError("Wont show motd as no motd found ");
            return;
        }
        CreateMpGamePanel(motd);
    }

    void CreateMovePanels(MultiplayerGameDataManager.MpListType mpListType)
    {
        // Presence is checked in the id dictionary, but the games are read from MpGameDictionary.
        // The loop works on a copy of that list, so it iterates a fixed snapshot even if the
        // stored list changes during creation.
        if (!mpGameDataManager.MpGameIdDictionary.ContainsKey(mpListType)) { return; }
        
        List<MultiPlayerGame> mpGames = new List<MultiPlayerGame>(mpGameDataManager.MpGameDictionary[mpListType]);
        int mpGamesCount = mpGames.Count;

        for (int i = 0; i < mpGamesCount; i++)
        {
            CreateMpGamePanel(mpListType, mpGames[i]);
        }
    }

    /// <summary>
    /// Shared entry point for game-update events and local creation. Arguments (MpListType,
    /// MultiPlayerGame) are routed by list type, and a single MatchOfTheDay adds a row to the
    /// your-move section. Any other first argument, an unlisted list type, or a game id containing
    /// "nogid" creates nothing and skips repopulation.
    /// </summary>
    void CreateMpGamePanel(params object[] args)
    {
        bool isMovePanelCreated = false;

        if (args[0] is MultiplayerGameDataManager.MpListType)
        {
            var mpListType = (MultiplayerGameDataManager.MpListType)args[0];
            var mpGame = (MultiPlayerGame)args[1];
            if (mpGame.GameId.Contains("nogid"))
            {
                return;
            }

            switch (mpListType)
            {
                case MultiplayerGameDataManager.MpListType.YOUR_MOVE:
                    CreateYourMoveGamePanel(mpGame);
                    isMovePanelCreated = true;
                    break;
                case MultiplayerGameDataManager.MpListType.THIER_MOVE:
                    CreateTheirMoveGamePanel(mpGame);
                    isMovePanelCreated = true;
                    break;
                case MultiplayerGameDataManager.MpListType.WON_GAMES:
                case MultiplayerGameDataManager.MpListType.LOST_GAMES:
                    CreateResultGamePanel(mpGame);
                    isMovePanelCreated = true;
                    break;
                case MultiplayerGameDataManager.MpListType.COMPLETED_GAMES:
                    CreateCompletedGamePanel(mpGame);
                    isMovePanelCreated = true;
                    break;
            }
        }
        else if(args[0] is MatchOfTheDay)
        {
            //for motd panels
            var motd = (MatchOfTheDay)args[0];
            CreateYourMoveGamePanel(motd);
            isMovePanelCreated = true;
        }

        if (isMovePanelCreated)
        {
            RepopulateContent();
        }
    }

    private void CheckAndShowBestMatchSection()
    {
        // The container is built once and then reused. With no profiles the early return leaves it
        // parked in the hidden holder from the last EmptyContent, so the section drops out of the
        // list.
        var profiles = new List<ProfileData>(RandomPlayersDataManager.instance.MakeBestMatchList());

        if (profiles == null || profiles.Count == 0)
        {
            return;
        }

        if(bestMatchContainer == null)
        {
            bestMatchContainer = Instantiate(BestMatchContainerPrefabGetter);
        }
        bestMatchContainer.transform.SetParent(scrollContentTransform, false);
        bestMatchContainer.SetActive(true);
        bestMatchContainer.GetComponent<BestMatchContainer>().Init(profiles);
    }

    /// <summary>
    /// Order matters here: park every child, reattach in display order, notify listeners, then
    /// update borders and force the layout. Listeners see the rebuilt hierarchy, and sizes are
    /// recalculated in the same frame instead of waiting for the next layout pass.
    /// </summary>
    void RepopulateContent()
    {
        EmptyContent();
        FillContent();
        RaiseOnListRepopulationComplete();
        ToggleBorderLine();
        LayoutRebuilder.ForceRebuildLayoutImmediate(scrollContentTransform.GetComponent<RectTransform>());
    }

    void EmptyContent()
    {
        var childCount = scrollContentTransform.childCount;
        // Always takes the current last child. Each reparent removes that child from the scroll
        // content, so the count falls by one until the content is empty.
        while (childCount>0)
        {
            var childGameObject = scrollContentTransform.GetChild(childCount - 1).gameObject;
            if(childGameObject != null)
            {
                childGameObject.SetActive(false);
                // Parked objects stay alive, so sections and fixed panels can be reattached later
                // without being instantiated again.
                childGameObject.transform.SetParent(hiddenGameObjectCollection, false);
                childCount--;
            }
        }
    }

    private void FillContent()
    {
        // Reordering and status changes run while every section is parked. Panels unparented here
        // are therefore not counted when each section's emptiness is checked below.
        ReArrangeResultAndCompletedSection();
        ReArrangeYmList();

        CheckAndShowHomeBannerCarousel();
        CheckAndShowResultSection();
        CheckAndShowYourMoveSection();
        CheckAndShowBestMatchSection();
        CheckAndShowButtonPanel();
        CheckAndShowTheirMoveSection();
        CheckAndShowCompletedSection();

        //empty panel will always be at the end
        emptyPanel.transform.SetParent(scrollContentTransform, false);
        emptyPanel.transform.SetAsLastSibling();
        emptyPanel.gameObject.SetActive(true);
    }

    void CheckAndShowResultSection()
    {
        if (resultGamePanelContainer != null)
        {
            var component = resultGamePanelContainer.GetComponent<MovePanelContainer>();
            // A container with no component or no panels stays in the hidden holder. A non-empty
            // one rejoins the scroll content as its last child, so the call order in FillContent
            // is the display order.
            if (component == null || component.PanelContainer.childCount == 0)
            {
                resultGamePanelContainer.SetActive(false);
            }
            else
            {
                resultGamePanelContainer.transform.SetParent(scrollContentTransform, false);
                resultGamePanelContainer.SetActive(true);
            }
        }
    }

    void CheckAndShowYourMoveSection()
    {
        if (yourMovePanelContainer != null)
        {
            var component = yourMovePanelContainer.GetComponent<MovePanelContainer>();
            if (component == null || component.PanelContainer.childCount <= 0)
            {
                yourMovePanelContainer.SetActive(false);
            }
            else
            {
                yourMovePanelContainer.transform.SetParent(scrollContentTransform, false);
                yourMovePanelContainer.SetActive(true);
            }
        }
    }

    void CheckAndShowTheirMoveSection()
    {
        if (theirMovePanelContainer != null)
        {
            var component = theirMovePanelContainer.GetComponent<MovePanelContainer>();
            if (component == null || component.PanelContainer.childCount == 0)
            {
                theirMovePanelContainer.SetActive(false);
            }
            else
            {
                theirMovePanelContainer.transform.SetParent(scrollContentTransform, false);
                theirMovePanelContainer.SetActive(true);
            }
        }
    }

    void CheckAndShowCompletedSection()
    {
        if (completedGamePanelContainer != null)
        {
            var component = completedGamePanelContainer.GetComponent<MovePanelContainer>();
            if (component == null || component.PanelContainer.childCount == 0)
            {
                completedGamePanelContainer.SetActive(false);
            }
            else
            {
                completedGamePanelContainer.transform.SetParent(scrollContentTransform, false);
                completedGamePanelContainer.SetActive(true);
            }
        }
    }

    void CheckAndShowHomeBannerCarousel()
    {
        homeBannerCarousel.transform.SetParent(scrollContentTransform, false);
        homeBannerCarousel.SetActive(true);
    }
    
    /// <summary>
    /// args is forwarded unchanged, either a MultiPlayerGame or a MatchOfTheDay. The panel type is
    /// derived from it, while both kinds of row go into the same your-move container.
    /// </summary>
    void CreateYourMoveGamePanel(params object[] args)
    {
        if (yourMovePanelContainer == null)
        {
            CreateMpGamePanelContainer(ref yourMovePanelContainer);
            yourMovePanelContainer.name = "YourMoveContainer";
        }

        var movePanelType = MultiPlayerGame.GetMovePanelTypeFromMpGame(args);
        // The map keeps only the first container recorded for a type, so adding to an existing
        // type changes nothing.
        AddEntryInPanelTypePanelConatinerMap(movePanelType, yourMovePanelContainer);
        yourMovePanelContainer.GetComponent<MovePanelContainer>().CreateYourMovePanel(args[0], movePanelType);
    }

    void CreateTheirMoveGamePanel(MultiPlayerGame mpGame)
    {
        if (theirMovePanelContainer == null)
        {
            CreateMpGamePanelContainer(ref theirMovePanelContainer);
            theirMovePanelContainer.name = "TheirMoveContainer";
        }
        AddEntryInPanelTypePanelConatinerMap(MovePanelType.TheirMovePanel, theirMovePanelContainer);
        theirMovePanelContainer.GetComponent<MovePanelContainer>().CreateTheirMovePanel(mpGame);
    }

    void CreateResultGamePanel(MultiPlayerGame mpGame)
    {
        if (resultGamePanelContainer == null)
        {
            CreateMpGamePanelContainer(ref resultGamePanelContainer);
            resultGamePanelContainer.name = "ResultContainer";
        }
        
        AddEntryInPanelTypePanelConatinerMap(MovePanelType.ResultPanel, resultGamePanelContainer);
        resultGamePanelContainer.GetComponent<MovePanelContainer>().CreateResultGamePanel(mpGame);
    }

    void CreateCompletedGamePanel(MultiPlayerGame mpGame)
    {
        if (completedGamePanelContainer == null)
        {
            CreateMpGamePanelContainer(ref completedGamePanelContainer);
            completedGamePanelContainer.name = "CompletedContainer";
        }
        AddEntryInPanelTypePanelConatinerMap(MovePanelType.CompletedPanel, completedGamePanelContainer);
        completedGamePanelContainer.GetComponent<MovePanelContainer>().CreateCompletedGamePanel(mpGame);
    }

    void AddEntryInPanelTypePanelConatinerMap(MovePanelType movePanelType, GameObject movePanelContainer)
    {
        if(!movepanelTypeMovePanelContainerMap.ContainsKey(movePanelType))
        {
            movepanelTypeMovePanelContainerMap[movePanelType] = movePanelContainer;
        }
    }

    /// <summary>
    /// Handles removal events whose first argument is a MovePanelType. It refreshes that type's
    /// container header. Once the container has no panels left, it hides the container and forgets
    /// the mapping, so the next creation records the type again. A destroyed container compares
    /// equal to null and is simply unmapped.
    /// </summary>
    void RemoveEntrtyFromPanelContainerMap(params object[] args)
    {
        if(args[0] is MovePanelType)
        {
            MovePanelType movePanelType = (MovePanelType)args[0];
            if (movepanelTypeMovePanelContainerMap.ContainsKey(movePanelType))
            {
                //removing entries
                GameObject movePanelContainer;
                movepanelTypeMovePanelContainerMap.TryGetValue(movePanelType, out movePanelContainer);
                if(movePanelContainer == null)
                {
                    movepanelTypeMovePanelContainerMap.Remove(movePanelType);
                    return;
                }

                var component = movePanelContainer.GetComponent<MovePanelContainer>();
                if (component != null)
                {
                    component.InitHeaderText(movePanelType);
                    if (component.PanelContainer.childCount == 0)
                    {
                        movepanelTypeMovePanelContainerMap.Remove(movePanelType);
                        movePanelContainer.SetActive(false);
                    }
                }
            }
        }
    }

    void CreateMpGamePanelContainer(ref GameObject panelContainer)
    {
        // Created directly under the scroll content and activated. The next repopulation moves it
        // to its fixed place in the order.
        panelContainer = Instantiate(MovesPanelContainerPrefabGetter, scrollContentTransform, false);
        panelContainer.SetActive(true);
    }

    /// <summary>
    /// Orders the your-move section with expiring games first, then the others, and any
    /// match-of-the-day row moved last. Once the screen has been shown more than once, it also
    /// resigns pseudo-declined games. For example, expiring A and C plus non-expiring B end up as
    /// A/C in sorted order, then B, then the MOTD row.
    /// </summary>
    void ReArrangeYmList()
    {
        if (yourMovePanelContainer == null) { return; }

        // Keys are game ids, or the MOTD's RefId for its row, each pointing back to the panel
        // object for reordering and removal.
        Dictionary<string, GameObject> moveIdGameObjectMap = new Dictionary<string, GameObject>();

        // The panels are collected while EmptyContent has parked their section inactive.
        List<MovePanel> movePanels = new List<MovePanel>(yourMovePanelContainer.GetComponent<MovePanelContainer>().PanelContainer.GetComponentsInChildren<MovePanel>(true));
        List<MultiPlayerGame> mpGames = new List<MultiPlayerGame>();
        List<MultiPlayerGame> mpGamesExpiring = new List<MultiPlayerGame>();
        List<MultiPlayerGame> mpGamesNotExpiring = new List<MultiPlayerGame>();
        List<MultiPlayerGame> mpGameToResign = new List<MultiPlayerGame>();

        int count = movePanels.Count;
        MatchOfTheDay motd = null;
        for (int i = 0; i < count; i++)
        {
            var mpGame = movePanels[i].MpGame;
            if (mpGame == null)//motd does not have gameId so we do not want to add it in these lists
            {
                motd = movePanels[i].Motd;
                moveIdGameObjectMap[motd.RefId] = movePanels[i].gameObject; //moveIdGameobject map is always updated to maintain a mapping of gameId to the corresponding panel
                continue;
            }
            if (mpGame.IsPseudoDecline) //resign game has been set to true
            {
                mpGameToResign.Add(mpGame); //we will resign game ie set status to resign whenever we inflate home scene from the second time that is why the add the games in a separate list
            }
           
            mpGames.Add(mpGame);
            moveIdGameObjectMap[mpGame.GameId] = movePanels[i].gameObject;
        }

        var mpGamesCount = mpGames.Count;
        for (int i = 0; i < mpGamesCount; i++)
        {
            if (mpGames[i].IsGameExpiring())
            {
                mpGamesExpiring.Add(mpGames[i]);
            }
            else
            {
                mpGamesNotExpiring.Add(mpGames[i]);
            }
        }

        mpGamesExpiring.Sort(MultiPlayerGame.CompareToIncreasing); //for expiring games sort in increasing fashion (games with less time are shown first)
        mpGamesNotExpiring.Sort(MultiPlayerGame.CompareToDecreasing); //for not expiring games sort in decreasing fashion (games with highest time are shown first)

        List<MultiPlayerGame> sortedMpGames = new List<MultiPlayerGame>(mpGamesExpiring);
        sortedMpGames.AddRange(mpGamesNotExpiring);

        int sortedMpGamesCount = sortedMpGames.Count;
        for (int i = 0; i < sortedMpGamesCount; i++)
        {
            var moveMpGameId = sortedMpGames[i].GameId;
            var movePanel = moveIdGameObjectMap[moveMpGameId];
            // The sibling index equals the sorted position, e.g. two expiring games and one other
            // get indices 0, 1 and 2.
            movePanel.transform.SetSiblingIndex(i);
        }
        
        if(motd != null)
        {
            moveIdGameObjectMap[motd.RefId].transform.SetAsLastSibling();
        }

        //Logic to resign the game if opponent hasnt played one complete turn  
        if (screenViewCount > 1) //we donot want this code to be executed until home screen has been invoked 2nd time otherwise game will be resigned immediately
        {
            // Pseudo-declined games were still sorted above. Here their panels are unparented and
            // destroyed, so they are gone before the section's emptiness is checked.
            var mpGamesCountResign = mpGameToResign.Count;
            for (int i = 0; i <mpGamesCountResign ; i++) 
            {
                var mpGame = mpGameToResign[i];
                // The local player is marked lost by resign and the opponent won by resign before
                // the game is completed and saved.
                mpGame.CurrentPlayer.GameCompletionStatus = MultiPlayerGame.GameCompletionType.LOSS_BY_RESIGN;
                mpGame.OpponentPlayer.GameCompletionStatus = MultiPlayerGame.GameCompletionType.WON_BY_RESIGN;
                var movePanel = moveIdGameObjectMap[mpGame.GameId];    
                movePanel.transform.SetParent(null);                                                        //removing parent from movePanel so it wont be included in the yourmovePanelContainer component
                mpGame.SetCurrentGameAsCompleted();                                                         //we call setCurrentGameAsCompleted so that the game has been set to game completed
                StateMachine.StateMachineManager.Instance.CurrentlySelectedGame = mpGame;                   //we set the current game here so that it can be saved and synced
                mpGame.SaveAndSyncGame();
                UnityEngine.Object.Destroy(movePanel);                                                      //Destroying movePael to remove it from visualisation and functionality
            }
        }
    }

    /// <summary>
    /// Only the result section is read, and its panels are not moved here. On view counts 0, 3, 6
    /// and so on, every result game is marked completed, set as the selected game and saved.
    /// </summary>
    void ReArrangeResultAndCompletedSection()
    {
        if (resultGamePanelContainer == null)
        {
            return;
        }

        List<MovePanel> movePanels = new List<MovePanel>(resultGamePanelContainer.GetComponent<MovePanelContainer>().PanelContainer.GetComponentsInChildren<MovePanel>());
        if (screenViewCount % 3 == 0) //we want this to run only once every 3 screen views so that results get transferred to completed section
        {
            //mark result games as completed and sync them
            var movePanelCount = movePanels.Count;
            for (int i = 0; i < movePanelCount; i++)
            {
                var mpGame = movePanels[i].MpGame;
                mpGame.SetCurrentGameAsCompleted();                                                             //to remove games it should be declared as the current game in the stateMachineManager
                StateMachine.StateMachineManager.Instance.CurrentlySelectedGame = mpGame;
                mpGame.SaveAndSyncGame();
            }
        }
    }

    /// <summary>
    /// The old container references are dropped without destroying the objects and the map is
    /// replaced. isReset then makes the next PostShow call MakePanels, which instantiates fresh
    /// containers.
    /// </summary>
    void ResetHomeScreen(params object[] args)
    {
        yourMovePanelContainer = null;
        theirMovePanelContainer = null;
        resultGamePanelContainer = null;
        completedGamePanelContainer = null;
        movepanelTypeMovePanelContainerMap = new Dictionary<MovePanelType, GameObject>();
        isReset = true;
    }
    #region BUTTON CALLBACKS
    public void RandomOpponentButtonClicked()
    {
        Track.TrackCounter("main", "footer", "game", "random");
        string gameLocation = "random";
        string screenLocation = "main";
        string friendType = string.Empty;
        // A random-opponent game is requested from the data manager with an empty friend type.
        MultiplayerGameDataManager.instance.CreateNewInstantGame(gameLocation, screenLocation, friendType);
    }

    #endregion BUTTON CALLBACKS

    private void ToggleBorderLine()
    {
        // Several panel types can map to the same container object. Containers are therefore
        // deduplicated by object name, e.g. "YourMoveContainer", so each toggles its border line
        // once.
        List<string> processedPanelContainers = new List<string>();
        foreach (var entry in movepanelTypeMovePanelContainerMap)
        {
            if (processedPanelContainers.Contains(entry.Value.name))
            {
                continue;
            }
            processedPanelContainers.Add(entry.Value.name);
            var movePanelContainer = entry.Value.GetComponent<MovePanelContainer>();
            movePanelContainer.ToggleBorderLine();
        }
    }

    void OnDestroy()
    {
        // The static removal delegate and the shared events would otherwise keep calling into this
        // destroyed screen.
        GameEvents.onSuccessfullMpgameUpdate -= CreateMpGamePanel;
        GameEvents.OnBestMatchListRefresh -= CheckAndShowBestMatchSection;
        onSuccessfullPanelRemoval -= RemoveEntrtyFromPanelContainerMap;
        PSEngineEvents.onAllEntitiesReset -= ResetHomeScreen;
    }
}
