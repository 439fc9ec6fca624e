/*
 * Receives Firebase push messages and notification payloads handed in as JSON strings, and applies
 * them to multiplayer games. Initialize takes the multiplayer data manager first. SyncProgress
 * then subscribes the handlers and reports completion to PSJobManager. Payloads that arrive before
 * the app can show them are queued in queuedNotifData, and HandleAllReceivedNotifs replays them
 * later. Every payload goes through HandleNotifData. It drops repeats, then picks one Process
 * method by the first known key it finds.
 */
using Firebase;
using Firebase.Messaging;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;


/// <summary>
/// The IManager members are the sync contract: dependency lists, in-progress and synced flags, and
/// a completion signal.
/// </summary>
public class FirebaseNotificationInitializer : MonoBehaviour, PSJobManager.IManager
{
    public static FirebaseNotificationInitializer instance;

    private readonly string NO_INTENT = "noIntent";

    private readonly string NUDGE_DATA = "nudgeData";
    private readonly string MOVE_DATA = "moveData";
    private readonly string START_GAME_DATA = "startGameData";
    private readonly string SHOW_GAMEBOARD = "showGameboard";
    private readonly string GAME_OVER_DATA = "gameOverData";
    private readonly string GAME_ID = "gameId";
    private readonly string ID = "id";

    private bool isSyncinProgress = false;
    private bool isSynced = false;
    // Set once Initialize has taken the multiplayer game manager, which the notification
    // handlers need.
    public bool isReady = false;

    private List<PSJobManager.IManager> dependencySet;
    private MultiplayerGameDataManager mpGameDataManager;

    /// <summary>
    /// Holds the printed JSON of every handled payload. An identical payload is processed only
    /// once, whichever path delivers it. Nothing here removes entries.
    /// </summary>
    private List<string> messageReceived = new List<string>();


    public bool IsSyncComplete()
    {
        return isSynced;
    }

    public bool IsSyncinProgress
    {
        get => isSyncinProgress;
        set => isSyncinProgress = value;
    }

    public bool IsSyncInProgress()
    {
        return IsSyncinProgress;
    }

    /// <summary>
    /// Does nothing until Initialize has set isReady, so the manager stays unsynced. Because
    /// initializationNeeded is static, the three subscriptions are made once per process, not once
    /// per instance.
    /// </summary>
    public void SyncProgress()
    {
        // Not synced until ready, so a later restore retries it.
        if (!isReady)
        {
            return;
        }
        if (initializationNeeded)
        {
            onNotifDataReceived += NotifDataHandler;
            FirebaseMessaging.MessageReceived += OnMessageReceived;
            FirebaseMessaging.TokenReceived += OnTokenReceived;
            initializationNeeded = false;
        }
        IsSynced = true;
    }



    /// <summary>
    /// Clears both flags directly without raising anything, so the next true assignment to IsSynced
    /// reports completion again.
    /// </summary>
    public void ResetSyncComplete()
    {
        IsSynced = false;
        IsSyncinProgress = false;
    }
    /// <summary>
    /// Must run before SyncProgress. If MultiplayerGameDataManager.instance is null, isReady stays
    /// false and sync never completes.
    /// </summary>
    public void Initialize()
    {
        mpGameDataManager = MultiplayerGameDataManager.instance;
        isReady = mpGameDataManager != null;
    }
    public void SetDependency(List<PSJobManager.IManager> dependencies)
    {
        this.dependencySet = dependencies;
    }

    public static bool initializationNeeded = true;


    /// <summary>
    /// Acts only on a real change. Going from false to true clears the in-progress flag and raises
    /// RaiseSyncComplete exactly once for that transition.
    /// </summary>
    public bool IsSynced { 
        get => isSynced;
        set {
            if (isSynced != value)
            {
                isSynced = value;
                if (value)
                {
                    IsSyncinProgress = false;
                    PSJobManager.RaiseSyncComplete(this);
                }
            }
            
        }
    }

    public List<PSJobManager.IManager> GetDependency()
    {
        return dependencySet;
    }

    /// <summary>
    /// Static hook. Callers pass a list of raw JSON strings plus a callback to run once the list
    /// has been processed.
    /// </summary>
    public static Action<List<string>, Action> onNotifDataReceived;

