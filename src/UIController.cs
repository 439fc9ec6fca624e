/*
 * Runs the app's top-level UI flow. It picks the first screen after startup sync or login, runs
 * the first-time tutorial sequences, and keeps one shared top header and bottom nav bar that are
 * re-initialized for every opened screen. It also shows toasts and the loading popup, and turns a
 * received dynamic link into a new multiplayer game. Awake subscribes the handlers to engine,
 * game, link and login events and OnDestroy removes them; Start then raises the start event and
 * shows the splash screen. Connectivity is tracked in two flags, one fed by network-change events
 * and one by a periodic web probe, and pause and resume are relayed as events with session
 * tracking.
 */
using Firebase;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using ObsaRioEngine;

public class UIController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the most recently awakened controller; other code reaches ShowToaster,
    /// SpawnGameBoard and the other public members through it.
    /// </summary>
    public static UIController instance;

    /// <summary>
    /// Parents for the lazily created header, nav bar and toasts; toasterCanvas is also exposed
    /// read-only through ToasterCanvas.
    /// </summary>
    [Space]
    [Header("GAMEOBJECT REFERENCES")]
    [SerializeField]
    Transform topProfileHeaderParent;
    [SerializeField]
    Transform bottomNavBarParent;
    [SerializeField]
    Transform toasterCanvas;
    [SerializeField]
    EventSystem eventSystem;

    [Space]
    [Header("PREFAB REFERENCES")]
    GameObject topProfileHeaderPrefab;
    /// <summary>
    /// Asset names looked up in the "prefabbundle" bundle by the lazy getters below.
    /// </summary>
    readonly string BOTTOM_NAV_BAR = "BottomNavBar";
    readonly string TOP_PROFILE_HEADER = "TopProfileHeader";
    readonly string TOASTER = "Toaster";

    /// <summary>
    /// Loads the prefab from the bundle on first use and caches it in the field, so later reads
    /// skip the loader; if the load yields null, the next read tries again.
    /// </summary>
    GameObject TopProfileHeaderPrefabGetter
    {
        get
        {
            if (topProfileHeaderPrefab == null)
            {
                topProfileHeaderPrefab = (GameObject)WordOnAssetLoader.LoadAsset(topProfileHeaderPrefab, PSAssetLoader.AssetTypes.ASSET_TYPE_GAMEOBJECT, TOP_PROFILE_HEADER, "prefabbundle");
            }
            return topProfileHeaderPrefab;
        }
    }
    GameObject bottomNavBarPrefab;
    /// <summary>
    /// Same lazy load-and-cache pattern as the header getter, keyed by BOTTOM_NAV_BAR.
    /// </summary>
    GameObject BottomNavBarPrefabGetter
    {
        get
        {
            if (bottomNavBarPrefab == null)
            {
                bottomNavBarPrefab = (GameObject)WordOnAssetLoader.LoadAsset(bottomNavBarPrefab, PSAssetLoader.AssetTypes.ASSET_TYPE_GAMEOBJECT, BOTTOM_NAV_BAR, "prefabbundle");
            }
            return bottomNavBarPrefab;
        }
    }

    GameObject toasterPrefab;
    /// <summary>
    /// Public so other code can instantiate toasts itself; cached the same way as the other prefab
    /// getters.
    /// </summary>
    public GameObject ToasterPrefabGetter
    {
        get
        {
            if (toasterPrefab == null)
            {
                toasterPrefab = (GameObject)WordOnAssetLoader.LoadAsset(toasterPrefab, PSAssetLoader.AssetTypes.ASSET_TYPE_GAMEOBJECT, TOASTER, 
                    "prefabbundle");
            }
            return toasterPrefab;
        }
    }

    public Transform ToasterCanvas
    {
        get => toasterCanvas;
    }

    /// <summary>
    /// One shared instance of each, created on the first screen open and then reused and
    /// re-initialized for every later screen.
    /// </summary>
    GameObject bottomNavBar, topProfileHeader;

    // status flags
    public delegate void OnToggleLoadingScreen(bool showScreen, string loadingText);
    /// <summary>
    /// Static, so any code can show or hide the loading popup through RaiseOnToggleLoadingScreen;
    /// Awake attaches ToggleLoadingScreen and OnDestroy detaches it.
    /// </summary>
    public static OnToggleLoadingScreen onToggleLoadingScreen;
    /// <summary>
    /// networkAvailable follows connectivity-change events and internetAvailable follows the web
    /// probe result. Awake sets both to true, so the app counts as online until told otherwise.
    /// </summary>
    bool internetAvailable = false, networkAvailable = false;
    /// <summary>
    /// Time the last probe was started; -1 means no probe has run yet.
    /// </summary>
    long lastInternetChecked = -1;
    /// <summary>
    /// Makes Update run the launch-time dynamic link check only once, on the first frame after
    /// Start has set appLoaded.
    /// </summary>
    bool launchStuffDone = false;
    /// <summary>
    /// Static so other code can read them through the getters without an instance; appLoaded
    /// becomes true at the end of Start and is never reset.
    /// </summary>
    static bool appVisible = false, appLoaded = false;
    public static bool AppVisible
    {
        get => appVisible;
    }
    public static bool AppLoaded
    {
        get => appLoaded;
    }

    /// <summary>
    /// The null check avoids invoking a delegate with no handlers, as happens before Awake or after
    /// OnDestroy.
    /// </summary>
    public static void RaiseOnToggleLoadingScreen(bool showScreen, string loadingText)
    {
        if (onToggleLoadingScreen != null)
        {
            onToggleLoadingScreen(showScreen, loadingText);
        }
    }

    /// <summary>
    /// True when the "FIRST_LAUNCH" preference key already exists, read once in Awake. It decides
    /// which startup events open the first screen and lets returning users skip the Facebook login
    /// screen.
    /// </summary>
    public static bool isOldUser = false;
    /// <summary>
    /// Set when the start event reaches SetAppVisibleTrue; while it is zero, OnApplicationPause
    /// treats an unpause as the first launch rather than a resume.
    /// </summary>
    long lastAppResumeTime = 0;

    void Awake()
    {
        instance = this;
        // Read before the branch below, which picks the startup subscriptions from it.
        isOldUser = PlayerPrefs.HasKey("FIRST_LAUNCH");
        internetAvailable = true;
        networkAvailable = true;
        PSScreenManager.OnScreenManagerScreenOpened += CheckAndShowBottomNavBar;
        PSScreenManager.OnScreenManagerScreenOpened += CheckAndShowTopProfileHeader;
        onToggleLoadingScreen += ToggleLoadingScreen;
        // Returning users get the first screen as soon as local entities are read. New users wait
        // for entity sync or login completion, and each of those events calls
        // CheckAndShowFirstScreen.
        if (isOldUser)
        {
            PSEngineEvents.onAllEntititesRead += CheckAndShowFirstScreen;
        } else
        {
            PSEngineEvents.onAllEntitiesSynced += CheckAndShowFirstScreen;
            PSEngineEvents.onLoginFlowComplete += CheckAndShowFirstScreen;
            PSEngineEvents.onLoginFlowComplete += ParseDataAndStartDynamicLinkGame;
        }
        // Dynamic link handling has several triggers: sync, login, link received and the first
        // Update. ParseDataAndStartDynamicLinkGame returns early until the user, the login and a
        // pending link are all ready, so whichever trigger finds them ready starts the game.
        PSEngineEvents.onAllEntitiesSynced += ParseDataAndStartDynamicLinkGame;
        FirebaseDynamicLinks.onSuccessfullDynamicLinkReceived += ParseDataAndStartDynamicLinkGame;
        GameEvents.OnNetworkChangeDetected += InternetConnectivityChangeDetected;
        GameEvents.onSuccessfullMpgameUpdate += CheckAndShowMoveInGameNotif;
        GameEvents.OnMultiplayerGameClicked += ContinueGame;
        GameEvents.OnApplicationStarted += SetAppVisibleTrue;
        GameEvents.OnApplicationPaused += SetAppVisibleFalse;
        GameEvents.OnApplicationPaused += FireAppPauseTracking;
        GameEvents.OnApplicationResumed += FireAppResumeTracking;
        GameEvents.OnApplicationStarted += FireAppLaunchTracking;
        FacebookWrappper.OnFbLoginError += ShowScreenPostFbLoginError;
        GameEvents.OnToggleEventSystem += ToggleEventSystem;
    }

    void Start()
    {
        // Called by hand while lastAppResumeTime is still zero, so it raises the start event; that
        // runs SetAppVisibleTrue and the launch tracking before the splash screen shows.
        OnApplicationPause(false);
        ShowSplashScreen();
        // Set last so that Update's launch check only runs once Start has finished.
        appLoaded = true;
    }

    void ShowSplashScreen()
    {
        // If a tweened screen is already open, it is re-initialized instead of a splash screen
        // being stacked over it.
        var topMostTweenedScreen = PSScreenManager.GetTopMostTweenedScreen();
        if(topMostTweenedScreen == null)
        {
            PSScreenManager.ShowScreen<SplashScreen>();
        }
        else
        {
            topMostTweenedScreen.Initialize();
        }
    }

    /// <summary>
    /// Showing passes the flag and text to the LoadingScreen popup. Hiding calls CheckHide on
    /// whatever base screen is on top, which is why ShowFbLoginScreen, ShowHomeScreen and
    /// ShowScreenPostFbLoginError first check that the top screen is a LoadingScreen.
    /// </summary>
    private void ToggleLoadingScreen(bool showScreen = false, string loadingText = "")
    {
        if (showScreen)
        {
            PSScreenManager.ShowPopup<LoadingScreen>(new object[] { showScreen, loadingText });
        }
        else
        {
            PSScreenManager.GetTopMostBaseScreen().CheckHide();
        }
    }

    /// <summary>
    /// Does nothing until the user has a non-empty SyncId. After that it closes the splash and
    /// checks privacy status. If the login-flow experiment is on and sequence 1 is unplayed, the
    /// gameplay tutorial runs first; otherwise ShowPostSplashScreen picks the screen.
    /// </summary>
    public void CheckAndShowFirstScreen(params object[] args)
    {
        if (User.UserInstance.SyncId != string.Empty)
        {
            if (SplashScreen.instance != null)
            {
                SplashScreen.instance.CheckHide();
            }
            Library.PrivacyPolicy.CheckAndRequestForPrivacyStatus();
            if (Experiments.WO_loginflow && !FTUEManager.Instance.isFTUEPlayed("FTUE_Action_Sequence_1"))
            {
                CheckAndShowGamePlayFTUE();
            }
            else
            {
                ShowPostSplashScreen();
            }
        }
    }

    /// <summary>
    /// Picks the next step in this order: the Facebook login for a new user who is not logged in,
    /// then the gameplay tutorial when the experiment is off and sequence 1 is unplayed, then the
    /// sequence 2 games, then home. Example: with the experiment on, a new user who is not logged
    /// in plays sequence 1; its completion calls back here and the login screen opens.
    /// </summary>
    private void ShowPostSplashScreen()
    {
        if (FacebookWrappper.Wrappper != null && !FbLogin.loginDone && !isOldUser)
        {
            ShowFbLoginScreen();
        }
        else
        {
            if (!Experiments.WO_loginflow && !FTUEManager.Instance.isFTUEPlayed("FTUE_Action_Sequence_1"))
            {
                CheckAndShowGamePlayFTUE();
            }
            else
            {
                if (!FTUEManager.Instance.isFTUEPlayed("FTUE_Action_Sequence_2"))
                {
                    CreateFTUEGames();
                }
                else
                {
                    ShowHomeScreen();
                }
            }
        }
    }

    /// <summary>
    /// Closes a loading popup left on top before opening the login screen.
    /// </summary>
    void ShowFbLoginScreen()
    {
        BaseScreen baseScreenOnTop = PSScreenManager.GetTopMostBaseScreen();
        if (baseScreenOnTop is LoadingScreen)
        {
            ToggleLoadingScreen();
        }
        PSScreenManager.ShowScreen<FbLogin>();
    }

    /// <summary>
    /// Subscribes before executing so the completion of sequence 2 is caught. The sequence is
    /// marked played as soon as it starts, so later isFTUEPlayed checks skip it.
    /// </summary>
    void CreateFTUEGames()
    {
        if (FTUEManager.Instance != null && ActionSequenceManager.instance != null)
        {
            if (!FTUEManager.Instance.isFTUEPlayed("FTUE_Action_Sequence_2"))
            {
                GameEvents.OnSequenceComplete += OnSequenceComplete;
                ActionSequenceManager.instance.ExecuteSequence("FTUE_Action_Sequence_2");
                FTUEManager.Instance.SetFTUEPlayed("FTUE_Action_Sequence_2");
            }
        }
    }

    /// <summary>
    /// Sequence 3 has no completion handler here. The initial coin grant is added in the same step
    /// that marks the sequence played, and the coin displays are then refreshed.
    /// </summary>
    void ShowCoinIntro()
    {
        if (FTUEManager.Instance != null && ActionSequenceManager.instance != null)
        {
            if (!FTUEManager.Instance.isFTUEPlayed("FTUE_Action_Sequence_3"))
            {
                ScreenManager.isFtueRunning = true;
                ActionSequenceManager.instance.ExecuteSequence("FTUE_Action_Sequence_3");
                FTUEManager.Instance.SetFTUEPlayed("FTUE_Action_Sequence_3");
                Economy.Instance.AddCoins(Economy.INITIAL_COIN_GRANT);
                CoinsCounter.RaiseOnRefreshEconomy();
            }
        }
    }

    /// <summary>
    /// Loads the art bundle if it is not loaded yet, before sequence 1 runs, and raises the screen
    /// manager's FTUE flag. As with sequence 2, the handler is attached before the sequence starts.
    /// </summary>
    void CheckAndShowGamePlayFTUE()
    {
        if (FTUEManager.Instance != null && ActionSequenceManager.instance != null)
        {
            if (!FTUEManager.Instance.isFTUEPlayed("FTUE_Action_Sequence_1"))
            {
                ScreenManager.isFtueRunning = true;
                if (WordOnAssetLoader.ArtAssetBundle == null)
                {
                    WordOnAssetLoader.ArtAssetBundle = AssetLoader.LoadAssetBundle("artbundle");
                }
                GameEvents.OnSequenceComplete += OnSequenceComplete;
                ActionSequenceManager.instance.ExecuteSequence("FTUE_Action_Sequence_1");
                FTUEManager.Instance.SetFTUEPlayed("FTUE_Action_Sequence_1");
            }
        }
    }

    /// <summary>
    /// One handler serves both sequences, and each completed sequence removes one subscription.
    /// Sequence 1 leads back into ShowPostSplashScreen and sequence 2 leads to home; other names
    /// are ignored. Removing the handler inside the event is fine because C# invokes a copy of the
    /// delegate list.
    /// </summary>
    void OnSequenceComplete(string seqName)
    {
        if (seqName == "FTUE_Action_Sequence_1" && ActionSequenceManager.instance.IsSequenceCompleted(seqName))
        {
            GameEvents.OnSequenceComplete -= OnSequenceComplete;
            ShowPostSplashScreen();
        }
        if (seqName == "FTUE_Action_Sequence_2" && ActionSequenceManager.instance.IsSequenceCompleted(seqName))
        {
            GameEvents.OnSequenceComplete -= OnSequenceComplete;
            ShowHomeScreen();
        }
    }

    #region UI RELATED CODE SNIPPETS
    /// <summary>
    /// Returns the screen the manager created, so callers can work with the board directly.
    /// </summary>
    public GameboardScreen SpawnGameBoard(params object[] args)
    {
        return PSScreenManager.ShowScreen<GameboardScreen>(args);
    }

    public void ShowDebugMenu(bool showListScreen = false)
    {
        PSScreenManager.ShowScreen<MagicPopup>(new object[] { showListScreen });
    }

    public void ShowEntryUI(MultiPlayerGame mpGame)
    {
        PSScreenManager.ShowPopup<GameStartScreen>(new object[]{mpGame});
    }

    /// <summary>
    /// The popup receives its arguments as an object array, completion type first and then the
    /// game.
    /// </summary>
    public void ShowExitUI(MultiPlayerGame.GameCompletionType type, MultiPlayerGame mpGame)
    {
        PSScreenManager.ShowPopup<GameOverScreen>(new object[]{type, mpGame});
    }

    /// <summary>
    /// Keeps one toast at a time: a toast still waiting to run HideToaster is cancelled and its
    /// panel destroyed before the new one is instantiated under toasterCanvas and shown.
    /// </summary>
    public void ShowToaster(string message, Toaster.Type type)
    {
        if (Toaster.instance != null && Toaster.instance.IsInvoking("HideToaster"))
        {
            Toaster.instance.CancelInvoke("HideToaster");
            Toaster.instance.DestroyPanel();
        }
        GameObject toaster = Instantiate(ToasterPrefabGetter, toasterCanvas);
        toaster.SetActive(true);
        toaster.GetComponent<Toaster>().ShowToaster(message, type);
    }
    #endregion


    void Update()
    {
        // Unity reports the Android back button as Escape, so this routes it to the focused
        // screen's back action.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            HardwareBackButtonClicked();
        }
        if (appLoaded && !launchStuffDone)
        {
            // Set before the call, so the check runs once even when the call returns early.
            launchStuffDone = true;
            ParseDataAndStartDynamicLinkGame();
        }
        if (Input.GetKeyDown(KeyCode.Space))
        {
            PSScreenManager.ShowPopup<GameboardBingoInfoPopup>();
        }
    }

    /// <summary>
    /// Proceeds only when there is a user with a SyncId, no Facebook login is pending for a new
    /// user (the same test as ShowPostSplashScreen), and a link is waiting. On an early return the
    /// received flag stays set, so a later trigger retries. The link is recorded before it is
    /// parsed.
    /// </summary>
    void ParseDataAndStartDynamicLinkGame(params object[] args)
    {
        if ((User.UserInstance == null) || string.IsNullOrEmpty(User.UserInstance.SyncId) ||
            (FacebookWrappper.Wrappper != null && !FbLogin.loginDone && !isOldUser) || !FirebaseDynamicLinks.LinkReceived)
        {
            return;
        }
        FirebaseDynamicLinks.instance.AddReceivedLinkToList();
        string data = FirebaseDynamicLinks.instance.GetDataFromReceivedURL();
        // The link data is expected as "refId:fbId:name"; a link with fewer than three parts is
        // dropped. Only the first ':' in a name is kept apart, since the split is not limited
        // to three parts, so a name holding ':' is cut short.
        var splitData = data.Split(new string[] { ":" }, System.StringSplitOptions.None);
        if (splitData.Length < 3)
        {
            FirebaseDynamicLinks.instance.SetLinkReceived(false);
            return;
        }
        // Example: for "r1:f1:Ann Lee" the parts are r1, f1 and Ann Lee. A cached profile for r1
        // is preferred over the id and name carried by the link.
        var opponentRefId = splitData[0];
        var opponentFbId = splitData[1];
        var opponentName = splitData[2];
        ProfileData profileData = ProfileManager.profileManager.GetProfile(opponentRefId, false);
        if (profileData == null)
        {
            profileData = new ProfileData(opponentRefId, opponentFbId, opponentName, -1);
        }

        MultiPlayerGame.CreateNewGame(profileData, MultiPlayerGame.GameType.REAL, false);
        // Clearing the flag stops later triggers from creating the same game again.
        FirebaseDynamicLinks.instance.SetLinkReceived(false);
    }

    void HardwareBackButtonClicked()
    {
        PSScreenManager.BackActionOnFocus();
    }

    /// <summary>
    /// Runs on every screen open. The header is created once and parented with worldPositionStays
    /// false, so it keeps its local layout; each opened screen and that screen's own args are then
    /// passed to Init as a two-element array.
    /// </summary>
    public void CheckAndShowTopProfileHeader(BaseScreen baseScreen, params object[] args)
    {
        if (topProfileHeader == null)
        {
            topProfileHeader = Instantiate(TopProfileHeaderPrefabGetter);
            topProfileHeader.transform.SetParent(topProfileHeaderParent, false);
        }
        topProfileHeader.GetComponent<TopProfileHeader>().Init(new object[] { baseScreen, args });
    }

    public void ShowHomeScreen(params object[] args)
    {
        // Does nothing if the home screen is already on top, so that repeated calls do not stack
        // home screens; only a loading popup left over from a login on home is closed.
        if (PSScreenManager.IsTopTweenedScreenOfType(typeof(HomeScreen)))
        {
            if (PSScreenManager.GetTopMostBaseScreen() is LoadingScreen)
            {
                ToggleLoadingScreen();
            }
            return;
        }
        // The coin intro runs right after the first home screen appears, once per unplayed
        // sequence 3.
        PSScreenManager.ShowScreen<HomeScreen>();
        if(FTUEManager.Instance != null && !FTUEManager.Instance.isFTUEPlayed("FTUE_Action_Sequence_3"))
        {
            ShowCoinIntro();
        }
    }

    /// <summary>
    /// Same create-once, re-init-per-screen handling as the top header.
    /// </summary>
    void CheckAndShowBottomNavBar(BaseScreen baseScreen, params object[] args)
    {
        if (bottomNavBar == null)
        {
            bottomNavBar = Instantiate(BottomNavBarPrefabGetter);
            bottomNavBar.transform.SetParent(bottomNavBarParent, false);
        }
        bottomNavBar.GetComponent<BottomNavBar>().Init(new object[] { baseScreen, args });
    }

    /// <summary>
    /// Probes at most once per SECONDS_IN_MINUTES unless forced, and only on Android and iPhone.
    /// The probe is asynchronous, so the returned value reflects earlier results. An offline
    /// notification is raised when either flag is false. Android returns true if either flag is
    /// true; other platforms return only the probe flag. Example: on Android, with the network
    /// event false and the last probe successful, the notification shows but true is returned.
    /// </summary>
    public bool CheckForInternet(bool force = false)
    {
        long now = PSUtil.GetCurrentTimestamp();
        if (force || (now - lastInternetChecked > PSConstants.SECONDS_IN_MINUTES))
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                StartCoroutine(ProbeInternet(isConnected =>
                {
                    if (isConnected)
                    {
                        internetAvailable = true;
                    }
                    else
                    {
                        internetAvailable = false;
                    }
                }));
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                StartCoroutine(ProbeInternet(isConnected =>
                {
                    if (isConnected)
                    {
                        internetAvailable = true;
                    }
                    else
                    {
                        internetAvailable = false;
                    }
                }));
            }
            // Stamped when the probe starts, not when it finishes, so a slow probe still counts
            // toward the interval.
            lastInternetChecked = now;
        }

        if (!networkAvailable || !internetAvailable)
        {
            GameEvents.RaiseOnInGameNotifTrigger(InGameNotifType.Internet, "You are offline. Please check your internet.", null, null);
        }

        if (Application.platform == RuntimePlatform.Android)
        {
            return (networkAvailable || internetAvailable);
        }
        else
        {
            return internetAvailable;
        }
    }

    /// <summary>
    /// Any request error counts as offline and any completed response counts as online; the
    /// callback runs on the main thread after the coroutine resumes.
    /// </summary>
    IEnumerator ProbeInternet(System.Action<bool> done)
    {
        WWW www = new WWW("http://www.google.com");
        yield return www;
        if (www.error != null)
        {
            Debug.LogWarning("IOS : NO internet" + www.error);
            done(false);
        }
        else
        {
            done(true);
        }
    }
    
    /// <summary>
    /// Only the exact string "true" marks the network available. A probe is forced only when the
    /// value flips; otherwise the usual throttle applies, and CheckForInternet may still raise the
    /// offline notification.
    /// </summary>
    void InternetConnectivityChangeDetected(string networkStatus)
    {
        bool prevStatus = networkAvailable;
        if (networkStatus == "true")
        {
            networkAvailable = true;
        }
        else
        {
            networkAvailable = false;
        }
        bool connectionChanged = !(networkAvailable == prevStatus);
        CheckForInternet(connectionChanged);
    }

    /// <summary>
    /// Unity calls this on pause and unpause, and Start calls it once with false. While
    /// lastAppResumeTime is zero an unpause raises the start event, which sets that time, so every
    /// later unpause is reported as a resume.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        // trigger 'on app pause' or 'on app resume' events if app comes to the foreground or goes to background
        if (pauseStatus)
        {
            GameEvents.RaiseOnApplicationPaused();
        }
        else
        {
            if (lastAppResumeTime > 0)
            {
                // Set here because the resume event is not wired to SetAppVisibleTrue.
                appVisible = true;
                GameEvents.RaiseOnApplicationResumed();
            }
            else
            {
                GameEvents.RaiseOnApplicationStarted();
            }
        }
    }

    void SetAppVisibleTrue()
    {
        appVisible = true;
        lastAppResumeTime = PSUtil.GetCurrentTimestamp();
    }

    void SetAppVisibleFalse()
    {
        appVisible = false;
        // Stored so FireAppResumeTracking can report how long the app spent in the background.
        Game.GameInstance.LastPauseTime = PSUtil.GetCurrentTimestamp();
    }

    /// <summary>
    /// Reached through OnMultiplayerGameClicked, including taps on move notifications; it makes the
    /// clicked game the state machine's current game.
    /// </summary>
    void ContinueGame(MultiPlayerGame mpGame)
    {
        SoundController.instance.PlayTapSound();
        StateMachine.StateMachineManager.Instance.CurrentlyPlayedGame = mpGame;
    }

    /// <summary>
    /// Expects the list type in args[0] and the game in args[1], and ignores other payloads. There
    /// is no notification while the player is already on the board of that game. Otherwise one is
    /// raised only for a YOUR_MOVE game whose last move was the opponent's, and tapping it raises
    /// OnMultiplayerGameClicked for that game.
    /// </summary>
    void CheckAndShowMoveInGameNotif(object[] args)
    {
        if (args[0] is MultiplayerGameDataManager.MpListType)
        {
            MultiplayerGameDataManager.MpListType listType = (MultiplayerGameDataManager.MpListType)args[0];
            MultiPlayerGame mpGame = (MultiPlayerGame)args[1];
            if (PSScreenManager.IsTopTweenedScreenOfType(typeof(GameboardScreen)) &&
                StateMachine.StateMachineManager.Instance.CurrentlyPlayedGame != null && StateMachine.StateMachineManager.Instance.CurrentlyPlayedGame.GameId.Equals(mpGame.GameId))
            {
                return;
            }
            if ((listType == MultiplayerGameDataManager.MpListType.YOUR_MOVE) && (mpGame.LastPlayedBy == mpGame.GetOpponentRefId()))
            {
                ProfileData profileData = ProfileManager.profileManager.GetProfile(mpGame.GetOpponentRefId(), false);
                if (profileData == null)
                {
                    // Falls back to the opponent data stored on the game when no profile is
                    // cached.
                    profileData = new ProfileData(mpGame.GetOpponentRefId(), mpGame.GetOpponentFbId(), mpGame.GetOpponentName(), -1);
                }
                var notifText = new System.Text.StringBuilder("%OPPONENT% played their move.");
                notifText.Replace("%OPPONENT%", Util.GetFirstName(profileData.Name));
                GameEvents.RaiseOnInGameNotifTrigger(InGameNotifType.Move, notifText.ToString(), () => GameEvents.RaiseOnMultiplayerGameClicked(mpGame), profileData);
            }
        }
    }

    void FireAppPauseTracking()
    {
        // Reports the time elapsed since lastAppResumeTime, which SetAppVisibleTrue stamps on the
        // start event.
        Track.TrackCounter("session", "app_pause", (PSUtil.GetCurrentTimestamp() - lastAppResumeTime).ToString(), "", "", "", "", "", "");
    }

    /// <summary>
    /// Reports the time in the background plus real and bot game counts for each list, with empty
    /// strings when the manager or a list is missing. Example: a YOUR_MOVE list of 3 games with 1
    /// bot gives youMoveCount "2" and yourMoveRealBotCount "1". Each list is copied before
    /// counting, so the count runs over a fixed snapshot.
    /// </summary>
    void FireAppResumeTracking()
    {
        string timeInBackground = (PSUtil.GetCurrentTimestamp() - Game.GameInstance.LastPauseTime).ToString();
        string youMoveCount = "";
        string theirMoveCount = "";
        string yourMoveRealBotCount = "";
        string theirMoveRealBotCount =  "";
        if (MultiplayerGameDataManager.instance != null && MultiplayerGameDataManager.instance.MpGameDictionary.ContainsKey(MultiplayerGameDataManager.MpListType.YOUR_MOVE))
        {
            var youMoveGamesList = new List<MultiPlayerGame>(MultiplayerGameDataManager.instance.MpGameDictionary[MultiplayerGameDataManager.MpListType.YOUR_MOVE]);
            var youMoveGamesCount = youMoveGamesList.Count;
            var botCount = 0;
            var realCount = 0;
            for (int i = 0; i < youMoveGamesCount; i++)
            {
                var game = youMoveGamesList[i];
                if (game.Bot)
                {
                    botCount++;
                }
                else
                {
                    realCount++;
                }
            }
            youMoveCount = realCount.ToString();
            yourMoveRealBotCount = botCount.ToString();
        }

        if (MultiplayerGameDataManager.instance != null && MultiplayerGameDataManager.instance.MpGameDictionary.ContainsKey(MultiplayerGameDataManager.MpListType.THIER_MOVE))
        {
            var theirMoveGamesList = new List<MultiPlayerGame>(MultiplayerGameDataManager.instance.MpGameDictionary[MultiplayerGameDataManager.MpListType.THIER_MOVE]);
            var theirMoveGamesCount = theirMoveGamesList.Count;
            var botCount = 0;
            var realCount = 0;
            for (int i = 0; i < theirMoveGamesCount; i++)
            {
                var game = theirMoveGamesList[i];
                if (game.Bot)
                {
                    botCount++;
                }
                else
                {
                    realCount++;
                }
            }
            theirMoveCount = realCount.ToString();
            theirMoveRealBotCount = botCount.ToString();
        }

        Track.TrackCounter(
            "session",
            "app_resume",
            timeInBackground,
            youMoveCount,
            theirMoveCount,
            yourMoveRealBotCount,
            theirMoveRealBotCount,
            "",
            ""
        );
    }

    void FireAppLaunchTracking()
    {
        // Launch events carry no values beyond the category and the event name.
        Track.TrackCounter("session", "app_launch", "", "", "", "", "", "", "");
    }

    public void SendDataToCCPAv3(string data)
    {
        // Passes the string unchanged to the CCPAv3 callback.
        commonInfra.Unity.CCPAv3.UIControllerDataCallback(data);
    }

    public void UpdatedCCPAv3ConsentStatus(string data) { }
    
    /// <summary>
    /// On a Facebook login error this only closes a loading popup left on top; the screen beneath
    /// stays as it is.
    /// </summary>
    void ShowScreenPostFbLoginError()
    {
        BaseScreen baseScreenOnTop = PSScreenManager.GetTopMostBaseScreen();
        if (baseScreenOnTop is LoadingScreen)
        {
            ToggleLoadingScreen();
        }        
    }

    void ToggleEventSystem(bool enableEventSystem)
    {
        // Disabling the EventSystem stops all UI input until it is enabled again.
        eventSystem.enabled = enableEventSystem;
    }

    /// <summary>
    /// Removes every handler added in Awake, including both the old-user and new-user startup
    /// handlers; removing one that was never added has no effect. Without this, the static events
    /// would keep calling into the destroyed controller.
    /// </summary>
    void OnDestroy()
    {
        PSScreenManager.OnScreenManagerScreenOpened -= CheckAndShowBottomNavBar;
        PSScreenManager.OnScreenManagerScreenOpened -= CheckAndShowTopProfileHeader;
        onToggleLoadingScreen -= ToggleLoadingScreen;
        PSEngineEvents.onAllEntitiesSynced -= ParseDataAndStartDynamicLinkGame;
        PSEngineEvents.onAllEntitiesSynced -= CheckAndShowFirstScreen;
        PSEngineEvents.onLoginFlowComplete -= CheckAndShowFirstScreen;
        PSEngineEvents.onAllEntititesRead -= CheckAndShowFirstScreen;
        FirebaseDynamicLinks.onSuccessfullDynamicLinkReceived -= ParseDataAndStartDynamicLinkGame;
        GameEvents.OnNetworkChangeDetected -= InternetConnectivityChangeDetected;
        GameEvents.onSuccessfullMpgameUpdate -= CheckAndShowMoveInGameNotif;
        GameEvents.OnMultiplayerGameClicked -= ContinueGame;
        GameEvents.OnApplicationStarted -= SetAppVisibleTrue;
        GameEvents.OnApplicationPaused -= SetAppVisibleFalse;
        PSEngineEvents.onLoginFlowComplete -= ParseDataAndStartDynamicLinkGame;
        GameEvents.OnApplicationPaused -= FireAppPauseTracking;
        GameEvents.OnApplicationResumed -= FireAppResumeTracking;
        GameEvents.OnApplicationStarted -= FireAppLaunchTracking;
        FacebookWrappper.OnFbLoginError -= ShowScreenPostFbLoginError;
        GameEvents.OnToggleEventSystem -= ToggleEventSystem;
    }
}
