/*
 * Holds the current user as a static singleton and drives the client side of login. PreSync
 * records the ids in use before a login. PostLoginResponse fires first-launch and device tracking,
 * resets and restores PSJobManager sync after a non-guest Facebook login, asks FriendsDataManager
 * to sync, and announces success with deep-link data. ResetSyncIdToOld can roll SyncId back to the
 * value PreSync recorded.
 */
using UnityEngine.Events;
using static PSConstants;
using UnityEngine;
using UnityEngine.Purchasing;
using System.Text;
using Facebook.Unity;
using Firebase.DynamicLinks;


//Methods in all this classes are mostly self sufficient, in a way that they will --
//send in requests and interpret responses
public class User : UserWrapper
{
    public static User UserInstance;

    public delegate void OnSuccessfullLoginResponse(params object[] args);
    public static OnSuccessfullLoginResponse onSuccessfullLoginResponse;


    /// <summary>
    /// Listeners receive the args array as passed; with no subscriber, nothing happens.
    /// </summary>
    public static void RaiseOnSuccessfullLoginResponse(params object[] args)
    {
        if (onSuccessfullLoginResponse != null)
        {
            onSuccessfullLoginResponse(args);
        }
    }

    public User()
    {
        UserInstance = this;
        PSEngineEvents.OnSyncToServer += RequestServerSync;

    }

    /// <summary>
    /// Reacts only to sync events naming this user with forceSave false.
    /// </summary>
    void RequestServerSync(PSGameManager.IGameData manager, bool forceSave = false)
    {
        if (manager == this && forceSave == false)
        {
            PSGameUtil.RequestedSyncToServer(this);
        }
    }

    /// <summary>
    /// Filled by PreSync and read by PostLoginResponse and ResetSyncIdToOld.
    /// </summary>
    public static bool oldUser = false;
    public static string oldRefId = "";
    public static string oldSyncId = "";

    public void PreSync()
    {
        string loginType = "guest";
            if (Util.IsFbLoggedIn())
            {
                loginType = "fb";
            }
        FirebaseCrashlyticsManager.Log("User Login start: " + loginType);
        oldRefId = PsId;
        oldSyncId = SyncId;
    }

    public void PostLoginResponse(bool userCreated, bool userUpdated, LoginTypeEnum loginType)
    {
        if ((userCreated || userUpdated))//if this is a new guest login
        {
            CheckAndFireDeviceTracking();
        }

        // First-launch tracking fires when PreSync saw no refid or the INITIAL_DATA preference has
        // never been written.
        if (string.IsNullOrEmpty(oldRefId) || !PlayerPrefs.HasKey("INITIAL_DATA"))
        {
            Util.FireFirstLaunchTracking("refid_allocation");
        }

        switch (loginType)
        {
            case LoginTypeEnum.LOGIN_TYPE_FB:
                
                // Setting loginDone here is what lets the check below reset job sync for this
                // login.
                FbLogin.loginDone = true;
                break;
            case LoginTypeEnum.LOGIN_TYPE_APPLE:                
                break;
        }

        if (PSJobManager.JobManager != null)
        {
            if (FbLogin.loginDone == true && loginType != LoginTypeEnum.LOGIN_TYPE_GUEST)
            {

                PSJobManager.JobManager.ResetSync();
                PSEngineEvents.RaiseOnAllEntitiesReset();
                // Removing before adding keeps CheckAndShowFirstScreen subscribed exactly once,
                // however many Facebook logins happen.
                PSEngineEvents.onAllEntitiesSynced -= UIController.instance.CheckAndShowFirstScreen;
                PSEngineEvents.onAllEntitiesSynced += UIController.instance.CheckAndShowFirstScreen;
            }

            // Restores progress only when every entity has been read but not all have synced yet.
            if (PSGameManager.gameManager.AllEntitiesRead == true && PSJobManager.AllEntitiesSynced == false)
            {
                PSJobManager.JobManager.RestoreProgress();
            }
        }

        PSGameUtil.RequestedSyncToServer(FriendsDataManager.FriendsDataManagerInstance);
        // Listeners receive the encoded deep-link string followed by true.
        RaiseOnSuccessfullLoginResponse(EncodeDataForDeepLink(), true);

        if (loginType == LoginTypeEnum.LOGIN_TYPE_GUEST)
        {
            Track.TrackCounter("user", "guest", "success", "", "", "", "", "", "");
        }
        else if (loginType == LoginTypeEnum.LOGIN_TYPE_FB)
        {
            Track.TrackCounter("user", "fb_connect", "success", "", "", "", "", "", "");
        }


    }

    void CheckAndFireDeviceTracking()
    {
        // The key includes PsId, so device info is tracked once per user id on a device rather
        // than once per device.
        string key = "install_" + PsId;
        if (!PlayerPrefs.HasKey(key))
        {
            var country = Game.GameInstance.Country;
            Track.TrackCounter("device", SystemInfo.operatingSystem, Screen.width.ToString(), Screen.height.ToString(), country, SystemInfo.deviceName, "", "", "");
            Track.TrackCounter("device_info", SystemInfo.deviceModel, SystemInfo.systemMemorySize.ToString(), SystemInfo.deviceType.ToString(), country, "", "", "", "");
            PlayerPrefs.SetString(key, "true");
            PlayerPrefs.Save();
        }
    }

    static bool loginCompleted = true;
    public static bool LoginCompleted
    {
        get { return loginCompleted; }
    }

    public static void TriggerNextSync()
    {
    }

    /// <summary>
    /// Produces refid:fbId:firstName, e.g. "r1:f2:Sam"; a colon inside any part would break the
    /// three-way split.
    /// </summary>
    public static string EncodeDataForDeepLink()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(UserInstance.RefId);
        builder.Append(":");
        builder.Append(UserInstance.FbId);
        builder.Append(":");
        builder.Append(Util.GetFirstName(UserInstance.Name));
        return builder.ToString();
    }

    public static bool checkAndShowFTUE()
    {   
		return false;

    }

    public static void CheckLoginStatus()
    {
        
    }

    /// <summary>
    /// Restores the SyncId recorded by PreSync and requests a save so the rollback persists.
    /// </summary>
    public void ResetSyncIdToOld()
    {
        SyncId = oldSyncId;
        PSGameUtil.RequestSaveContent(this, false);
    }

    public void ProceedWithSuccessfulNewFbLogin()
    {
        SendDailyActivityEvent();
        TriggerNextSync();
    }

    static int loginCheckCount = 0;
}
