using UnityEngine;
using System.Collections.Generic;

public class PSGameManager : MonoBehaviour
{
    // All engine content will be sync'ed with the server via this Interface
    public interface IGameData
    {        
        JSONObject SaveContent(int index);
        void RestoreContent(JSONObject obj, int index);
        void SyncToServer(bool forceSync = false);
        void HandleServerResponse(string data);
        void PreSave();
        void PostLoad();
        JSONObject ResetContent();
    }

    public interface IRegistry
    {
        void RegisterComponent(List<string> fileNames, PSGameUtil.LoadContentActionType type, PSConstants.NetworkController controller, PSConstants.ActionController action);
    }

    public static PSGameManager gameManager;
    
    //Singleton pattern
    void Awake()
    {        
        gameManager = this;
        PSGameUtil.Initialize();

        gameObject.AddComponent<PSJobManager>();
        gameObject.AddComponent<PSEngineSpecificScripts>();

        PSEngineEvents.onAllEntititesRead += InitializeGame;
    }

    private bool _allEntitiesRead = false;

    public bool AllEntitiesRead
    {
        get
        {
            return _allEntitiesRead;
        }

        set
        {
            _allEntitiesRead = value;
        }
    }

    //enabling data syncing within x secs of delay in each game manager
    void Start()
    {
        PSEngineEvents.OnSyncToServer += DoForceCloudSync;
        PSEngineEvents.OnForceSave += DoForceLocalSync;
        PSEngineEvents.onAllEntitiesReset += OnAllEntitiesReset;
        //Load the content from file on application start        
        LoadPlayerContent();
        PSEngineEvents.loadContentOnAction += LoadPlayerContent;

        //sync updated content on demand in first 5 seconds of game play
        InvokeRepeating("DoLocalSync", 0, 10);
        InvokeRepeating("DoCloudSync", 5, 20);
        InvokeRepeating("DoS3Sync", 10, 20);

        if(PSJobManager.JobManager != null && User.UserInstance != null && User.UserInstance.SyncId != "")
        {
            PSJobManager.JobManager.RestoreProgress();
        }
    }

    private void OnAllEntitiesReset(params object[] args)
    {
        try
        {
            var managerCollection = PSGameUtil.RegisteredManagers;
            foreach (KeyValuePair<string, PSGameUtil.ComponentTypeRegistry> managerEntity in managerCollection)
            {
                for (var fileNum = 0; fileNum < managerEntity.Value.FileNames.Count; fileNum++)
                {
                    var resetAllScripts = new JSONObject();
                    var resetScriptObj = new JSONObject();
                    var fileName = managerEntity.Value.FileNames[fileNum];
                    resetScriptObj.AddField(managerEntity.Key, managerEntity.Value.GameData.ResetContent());
                    resetAllScripts.AddField("scriptsData", resetScriptObj);
                    Util.WriteTextToFile(fileName, resetAllScripts.Print());
#if UNITY_EDITOR
                    Debug.LogError(fileName);
                    Debug.LogError(resetAllScripts.Print());
#endif
                }
            }
        }
        catch (System.Exception ex)
        {
            PSGameUtil.LoggerUtil("LoadPlayerContent", "Error while loading player content" + ex);
        }
    }

    private void SavePlayerContent(string fileName, int index)
    {
        try
        {
            if (!AllEntitiesRead)
            {
                PSGameUtil.LoggerUtil("SavePlayerContent", "Allow save only after all reads are completed");
                return;
            }

            //Convert managers to content string

            var allScripts = new JSONObject();
            var scriptObj = new JSONObject();

            var managerCollection = PSGameUtil.RegisteredManagers;

            foreach (KeyValuePair<string, PSGameUtil.ComponentTypeRegistry> managerEntity in managerCollection)
            {
                if (!managerEntity.Value.FirstReadComplete)
                {
                    PSGameUtil.LoggerUtil("SavePlayerContent", "First read not yet complete for this script" + managerEntity.Key);
                    continue;
                }

                // More due diligence here, to save a file in case of missing components

                if (managerEntity.Value.GameData == null || managerEntity.Value.FileNames == null)
                {                    
                    continue;
                }

                if (!managerEntity.Value.FileNames.Contains(fileName))
                {
                    continue;
                }

                scriptObj.AddField(managerEntity.Key, managerEntity.Value.GameData.SaveContent(index));


            }

            if (!PSUtil.IsJsonObjectNull(scriptObj))
            {
                allScripts.AddField("scriptsData", scriptObj);
                Util.WriteTextToFile(fileName, allScripts.Print());
            }
        }
        catch (System.Exception ex)
        {
            PSGameUtil.LoggerUtil("SavePlayerContent", "Error while Saving player content" + ex);
        }
    }

