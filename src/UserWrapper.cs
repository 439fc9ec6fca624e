 /*
  * Holds one player's identity, account and privacy fields, saves and restores them through the
  * save system, and exchanges them with a login endpoint. SyncToServer builds the payload with
  * GetUserObject and sends it. HandleServerResponse dispatches on the reply's action, merges
  * caret-separated user records through LoadServerObj, then requests a save. Stored JSON reaches
  * LoadLocal through LoadUserData or RestoreContent, which then hook a day-change handler that
  * sends a daily ping. The sync flags are shared state: SyncToServer sets the in-progress flag,
  * and IsSynced turning true clears it and raises the job manager's sync-complete event.
  */
 using Facebook.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Abstract class for User type should be implemented by all user wrapper class.In addition to that FB can derived from it
/// </summary>
public abstract class UserWrapper : PSGameManager.IGameData , PSGameManager.IRegistry , PSJobManager.IManager
{
    /// <summary>
    /// Separator for the positional user records parsed by LoadServerObj. The string constants
    /// below are JSON keys shared by GetUserObject, LoadLocal and GetUserInfo, so renaming one
    /// changes what is saved and sent.
    /// </summary>
    public const char USER_SEPARATOR = '^';
    public const string USER_ID = "uid";
    public const string GAME_ID = "gid";
    public const string REF_ID = "refId";
    public const string NAME = "name";
    public const string EMAIL = "email";
    public const string GENDER = "gender";
    public const string FACEBOOK_ID = "fbId";
    public const string DEVICE_ID = "deviceId";
    public const string INFO_HASH = "infoHash";
    public const string GAME_USER_INFOHASH = "gi";
    public const string XPROMO_HASH = "xh";
    public const string CREATED = "created";
    public const string CREATED_AT = "createdAt";
    public const string LAST_UPDATE = "lastUpdate";
    public const string DEVICE_HASH = "deviceHash";
    public const string ADVERTISER_ID = "advertiserId";
    public const string ADJUST_DEVICE_ID = "adjustDeviceId";
    public const string FBACCESS_TOKEN = "fbAccessToken";
    public const string CHOSEN_COUNTRY = "chosenCountry";
    public const string CHOSEN_MIN_AGE = "chosenMinAge";
    public const string CHOSEN_MAX_AGE = "chosenMaxAge";
    public const string PRIVACY_POLICY_STATE = "privacyPolicyState";
    public const string PRIVACY_VERSRION_CHECKED = "pvc";
    public const string APPLICABLE_PRIVACY_LAW = "apl";
    public const string PRIVACY_POLICY_ACCEPTED_VERSION = "ppav";
    public const string XPROMO_ID = "xpromoId";
    public const string SYNC_ID = "syncId";
    public const string TRACKING_ID = "trackingRefId";
    public const string GPS_ID = "gpsid";
    public const string FACEBOOK_BID = "fbbid";
    public const string APPLE_ID = "appleid";
    public const string GOOGLE_ID = "googleid";
    public const string LOGIN_TYPE = "lt";
    public const string CLIENT_ID = "cli";
    public const string RESTORE_OLD_PROGRESS = "rop";

    /// <summary>
    /// Set by SyncToServer just before the request goes out. Cleared when IsSynced becomes true or
    /// by ResetSyncComplete.
    /// </summary>
    private bool isSyncinProgress = false;
    private bool isSynced = false;

    private string refId = "";
    private string name = "";
    private string email = "";
    private string gender = "";
    private string fbId = "";
    private string deviceId = "";
    private string infoHash = "";
    private string gameUserInfoHash = "";
    private string xpromoHash = "";
    private string created = "";
    private string lastUpdate = "";
    private string deviceHash = "";
    private string advertiserId = "";
    private string adjustDeviceId = "";
    private string fbAccessToken = "";
    private string oldFbId = "";
    private string chosenCountry = "";
    private string chosenMinAge = "";
    private string chosenMaxAge = "";
    private string privacyPolicyState = "";
    private string xpromoId = "";
    private string syncId = "";
    private string trackingId = "";
    private string gpsid = "";
    private string fbbid = "";
    private string appleid = "";
    private string googleid = "";

    /// <summary>
    /// Reads the raw field, so it always agrees with the IsSynced getter.
    /// </summary>
    public bool IsSyncComplete()
    {
        return isSynced;
    }

    public bool IsSyncinProgress
    {
        get
        {
            return isSyncinProgress;
        }

        set
        {
            isSyncinProgress = value;
        }
    }

    /// <summary>
    /// Method form of the IsSyncinProgress property. Both read the same field.
    /// </summary>
    public bool IsSyncInProgress()
    {
        return IsSyncinProgress;
    }

