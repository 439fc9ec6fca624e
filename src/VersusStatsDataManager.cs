/*
 * Keeps head-to-head stats per opponent reference id and persists them in two ways: through the
 * game's save system, and as one JSON text file per user that is uploaded to and downloaded from
 * S3. UpdateVersusStats changes the map and requests a save. SaveContent and RestoreContent
 * convert the map to and from JSON holding lastSync and a stats object keyed by opponent id. A
 * PlayerPrefs flag marks that a download is still needed; it is raised on construction and after
 * failed downloads, and cleared once data is loaded or the file is reported missing.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class VersusStatsDataManager : PSGameManager.IGameData, PSGameManager.IRegistry {

    #region Singleton
    /// <summary>
    /// Set by the constructor, so it refers to the most recently constructed manager.
    /// </summary>
    public static VersusStatsDataManager instance;
    #endregion

    #region ClassVariable
    private Dictionary<string, VersusStats> versusStatsMap = new Dictionary<string, VersusStats>();
    private const int SYNC_INTERVAL = 60; //seconds
    private const string LAST_SYNC_STRING = "lastSync";
    private const string STATS_STRING = "stats";
    private const string VERSUS_STATS_BASE_URL = "https://storage.example/WordOn/vs_st/";
    private const long FILE_NOT_FOUND_RESPONSE_CODE = 403;
    /// <summary>
    /// Holds the server time of the last upload attempt. It is saved and restored with the stats
    /// and checked against SYNC_INTERVAL before each upload.
    /// </summary>
    private long lastSync = 0;
    /// <summary>
    /// Blocks a second download while one is pending; both download callbacks clear it.
    /// </summary>
    private bool fetchInprogress = false;
    #endregion

    #region Constructor
    public VersusStatsDataManager()
    {
        instance = this;

        // Marks a download as needed until a restore, a completed download or a missing-file
        // response clears it.
        PlayerPrefs.SetInt("versusStatsSyncRequired", 1);

        // Uploads whenever the application-paused event fires, subject to the interval check.
        GameEvents.OnApplicationPaused += UploadVersusStatsToS3;
    }

    ~VersusStatsDataManager()
    {
        GameEvents.OnApplicationPaused -= UploadVersusStatsToS3;
    }
    #endregion

    #region VersusStatsObjectFunction
    public void UpdateVersusStats(MultiPlayerGame mp)
    {
        string opponentRefId = mp.GetOpponentRefId();
        if (versusStatsMap.ContainsKey(opponentRefId))
        {
            // The first game against an opponent creates the entry, so a new opponent has one game
            // in totalGames after this call.
            versusStatsMap[opponentRefId].UpdateStat(mp);
        }
        else
        {
            var stat = new VersusStats();
            stat.UpdateStat(mp);
            versusStatsMap.Add(opponentRefId, stat);
        }

        //request save
        PSGameUtil.RequestSaveContent(this);
    }

    public VersusStats GetVersusStatForOpponentRefId(string opponentRefId)
    {
        // Returns null for an opponent with no recorded games.
        if (versusStatsMap.ContainsKey(opponentRefId))
        {
            return versusStatsMap[opponentRefId];
        }
        return null;
    }

    JSONObject GetVersusStatsJsonObject()
    {
        JSONObject obj = new JSONObject();
        obj.AddField(LAST_SYNC_STRING, lastSync);
        JSONObject statsObject = new JSONObject();
        // The output shape is {"lastSync": n, "stats": {opponentRefId: stats object, ...}}.
        foreach (KeyValuePair<string, VersusStats> entry in versusStatsMap)
        {
            statsObject.AddField(entry.Key, entry.Value.GetVersusStatJsonObject());
        }
        obj.AddField(STATS_STRING, statsObject);
        return obj;
    }

    void SetVersusStats(JSONObject data)
    {
        lastSync = data.GetField(LAST_SYNC_STRING).i;
        JSONObject versusStatsJsonObject = data.GetField(STATS_STRING);

        // Loaded entries replace entries with the same key; entries already in the map but absent
        // from the data stay as they are.
        foreach (string key in versusStatsJsonObject.keys)
        {
            if (versusStatsMap.ContainsKey(key))
            {
                var versusStat = new VersusStats(versusStatsJsonObject.GetField(key));
                versusStatsMap[key] = versusStat;
            }
            else
            {
                var versusStat = new VersusStats(versusStatsJsonObject.GetField(key));
                versusStatsMap.Add(key, versusStat);
            }
        }

        if (PlayerPrefs.HasKey("versusStatsSyncRequired"))
        {
            PlayerPrefs.DeleteKey("versusStatsSyncRequired");
        }
    }
    #endregion

    #region ServerFuction

    public void UploadVersusStatsToS3()
    {
        if (!PSUtil.passesBasicSyncChecks(lastSync, SYNC_INTERVAL))
        {
            return;
        }

        // lastSync is updated before the check for empty stats, so an attempt that uploads nothing
        // still restarts the interval.
        lastSync = Game.ServerTime;
        JSONObject statsObject = GetVersusStatsJsonObject();
        // When the stats object has no keys list, nothing is uploaded.
        if(statsObject[STATS_STRING].keys == null)
        {
            return;
        }
        string data = GetVersusStatsJsonObject().Print(false);
        // The file is uploaded as <SyncId>.txt under the "WordOn/vs_st" folder;
        // GetVersusStatsFromS3 builds its download URL from the same file name.
        string fileName = User.UserInstance.SyncId + ".txt";
        S3Uploader.UploadTextFileToS3(data, fileName, "WordOn/vs_st");
    }

    public void GetVersusStatsFromS3()
    {
        if (fetchInprogress)
        {
            return;
        }

        fetchInprogress = true;

        // Uses the same file name the upload writes, appended to the base URL constant.
        String stringURL = VERSUS_STATS_BASE_URL + User.UserInstance.SyncId + ".txt";
        ConnectionWrapper.Conn.downloadNormalFile(stringURL, "", VersusStatsDownloadCompleteCallback, VersusStatsDownloadFailureCallback);
    }

    void VersusStatsDownloadCompleteCallback(string data, string version)
    {
        fetchInprogress = false;
        // The text is parsed as JSON and passed to SetVersusStats, so it must contain the lastSync
        // and stats fields that GetVersusStatsJsonObject writes.
        JSONObject vsStatsObject = new JSONObject(data);

        if (PlayerPrefs.HasKey("versusStatsSyncRequired"))
        {
            PlayerPrefs.DeleteKey("versusStatsSyncRequired");
        }

        SetVersusStats(vsStatsObject);
    }

    void VersusStatsDownloadFailureCallback(long responseCode, string error)
    {
        fetchInprogress = false;
        // A 403 response is taken to mean the file does not exist. There is nothing to load, so
        // the sync flag is cleared; any other code raises the flag so a later fetch is still
        // needed.
        if (responseCode == FILE_NOT_FOUND_RESPONSE_CODE)
        {
            Debug.LogError("File Not Found on S3");
            if (PlayerPrefs.HasKey("versusStatsSyncRequired"))
            {
                PlayerPrefs.DeleteKey("versusStatsSyncRequired");
            }
        }
        else
        {
            Debug.LogError("Error occured while fetching file from S3");
            PlayerPrefs.SetInt("versusStatsSyncRequired", 1);
        }
    }
    #endregion

    #region IGameDataMethods
    #region PSGameComponentMethod
    /// <summary>
    /// The index argument is not used; the whole map is saved as one object.
    /// </summary>
    public JSONObject SaveContent(int index)
    {
        return GetVersusStatsJsonObject();
    }

    public void RestoreContent(JSONObject obj, int index)
    {
        SetVersusStats(obj);
    }

    /// <summary>
    /// Reset returns an empty object rather than one with lastSync and stats fields.
    /// </summary>
    public JSONObject ResetContent()
    {
        return new JSONObject();
    }
    #endregion PSGameComponentMethod

    #region PSServerComponentMethod
    public void SyncToServer(bool forceSync = false)
    {
    }

    public void HandleServerResponse(string data)
    {
    }
    #endregion PSServerComponentMethod

    #region PSGameUtilMethod 
    public void PreSave()
    {
    }

    public void PostLoad()
    {
    }

    public void RegisterComponent(List<string> fileNames, PSGameUtil.LoadContentActionType type, PSConstants.NetworkController controller = PSConstants.NetworkController.NONE, PSConstants.ActionController action = PSConstants.ActionController.NONE)
    {
        // Forwards the registration, with this instance as the component.
        PSGameUtil.MapComponentToContent(this, fileNames, type, controller, action);
    }
    #endregion PSGameUtilMethod
    #endregion IGameDataMethods
}
