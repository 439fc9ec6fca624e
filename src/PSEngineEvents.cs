/// <summary>
/// Acts as a static event hub: each public delegate field holds the subscribers for one engine
/// event, and each Raise method calls that field only when it has subscribers, so raising with none
/// attached does nothing. RaiseSyncToServer and RaiseForceSave also do nothing when the manager is
/// null. PSGameManager subscribes with += to the sync, force-save, reset, load and all-read events,
/// so assigning one of these fields with = would drop its handlers. Subscribers run synchronously
/// on the raising thread, and an exception in one stops the later ones and reaches the caller. The
/// params events pass on whatever objects the raiser gives, possibly an empty array.
/// </summary>
public class PSEngineEvents
{
    public delegate void LoadContentOnAction(PSGameUtil.LoadContentActionType action);
    public static LoadContentOnAction loadContentOnAction = null;
    public delegate void RegisterConnection(PSConstants.NetworkController controller, PSConstants.ActionController actionController, PSGameManager.IGameData manager);
    public static RegisterConnection registerConnection = null;
    public delegate void SyncToServer(PSGameManager.IGameData manager, bool forceSave);
    public static SyncToServer OnSyncToServer = null;
    public delegate void ForceSave(PSGameManager.IGameData manager, bool forceSave);
    public static ForceSave OnForceSave = null;
    public delegate void OnAllEntitiesSynced(params object[] args);
    public static OnAllEntitiesSynced onAllEntitiesSynced = null;
    public delegate void OnLoginFlowComplete(params object[] args);
    public static OnLoginFlowComplete onLoginFlowComplete = null;
    public delegate void OnAllEntititesRead(params object[] args);
    public static OnAllEntititesRead onAllEntititesRead = null;
    public delegate void OnAllEntitiesReset(params object[] args);
    public static OnAllEntitiesSynced onAllEntitiesReset = null;
    public static void RaiseLoadContent(PSGameUtil.LoadContentActionType action)
    {
        if (loadContentOnAction != null)
            loadContentOnAction(action);
    }
    public static void RaiseAddConnection(PSConstants.NetworkController controller, PSConstants.ActionController actionController, PSGameManager.IGameData manager)
    {
        if (registerConnection != null)
            registerConnection(controller, actionController, manager);
    }

    public static void RaiseSyncToServer(PSGameManager.IGameData manager, bool forceSave = false)
    {
        if (manager != null)
        {
            if(OnSyncToServer != null)
                OnSyncToServer(manager, forceSave);
        }
        
    }

    public static void RaiseForceSave(PSGameManager.IGameData manager, bool forceSave = false)
    {
        if (manager != null)
        {
            if (OnForceSave != null)
                OnForceSave(manager, forceSave);
        }
        
    }

    public static void RaiseOnAllEntitiesSynced(params object[] args)
    {
        if (onAllEntitiesSynced != null)
            onAllEntitiesSynced(args);
    }

    public static void RaiseOnLoginFlowComplete(params object[] args)
    {
        if (onLoginFlowComplete != null)
            onLoginFlowComplete(args);
    }

    public static void RaiseOnAllEntitiesRead(params object[] args)
    {
        if (onAllEntititesRead != null)
            onAllEntititesRead(args);
    }

    public static void RaiseOnAllEntitiesReset(params object[] args)
    {
        if (onAllEntitiesReset != null)
            onAllEntitiesReset(args);
    }

}