    /// <summary>
    /// Setting IsSynced raises the sync-complete event only if the flag was false before.
    /// INITIAL_DATA is set only by a save reply in HandleServerResponse, so until one arrives every
    /// call raises another forced sync.
    /// </summary>
    public void SyncProgress()
    {
        IsSynced = true;
        if (!PlayerPrefs.HasKey("INITIAL_DATA"))
        {
            //If network is not active, sync might fail and initialdata request might be missed
            //raise request again so that it can be handled properly
            PSEngineEvents.RaiseSyncToServer(this, true);
        }
    }

    /// <summary>
    /// Going through the property with false raises no event. The setter only raises one on a
    /// transition to true.
    /// </summary>
    public void ResetSyncComplete()
    {
        IsSynced = false;
        IsSyncinProgress = false;
    }

    /// <summary>
    /// Only logs through the error logger and sets up no state.
    /// </summary>
    public void Initialize()
    {
        PSGameUtil.LoggerError("InitializeManager", "Inside Initialize of" + this.GetType().ToString());
    }

    /// <summary>
    /// Null until SetDependency runs. GetDependency returns the same list reference that was
    /// stored.
    /// </summary>
    private List<PSJobManager.IManager> dependencySet;

    public void SetDependency(List<PSJobManager.IManager> dependencies)
    {
        dependencySet = dependencies;
    }