    private JSONObject GetPlayerContent(string fileName)
    {
        try
        {
            var contents = Util.LoadTextFromFile(fileName, true);

            if (string.IsNullOrEmpty(contents))
            {
                return null;
            }

            var jsonData = new JSONObject(contents);
            return jsonData.GetField("scriptsData");            
        }
        catch (System.Exception e)
        {
            PSGameUtil.LoggerUtil("GetPlayerContent", "Error in getting content"+e);
            return JSONObject.nullJO;
        }

    }

    //Load contents from file to the managers
    private void LoadPlayerContent(PSGameUtil.LoadContentActionType actionType = PSGameUtil.LoadContentActionType.OnGameLoad)
    {
        try
        {
            var managerCollection = PSGameUtil.RegisteredManagers;
            foreach (KeyValuePair<string, PSGameUtil.ComponentTypeRegistry> managerEntity in managerCollection)
            {
                if (managerEntity.Value.ActionType != actionType || managerEntity.Value.FirstReadComplete)
                {
                    continue;
                }                    
                

                try
                {
                    for (var fileNum = 0; fileNum < managerEntity.Value.FileNames.Count; fileNum++)
                    {
                        var fileName = managerEntity.Value.FileNames[fileNum];                    
                        var readContent = GetPlayerContent(fileName);

                        if (PSUtil.IsJsonObjectNull(readContent))
                        {
                            continue;
                        }

                        var managerObj = readContent.GetField(managerEntity.Key);
                        if (!PSUtil.IsJsonObjectNull(managerObj))
                        {
                            managerEntity.Value.GameData.RestoreContent(managerObj,fileNum);
                        }
                    }

                    managerEntity.Value.FirstReadComplete = true;
                }
                catch (System.Exception ex)
                {
                    // This manager's first read stays incomplete, so its file is not saved over.
                    PSGameUtil.LoggerUtil("LoadPlayerContent", "Error while loading content of " + managerEntity.Key + ex);
                }
            }

            AllEntitiesRead = true;
            PSEngineEvents.RaiseOnAllEntitiesRead();
        }
        catch (System.Exception ex)
        {
            PSGameUtil.LoggerUtil("LoadPlayerContent", "Error while loading player content" + ex);
        }

    }

    bool SaveInProgress = false;
    bool CloudSyncInProgress = false;

    private void DoForceLocalSync(PSGameManager.IGameData manager = null, bool forceSave = false)
    {
        if (!AllEntitiesRead || SaveInProgress)
        {
            PSGameUtil.LoggerUtil("DoLocalSync", "Allow save & Sync only after all reads are completed, and if current save is not already in progress");
            return;
        }

        if (manager != null)
        {
            if (!forceSave)
                return;
            var registeredManager = PSGameUtil.GetRegisteredManager(manager);
            DoLocalSyncManager(registeredManager);            
        }
        else
            DoLocalSync();
    }

    //Store content to the engine managers locally
    void DoLocalSync()
    {
        if (!AllEntitiesRead || SaveInProgress)
        {
            PSGameUtil.LoggerUtil("DoLocalSync", "Allow save & Sync only after all reads are completed, and if current save is not already in progress");
            return;
        }

        var requestSavesQueue = PSGameUtil.RequestedSaves;

        try
        {
            SaveInProgress = true;
            while (requestSavesQueue.Count > 0)
            {
                var managerName = PSGameUtil.CompleteSaveContent();
                var registeredManager = PSGameUtil.RegisteredManagers[managerName];
                DoLocalSyncManager(registeredManager);
            }
            SaveInProgress = false;
        }
        catch (System.Exception)
        {
            SaveInProgress = false;
            PSGameUtil.LoggerUtil("DoLocalSync", "Error while saving content locally");
        }
    }    

