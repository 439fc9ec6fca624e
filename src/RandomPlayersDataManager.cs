/*
 * Fetches a list of matching players from the game server, keeps them in bestMatchList by refid,
 * saves them, and builds a 30-entry opponent list. That list mixes recently synced friends, server
 * players close to the user's average word score, and random bots. Initialize has to run first,
 * since SyncToServer returns at once while game or user is null. Sync state is reported to
 * PSJobManager through IsSynced. HandleServerResponse also feeds every received player into
 * ProfileManager's cache.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

using static PSConstants;

public class RandomPlayersDataManager : PSGameManager.IGameData, PSGameManager.IRegistry, PSJobManager.IManager {
    // Singleton object
	public static RandomPlayersDataManager instance;
    public static Game gameInstance;

    // Internal data references
    Game game;
    User user;
    ProfileManager profileManager;

    /// <summary>
    /// Time the last response was handled; new requests are skipped within an hour of it unless
    /// forced.
    /// </summary>
    long lastBestMatchSync = 0;

    /// <summary>
    /// Server players by refid, restored from save and refreshed by each response; this class
    /// replaces entries but never removes them.
    /// </summary>
    Dictionary<string, ProfileData> bestMatchList;

    BotStats listOfBots;

    // Sync related properties
        #region Sync Related Properties
        bool isSyncinProgress = false;
        bool isSynced = false;

        public bool IsSyncComplete()
        {
            return isSynced;
        }

        public bool IsSyncinProgress
        {
            get { return isSyncinProgress; }
            set
            { isSyncinProgress = value; }
        }

        public bool IsSyncInProgress()
        {
            return IsSyncinProgress;
        }

        /// <summary>
        /// Raises the sync event with true, which this class's own RequestServerSync ignores.
        /// </summary>
        public void SyncProgress()
        {
            PSEngineEvents.RaiseSyncToServer(this, true);
        }

        /// <summary>
        /// Turning IsSynced back to false raises no event, because its setter reports only a change
        /// to true.
        /// </summary>
        public void ResetSyncComplete()
        {
            IsSynced = false;
            IsSyncinProgress = false;
        }

        public void Initialize()
        {
            user = User.UserInstance;
            game = Game.GameInstance;
            profileManager = ProfileManager.profileManager;
            bestMatchList = new Dictionary<string, ProfileData>();
            listOfBots = WordOnAssetLoader.instance.BotStatsScriptableObject;
        }
        List<PSJobManager.IManager> dependencySet;

        public void SetDependency(List<PSJobManager.IManager> dependencies)
        {
            dependencySet = dependencies;
        }


        /// <summary>
        /// Only a change of value does anything. Turning true clears the in-progress flag and tells
        /// PSJobManager this manager is done.
        /// </summary>
        public bool IsSynced
        {
            get { return isSynced; }
            set
            {
                if (isSynced != value)
                {
                    isSynced = value;
                    if (value == true)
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
        #endregion

    public class MatchMakingData: ScriptableObject {
        public MatchMakingData() {

        }
    }

    public RandomPlayersDataManager() {
        instance = this;
        gameInstance = Game.GameInstance;
		PSEngineEvents.OnSyncToServer += RequestServerSync;
    }

	void RequestServerSync(PSGameManager.IGameData manager, bool forceSync = false) {
		if (manager == this && forceSync == false) {
			PSGameUtil.RequestedSyncToServer (this);
		}
	}

    /// <summary>
    /// The profiles field is written only when there is at least one player, and RestoreContent
    /// checks for that field.
    /// </summary>
    public JSONObject SaveContent(int index) {
		JSONObject contentSave = new JSONObject ();
		JSONObject profilesJson = new JSONObject ();
		try {
			if (bestMatchList.Count > 0) {
				foreach (KeyValuePair<string, ProfileData> unit in bestMatchList) {
					profilesJson.AddField (unit.Key, unit.Value.SaveContent (true));
				}
			}
			if (profilesJson.Count > 0) {
				contentSave.AddField ("profiles", profilesJson);
			}
		} catch (Exception ex) {
			PSGameUtil.LoggerError ("RandomPlayersDataManager", "Error in saving content to local" + ex);
		}
		return contentSave;
	}

	/// <summary>
	/// Restored players go only into bestMatchList and are not added to ProfileManager's cache.
	/// </summary>
	public void RestoreContent(JSONObject jObj, int index) {
		try {
			if (jObj.HasField ("profiles")) {
				JSONObject profilesJson = jObj.GetField ("profiles");
				Dictionary<string, JSONObject> restoreProfileMap = profilesJson.ToDictionaryJson ();
				foreach (KeyValuePair<string, JSONObject> unit in restoreProfileMap) {
					ProfileData profileData = new ProfileData ("", "", "", -1);
					profileData.RestoreContent (unit.Value, true);
					AddProfileToBestMatch (profileData);
				}
			}
        } catch (Exception ex) {
			PSGameUtil.LoggerError ("RandomPlayersDataManager", "Error in restoring content from local" + ex);
		}
	}
	public JSONObject ResetContent() {
		return new JSONObject ();
	}

	/// <summary>
	/// Within the hour, the cached list is reused and the manager marks itself synced without
	/// sending a request.
	/// </summary>
	public void SyncToServer(bool forceSync = false) {
		if (game == null || user == null || isSyncinProgress == true) return;
		try {
			isSyncinProgress = true;
			long currentTimestamp = PSUtil.GetCurrentTimestamp ();
            //if sync is forcible or players refreshed app after 1 hour
			if (forceSync == true || currentTimestamp - lastBestMatchSync > SECONDS_IN_HOUR) {
				isSyncinProgress = true;
				JSONObject req = new JSONObject ();

				JSONObject bmRequest = new JSONObject ();
				// The request carries the user info plus country and average word score, which the
				// server can use to match players.
				bmRequest = User.UserInstance.GetUserInfo (bmRequest);
				bmRequest.AddField ("co", game.Country);
				bmRequest.AddField ("aws", game.GetAverageWordScore().ToString());

				req.AddField("c", NetworkController.game.ToString());
				req.AddField("a", ActionController.RandomPlayers.ToString ());
				req.AddField ("d", bmRequest);
				ConnectionWrapper.Conn.SendRequest ("https://game-api.example:13020/rest", req);
            } else { 
                IsSynced = true; 
            }
		} catch (Exception e) {
			PSGameUtil.LoggerError ("RandomPlayersDataManager", "Error in sending request for best m" + e);
		}

	}

	public void HandleServerResponse(string data) {
		if (profileManager == null)
			return;

		try {
			JSONObject responseJson = new JSONObject(data);
			// Stamped before the success check, so a failed answer still delays the next unforced
			// request by an hour.
			lastBestMatchSync = PSUtil.GetCurrentTimestamp ();
			if (responseJson.GetField ("s").b == true) {
				JSONObject returnDataJson = responseJson.GetField ("d");
				// A data payload that prints as null ends the sync without touching either list.
				if (returnDataJson.ToString () == "null") {
					IsSynced = true;
					return;
				}
				string players = returnDataJson.GetField ("plArr").str;
				// Players arrive as one semicolon-separated string of JSON objects with
				// backslashes stripped; each is upserted both here and in ProfileManager.
				List<string> playerEntries = players.Split (';').ToList ();
				foreach(string playerEntry in playerEntries){
					ProfileData profileData = new ProfileData("", "", "",-1);
					JSONObject itemJson = new JSONObject(playerEntry.Replace("\\", ""));
					profileData.SetProfileData(itemJson);
					profileManager.AddProfileToMap (profileData);
					AddProfileToBestMatch (profileData);
				}
			}
			MakeBestMatchList ();
			IsSynced = true;
			PSGameUtil.RequestSaveContent (this, false);
		} catch (Exception e) {
			PSGameUtil.LoggerError ("RandomPlayersDataManager", "Error in receiving best match list" + e);
		}


	}
    void AddProfileToBestMatch(ProfileData profileData) {
		if (bestMatchList.ContainsKey (profileData.RefId) == false) {
			bestMatchList.Add (profileData.RefId, profileData);
		} else {
			bestMatchList [profileData.RefId] = profileData;
		}
	}

	/// <summary>
	/// Returns an empty list when game, bot stats or the profile manager is missing. Otherwise it
	/// takes up to 3 friends, then server players up to a cap, fills the rest with random bots up
	/// to 30, and shuffles the result.
	/// </summary>
	public List<ProfileData> MakeBestMatchList()
	{
		var allPlayers = bestMatchList.Values.ToList<ProfileData>();
		List<ProfileData> opponents = new List<ProfileData>();

        if (game == null || listOfBots == null || profileManager == null) {
			return opponents;
		}

		HashSet<string> opponentRefids = new HashSet<string>();
		List<ProfileData> opForceSelectList = new List<ProfileData>();

		int forceSelectCount = 0;

        //share of bots in the list shrinks as the player plays more turns
        float botRatio = 0.7f;
        // For example, a TotalTurnCount of 20 gives a ratio of 0.5, so maxServerPlayers =
        // (int)(0.5 * 30) = 15.
        if (game.TotalTurnCount <= 10) {
            botRatio = 0.7f;
        } else if (game.TotalTurnCount < 30) {
            botRatio = 0.5f;
        } else if (game.TotalTurnCount < 60) {
            botRatio = 0.3f;
        } else {
            botRatio = 0.1f;
        }
        int maxServerPlayers = (int)((1f - botRatio) * 30f);

		// Only friends whose profile is cached and whose LastSync falls within the last week
		// qualify; for an uncached friend, GetProfile returns null and may start a single-profile
		// request.
		for (int i = 0; i < FriendsDataManager.fbPlayingFriends.Count && forceSelectCount < 3; i++) {
			ProfileData pd = profileManager.GetProfile (FriendsDataManager.fbPlayingFriends [i], false);
			if (pd != null) {
				if (pd.LastSync > PSUtil.GetCurrentTimestamp () - SECONDS_IN_WEEK) {
					opForceSelectList.Add (pd);
					forceSelectCount++;
				}
			}
		}

		int friendIndex = 0;
		int opListLen = opForceSelectList.Count;
		int friendsAdded = 0;

        //OP Recently synced 
		for (friendsAdded = 0; friendsAdded < 3;) {
			if(friendIndex >= opListLen) {
				break;
			} else if(friendIndex < opListLen) {
				string friendRefId = opForceSelectList [friendIndex].RefId;
				if (opponentRefids.Contains (friendRefId) == false) {
					opponents.Add (opForceSelectList [friendIndex]);
					opponentRefids.Add (friendRefId);
					friendIndex++;
					friendsAdded++;
				} else {
					friendIndex++;
				}
			}
		}

        //add players from server based on the average word score
        int averageWordScore = game.GetAverageWordScore();
        // The cap counts friends already added, so 3 friends and a cap of 15 leave room for 12
        // server players. With an average of 40 and a bucket of 5, scores from 35 to 45 inclusive
        // qualify.
        foreach (ProfileData player in allPlayers) {
            // Only players whose score is within the bucket of the user's score are taken.
            if (averageWordScore >= 0 && player.AvgWordScore >= 0 && (player.AvgWordScore <= averageWordScore + Runtime.BmScoreBucket && player.AvgWordScore >= averageWordScore - Runtime.BmScoreBucket)) {
                opponents.Add(player);
                if (opponents.Count >= maxServerPlayers) {
                    break;
                }
            }
        }

        // Find remaining player count required to complete best match list
        int remainingPlayersCount = 30 - opponents.Count;

        // Select remaining random bots from listOfBots
		HashSet<int> botsUsedFromBotList = new HashSet<int> ();
        if (remainingPlayersCount > 0) {
			int botsAdded = 0;
            int botsUsedIndex = 0;
			while (botsAdded < remainingPlayersCount && botsUsedIndex != -1) {
				List<int> selectedIndexes = new List<int> ();
				Stat botStat = listOfBots.stats[botsUsedIndex];
				// Index 0 is tried first. After that, random indexes not yet tried in this round
				// are drawn until one is unused and its refid is not the bare %BOT% entry; -1
				// means every index was tried.
				while (botsUsedIndex != -1 && (botsUsedIndex == listOfBots.stats.Count || botStat.refId == "%BOT%" || botsUsedFromBotList.Contains(botsUsedIndex))) {
					botsUsedIndex = Util.RandomIntExcept (listOfBots.stats.Count, selectedIndexes);
					selectedIndexes.Add (botsUsedIndex);
					if (botsUsedIndex != -1) {
						botStat = listOfBots.stats[botsUsedIndex];
					}
				}
				// When no usable bot is left, the list ends up shorter than 30.
				if (botsUsedIndex == -1) {
					Debug.LogError ("Breaking the loop as no entry is left to be considered");
					break;
				}

				// GetProfile builds and caches the bot's profile locally, so no server request is
				// made here.
				ProfileData botPD = profileManager.GetProfile (botStat.refId, false);
				opponents.Add (botPD);
				botsAdded++;
				botsUsedFromBotList.Add (botsUsedIndex);
			}
        }

        //shuffling sorted lists to randomize results so that they'll be a collage of various bots
        //with differentiations
        PSUtil.Shuffle<ProfileData>(opponents);
        return opponents;
    }

    /// <summary>
    /// Returns the raw cached server players, without the score filter, friends or bots.
    /// </summary>
    public List<ProfileData> GetRandomPlayersFromServer()
    {
		return this.bestMatchList.Values.ToList<ProfileData>();

	}

	public void PreSave() {
	}

	public void PostLoad() {
	}

	public void RegisterComponent(List<string> fileNames, PSGameUtil.LoadContentActionType type, NetworkController controller, ActionController action) {
		PSGameUtil.MapComponentToContent (this, fileNames, type, controller, action);
	}
}