    public static void RaiseOnNotifDataReceived(List<string> data, Action postNotifHandlerExecution)
    {
        onNotifDataReceived?.Invoke(data, postNotifHandlerExecution);
    }

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// A null or empty list returns before the callback runs. Otherwise the callback runs after the
    /// loop, even when every entry was queued rather than handled.
    /// </summary>
    private void NotifDataHandler(List<string> notifDataList, Action postNotifHandlerExecution = null)
    {
        Debug.LogError("Insied notif data handler");

        if (notifDataList == null || notifDataList.Count == 0)
        {
            Debug.LogError("Returning as notif data is null");
            return;
        }

        Debug.LogError("Notif Data Handler :" + UIController.AppLoaded + " " + UIController.AppVisible);
        var notifDataListCount = notifDataList.Count;
        for (int i = 0; i < notifDataListCount; i++)
        {
            var notifData = notifDataList[i];

            // Skips blank entries and the noIntent marker, so lists containing only those cause no
            // processing.
            if (string.IsNullOrEmpty(notifData) || notifData.Equals(NO_INTENT))
                continue;

            var jsonNotifData = new JSONObject(notifData);

            // Handles the entry now only when the app is both loaded and visible. Otherwise it is
            // queued for HandleAllReceivedNotifs.
            if (UIController.AppLoaded && UIController.AppVisible)
            {
                HandleNotifData(jsonNotifData.ToDictionary());
            }
            else
            {
                queuedNotifData.Add(jsonNotifData.ToDictionary());
            }
        }
        postNotifHandlerExecution?.Invoke();
    }

    /// <summary>
    /// Ignored while there is no Game instance. Otherwise the token becomes PushId and a server
    /// sync is requested.
    /// </summary>
    private void OnTokenReceived(object sender, TokenReceivedEventArgs e)
    {


        if (Game.GameInstance == null)
        {
            return;
        }

        Game.GameInstance.PushId = e.Token;
        PSEngineEvents.RaiseSyncToServer(Game.GameInstance, true);
    }


    public void OnMessageReceived(object sender, MessageReceivedEventArgs e)
    {
        //has message data payload
        Dictionary<string, string> data = new Dictionary<string, string>(e.Message.Data);
        // Unlike NotifDataHandler, this checks only AppLoaded, not visibility.
        if (UIController.AppLoaded)
        {
            HandleNotifData(data);
        }
        else
        {
            queuedNotifData.Add(data);
        }
    }


    private List<Dictionary<string, string>> queuedNotifData = new List<Dictionary<string, string>>();

    /// <summary>
    /// Replays queued payloads in arrival order, then empties the queue. HandleNotifData never adds
    /// to this queue, so the foreach is not disturbed.
    /// </summary>
    public void HandleAllReceivedNotifs()
    {
        foreach (var data in queuedNotifData)
        {
            HandleNotifData(data);
        }

        queuedNotifData.Clear();
    }

    /// <summary>
    /// The duplicate key is the payload printed as JSON. Dispatch follows a fixed priority: nudge,
    /// game start, show gameboard, move, game over. A payload with several keys is handled only by
    /// the first match. Exceptions are logged and swallowed.
    /// </summary>
    public void HandleNotifData(Dictionary<string, string> data)
    {
        try
        {
            if (data != null)
            {
                var stringData = new JSONObject(data).Print();

                Debug.LogError("Data before handling : " + stringData);

                if (messageReceived.Contains(stringData))
                {
                    Debug.Log("Returning as data is already present..");
                    return;
                }

                messageReceived.Add(stringData);
            }
            

            if (data.ContainsKey(NUDGE_DATA))
            {
                ProcessNudgeData(data);
            }
            else if (data.ContainsKey(START_GAME_DATA))
            {
                ProcessGameStart(data);
            }
            else if (data.ContainsKey(SHOW_GAMEBOARD))
            {
                ProcessShowGameboard(data);
            }
            else if (data.ContainsKey(MOVE_DATA))
            {
                ProcessMoveData(data);
            }
            else if (data.ContainsKey(GAME_OVER_DATA))
            {
                ProcessGameOverData(data);
            }
        }
        catch (Exception e)
        {
            PSGameUtil.LoggerError("HandleNotifData", "Error in handling firebase notif data +"+e.Message+e.StackTrace);
        }
    }

