/*
 * Caches profile data for other players and bots by refid, fetches missing or stale profiles from
 * the game server, and saves the cache through the game-data save and restore cycle. GetProfile
 * answers from the cache, builds bot profiles locally from Stat data, and otherwise asks the
 * server. Answers come back through HandleServerResponse and reach profileMap through
 * AddProfileToMap, which also stamps lastSyncTimeForProfile. SyncToServer runs a throttled batch
 * pass that rebuilds profilesToSync, prunes the cache to that set and requests whatever is stale.
 * On each day change, bot win and loss totals advance from their configured win percentage.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using static PSConstants;

public class ProfileManager : PSGameManager.IGameData, PSGameManager.IRegistry {
	//Managers
	public static ProfileManager profileManager;
	/// <summary>
	/// Keyed by refid and holding both player and bot profiles; saved under PROFILE_KEY.
	/// </summary>
	public Dictionary<string, ProfileData> profileMap = new Dictionary<string, ProfileData>();
	/// <summary>
	/// Time each refid was last filled in by AddProfileToMap. IsProfileRecentlySynced compares
	/// against it, and CleanupProfiles drops an entry together with its profile.
	/// </summary>
	Dictionary<string, long> lastSyncTimeForProfile = new Dictionary<string, long> ();
	public const string PROFILE_KEY = "profiles";
	/// <summary>
	/// Time of the last batch pass in SyncToServer, used to throttle the next pass by
	/// PROFILE_REQUEST_INTERVAL.
	/// </summary>
	long lastSyncTime = 0;
	long lastImpFieldsSyncTime = 0;
	/// <summary>
	/// Working set for one SyncToServer pass: it is cleared, refilled through addProfiles, used to
	/// prune profileMap, then filtered down to the refids actually requested.
	/// </summary>
	HashSet<string> profilesToSync = new HashSet<string> ();
    private BotStats _botStats;

    //should make profile request interval high enough to cover
    //for a game session
    const int PROFILE_SYNC_INTERVAL = 12 * SECONDS_IN_HOUR;
    const int PROFILE_REQUEST_INTERVAL = 10 * SECONDS_IN_MINUTES;

    //JSON Constants for Request - Response
    public const string RID = "rid";
	public const string RIDS = "rids";
	public const string LAST_SYNC_TIME = "lst";
	public const string LAST_SYNC = "ls";
	public const string LAST_IMP_FIELDS_SYNC = "lis";
    private bool botStatsUpdated = false;
    public bool BotStatsUpdated { get => botStatsUpdated; set => botStatsUpdated = value; }

    /// <summary>
    /// Invoked during SyncToServer after profilesToSync is cleared and before cleanup, so whatever
    /// its subscribers add decides which cached profiles survive and which get requested.
    /// </summary>
    public delegate void AddProfiles ();
	public static AddProfiles addProfiles;

	/// <summary>
	/// Sets the static instance and subscribes to the sync and day-change events, so constructing a
	/// second instance repoints profileManager and adds more handlers.
	/// </summary>
	public ProfileManager() {
		profileManager = this;
		PSEngineEvents.OnSyncToServer += RequestServerSync;
        _botStats = WordOnAssetLoader.instance.BotStatsScriptableObject;
        GameEvents.DayChangeEvent += UpdateBotStats;
    }

	/// <summary>
	/// Reacts only to sync events naming this manager with forceSave false; the manager is then
	/// handed to PSGameUtil.RequestedSyncToServer.
	/// </summary>
	void RequestServerSync(PSGameManager.IGameData manager, bool forceSave = false) {
		if (manager == this && forceSave == false) {
			PSGameUtil.RequestedSyncToServer (this);
		}
	}


	public static ProfileData GetProfileData(string refId) {
		return new ProfileData ("","","",-1);
	}

    //This method gets invoked at the times of Start of showing any entity's profile
    //In our case that would be the opponent's profile
	public ProfileData GetProfile(string refid, bool syncAll = false) {
		// The lookup order is current user, then cache, then a locally built bot profile; anything
		// else leaves currentPD null and starts a server request.
		ProfileData currentPD = null;
        //Check if it is current user
        if ((User.UserInstance != null) && (User.UserInstance.IsCurrentUser (refid) == true) && (Game.GameInstance != null)) {
			// The current user's profile is rebuilt from the running game on every call and is
			// never cached in profileMap.
			currentPD = new ProfileData ("","","",-1);
			currentPD.LoadFromCurrentGameCollection (Game.GameInstance);
		} else {
            //Check if profileData exists already
            if (profileMap.ContainsKey (refid) == true) {
				currentPD = profileMap [refid];
			}
			else {
                //if this is a bot 
                if (refid.Contains("%BOT%")) {
					// Bot profiles are cached even when no Stat entry matches, so later calls hit
					// the map instead of the server.
					currentPD = new ProfileData ("","","",-1);
					Stat botInfo = Stat.GetMultiBotInfo (refid);
					if (botInfo != null) {
						currentPD.InitializeBotProfile (botInfo);
					}
                    profileMap.Add(refid, currentPD);
				}
			}
		}
		// Only refids that are not bots and not cached get here. The caller receives null now, and
		// the profile arrives later through HandleServerResponse.
		if (currentPD == null) {
            //if we donot have the previous profile Data in this case, we request it from server
			if (syncAll == true) {
				// Raising the event with false routes back through RequestServerSync, which hands
				// this manager to PSGameUtil.RequestedSyncToServer.
				PSEngineEvents.RaiseSyncToServer (this, false);
			} else {
				// SyncSingleProfile itself skips refids synced within PROFILE_SYNC_INTERVAL.
				SyncSingleProfile (refid);
			}
		}

		return currentPD;
	}

	public void RegisterComponent(List<string> fileNames, PSGameUtil.LoadContentActionType type, NetworkController controller, ActionController actionController = ActionController.NONE) {
		PSGameUtil.MapComponentToContent (this, fileNames, type, controller, actionController);
	}

	/// <summary>
	/// Each profile is stored under its refid along with the three sync times, so restored data
	/// keeps its throttling state. The per-refid times are flattened with the [:] and [*]
	/// separators that RestoreContent parses back.
	/// </summary>
	public JSONObject SaveContent(int index) {
		JSONObject profileJson = new JSONObject ();

		try {
			JSONObject profileManagerJson = new JSONObject ();
			foreach (KeyValuePair<string, ProfileData> entry in profileMap) {
				profileManagerJson.AddField (entry.Key, entry.Value.SaveContent (true));
			}
			profileJson.AddField (PROFILE_KEY, profileManagerJson);
			profileJson.AddField (LAST_SYNC_TIME, PSUtil.ConvertAnyDictToString<string,long> (lastSyncTimeForProfile, "[:]", "[*]"));
			profileJson.AddField (LAST_SYNC, lastSyncTime.ToString());
			profileJson.AddField (LAST_IMP_FIELDS_SYNC, lastImpFieldsSyncTime.ToString());
		} catch (Exception ex) {
			PSGameUtil.LoggerError("ProfileManager", "Error in Saving content");
		}


		return profileJson;
	}

	public void RestoreContent(JSONObject jObj, int index) {
		try {
			if (jObj.HasField (PROFILE_KEY)) {
				JSONObject profileManagerJson = jObj.GetField (PROFILE_KEY);
				Dictionary<string, JSONObject> restoreProfileMap = profileManagerJson.ToDictionaryJson ();
				foreach (KeyValuePair<string, JSONObject> entry in restoreProfileMap) {
					ProfileData profileData = new ProfileData ("", "", "", -1);
					profileData.RestoreContent (entry.Value, true);
					AddProfileToMap(profileData);
				}
				// AddProfileToMap stamped each restored profile with the current time; the saved
				// per-refid times loaded here replace those stamps.
				lastSyncTimeForProfile = PSUtil.ConvertStringToLongValDictionary (jObj.GetField (LAST_SYNC_TIME).str, "[:]", "[*]");
				lastSyncTime = Convert.ToInt64 (jObj.GetField (LAST_SYNC).str);
				lastImpFieldsSyncTime = Convert.ToInt64 (jObj.GetField (LAST_IMP_FIELDS_SYNC).str);
			}
			// Runs even when no profiles were saved, but returns at once on an empty map;
			// otherwise every restored bot gets a fresh online roll.
			UpdateBotOnlineStatus(null);
		}
		catch(Exception ex) {
			FirebaseCrashlyticsManager.Log ("Profile Data Load Exception for Rid : " + User.UserInstance.SyncId + " is : " + ex.Message);
		}

	}
	/// <summary>
	/// Clearing lastSyncTime and every per-refid time means the next SyncToServer pass is not
	/// throttled and every profile counts as stale.
	/// </summary>
	public JSONObject ResetContent() {
        JSONObject jObj = new JSONObject ();
		profileMap = new Dictionary<string, ProfileData> ();
		profilesToSync = new HashSet<string> ();
		lastSyncTime = 0;
		botStatsUpdated = false;
		lastImpFieldsSyncTime = 0;
		lastSyncTimeForProfile = new Dictionary<string, long> ();
		return jObj;
	}

	public void PostLoad() {
	}

	public void PreSave() {
	}

	/// <summary>
	/// Sends one request for a single refid using the getSingleOnlineStatus action; a null, empty
	/// or recently synced refid sends nothing.
	/// </summary>
	public void SyncSingleProfile(string refId) {
        if (!string.IsNullOrEmpty(refId) && !IsProfileRecentlySynced(refId))  {
        JSONObject reqJson = new JSONObject ();
		reqJson.AddField (RID, refId);
		JSONObject sendData = new JSONObject ();
        sendData.AddField("d", reqJson);
        sendData.AddField ("c", NetworkController.game.ToString ());
		sendData.AddField ("a", ActionController.getSingleOnlineStatus.ToString ());
		ConnectionWrapper.Conn.SendRequest ("https://game-api.example:13020/rest", sendData);	
		}
	}


	/// <summary>
	/// Unless forced, a pass runs only once PROFILE_REQUEST_INTERVAL has passed since lastSyncTime.
	/// For example, with an interval of 600, lastSyncTime 1000 and now 1500, the pass is skipped; a
	/// clock behind lastSyncTime also skips it.
	/// </summary>
	public void SyncToServer(bool forceSync = false) {
		long currentTs = PSUtil.GetCurrentTimestamp ();
		if (forceSync == false && (currentTs < lastSyncTime || currentTs - lastSyncTime < PROFILE_REQUEST_INTERVAL)) {
			return;
		}

		// The time is stamped before any request goes out, so the throttle applies even if no
		// profile ends up requested.
		lastSyncTime = PSUtil.GetCurrentTimestamp ();
		profilesToSync.Clear ();

		if(addProfiles != null)
			addProfiles ();

		// Cleanup must come before filtering. Recently synced refids are still in the set here, so
		// their cached profiles survive; filtering first would drop them from the set and then
		// from the map. Any cached profile the subscribers did not add, bots included, is removed.
		CleanupProfiles ();
		FilterProfilesToSync ();
		if (profilesToSync.Count > 0) {
			SendMultipleProfilesSyncRequests (profilesToSync);
		}
	}

    /// <summary>
    /// Joins refids with commas into requests that use the getOnlineStatus action. The same reqJson
    /// is reused, and SetField replaces its rids value for each batch.
    /// </summary>
    public void SendMultipleProfilesSyncRequests (HashSet<string> rids) {
		JSONObject reqJson = new JSONObject ();
		string ridsAppended = null;
		int ridCount = 0;
		for (int i = 0; i < rids.Count; i++) {
			string rid = rids.ElementAt (i);
			ridCount++;
			if (ridsAppended == null) {
				ridsAppended = rid;
			} else {
				ridsAppended += "," + rid;
			}
			// Flushes when ridCount+1 is a multiple of 20 or at the last refid. The first batch holds 19
			// refids and later ones hold 20, e.g. 45 refids go out as 19, 20 and 6.
			if ((ridCount + 1) % 20 == 0 || i == rids.Count - 1) {
				if (ridsAppended != null) {
					reqJson.SetField (RIDS, ridsAppended);

					JSONObject sendData = new JSONObject ();
					sendData.AddField ("d", reqJson);
					sendData.AddField ("c", NetworkController.game.ToString ());
					sendData.AddField ("a", ActionController.getOnlineStatus.ToString ());
					ConnectionWrapper.Conn.SendRequest ("https://game-api.example:13020/rest", sendData);
				}
				Debug.LogWarning ("Syncing refids: " + ridsAppended);
				ridsAppended = null;
			}
		}
	}

	/// <summary>
	/// Answers to both request kinds arrive here and are told apart by the a field; a false s flag
	/// stops before any parsing.
	/// </summary>
	public void HandleServerResponse(string data) {
		JSONObject responseJson = new JSONObject (data);
		if (responseJson.GetField ("s").b == false) {
			PSGameUtil.LoggerError("ProfileManager", "Error in HandleServer Response");
			return;
		}
		try {
			ActionController action;
			string actionStr = responseJson.GetField ("a").str;
			Enum.TryParse<ActionController> (actionStr, out action);
			JSONObject returnDataJson = responseJson.GetField ("d");
			switch (action) {
			case ActionController.getOnlineStatus:
				string profilesData = returnDataJson.GetField ("games").str;
				if (string.IsNullOrEmpty (profilesData)) {
					return;
				}	
				// The batch answer is one string of profile JSON objects separated by semicolons.
				// Backslashes are stripped from each object before parsing, and each parsed
				// profile is upserted and time-stamped.
				List<string> profileJsonList = profilesData.Split (';').ToList ();
				foreach(string profileJsonString in profileJsonList){
					ProfileData profileData = new ProfileData("", "", "",-1);
					JSONObject itemJson = new JSONObject(profileJsonString.Replace("\\", ""));
					profileData.SetProfileData(itemJson);
					AddProfileToMap (profileData);
				}
				break;
			case ActionController.getSingleOnlineStatus:
				// An empty single answer returns inside the try block, so, as with an empty batch
				// answer, no save is requested.
				JSONObject profileJson = returnDataJson.GetField ("game");
				if (string.IsNullOrEmpty (profileJson.str)) {
					return;
				}
				JSONObject itemJsonSingle = new JSONObject(profileJson.str.Replace("\\", ""));
				ProfileData profileDataSingle = new ProfileData("", "", "",-1);
				profileDataSingle.SetProfileData(itemJsonSingle);
				AddProfileToMap(profileDataSingle);
				break;
			}
            //if we do get a successfull response, save content
			PSGameUtil.RequestSaveContent (this, false);
		} catch (Exception e) {
			PSGameUtil.LoggerError("ProfileManger::HandleServerResponse", "Error decoding response data");
		}
	}

	/// <summary>
	/// True for the current user, for a cached refid, or for a refid that FriendsDataManager
	/// reports as a friend bot, even if that bot is not cached yet.
	/// </summary>
	public bool CheckIfProfileExists(string refid) {
		if (User.UserInstance.IsCurrentUser (refid)) {
			return true;
		} else {
			if (profileMap.ContainsKey (refid) == true) {
				return true;
			} else if (FriendsDataManager.FriendsDataManagerInstance.CheckIfFriendBot(refid) == true) {
				return true;
			} else {
				return false;
			}
		}
	}

	/// <summary>
	/// Merges refids into the current pass's set; duplicates have no effect.
	/// </summary>
	public void AddToProfilesToSync(HashSet<string> refidsSet) {
		foreach (string refId in refidsSet) {
			if (profilesToSync.Contains (refId) == false) {
				profilesToSync.Add (refId);
			}
		}
	}
	/// <summary>
	/// Removals are collected first because a HashSet cannot be changed while it is being
	/// enumerated.
	/// </summary>
	public void FilterProfilesToSync() {
		List<string> profilesTobeRemoved = new List<string> ();
		foreach (string refId in profilesToSync) {
            //filter out bots and ones that are recently synced
            //there is no point syncing them
            if (Util.IsBotRefid(refId) || IsProfileRecentlySynced(refId)) {
				profilesTobeRemoved.Add (refId);
			}
		}

		foreach (string refId in profilesTobeRemoved) {
			profilesToSync.Remove (refId);
		}
	}
	/// <summary>
	/// Uses the same two-step removal as FilterProfilesToSync, and also drops the sync time of each
	/// removed refid.
	/// </summary>
	public void CleanupProfiles() {
		List<string> profilesTobeRemoved = new List<string> ();
		foreach(KeyValuePair<string, ProfileData> entry in profileMap) {
			if (profilesToSync.Contains (entry.Key) == false) {
				profilesTobeRemoved.Add (entry.Key);
			}
		}
		foreach (string refId in profilesTobeRemoved) {
			profileMap.Remove (refId);
			if (lastSyncTimeForProfile.ContainsKey (refId) == true) {
				lastSyncTimeForProfile.Remove (refId);
			}
		}
	}
	/// <summary>
	/// The window is inclusive, so a refid stamped exactly PROFILE_SYNC_INTERVAL ago still counts
	/// as recent; a refid that was never stamped is always stale.
	/// </summary>
	public bool IsProfileRecentlySynced(string refId) {
		if (lastSyncTimeForProfile != null && lastSyncTimeForProfile.ContainsKey(refId) == true) {
			long ts = PSUtil.GetCurrentTimestamp ();
			if (ts - lastSyncTimeForProfile[refId] <= PROFILE_SYNC_INTERVAL) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// An upsert that also refreshes the refid's sync time, which is what makes
	/// IsProfileRecentlySynced and FilterProfilesToSync skip the refid afterwards.
	/// </summary>
	public void AddProfileToMap(ProfileData profile) {
		if (profileMap.ContainsKey (profile.RefId) == false) {
			profileMap.Add (profile.RefId, profile);
		}
		else {
			profileMap[profile.RefId] = profile;
		}
		if (lastSyncTimeForProfile.ContainsKey (profile.RefId) == false) {
			lastSyncTimeForProfile.Add (profile.RefId, PSUtil.GetCurrentTimestamp());
		}
		else {
			lastSyncTimeForProfile[profile.RefId] = PSUtil.GetCurrentTimestamp();
		}
	}

	/// <summary>
	/// Produces refid:wins:losses for each key containing %BOT%, joined by commas, e.g.
	/// "a%BOT%:12:8,b%BOT%:3:5"; the result is empty when no bot is cached.
	/// DecodeDownloadedBotStats reads the same format.
	/// </summary>
	public string GetBotStatsString() {
		string botStatsString = "";
		foreach (string refId in profileMap.Keys) {
			if (refId.Contains ("%BOT%") == true) {
				ProfileData profile = profileMap [refId];
				if (botStatsString != "") {
					botStatsString += ",";
				}
				botStatsString += profile.RefId + ":" + profile.TotalWins + ":" + profile.TotalLosses;

			}
		}
		return botStatsString;
	}

	/// <summary>
	/// Each entry needs at least three colon-separated parts with integer wins and losses. A bot
	/// that is missing is first created from Stat data; the downloaded totals then overwrite the
	/// local ones.
	/// </summary>
	public void DecodeDownloadedBotStats(string botStatsString) {
		string[] botStats = botStatsString.Split (',');
		foreach (string botStat in botStats) {
			string[] botStatsArr = botStat.Split (':');
			string refId = botStatsArr [0];
			int wins = Convert.ToInt32(botStatsArr [1]);
			int losses = Convert.ToInt32(botStatsArr [2]);
			if (profileMap.ContainsKey (refId) == false) {
				ProfileData profile = new ProfileData ("", "", "", -1);
				Stat botInfo = Stat.GetMultiBotInfo (refId);
				if (botInfo != null) {
					profile.InitializeBotProfile (botInfo);
				}
				profileMap.Add (refId, profile);
			}
			profileMap [refId].TotalWins = wins;
			profileMap [refId].TotalLosses = losses;
		}
		PSGameUtil.RequestSaveContent (this, false);
	}

    // Updates bot stats when day changes
    private void UpdateBotStats() {
        // Do nothing if players map is empty or null
        if (profileMap == null || profileMap.Count <= 0) { return; }

        ProfileData profile;

        // A result of zero or less leaves every bot untouched and skips the save.
        int daysPassed = Game.GameInstance.CalculateDaysPassed();

        if (daysPassed <= 0) { return; }

        int daysWon, newWins, newLosses, originalWinPercentage;

        // Get clone of keys as wresults profile wins any losses are used while iterating
        // So it throws error
         List<string> playerRefIds = new List<string>(profileMap.Keys);

       foreach (var refId in playerRefIds) 
       {
             // Not doing for players as it is already getting updated in Profile Data update 
             // Do only for bots other would get overriden by sync
             if (Util.IsBotRefid(refId))
             {
                // The bot is already in profileMap, so GetProfile returns the cached entry without
                // a server call.
                profile = GetProfile(refId);
                // Find max days won 
                Stat botInfo = Stat.GetMultiBotInfo(refId);
                if (botInfo == null) { continue; }
                originalWinPercentage = botInfo.winPercentage;
                // Integer math, e.g. 3 days at 60% gives 180/100 = 1 win and 2 losses.
                daysWon = daysPassed * originalWinPercentage / 100;
                newLosses = daysPassed - daysWon;

                if (profile != null) {
                   // Check if current win percenatge is playing to increase already generated win % 
                    int currentWinPercentage = (profile.TotalWins + daysWon) * 100 / (profile.TotalWins + profile.TotalLosses + daysPassed);
                    // With 10 wins and 10 losses, the ratio is (10+1)*100/23 = 47, which is below
                    // 60 - 5 = 55, so one loss becomes a win: the totals go to 12 and 11.
                    if (currentWinPercentage < originalWinPercentage - winPercentageRange) {
                        daysWon++;
                        newLosses--;
                    }
                    newWins = profile.TotalWins + daysWon;
                    newLosses = profile.TotalLosses + newLosses;
                    profile.TotalWins = newWins;
                    profile.TotalLosses = newLosses;
                    profileMap[refId] = profile;
                }
             }
        }

        botStatsUpdated = true;
        PSGameUtil.RequestSaveContent(this, false);
    }

    /// <summary>
    /// A null or empty refid rolls every bot against Runtime.BotOnlinePercentage; a given refid
    /// marks just that cached bot online. Both paths only set IsBotOnline to true and never clear
    /// it.
    /// </summary>
    public void UpdateBotOnlineStatus(string refId) {
        // Do nothing if players map is empty or null
        if (profileMap == null || profileMap.Count <= 0) { return; }
        if (string.IsNullOrEmpty(refId)) {
            ProfileData profile;
            int botOnlinePercentage = Runtime.BotOnlinePercentage;
            foreach (string profileId in new List<string>(profileMap.Keys)) {
                //skip player profiles
                if (profileId.Contains("%BOT%") == true) {
                    int random = PSUtil.getRandomIntInRange(0, 100);
                    profile = profileMap[profileId];
                    if (random < botOnlinePercentage) {
                        profile.IsBotOnline = true;
                    }
                    profileMap[profileId] = profile;
                }   
            }
        } else {
            //only update particular refId
            if (profileMap.ContainsKey(refId) && refId.Contains("%BOT%") == true) {
                ProfileData profile = profileMap[refId];
                profile.IsBotOnline = true;
                profileMap[refId] = profile;
            } 
        }

        botStatsUpdated = true;
        PSGameUtil.RequestSaveContent(this, false);
    }

    /// <summary>
    /// Tolerance in percentage points below a bot's configured win percentage before UpdateBotStats
    /// adds an extra win.
    /// </summary>
    const int winPercentageRange = 5;
}
