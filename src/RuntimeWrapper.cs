/*
 * Keeps a set of named runtime string values downloaded from a remote config file, saves and
 * restores them with SaveContent and RestoreContent, and reports sync completion to PSJobManager.
 * SyncToServer downloads the file when forced or when more than 100 timestamp units have passed
 * since lastSyncStart. RespHandler parses the reply, sets IsSynced, requests a save and calls
 * Runtime.PostSuccessfulSync. Other code reads the values through the static GetRuntimeString.
 */
using System.Collections.Generic;

public class RuntimeWrapper : PSGameManager.IRegistry, PSGameManager.IGameData, PSJobManager.IManager
{
    private List<PSJobManager.IManager> dependencySet;

    private bool isSyncinProgress = false;
    
    public RuntimeWrapper()
    {
        instance = this;
        PSEngineEvents.OnSyncToServer += RequestServerSync;
    }

    public bool IsSyncInProgress()
    {
        return IsSyncinProgress;
    }

    public bool IsSyncinProgress
    {
        set
        {
            isSyncinProgress = value;
        }
        get
        {
            return isSyncinProgress;
        }
    }

    public void SyncProgress()
    {
        IsSyncinProgress = true;
        PSEngineEvents.RaiseSyncToServer(this, true);
    }

    public void ResetSyncComplete()
    {
        IsSynced = false;
        IsSyncinProgress = false;
    }

    public void Initialize()
    {

    }

    public void SetDependency(List<PSJobManager.IManager> dependencies)
    {
        dependencySet = dependencies;
    }

    private bool isSynced = false;

    /// <summary>
    /// Acts only when the value changes: switching to true clears the in-progress flag and raises
    /// sync-complete once, and switching to false only records it.
    /// </summary>
    public bool IsSynced
    {
        set
        {
            if (isSynced == value)
            {
                return;
            }
            isSynced = value;
            if (value == true)
            {
                IsSyncinProgress = false;
                PSJobManager.RaiseSyncComplete(this);
            }
        }
        get
        {
            return isSynced;
        }
    }

    public List<PSJobManager.IManager> GetDependency()
    {
        return dependencySet;
    }

    public bool IsSyncComplete()
    {
        return isSynced;
    }

    private static long lastUpdate = 0;
    private static long lastSyncStart = 0;
    private static JSONObject runtimeJson = new JSONObject();

    public static RuntimeWrapper instance;
    private static bool dataLoaded = false;
    public static void Reset()
    {
        lastUpdate = 0;
        lastSyncStart = 0;
    }


    /// <summary>
    /// Expects "lu" as the server time and "r" as ';'-separated "name,value" entries. For example,
    /// "a,1;b,x" sets a to "1" and b to "x". Text after a second comma is dropped, and an entry
    /// without a comma throws.
    /// </summary>
    private void RespHandler(string dataStr)
    {
        JSONObject serverData = new JSONObject(dataStr);
        lastUpdate = serverData.GetField("lu").i;
        Game.ServerTime = lastUpdate;
        string varAssigns = serverData.GetField("r").str;
        string[] varAssignList = varAssigns.Split(new string[] { ";" }, System.StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < varAssignList.Length; ++i)
        {
            if (string.IsNullOrEmpty(varAssignList[i]))
            {
                continue;
            }
            string[] varAssign = varAssignList[i].Split(new string[] { "," }, System.StringSplitOptions.None);
            runtimeJson.SetField(varAssign[0], varAssign[1]);
        }
        IsSynced = true;
        PSGameUtil.RequestSaveContent(this);
        Runtime.PostSuccessfulSync();

    }

    /// <summary>
    /// Returns an empty string when the key is absent.
    /// </summary>
    public static string GetRuntimeString(string key)
    {
        if (runtimeJson.HasField(key))
        {
            return runtimeJson.GetField(key).str;
        }

        return string.Empty;
    }

    public void RegisterComponent(List<string> fileNames,
        PSGameUtil.LoadContentActionType type,
        PSConstants.NetworkController controller,
        PSConstants.ActionController actionController = PSConstants.ActionController.NONE)
    {
        PSGameUtil.MapComponentToContent(this, fileNames, type, controller, actionController);
    }

    public JSONObject SaveContent(int index)
    {
        JSONObject output = new JSONObject();
        output.AddField("runtime", runtimeJson);
        output.AddField("lastSyncStart", lastSyncStart.ToString());
        output.AddField("lastUpdate", lastUpdate.ToString());
        return output;
    }

    /// <summary>
    /// Replaces the whole runtime object; a timestamp that fails to parse becomes 0, because
    /// TryParse writes 0 on failure.
    /// </summary>
    public void RestoreContent(JSONObject obj, int index)
    {
        runtimeJson = obj.GetField("runtime");
        long.TryParse(obj.GetField("lastSyncStart").str, out lastSyncStart);
        long.TryParse(obj.GetField("lastUpdate").str, out lastUpdate);
        PostLoad();
    }

    public JSONObject ResetContent()
    {
        JSONObject output = new JSONObject();
        lastUpdate = 0;
        lastSyncStart = 0;
        return output;
    }
    public void SyncToServer(bool forceSync = false)
    {
        bool sync = false;
        long curTimestamp = PSUtil.GetCurrentTimestamp();
        // Without forceSync, downloads only if more than 100 timestamp units have passed since
        // lastSyncStart; the reply goes to HandleServerResponse.
        if (curTimestamp - lastSyncStart > 100)
        {
            sync = true;
        }
        if (sync || forceSync)
        {
            ConnectionWrapper conn = ConnectionWrapper.Conn;
            conn.DownloadSmallFile("https://configs.example/misc_web_server/configs/staging/runtimes/app/current/config.json", HandleServerResponse);
        }
    }

    private void RequestServerSync(PSGameManager.IGameData manager, bool forceSync = false)
    {
        // Passes on only the sync events this instance raised without the force flag; events from
        // other senders and forced ones are ignored here.
        if ((manager == this) && !forceSync)
        {
            PSGameUtil.RequestedSyncToServer(this);
        }
    }

    public void HandleServerResponse(string data)
    {
        RespHandler(data);
    }


    public virtual void PreSave()
    {
    }

    public virtual void PostLoad()
    {

    }
}