    /// <summary>
    /// Backslashes are removed so the escaped JSON string parses. A known game is restored with 0.
    /// A new game is restored with -1, a save is requested, and then the lists are updated.
    /// </summary>
    private void ProcessGameStart(Dictionary<string, string> data)
    {
        Debug.LogError("Inside game start data");
        string gameJsonStr = data[START_GAME_DATA];
        gameJsonStr = gameJsonStr.Replace("\\", "");
        Debug.LogError("game start data : "+gameJsonStr);
        JSONObject gameDataJson = new JSONObject(gameJsonStr);

        Debug.LogError("JSON is:" + gameDataJson.Print());
        string gameId = gameDataJson.GetField(ID).str;
        MultiPlayerGame mpGame = mpGameDataManager.GetMpgameFromOpenGamesList(gameId);

        if (mpGame != null)
        {
            mpGame.RestoreContent(gameDataJson, 0);
            mpGameDataManager.UpdateAssociatedLists(mpGame);
        }
        else
        {
            mpGame = new MultiPlayerGame();
            mpGame.RestoreContent(gameDataJson, -1);

            PSGameUtil.RequestSaveContent(mpGameDataManager);
            mpGameDataManager.UpdateAssociatedLists(mpGame);
            Debug.LogError("Saved game");
        }
    }

    /// <summary>
    /// When no stored profile exists, one is built from the game's opponent fields with -1. The
    /// notification text puts the first name in place of %NAME%, and tapping it opens the game.
    /// </summary>
    private void ProcessNudgeData(Dictionary<string, string> data)
    {
        string nudgeData = data[NUDGE_DATA];
        if (string.IsNullOrEmpty(nudgeData))
        {
            return;
        }

        nudgeData = nudgeData.Replace("\\","");
        JSONObject nudgeJson = new JSONObject(nudgeData);
        string gameId = nudgeJson.GetField(GAME_ID).str;
        MultiPlayerGame mpGame = mpGameDataManager.GetMpgameFromOpenGamesList(gameId);
        if (mpGame == null)
        {
            Debug.LogError("Mp game null");
            return;
        }

        ProfileData profileData = ProfileManager.profileManager.GetProfile(mpGame.GetOpponentRefId());

        if (profileData == null)
        {
            profileData = new ProfileData(mpGame.GetOpponentRefId(), mpGame.GetOpponentFbId(), mpGame.GetOpponentName(), -1);
        }

        StringBuilder notifText = new StringBuilder("%NAME% nudged you! Play your turn");
        notifText.Replace("%NAME%", Util.GetFirstName(profileData.Name));

        GameEvents.RaiseOnInGameNotifTrigger(InGameNotifType.Nudge, notifText.ToString(), () => GameEvents.RaiseOnMultiplayerGameClicked(mpGame), profileData);
    }

    private void ProcessShowGameboard(Dictionary<string, string> data)
    {
        Debug.LogError("Show Game called");
        // For this key the value is the game id itself, not JSON, so no parsing is needed.
        string gameId = data[SHOW_GAMEBOARD];
        if (string.IsNullOrEmpty(gameId))
        {
            return;
        }

        MultiPlayerGame mpGame = mpGameDataManager.GetMpgameFromOpenGamesList(gameId);
        if (mpGame != null)
        {
            GameEvents.RaiseOnMultiplayerGameClicked(mpGame);
        }
    }

    /// <summary>
    /// Moves for games missing from the open list are dropped silently. The same applies to
    /// game-over payloads below.
    /// </summary>
    private void ProcessMoveData(Dictionary<string, string> data)
    {
        string moveData = data[MOVE_DATA];
        if (string.IsNullOrEmpty(moveData))
        {
            return;
        }

        moveData = moveData.Replace("\\", "");
        JSONObject moveDataJson = new JSONObject(moveData);

        string gameId = moveDataJson.GetField(ID).str;
        MultiPlayerGame mpGame = mpGameDataManager.GetMpgameFromOpenGamesList(gameId);
        if (mpGame != null)
        {
            Debug.LogError("updating game : "+mpGame.GameId);
            mpGame.RestoreContent(moveDataJson,0);
            mpGameDataManager.UpdateAssociatedLists(mpGame);
        }

    }

    private void ProcessGameOverData(Dictionary<string, string> data)
    {

        Debug.LogError("Inside process game over data");
        string gameOverData = data[GAME_OVER_DATA];
        if (string.IsNullOrEmpty(gameOverData))
        {
            return;
        }

        gameOverData = gameOverData.Replace("\\","");
        JSONObject gameDataJson = new JSONObject(gameOverData);

        string gameId = gameDataJson.GetField(ID).str;
        MultiPlayerGame mpGame = mpGameDataManager.GetMpgameFromOpenGamesList(gameId);

        if (mpGame != null)
        {

            Debug.LogError("updating game : " + mpGame.GameId);
            mpGame.RestoreContent(gameDataJson,0);
            mpGameDataManager.UpdateAssociatedLists(mpGame);
        }

    }

    /// <summary>
    /// Removes only the onNotifDataReceived subscription.
    /// </summary>
    private void OnDestroy()
    {
        onNotifDataReceived -= NotifDataHandler;

    }

}
