/*
 * Keeps the player's friend data, built from the Facebook Graph friend list and a server friend
 * list, in static collections that every instance shares. On its first call with Facebook logged
 * in, SyncToServer only requests a token refresh. Later calls page through the Graph friends and
 * post to the server. HandleServerResponse merges the server's friends and matches them to the
 * Facebook friends by name or Facebook id, which yields the playing-friend refids. Completion is
 * signalled through the IsSynced setter, and the lists persist as "[*]"-joined strings.
 */
using Facebook.Unity;
using Library;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FriendsDataManager : PSGameManager.IGameData, PSGameManager.IRegistry, PSJobManager.IManager
{
  /// <summary>
  /// Refids from the server; psFriendsPlayerInfoMap maps refid to PlayerInfo, and fbPlayingFriends
  /// holds the refids matched to Facebook friends.
  /// </summary>
  public static List<string> psFriends = new List<string>();
  public static Dictionary<string, PlayerInfo> psFriendsPlayerInfoMap = new Dictionary<string, PlayerInfo>();
  public static List<PlayerInfo> fbPlayingFriendsInfo = new List<PlayerInfo>();
  public static List<string> fbPlayingFriends = new List<string>();
  /// <summary>
  /// Snapshot of fbPlayingFriends taken before each Graph fetch, used to restore on error and
  /// compared in SaveContent.
  /// </summary>
  private static List<string> oldFbPlayingFriends = new List<string>();
  public const string REFID = "refId";
  public const string FORCE = "force";
  public static FriendsDataManager FriendsDataManagerInstance;

  public const string PS_FRIENDS_RIDS = "psfriendsRids";
  public const string FB_ACCESS_TOKEN = "fbAccessToken";
  public const string PS_FRIENDS_ACTION = "sync2";
  public const string PS_FRIENDS_CONTROLLER = "psfriends";
  public const string ACTION = "a";
  public const string ACTION_SYNC = "sync";
  public const string DATA = "d";
  public const string FRIENDS = "Friends";
  public const string PLAYING_FRIENDS_RIDS = "playingFriendsRids";
  public const string PS_FRIENDS_PLAYER_INFO_LIST = "psFriendsPlayerInfoList";
  public const string DATA_FIELD_FB = "data";
  public const string PAGING_FIELD_FB = "paging";
  public const string CURSORS_FIELD_FB = "cursors";
  public const string NEXT_FIELD_FB = "next";
  public const string AFTER_FIELD_FB = "after";
  public const string NAME_FIELD_FB = "name";
  public const string ID_FIELD_FB = "id";
  public const string FB_FRIENDS_QUERY = "/me/friends";
  /// <summary>
  /// Paging URLs are built as PART1 + access token + "&amp;" + PART2 + after-cursor.
  /// </summary>
  public const string FB_FRIENDS_QUERY_PART1 = "/me/friends?access_Token=";
  public const string FB_FRIENDS_QUERY_PART2 = "pretty=0&limit=25&after=";
  
  private List<PSJobManager.IManager> dependencySet;

  /// <summary>
  /// Set on the first logged-in sync and never cleared here, so only one token refresh is
  /// requested.
  /// </summary>
  private bool isTokenRefreshed = false;
  private bool isSyncinProgress = false;
  private bool isSynced = false;

  public FriendsDataManager()
  {
    // The static handle points at the most recently constructed instance.
    FriendsDataManagerInstance = this;
    ProfileManager.addProfiles += new ProfileManager.AddProfiles(AddRefidsForProfileSync);
    PSEngineEvents.OnSyncToServer += new PSEngineEvents.SyncToServer(RequestServerSync);
  }

  private void AddRefidsForProfileSync()
  {
    // Deduplicates playing-friend refids, skipping any that the Util check rejects against the set
    // built so far, before handing them to the profile manager.
    HashSet<string> refIdsForProfileSync = new HashSet<string>();
    foreach (string friendRefId in fbPlayingFriends) {
      if (Util.IsStringEmptyOrPresentInHashSet(friendRefId, refIdsForProfileSync))
      {
        continue;
      }
      refIdsForProfileSync.Add(friendRefId);
    }
    
    if(ProfileManager.profileManager != null) {
      ProfileManager.profileManager.AddToProfilesToSync(refIdsForProfileSync);
    }else {
      PSGameUtil.LoggerError("FriendsDataManager", "Profile manager is null in AddRefidsForProfileSync");
    }
  }

  /// <summary>
  /// Runs on every OnSyncToServer event but acts only for this manager with forceSync false, so
  /// forced raises such as the one in MapPlayingAndPSFriends pass through here unused.
  /// </summary>
  private void RequestServerSync(PSGameManager.IGameData manager, bool forceSync = false) {
    if(manager == this && forceSync == false) {
      PSGameUtil.RequestedSyncToServer(this);
    }
  }

  public static HashSet<string> GetTopFriends(int friendCount) {
    return null;
  }

  public void RegisterComponent(List<string> fileNames, PSGameUtil.LoadContentActionType type, PSConstants.NetworkController controller, PSConstants.ActionController actionController)
  {
    PSGameUtil.MapComponentToContent(this, fileNames, type, controller, actionController);
  }

  public JSONObject SaveContent(int index)
  {
    JSONObject result = new JSONObject();
    result.AddField(PS_FRIENDS_RIDS, PSUtil.ConvertStringListToString(psFriends, "[*]"));
    // If a refetch found fewer playing friends than before, for example 2 against 3 saved, the
    // earlier list is saved instead.
    if(fbPlayingFriends.Count < oldFbPlayingFriends.Count) {
      result.AddField(PLAYING_FRIENDS_RIDS, PSUtil.ConvertStringListToString(oldFbPlayingFriends, "[*]"));
    }else {
      result.AddField(PLAYING_FRIENDS_RIDS, PSUtil.ConvertStringListToString(fbPlayingFriends, "[*]"));
    }
    result.AddField(PS_FRIENDS_PLAYER_INFO_LIST, PlayerInfo.SerializePlayerInfoList(psFriendsPlayerInfoMap));

    return result;
  }

  public void RestoreContent(JSONObject jObj, int index)
  {
    // Replaces the shared static lists outright; each field must be present in jObj.
    psFriends = PSUtil.ConvertStringToStringList(jObj.GetField(PS_FRIENDS_RIDS).str, "[*]");
    fbPlayingFriends = PSUtil.ConvertStringToStringList(jObj.GetField(PLAYING_FRIENDS_RIDS).str, "[*]");
    psFriendsPlayerInfoMap = PlayerInfo.DeserializePlayerInfoString(jObj.GetField(PS_FRIENDS_PLAYER_INFO_LIST).str);

    // Each restored playing refid must be a key in the map, since the indexer throws otherwise;
    // entries are appended without clearing the list.
    SetFbFriendsInfo();
  }

  /// <summary>
  /// Clears all state including the snapshot and returns an empty object.
  /// </summary>
  public JSONObject ResetContent()
  {
    JSONObject result = new JSONObject();
    psFriends = new List<string>();
    fbPlayingFriends = new List<string>();
    fbPlayingFriendsInfo = new List<PlayerInfo>();
    psFriendsPlayerInfoMap = new Dictionary<string, PlayerInfo>();
    oldFbPlayingFriends = new List<string>();
    return result;
  }

  void SetFbFriendsInfo() {
    foreach(string refid in fbPlayingFriends) {
      fbPlayingFriendsInfo.Add(psFriendsPlayerInfoMap[refid]);
    }
  }

  public void PostLoad()
  {
  }

  public void PreSave()
  {
  }

  public void SyncToServer(bool forceSync = false)
  {
    // First logged-in call: mark the connection status false and request a token refresh, doing
    // nothing else this time.
    if(isTokenRefreshed == false && Util.IsFbLoggedIn()) {
      isTokenRefreshed = true;
      ConnectionWrapper.Conn.SetConnectionStatus(this, false);
      FacebookWrappper.Wrappper.RefreshAccessToken(null);
    }else {
      // Without an initialized, logged-in Facebook session there is nothing to fetch, so the sync
      // completes at once.
      if(Facebook.Unity.FB.IsInitialized && Util.IsFbLoggedIn()) {
        GetPlayingFriends();
      }else {
        ConnectionWrapper.Conn.SetConnectionStatus(this, false);
        IsSynced = true;
      }

      // Sends a non-forced server request now; a successful Graph fetch later sends a forced one
      // as well.
      if(Util.IsFbLoggedIn()) {
        SyncPSFriends();
      }
    }
  }

  void SyncPSFriends(bool force = false) {
    JSONObject msg = new JSONObject();
    msg.AddField(REFID, User.UserInstance.PsId);
    msg.AddField(FB_ACCESS_TOKEN, User.UserInstance.FbAccessToken);
    // Sent as "True" or "False", the text of bool.ToString.
    msg.AddField(FORCE,force.ToString());
    ConnectionWrapper conn = ConnectionWrapper.Conn;
    conn.SendRequest("https://api.example:9001/rest", PS_FRIENDS_ACTION, PS_FRIENDS_CONTROLLER, msg, true);
  }


  public void HandleServerResponse(string data)
  {
    // Expects {"a":"sync","d":{"psfriends":"<JSON text>"}}, where the inner text has its
    // backslashes stripped and is then parsed again.
    JSONObject resJson = new JSONObject(data);
    string action = resJson.GetField(ACTION).str;
    if (action == ACTION_SYNC)
    {
      JSONObject jdata = resJson.GetField(DATA);
      string friendsJson = jdata.GetField(PS_FRIENDS_CONTROLLER).str;
      friendsJson = friendsJson.Replace(@"\", "");
      resJson = new JSONObject(friendsJson);
      string friends = resJson.GetField(FRIENDS).str;
      // Friends holds ";"-separated "fbId,refId,name" entries, for example "7,r1,Ann;8,r2,Bob". An
      // empty value skips the merge and the save, but the sync is still marked complete.
      if (friends != "")
      {
        string[] friendsList = friends.Split(';');
        List<PlayerInfo> serverPsFriendsInfoList = new List<PlayerInfo>();
        foreach (string friendEntry in friendsList)
        {
          string[] friendFields = friendEntry.Split(',');
          // Entries with fewer than three fields are skipped, and fields after the third are
          // ignored.
          if(friendFields.Length > 2) {
            string fbId = friendFields[0];
            string refId = friendFields[1];
            string friendName = friendFields[2];
            PlayerInfo info = new PlayerInfo(fbId, friendName, refId);
            serverPsFriendsInfoList.Add(info);
            // The first PlayerInfo stored for a refid is kept; later entries with the same refid
            // do not overwrite it.
            if (!psFriendsPlayerInfoMap.ContainsKey(refId))
            {
              psFriendsPlayerInfoMap.Add(refId, info);
            }
            if (!psFriends.Contains(refId))
            {
              psFriends.Add(refId);
            }
          }
        }

        MapPlayingAndPSFriends(serverPsFriendsInfoList);
        PSGameUtil.RequestSaveContent(this);
      }
      IsSynced = true;
    }
  }

  private void MapPlayingAndPSFriends(List<PlayerInfo> psFriendsList) {
    Dictionary<string, string> nameToRefId = new Dictionary<string, string>();
    Dictionary<string, string> fbIdToRefId = new Dictionary<string, string>();
    foreach(PlayerInfo info in psFriendsList) {
      // For a repeated name or Facebook id, the first server entry wins.
      if(!nameToRefId.ContainsKey(info.Name)) {
        nameToRefId.Add(info.Name, info.refId);
      }

      if(!fbIdToRefId.ContainsKey(info.FbId)) {
        fbIdToRefId.Add(info.FbId, info.refId);
      }
    }

    foreach(PlayerInfo fbPlayer in fbPlayingFriendsInfo) {
      string fbRefId = "";
      // A name match takes priority over a Facebook id match. For example, Facebook friend "Ann"
      // matches server entry "Ann" and so gets refid r1.
      if(nameToRefId.ContainsKey(fbPlayer.Name)) {
        fbRefId = nameToRefId[fbPlayer.Name];
      }else if(fbIdToRefId.ContainsKey(fbPlayer.FbId)) {
        fbRefId = fbIdToRefId[fbPlayer.FbId];
      }

      // Matches equal to the user's own SyncId are skipped; other matches set the refId on the
      // Facebook record and are added once to fbPlayingFriends.
      if(fbRefId != "" && User.UserInstance.SyncId.Equals(fbRefId) == false) {
        fbPlayer.refId = fbRefId;
        if(fbPlayingFriends.Contains(fbRefId) == false) {
          fbPlayingFriends.Add(fbRefId);  
        }
      }
    }

    // Raised as forced, so RequestServerSync ignores it for this manager.
    PSEngineEvents.RaiseSyncToServer(ProfileManager.profileManager, true);
  }

  public void GetPlayingFriends() {
    fbPlayingFriendsInfo.Clear();
    // Taken before the fetch so the error path and SaveContent can fall back to the prior list.
    oldFbPlayingFriends = new List<string>(fbPlayingFriends);
    Facebook.Unity.FB.API(FB_FRIENDS_QUERY, HttpMethod.GET, this.FriendListCallback);
  }

  void FriendListCallback(IResult result) {
    // On a Graph error, the snapshot is restored and the server is still asked to sync.
    if(result.Error != null) {
      fbPlayingFriends = new List<string>(oldFbPlayingFriends);
      SyncPSFriends(true);
    }else {
      JSONObject fbFriendResponse = new JSONObject(result.RawResult);
      // Each page appends its friends with an empty refid. A page with an empty data list ends the
      // chain without a server request.
      if(fbFriendResponse.GetField(DATA_FIELD_FB).list.Count > 0) {
          JSONObject pagingJsonObj = fbFriendResponse.GetField(PAGING_FIELD_FB);
          foreach(JSONObject friendJsonObj in fbFriendResponse.GetField(DATA_FIELD_FB).list) {
            PlayerInfo info = new PlayerInfo(friendJsonObj.GetField(ID_FIELD_FB).str, friendJsonObj.GetField(NAME_FIELD_FB).str,"");
            fbPlayingFriendsInfo.Add(info);
          }

          // While the response has a "next" link, the next page is requested with the "after"
          // cursor and handled by this same callback, so results accumulate across pages.
          if((pagingJsonObj != null) && pagingJsonObj.HasField(NEXT_FIELD_FB)) {
            string afterToken = pagingJsonObj.GetField(CURSORS_FIELD_FB).GetField(AFTER_FIELD_FB).str;
            Facebook.Unity.FB.API(FB_FRIENDS_QUERY_PART1 + User.UserInstance.FbAccessToken + "&" + FB_FRIENDS_QUERY_PART2 + afterToken, HttpMethod.GET, this.FriendListCallback);
          }else {
            // Last page reached: the accumulated Facebook friends are ready for matching when the
            // server responds.
            SyncPSFriends(true);
          }
      }
    }
  }

  public int FriendsCountToShow()
  {
    return fbPlayingFriends.Count;
  }

  public string TypeOfFriend(string refid)
  {
    string type = string.Empty;
    // "%BOT%" is a literal marker refid. A refid in the playing-friend list counts as a Facebook
    // friend, and anything else as random.
    if (refid.Equals("%BOT%"))
    {
      type = "multi_bot";
    }
    else if (fbPlayingFriends.Contains(refid))
    {
      type = "fb_friend";
    }
    else
    {
      type = "random";
    }
    return type;
  }

  /// <summary>
  /// True when TypeOfFriend returns one of the three listed bot labels.
  /// </summary>
  public bool CheckIfFriendBot(string refid)
  {
    string friendType = TypeOfFriend(refid);
    return friendType.Equals("solo") || friendType.Equals("multi_bot") || friendType.Equals("broadcast_bot");
  }

  public bool IsSyncinProgress
  {
    set
    {
      this.isSyncinProgress = value;
    }
    get
    {
      return this.isSyncinProgress;
    }
  }

  public bool IsSynced
  {
    set
    {
      // Acts only on a change, so setting true twice raises sync-complete once; setting false
      // clears the flag without raising anything.
      if (this.isSynced != value)
      {
        this.isSynced = value;
        if (value == true)
        {
          IsSyncinProgress = false;
          PSJobManager.RaiseSyncComplete(this);
        }
      }
    }
    get
    {
      return this.isSynced;
    }
  }

  public bool IsSyncComplete()
  {
    return isSynced;
  }

  public bool IsSyncInProgress()
  {
    return isSyncinProgress;
  }

  public void SyncProgress()
  {
    isSyncinProgress = true;
    // Uses the default forceSync of false, so the request reaches
    // PSGameUtil.RequestedSyncToServer.
    RequestServerSync(this);
  }

  public void ResetSyncComplete()
  {
    IsSynced = false;
    IsSyncinProgress = false;
  }

  public void Initialize()
  {
   
  }

  /// <summary>
  /// Null until SetDependency is called.
  /// </summary>
  public List<PSJobManager.IManager> GetDependency()
  {
    return dependencySet;
  }

  public void SetDependency(List<PSJobManager.IManager> dependencies)
  {
    dependencySet = dependencies;
  }
}