    private void DoLocalSyncManager(PSGameUtil.ComponentTypeRegistry registeredManager)
    {
        if (registeredManager == null)
            return;

        var fileNames = registeredManager.FileNames;

        for (var fileNum = 0; fileNum < fileNames.Count; fileNum++)
        {                        
            SavePlayerContent(fileNames[fileNum], fileNum);
        }
    }

    private void DoForceCloudSync(PSGameManager.IGameData managerToSync = null, bool forceSave = false)
    {
        if (!AllEntitiesRead || CloudSyncInProgress)
        {
            PSGameUtil.LoggerUtil("DoCloudSync", "Local save in progress, dont try to sync when local progress in progress");
            return;
        }

        if (managerToSync != null)
        {
            if (!forceSave)
                return;
            var registeredManager = PSGameUtil.GetRegisteredManager(managerToSync);
            DoCloudSyncManager(registeredManager,forceSave);
        }
        else
            DoCloudSync();
    }

    //Complete all pending json to engineAPI requests
    void DoCloudSync()
    {
        if (!AllEntitiesRead || CloudSyncInProgress)
        {
            PSGameUtil.LoggerUtil("DoCloudSync", "Local save in progress, dont try to sync when local progress in progress");
            return;
        }

        var requestSyncsQueue = PSGameUtil.RequestedSyncs;
        try
        {
            CloudSyncInProgress = true;
            while (requestSyncsQueue.Count > 0)
            {
                var managerName = PSGameUtil.CompleteSyncContent();
                var registeredManager = PSGameUtil.RegisteredManagers[managerName];
                DoCloudSyncManager(registeredManager);
            }

            CloudSyncInProgress = false;
        }
        catch (System.Exception ex)
        {
            CloudSyncInProgress = false;
            PSGameUtil.LoggerUtil("DoCloudSync", "Error while uploading content to server" +ex);
        }
    }

    void DoCloudSyncManager(PSGameUtil.ComponentTypeRegistry manager,bool forceSave = false)
    {
        var myConnection = ConnectionWrapper.Conn;

        if (myConnection == null || manager == null || manager.GameData == null)
            return;

        var connectionType = myConnection.GetConnectionType(manager.GameData);
        var controllerMapping = myConnection.GetControllerMapping(manager.GameData);
        var busyStatus = myConnection.GetConnectionStatus(manager.GameData);

        if (forceSave)
            busyStatus = false;

        //return if buzy status is true. It will be set to false, when the response was received
        if (myConnection != null && !busyStatus && connectionType != PSConstants.NetworkController.NONE)
        {
            myConnection.SetConnectionStatus(manager.GameData, true);
            manager.GameData.SyncToServer(forceSave);
        }
    }

    void DoS3Sync()
    {
        if (PlayerPrefs.HasKey("versusStatsSyncRequired"))
        {
            if (VersusStatsDataManager.instance != null)
            {
                VersusStatsDataManager.instance.GetVersusStatsFromS3();
            }
        }
    }

    public void DoFBLogin()
    {
        if (FacebookWrappper.Wrappper != null && !Util.IsFbLoggedIn())
        {
            FacebookWrappper.Login();
        }
    }

    public void InitializeGame(params object[] args)
    {
        if(AllEntitiesRead)
        {
            //sync user data with real id
            if(!PSJobManager.AllEntitiesSynced && User.UserInstance != null && User.UserInstance.SyncId == string.Empty)
            {
                User.UserInstance.SyncProgress();
            }
            GameEvents.CheckForDayChange();
        }
    }

    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            DoLocalSync();
            DoCloudSync();
        }
    }

}