    public bool IsSynced
    {
        get
        {
            return isSynced;
        }

        set
        {
            // Acting only on change means that setting true twice raises RaiseSyncComplete once. A
            // true-to-false change only stores the value.
            if (isSynced != value)
            {
                isSynced = value;
                if (value)
                {
                    isSyncinProgress = false;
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
    /// Reads and writes SyncId, not the refId field. The refId field is exposed through PsId.
    /// </summary>
    public string RefId
    {
        get
        {
            return SyncId;
        }

        set
        {
            SyncId = value;
        }
    }

    public string PsId
    {
        get
        {
            // For an old user with an empty refId, each read runs LoadUserData, which reads the
            // stored file again. If that file has no ref id, the result is still "" and the next
            // read loads again.
            if (refId == "" && UIController.isOldUser)
            {
                LoadUserData();
            }
            return refId;
        }

        set
        {
            refId = value;
        }
    }
    
    public string SyncId
    {
        get
        {
            // Same lazy load as PsId, triggered by an empty syncId. LoadLocal copies refId into
            // syncId when the stored object lacks the syncId key.
            if (syncId == "" && UIController.isOldUser)
            {
                LoadUserData();
            }
            return syncId;
        }

        set
        {
            syncId = value;
        }
    }

    public string Name
    {
        get
        {
            return name;
        }

        set
        {
            name = value;
        }
    }

    public string Email
    {
        get
        {
            return email;
        }

        set
        {
            email = value;
        }
    }

    public string Gender
    {
        get
        {
            return gender;
        }

        set
        {
            gender = value;
        }
    }

    public string FbId
    {
        get
        {
            return fbId;
        }

        set
        {
            fbId = value;
        }
    }

    public string Fbbid
    {
        get
        {
            return fbbid;
        }

        set
        {
            fbbid = value;
        }
    }

    public string DeviceId
    {
        get
        {
            return deviceId;
        }

        set
        {
            deviceId = value;
        }
    }

    public string InfoHash
    {
        get
        {
            return infoHash;
        }

        set
        {
            infoHash = value;
        }
    }

    public string GameUserInfoHash
    {
        get
        {
            return gameUserInfoHash;
        }

        set
        {
            gameUserInfoHash = value;
        }
    }

    public string XpromoHash
    {
        get
        {
            return xpromoHash;
        }

        set
        {
            xpromoHash = value;
        }
    }

    public string Created
    {
        get
        {
            return created;
        }

        set
        {
            created = value;
        }
    }

    public string LastUpdate
    {
        get
        {
            return lastUpdate;
        }

        set
        {
            lastUpdate = value;
        }
    }

    public string DeviceHash
    {
        get
        {
            return deviceHash;
        }

        set
        {
            deviceHash = value;
        }
    }

    public string AdvertiserId
    {
        get
        {
            return advertiserId;
        }

        set
        {
            advertiserId = value;
        }
    }

    public string AdjustDeviceId
    {
        get
        {
            return adjustDeviceId;
        }

        set
        {
            adjustDeviceId = value;
        }
    }

    public string FbAccessToken
    {
        get
        {
            return fbAccessToken;
        }

        set
        {
            fbAccessToken = value;
        }
    }

    public string OldFbId
    {
        get
        {
            return oldFbId;
        }

        set
        {
            oldFbId = value;
        }
    }

    
    public string ChosenCountry
    {
        get
        {
            return chosenCountry;
        }

        set
        {
            chosenCountry = value;
        }
    }

    
    public string ChosenMinAge
    {
        get
        {
            return chosenMinAge;
        }

        set
        {
            chosenMinAge = value;
        }
    }

    
    public string ChosenMaxAge
    {
        get
        {
            return chosenMaxAge;
        }

        set
        {
            chosenMaxAge = value;
        }
    }
	
	public string PrivacyPolicyState
   	{
   		get 
   		{
   			return privacyPolicyState;
   		}
   
   		set 
   		{
   			privacyPolicyState = value;
   		}
   	}

    private static bool permission;

    public string XpromoId
    {
        get
        {
            return xpromoId;
        }

        set
        {
            xpromoId = value;
        }
    }
    /// <summary>
    /// Reading never returns an empty value: an empty trackingId is replaced by a newly generated
    /// random id and stored, so the getter has a side effect.
    /// </summary>
    public string TrackingId
    {
        get
        {
            if(string.IsNullOrEmpty(trackingId))
            {
                generateTrackingRefId();
            }
            return trackingId;
        }

        set
        {
            trackingId = value;
        }
    }
    public string Gpsid
    {
        get
        {
            return gpsid;
        }

        set
        {
            gpsid = value;
        }
    }
    /// <summary>
    /// Second property over the fbbid field. It behaves exactly like Fbbid.
    /// </summary>
    public string FbbId
    {
        get { return fbbid; }
        set { fbbid = value; }
    }
    public string Appleid
    {
        get { return appleid; }
        set { appleid = value; }
    }
    public string Googleid
    {
        get { return googleid; }
        set { googleid = value; }
    }
    /// <summary>
    /// Values are stored and sent as their ordinal numbers through lt, and LoadServerObj reads a
    /// number from the server record. Reordering or inserting members changes how saved and
    /// received values are read.
    /// </summary>
    public enum LoginTypeEnum
    {
        LOGIN_TYPE_GUEST,
        LOGIN_TYPE_FB,
        LOGIN_TYPE_FB_INSTANT,
        LOGIN_TYPE_APPLE,
        LOGIN_TYPE_GOOGLE,
        LOGIN_TYPE_PS_LOGIN
    }

    /// <summary>
    /// Holds the login type ordinal as decimal text. An empty value means guest.
    /// </summary>
    private string lt = "";

    public LoginTypeEnum LoginType
    {
        get
        {
            // Example: lt "4" parses to 4 and casts to LOGIN_TYPE_GOOGLE. int.Parse throws
            // FormatException on non-numeric text. A number outside the enum still casts and falls
            // to the default branch of uid.
            int index = string.IsNullOrEmpty(lt) ? 0 : int.Parse(lt);
            return (LoginTypeEnum)(index);
        }

        set
        {
            lt = (int)value + "";
        }
    }

    private string uid
    {
        get
        {
            // Chooses the provider id that matches the login type. Example: lt "3" is
            // LOGIN_TYPE_APPLE, so appleid is returned. Guest, FB instant and PS login give "", as
            // does any undefined number.
            switch (LoginType)
            {
                case LoginTypeEnum.LOGIN_TYPE_GUEST:
                    return "";
                case LoginTypeEnum.LOGIN_TYPE_FB:
                    return fbbid;
                case LoginTypeEnum.LOGIN_TYPE_FB_INSTANT:
                    return "";
                case LoginTypeEnum.LOGIN_TYPE_APPLE:
                    return appleid;
                case LoginTypeEnum.LOGIN_TYPE_GOOGLE:
                    return googleid;
                case LoginTypeEnum.LOGIN_TYPE_PS_LOGIN:
                    return "";
            }
            return "";
        }
    }

    public string UserId
    {
        get
        {
            return uid;
        }
    }

    public JSONObject GetUserObject()
    {
        // Builds the full payload used for saves, login, daily ping and sync id updates. It writes
        // into fields: an empty advertiserId or deviceId is filled here and kept, so the first
        // call fixes those values for later saves.
        JSONObject o = new JSONObject();
        o.AddField(REF_ID, refId);
        o.AddField(NAME, name);
        o.AddField(EMAIL, email);
        o.AddField(GENDER, gender);
        o.AddField(FACEBOOK_ID, fbId);
        o.AddField(INFO_HASH, infoHash);
        o.AddField(GAME_USER_INFOHASH, gameUserInfoHash);
        // The same created value is sent under both "created" and "createdAt".
        o.AddField("created", created);
        o.AddField("createdAt", created);
        o.AddField("lastUpdate", lastUpdate);
        o.AddField("deviceHash", deviceHash);
        if (advertiserId == "")
        {
            advertiserId = PSUtil.getAdvertiserId();
        }
        o.AddField("advertiserId", advertiserId);
        o.AddField("adjustDeviceId", adjustDeviceId);
        o.AddField("gid", "20");
        // A null token is sent as an empty string, so the key is always present.
        if (fbAccessToken != null)
            o.AddField("fbAccessToken", fbAccessToken);
        else
            o.AddField("fbAccessToken", "");
        o.AddField("fbbid", fbbid);
        o.AddField("appleid", appleid);
        o.AddField("googleid", googleid);
        o.AddField("lt", lt);
        o.AddField("uid", uid);
        if (deviceId == "")
        {
            deviceId = Util.GetDeviceId();
            // When the device id lookup also returns empty, a fixed placeholder is stored and sent
            // instead.
            if (deviceId == "") deviceId = "unityexplorer";
        }

        o.AddField("deviceId", deviceId);

        o.AddField("chosenCountry", chosenCountry);
        o.AddField("chosenMinAge", chosenMinAge);
        o.AddField("chosenMaxAge", chosenMaxAge);

        // These three privacy values come from the shared Library.PrivacyPolicy state, not from
        // fields of this object. LoadLocal and the privacy reply write that state.
        o.AddField("pvc", Library.PrivacyPolicy.PrivacyVersionChecked);
        o.AddField("apl", Library.PrivacyPolicy.ApplicablePrivacyLaw);
        o.AddField("ppav", Library.PrivacyPolicy.PrivacyPolicyAcceptedVersion.ToString());
        // true.ToString() produces "True".
        o.AddField("rop", true.ToString());
		o.AddField("xpromoId", xpromoId);
        o.AddField("syncId", syncId);
		o.AddField("trackingRefId", trackingId);
		o.AddField("gpsid", gpsid);
		o.AddField("xh", xpromoHash);
        o.AddField("cli", PSUtil.GetTrackingClient()+"");
        return o;
    }

    public void syncToServerUpdateIds(string oldSyncId, string newSyncId)
    {
        // Sends the full user object plus both ids with the updateSyncId action. Apart from the
        // fills GetUserObject may do, it changes no local field, and syncId keeps its old value
        // here.
        JSONObject jObj = GetUserObject();
        JSONObject json = new JSONObject();
        jObj.AddField("oldSyncId", oldSyncId);
        jObj.AddField("newSyncId", newSyncId);
        json.AddField("d", jObj);
        json.AddField("c", PSConstants.NetworkController.user.ToString());
        json.AddField("a", PSConstants.ActionController.updateSyncId.ToString());
        ConnectionWrapper conn = ConnectionWrapper.Conn;
        conn.SendRequest("https://login.example:9007/login", json);
    }

    
    /// <summary>
    /// Loads the local user data i.e.data that was previously stored in the device
    /// </summary>
    /// <param name="jObj">Data.</param>
    public void LoadLocal(JSONObject jObj){
	    // These first fields are read without a HasField check, so the stored object is expected
	    // to contain them. refId is set first because the fallbacks further down copy it into
	    // xpromoId, syncId and trackingId when those keys are missing.
	    PsId = jObj.GetField (REF_ID).str;
	    Name = jObj.GetField (NAME).str;
	    Email = jObj.GetField (EMAIL).str;
	    Gender = jObj.GetField (GENDER).str;
	    FbId = jObj.GetField (FACEBOOK_ID).str;
	    Created = jObj.GetField (CREATED).str;
	    AdvertiserId = jObj.GetField (ADVERTISER_ID).str;
		// An empty stored advertiser id is replaced from PSUtil. The setter stores the result, so
		// the next save keeps it.
		if(AdvertiserId==""){
			AdvertiserId = PSUtil.getAdvertiserId();
		}
	    InfoHash = jObj.GetField (INFO_HASH).str;
	    DeviceHash = jObj.GetField (DEVICE_HASH).str;
        // A missing key clears gameUserInfoHash, while a missing xpromo hash leaves the current
        // value in place.
        if (jObj.HasField(GAME_USER_INFOHASH))
        {
            gameUserInfoHash = jObj.GetField(GAME_USER_INFOHASH).str;
        }else
        {
            gameUserInfoHash = "";
        }
        if (jObj.HasField(XPROMO_HASH))
        {
            xpromoHash = jObj.GetField(XPROMO_HASH).str;
        }
        if (jObj.HasField(DEVICE_ID))
        {
            deviceId = jObj.GetField(DEVICE_ID).str;
        }else
        {
            // Objects without deviceId are read from the "curDevice" key instead.
            deviceId = jObj.GetField("curDevice").str;
        }
	    AdjustDeviceId = jObj.GetField (ADJUST_DEVICE_ID).str;
	    // An empty stored adjust id is taken from the Adjust SDK.
	    if (string.IsNullOrEmpty(AdjustDeviceId))
		    AdjustDeviceId=com.adjust.sdk.Adjust.getAdid();
	    // The stored token is used only when the in-memory one is null or empty, so a token set
	    // before loading is kept.
	    if(fbAccessToken==null || fbAccessToken.Equals(""))
	  	FbAccessToken=jObj.GetField(FBACCESS_TOKEN).str;

        if (jObj.HasField (CHOSEN_COUNTRY)) {
			chosenCountry = jObj.GetField (CHOSEN_COUNTRY).str;
		}
		if (jObj.HasField (CHOSEN_MIN_AGE)) {
			chosenMinAge = jObj.GetField (CHOSEN_MIN_AGE).str;
		}
        if (jObj.HasField (CHOSEN_MAX_AGE)) {
			chosenMaxAge = jObj.GetField (CHOSEN_MAX_AGE).str;
		}
		if (jObj.HasField (PRIVACY_POLICY_STATE)) {
			privacyPolicyState = jObj.GetField (PRIVACY_POLICY_STATE).str;
		}
        if(jObj.HasField(PRIVACY_VERSRION_CHECKED))
        {
            Library.PrivacyPolicy.PrivacyVersionChecked = jObj.GetField(PRIVACY_VERSRION_CHECKED).str;
        }
        if (jObj.HasField(APPLICABLE_PRIVACY_LAW))
        {
            Library.PrivacyPolicy.ApplicablePrivacyLaw = jObj.GetField(APPLICABLE_PRIVACY_LAW).str;
        }
        if (jObj.HasField(PRIVACY_POLICY_ACCEPTED_VERSION))
        {
            // Unparsable text leaves policyAcceptedVersion at 0, and 0 is written to the shared
            // policy state.
            int.TryParse(jObj.GetField(PRIVACY_POLICY_ACCEPTED_VERSION).str, out int policyAcceptedVersion);
            Library.PrivacyPolicy.PrivacyPolicyAcceptedVersion = policyAcceptedVersion;
        }
		if (jObj.HasField (XPROMO_ID))
		{ 
			xpromoId = jObj.GetField (XPROMO_ID).str;
		}else
		{
			xpromoId = refId;
		}
        // Example: an object with refId "R" and no syncId, trackingRefId or gpsid keys ends with
        // syncId, trackingId and gpsid all "R". gpsid falls back to trackingId, so trackingId must
        // be settled first.
        if (jObj.HasField(SYNC_ID))
        {
            syncId = jObj.GetField(SYNC_ID).str;
        }
        else
        {
            syncId = refId;
        }
        if (jObj.HasField(LAST_UPDATE))
        {
			lastUpdate = jObj.GetField (LAST_UPDATE).str;
		}
		if (jObj.HasField(TRACKING_ID))
		{ 
			trackingId = jObj.GetField (TRACKING_ID).str;
		}else
		{
			trackingId = refId;
		}
        if (jObj.HasField(GPS_ID))
        {
            gpsid = jObj.GetField(GPS_ID).str;
        }
        else
        {
            gpsid = trackingId;
        }
        if (jObj.HasField(FACEBOOK_BID))
        {
            fbbid = jObj.GetField(FACEBOOK_BID).str;
        }
        if (jObj.HasField(APPLE_ID))
        {
            appleid = jObj.GetField(APPLE_ID).str;
        }
        if (jObj.HasField(GOOGLE_ID))
        {
            googleid = jObj.GetField(GOOGLE_ID).str;
        }
        // Logs the loaded identifiers through LogAssertion. SaveContent logs the same line.
        UnityEngine.Debug.LogAssertion("IDRevamp - IDs loaded - PSID: " + refId + " SyncID: " + syncId + " XpromoID: " + xpromoId + " TrackingRefId: " + trackingId + " GPSID: " + gpsid);
    }


    /// <summary>
    /// Loads the server data i.e.data recived from the server
    /// </summary>
    /// <param name="data">Data.</param>
    private void LoadServerObj(string data)
    {
        // Reads a positional record: 0 refId, 1 created, 2 lastUpdate, 4 syncId, 5 provider id, 6
        // login type, 7 email, 9 name, 11 gender. Indexes 3, 8 and 10 are skipped. Example:
        // "r^c^c^^s^b^1^e^^n^^g" sets refId r, created and lastUpdate c, syncId s, lt "1", fbbid
        // b, email e, name n and gender g.
        string[] fields = data.Split(USER_SEPARATOR);

        // Records with fewer than 12 parts are ignored entirely. Within a valid record, an empty
        // part keeps the current value.
        if (fields.Length < 12)
            return;

        if (!string.IsNullOrEmpty(fields[0]))
            refId = fields[0];

        if (!string.IsNullOrEmpty(fields[1]))
            created = fields[1];

        if (!string.IsNullOrEmpty(fields[2]))
            lastUpdate = fields[2];

        if (!string.IsNullOrEmpty(fields[4]))
            syncId = fields[4];

        if (!string.IsNullOrEmpty(fields[6]))
        {
            // lt is overwritten before LoginType is read, so the provider id is routed by the
            // record's own login type. For guest, FB instant and PS login, part 5 is dropped.
            lt = fields[6];
            if (!string.IsNullOrEmpty(fields[5]))
            {
                if (LoginType == LoginTypeEnum.LOGIN_TYPE_FB)
                {
                        fbbid = fields[5];
                }
                else if (LoginType == LoginTypeEnum.LOGIN_TYPE_APPLE)
                {
                    appleid = fields[5];
                }
                else if (LoginType == LoginTypeEnum.LOGIN_TYPE_GOOGLE)
                {
                    googleid = fields[5];
                }
            }
        }
        else
        {
            // A record with no login type puts part 5 into FbId instead.
            if (!string.IsNullOrEmpty(fields[5]))
                FbId = fields[5];
        }


        if (!string.IsNullOrEmpty(fields[7]))
            Email = fields[7];

        if (!string.IsNullOrEmpty(fields[9]))
            Name = fields[9];

        if (!string.IsNullOrEmpty(fields[11]))
            gender = fields[11];
    }

    public JSONObject GetUserInfo(JSONObject jObj)
    {
        // Adds a subset of the identity fields to the caller's object and returns that same
        // object, so the argument is changed. The game id is the same constant that GetUserObject
        // sends.
        jObj.AddField(REF_ID, refId);
        jObj.AddField(NAME, name);
        jObj.AddField(EMAIL, email);
        jObj.AddField(CREATED_AT, created);
        jObj.AddField(GENDER, gender);
        jObj.AddField(INFO_HASH, infoHash);
		jObj.AddField(GAME_ID, "20");
		jObj.AddField(TRACKING_ID, trackingId);
        jObj.AddField(GAME_USER_INFOHASH, gameUserInfoHash);
        jObj.AddField(CLIENT_ID, "" + PSUtil.GetTrackingClient());
        jObj.AddField(SYNC_ID, syncId);
        jObj.AddField(DEVICE_ID, deviceId);
        return jObj;
    }

    public string GetUserInfoStringEncoding()
    {
        // Comma-separated key:value text with no escaping. The created entry joins its key with
        // ';' rather than ':'. A value containing a comma or colon makes the text ambiguous to
        // split.
        string data = REF_ID + ":"  + refId + "," + NAME + ":" + name + "," + EMAIL + ":" + email + "," + GENDER +":" +gender + ","+
			  CREATED+";" +created + "," + INFO_HASH + ":" + infoHash + "," + GAME_USER_INFOHASH + ":" + gameUserInfoHash+
			  "," + TRACKING_ID + ":" + trackingId + "," + GPS_ID + ":" + gpsid + "," + SYNC_ID + ":" + syncId
			  +"," + XPROMO_ID + ":" + xpromoId + "," + XPROMO_HASH + ":" + xpromoHash;
        return data;
    }

    public void RestoreContent(JSONObject jobj, int index)
    {
        // Called by the save system with stored content. A non-null object is loaded and the
        // day-change hook set. Otherwise only a fresh tracking id is generated.
        if (!PSUtil.IsJsonObjectNull(jobj))
        {
            LoadLocal(jobj);
            RegisterAndCheckForDayChange();
        }
        else
        {
            generateTrackingRefId();
        }
    }

    public JSONObject ResetContent()
    {
        // Returns an empty object and clears none of this object's fields.
        return new JSONObject();
    }

    public void PreSave()
    {
    }

    public void PostLoad()
    {
    }

    public JSONObject SaveContent(int index)
    {
        UnityEngine.Debug.LogAssertion("IDRevamp - IDs loaded - PSID: " + refId + " SyncID: " + syncId + " XpromoID: " + xpromoId + " TrackingRefId: " + trackingId + " GPSID: " + gpsid);
        // The user object is the saved content. The text encoding goes to playerInfo2.txt, while
        // LoadUserData reads playerInfo2.dat.
        JSONObject json = GetUserObject();
        Util.WriteTextToFile("playerInfo2.txt", GetUserInfoStringEncoding());
        return json;
    }

    public void RegisterComponent(List<string> fileNames, PSGameUtil.LoadContentActionType type, PSConstants.NetworkController controller,
        PSConstants.ActionController actionController = PSConstants.ActionController.NONE)
    {
        // Delegates the file and controller mapping to PSGameUtil, passing this object as the
        // component.
        PSGameUtil.MapComponentToContent(this, fileNames, type, controller, actionController);
    }

    public void SyncToServer(bool forceSync=false)
    {
        // Steps run in this order: pre-sync, a save of the game instance, a new tracking id on
        // first launch, then the payload. The id is generated before GetUserObject, so the new
        // value is included in the request.
        User.UserInstance.PreSync();
        PSGameUtil.RequestSaveContent(Game.GameInstance,false);
        if (!PlayerPrefs.HasKey("FIRST_LAUNCH"))
        {
            generateTrackingRefId();
        }
        JSONObject o = GetUserObject();
        o.AddField(RESTORE_OLD_PROGRESS, true.ToString());
        JSONObject json = new JSONObject();
        json.AddField("d", o);
        json.AddField("c", PSConstants.NetworkController.user.ToString());
        json.AddField("a", PSConstants.ActionController.login2.ToString());
        json.AddField("isFbLoggedIn", Util.IsFbLoggedIn().ToString());
        json.AddField(LOGIN_TYPE, (int)LoginType + "");
        // The flag is set before sending, so IsSyncInProgress reports true while the login2
        // request is outstanding. IsSynced turning true clears it.
        isSyncinProgress = true;
        ConnectionWrapper conn = ConnectionWrapper.Conn;
        conn.SendRequest("https://login.example:9007/login", json);
        UnityEngine.Debug.LogAssertion("IDRevamp - synctoserver - PSID: " + refId + " SyncID: " + syncId);
    }

    public void HandleServerResponse(string data)
    {

        // Actions other than save, dailyPing2 and privacy skip the switch. They still reach the
        // save request, the image upload check and the install tracking call at the end.
        JSONObject json = new JSONObject(data);

        string actionString = json.GetField("a").str;
        Enum.TryParse(actionString, out PSConstants.ActionController action);
        bool isNewUser = false;
        bool isAdditionalUserCreated = false;
        JSONObject obj = json.GetField("d");
        switch (action)
        {
            case PSConstants.ActionController.save:
                User.UserInstance.PreSync();
                UnityEngine.Debug.LogAssertion("IDRevamp - respHandler: " + data);
                // Marks that an initial save reply has arrived. SyncProgress checks this key
                // before forcing another sync.
                if (!PlayerPrefs.HasKey("INITIAL_DATA"))
                {
                    PlayerPrefs.SetInt("INITIAL_DATA", 1);
                }
                // Checked before LoadServerObj fills refId, so the event fires only on the first
                // reply that allocates an id.
                if (refId == "")
                {
                    FirebaseEvents.FireFirebaseEvent("first_refid_allocate");
                }

                xpromoId = obj.GetField("xid").str;
                gpsid = obj.GetField(GPS_ID).str;
                string userObj = obj.GetField("user").str;
                LoadServerObj(userObj);
                // A non-empty additionalInfoHash means a second record follows. Loaded after the
                // main one, it overwrites every field where it has a non-empty value, and the
                // hashes are then taken from agi and additionalInfoHash.
                if (!string.Equals(obj.GetField("additionalInfoHash").str, ""))
                {
                    string additionalUser = obj.GetField("additionalUser").str;
                    LoadServerObj(additionalUser);
                    isAdditionalUserCreated = true;
                }
                if (isAdditionalUserCreated)
                {
                    gameUserInfoHash = obj.GetField("agi").str;
                    infoHash = obj.GetField("additionalInfoHash").str;
                }
                else
                {
                    gameUserInfoHash = obj.GetField(GAME_USER_INFOHASH).str;
                    infoHash = obj.GetField(INFO_HASH).str;
                }
                xpromoHash = obj.GetField(XPROMO_HASH).str;
                // After both records are merged, equal timestamps mark a new user. Example:
                // created "t1" and lastUpdate "t1" give true. Two empty values also compare equal.
                if (created == lastUpdate)
                {
                    isNewUser = true;
                }
                User.UserInstance.PostLoginResponse(isNewUser, isAdditionalUserCreated, LoginType);
				RegisterForDayChange ();
                break;
            case PSConstants.ActionController.dailyPing2:
                // Each part of a daily ping reply is optional and merged only when its key is
                // present.
                if (obj.HasField("user"))
                {
                    LoadServerObj(obj.GetField("user").str);
                }
                if (obj.HasField("adjId"))
                {
                    adjustDeviceId = obj.GetField("adjId").str;
                }
                if (obj.HasField(GAME_USER_INFOHASH))
                {
                    gameUserInfoHash = obj.GetField(GAME_USER_INFOHASH).str;
                }
                if (obj.HasField(XPROMO_HASH))
                {
                    xpromoHash = obj.GetField(XPROMO_HASH).str;
                }
                break;
            case PSConstants.ActionController.privacy:
                // Writes the shared privacy state that GetUserObject sends back as pvc and apl.
                Library.PrivacyPolicy.PrivacyVersionChecked = obj.GetField("v").str;
                Library.PrivacyPolicy.ApplicablePrivacyLaw = obj.GetField("p").str;
                break;
        }
        // Runs for every reply whatever its action, so the merged fields are saved straight away.
        PSGameUtil.RequestSaveContent(this,false);
        if (PlayerPrefs.HasKey("anonymousImageUpload"))
        {
            S3Uploader.UploadPhotoToServer("mypic.jpeg", "WordOn/profilepicture_st");
        }
        Util.FireLaunchInstallTracking();
    }



    /// <summary>
    /// Loads the user data thats stored locally in the device.
    /// </summary>
    /// <returns><c>true</c>, if user data one was found loaded, <c>false</c> otherwise.</returns>
    public bool LoadUserData()
    {
        // Returns true only when the file has text and, after loading, refId is non-empty. A
        // missing or empty file only generates a new tracking id. The PsId and SyncId getters call
        // this for old users, and LoadLocal uses setters, so the load does not re-enter those
        // getters.
        String data = Util.LoadTextFromFile("playerInfo2.dat", true);
        if (!string.IsNullOrEmpty(data))
        {
            JSONObject userJson = new JSONObject(data);
            LoadLocal(userJson);
            RegisterAndCheckForDayChange(); 
            if (refId != "")
            {
                return true;
            }
        }
        else
        {
            generateTrackingRefId();
        }

        return false;
    }

    private void RegisterAndCheckForDayChange()
    {
        // Checks the current day state at once, then subscribes for later day changes.
        CheckAndSendDailyActivityEvent();
        RegisterForDayChange();
    }

    private void RegisterForDayChange()
    {
        // Removing before adding keeps at most one subscription, although this runs from
        // LoadUserData, RestoreContent and every save reply.
        GameEvents.DayChangeEvent -= CheckAndSendDailyActivityEvent;
        GameEvents.DayChangeEvent += CheckAndSendDailyActivityEvent;
    }

    /// <summary>
    /// Method to check for day change and sends daily notification if needed
    /// </summary>
    private void CheckAndSendDailyActivityEvent()
    {
        // Without a ref id no daily ping is sent. The field is read rather than PsId, whose getter
        // loads stored data for old users, and that load calls this method again.
        if (string.IsNullOrEmpty(refId))
        {
            return;
        }
        // The ping is sent only while GameEvents.DayChangeFlag is set, both on a day-change event
        // and on the direct call at load time.
        if (GameEvents.DayChangeFlag)
        {
            SendDailyActivityEvent();
        }
    }

    /// <summary>
    /// Sends the daily activity event.
    /// </summary>
    public void SendDailyActivityEvent()
    {
        // The full user object is sent under the dailyPing2 action. HandleServerResponse merges
        // the reply in its dailyPing2 case.
        JSONObject o = GetUserObject();
        JSONObject json = new JSONObject();
        json.AddField("d", o);
        json.AddField("c", PSConstants.NetworkController.user.ToString());
        json.AddField("a", PSConstants.ActionController.dailyPing2.ToString());
        ConnectionWrapper conn = ConnectionWrapper.Conn;
        conn.SendRequest("https://login.example:9007/login", json);
    }

    /// <summary>
    /// Resets the user.This will be used during first time or after logging out from facebook.
    /// </summary>
    public void ResetUser()
    {
        // Clears only these fields. syncId, trackingId, fbbid, lt, the hashes, deviceId and the
        // sync flags keep their values.
        refId = "";
        name = "";
        email = "";
        gender = "";
        fbId = "";
        created = "";
        deviceHash = "";
		appleid = "";
		googleid = "";
    }

    /// <summary>
    /// Updates the country.
    /// </summary>
    /// <param name="country">Country.</param>
    public void UpdateCountry(string country)
    {
        chosenCountry = country;
    }

	/// <summary>
    /// Updates the age range.
    /// </summary>
    /// <param name="minAge">Minimum age.</param>
    /// <param name="maxAge">Maximum age.</param>
    public void UpdateAgeRange(string minAge, string maxAge)
    {
        chosenMinAge = minAge;
        chosenMaxAge = maxAge;
    }

    public void generateTrackingRefId()
    {
		// Joins two random integers from separate ranges, each Base62-encoded, with a hyphen. Any
		// existing tracking id is overwritten.
		trackingId = Library.Base62.ToBase62(PSUtil.getRandomIntInRange(0, 916132831)) + "-" +
			Library.Base62.ToBase62(PSUtil.getRandomIntInRange(0, 14776335));
    }

    public bool IsCurrentUser(string refid)
    {
        // Compares through the SyncId getter, which may first load stored data for an old user.
        // The comparison is an exact, case-sensitive match, so null never matches an empty syncId.
        if (SyncId == refid)
        {
            return true;
        }
        else return false;
    }
    public static string oldRefId = "";
    public static string oldSyncId = "";
}
