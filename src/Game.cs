/*
 * Keeps the local player's profile and lifetime statistics, turns them into a flat JSON object of
 * string fields for saving and server upload, and reads that object back either from local storage
 * or from the server's sync reply. Gameplay code calls the Update methods after turns, game
 * creation and game completion; each one changes counters, then raises a sync-to-server event and
 * requests a local save. Server replies arrive in HandleServerResponse, which loads the data,
 * marks the instance synced and saves again. Initialize must run before content is restored, since
 * it replaces the collections that decoding fills. Bot win/loss stats travel separately as a text
 * file, uploaded on save and downloaded when the server reports that it is ahead.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Text;
using UnityEngine;
using Firebase.Database;
using UnityEngine.Purchasing;
using DG.Tweening;

public class Game : PSGameManager.IGameData, PSJobManager.IManager {
	#region PSJobManager.IManager implementation
	/// <summary>
	/// Dependencies handed in by the job manager through SetDependency and returned unchanged by
	/// GetDependency; nothing else in this class reads them.
	/// </summary>
	List<PSJobManager.IManager> dependencySet;
	#endregion

	/// <summary>
	/// Set by SyncProgress, and cleared by ResetSyncComplete and whenever IsSynced turns true.
	/// </summary>
	bool isSyncinProgress = false;
	bool isSynced = false;
	bool isPayer = false;
	#region public methods
	public enum LEVEL {LEVEL1=0, LEVEL2=1, LEVEL3=2, LEVEL4=3, LEVEL5=4};
	
	public bool IsSyncComplete () {
		return isSynced;
	}

	public bool IsSyncinProgress {
		get {
			return isSyncinProgress;
		}
		set {
			isSyncinProgress = value;
		}
	}

	public bool IsSyncInProgress () {
		return IsSyncinProgress;
	}
	
	/// <summary>
	/// Marks a sync as running and raises the sync event with the force flag set. The handler
	/// registered in the constructor ignores forced events, so this call does not reach
	/// PSGameUtil.RequestedSyncToServer through that handler.
	/// </summary>
	public void SyncProgress () {
		IsSyncinProgress = true;
		PSEngineEvents.RaiseSyncToServer(this, true);
	}

	/// <summary>
	/// Clears both flags so a later sync reply can set IsSynced again. The IsSynced setter acts
	/// only on a change, so without this reset a second true would not raise the completion event.
	/// </summary>
	public void ResetSyncComplete () {
		IsSynced = false;
		IsSyncinProgress = false;
	}

	/// <summary>
	/// Replaces WowMoments and UniqueWordsFormed with empty collections and takes the shared
	/// ProfileManager. Calling it after RestoreContent or a sync reply discards the decoded wow
	/// moments and words. Until it runs, profileManager is null, so bot-stat upload and the
	/// download callback do nothing.
	/// </summary>
	public void Initialize () {
		WowMoments = new Dictionary<WowMomentType, int>();
		UniqueWordsFormed = new List<int>();
    this.profileManager = ProfileManager.profileManager;
	}

	public void SetDependency (List<PSJobManager.IManager> dependencies) {
		dependencySet = dependencies;
	}

	public bool IsSynced {
		get {
			return isSynced;
		}
		// Acts only when the value changes. Turning true clears the in-progress flag and raises
		// PSJobManager's sync-complete event; turning false just records it.
		set {
			if (isSynced != value) {
				isSynced = value;
				if(value){
					IsSyncinProgress = false;
					PSJobManager.RaiseSyncComplete(this);
				}
			}
		}
	}

  public List<PSJobManager.IManager> GetDependency () {
		return dependencySet;
	}
  #endregion

	public string RefId {get; set;}
  int _totalTurnCount;
	public int TotalTurnCount {
		get {return _totalTurnCount;}
		// Every assignment raises OnMovePlayed, including loads from SetGameData. The best-match
		// list is rebuilt only when the old value is exactly 10, 30 or 60 and the new value is
		// larger. Going from 10 to 11 rebuilds it; going from 9 to 10 does not, and neither does a
		// load that jumps from 0 to 40.
		set{
			bool rebuildBestMatches = false;
			if(_totalTurnCount==10 || _totalTurnCount==30 ||_totalTurnCount == 60){
				if(value > _totalTurnCount){
					rebuildBestMatches = true;
				}
			}
			_totalTurnCount = value;
			GameEvents.RaiseOnMovePlayed();
			if(rebuildBestMatches && _totalTurnCount>0){
				RandomPlayersDataManager.instance.MakeBestMatchList();
			}
		}
	}

	public bool IsPayer{
		get{
			return isPayer;
		}
		set{
			isPayer = value;
		}
	}

	string name;
	public string Name {
		get {
			return name;
		}
		set {
			name = value;
		}
	}
	string _firstName;
	public string FirstName {
		get {
			return _firstName;
		}
		set {
			_firstName = value;
		}
	}
	string _lastName;
	public string LastName {
		get {
			return _lastName;
		}
		set {
			_lastName = value;
		}
	}
	string _email;
	public string Email {
		get {
			return _email;
		}
		set {
			_email = value;
		}
	}

	string _gender;
	public string Gender {
		get {
			return _gender;
		}
		set {
			_gender = value;
		}
	}
	public string FbId { get; set; }
	string _details;
	public string UserDetails {
		get {
			return _details;
		}
		set {
			_details = value;
		}
	}

	public int PlayerLevel{
		get {return _playerLevel;}
		set {_playerLevel = value;}
	}
	
	int _totalPlayingGames;
	public int TotalPlayingGames {
		get {
			return _totalPlayingGames;
		}
		set {
			_totalPlayingGames = value;
		}
	}
	int _totalGamesCreated;
	public int TotalCreatedGames {
		get {
			return _totalGamesCreated;
		}
		set {
			_totalGamesCreated = value;
		}
	}
	
	int _total_wins;
	public int TotalWins {
		get {
			return _total_wins;
		}
		set {
			_total_wins = value;
		}
	}
	int _total_losses;
	public int TotalLosses {
		get {
			return _total_losses;
		}
		set {
			_total_losses = value;
		}
	}
	/// <summary>
	/// Derived, not stored. Only games counted as a win or a loss in UpdateGameCompleteParameters
	/// contribute, and it is the divisor for AvgGameScore.
	/// </summary>
	public int TotalGamesPlayed {
		get {
			return TotalLosses + TotalWins;
		}
	}
	int _avgGameScore;
	public int AvgGameScore {
		get {
			return _avgGameScore;
		}
		set {
			_avgGameScore = value;
		}
	}
	int avg_word_score;
	public int AvgWordScore {
		get {
			return avg_word_score;
		}
		set {
			avg_word_score = value;
		}
	}
	long totalWordsScore;
	public long TotalWordsScore {
		get {
			return totalWordsScore;
		}
		set {
			totalWordsScore = value;
		}
	}
	long totalGameScore = 0;
	public long TotalGameScore {
		get {
			return totalGameScore;
		}
		set {
			totalGameScore = value;
		}
	}
	int total_tiles_used;
	public int TotalTilesUsed {
		get {
			return total_tiles_used;
		}
		set {
			total_tiles_used = value;
		}
	}
	int highestScore;
	public int HighestScore {
		get {
			return highestScore;
		}
		set {
			highestScore = value;
		}
	}
	string country;
	/// <summary>
	/// Never hands back an empty country: an empty stored or assigned value is replaced by
	/// Util.getCountry, and the getter caches that lookup in the field.
	/// </summary>
	public string Country {
		get {
			if (string.IsNullOrEmpty (country)) {
				country = Util.getCountry();
			}
			return country;
		}
		set {
			if(String.IsNullOrEmpty(value)){
				country = Util.getCountry();
			}else{
				country = value;
			}
		}
	}
	string advertiserId;
	public string AdvertiserId {
		get {
			return advertiserId;
		}
		set {
			advertiserId = value;
		}
	}
	string pushId;
	public string PushId {
		get {
			return pushId;
		}
		set {
			pushId = value;
		}
	}
		
	long _created;
	public long Created {
		get {
			return _created;
		}
		set {
			_created = value;
		}
	} 
	long _lastSync;
	public long LastSync {
		get {
			return _lastSync;
		}
		set {
			_lastSync = value;
		}
	}

	static long _serverTime;
	public static long ServerTime {
		get {
			if (_serverTime == 0) {
				//Server time was not sync; This is a fallback.
				return PSUtil.GetCurrentTimestamp ();
			} else {
				return PSUtil.GetCurrentTimestamp ();
			}
		}
		set {
			_serverTime = value;
		}
	}

	/// <summary>
	/// Keys of the flat object built by GetGameData and read by SetGameData. The same keys serve
	/// both the local save and server data, so a renamed key no longer matches data already written
	/// under the old one.
	/// </summary>
	public const string REFID 					= "refId";
	public const string PUSH_ID 				= "pushid";
	public const string FB_ID 					= "fbid";
	public const string NAME 						= "nm";
	public const string USER_NAME 			= "un";
	public const string PROFILE_PIC_ID 	= "pp";
	public const string LAST_SYNC 			= "ls";
	public const string NON_PLAYING_GAMES 	= "nopg";
	public const string AVERAGE_WORD_SCORE 	= "aws";
	public const string AVERAGE_GAME_SCORE 	= "ags";
	public const string TOTAL_GAME_SCORE 	= "tgs";
	public const string TOTAL_WORD_SCORE 	= "tws";
	public const string HIGHEST_SCORE	 	= "hs";
	public const string TOTAL_LOSSES 			= "tl";
	public const string TOTAL_WINS 				= "tw";
	public const string TOTAL_TURN_COUNT 	= "ttc";
	public const string COUNTRY 				  = "co";
	public const string GENDER 						= "gender";
	public const string CREATED 					= "c";
	public const string DETAILS 					= "details";
	public const string PLAYER_LEVEL 			= "pl";
	public const string TOTAL_TILES_USED 	= "ttu";
	public const string LOCAL_PROFILE_PIC_PATH 	= "localProfilePicPath";
	public const string IS_PAYER 	= "isPayer";
	public const string ADVERTISER_ID 				= "adid";
	public const string INSTANT_TOTAL_WINS 		= "itw";
	public const string INSTANT_TOTAL_LOSSES 	= "itl";
	public const string BINGO_GAMES 						= "bgames";
	public const string HIGHEST_WIN_MARGIN 			= "hwm";
	public const string BEST_WORD 							= "bw";
	public const string BEST_WORD_SCORE 				= "bws";
	public const string LONGEST_WORD 						= "lwi";
	public const string LONGEST_WORD_SCORE 			= "lws";
	public const string BEST_WIN_STREAK 				= "bwstk";
	public const string CURRENT_WIN_STREAK 			= "cwstk";
	public const string CURRENT_WIN_STREAK_LEVEL= "cwstkl";
	public const string WOW_MOMENTS 						= "wms";
	public const string UNIQUE_WORDS_FORMED			= "uwf";
	public const string TOTAL_GAMES_CREATED			= "tgc";
	public const string TOTAL_PLAYING_GAMES		  = "tpg";
	public const string LAST_IAP_PURCHASE_TS		= "liappts";
  public const string FB_CONNECT_REWARD_COLLECTED = "fbcrc";

	/// <summary>
	/// Keys used only inside the nudge payload built by GetNudgeData, separate from the profile
	/// keys above.
	/// </summary>
	const string NUDGE_DATA 		= "nudgeData";
	const string GAME_ID 				= "gameId";
	const string SENDER_REFID 	= "senderRefId";
	const string FACEBOOK_ID 		= "fbId";
	const string PLAYER_NAME 		= "name";
	const string PP_ID 					= "ppId";
	const string CLIENT 				= "cli";
	const string RECEIVER_REFID = "receiverRefId";
	const string MESSAGE 				= "message";

	/// <summary>
	/// Assigned in the constructor, so it refers to the most recently constructed Game.
	/// </summary>
	public static Game GameInstance;

	#region Local variables
	private int _instantTotalLosses;
	private int _instantTotalWins;
	private string _userName;
	private int _bingoGames;
	private int highestWinMargin;
	private int _bestWordId;
	private int _bestWordScore;
	private int _longestWordId;
	private int _longestWordScore;
	private int _bestWinStreak=0;
	private int _curWinStreak=0;
	private int _curWinStreakAtLevel=0;
	private int _nonPlayingOpenGames;
	#endregion

	#region Local methods
	public enum WowMomentType {
		WOW_MOMENT_50_PLUS,
		WOW_MOMEMT_100_PLUS,
		WOW_MOMEMT_200_PLUS,
	}
	/// <summary>
	/// Count per threshold type, serialized by EncodeWowMoments as name:count; pairs.
	/// </summary>
	public Dictionary <WowMomentType, int> WowMoments = new Dictionary <WowMomentType, int>();
	/// <summary>
	/// Word ids the player has formed. DecodeUniqueWords keeps them free of duplicates, and they
	/// are saved as a colon-separated list.
	/// </summary>
	public List <int> UniqueWordsFormed = new List <int>();

	
	
	/// <summary>
	/// Starts at 1. UpdateGameStreak keeps it within 1 to 5, but loads assign whatever value the
	/// data holds.
	/// </summary>
	int _playerLevel = 1;
	#region Local properties
	public int InstantTotalLosses {
		get {
			return _instantTotalLosses;
		}
		set {
			_instantTotalLosses = value;
		}
	}
	public int InstantTotalWins {
		get {
			return _instantTotalWins;
		}
		set {
			_instantTotalWins = value;
		}
	}

	public string UserName {
		get {
			return _userName;
		}
		set {
			_userName = value;
		}
	}
	public int BingoGames {
		get {
			return _bingoGames;
		}
		set {
			_bingoGames = value;
		}
	}
	public int HighestWinMargin {
		get {
			return highestWinMargin;
		}
		set {
			highestWinMargin = value;
		}
	}

	public int BestWordId {
		get {
			return _bestWordId;
		}
		set {
			_bestWordId = value;
		}
	}
	public int BestWordScore {
		get {
			return _bestWordScore;
		}
		set {
			_bestWordScore = value;
		}
	}
	public int LongestWordId {
		get {
			return _longestWordId;
		}
		set {
			_longestWordId = value;
		}
	}
	public int LongestWordScore {
		get {
			return _longestWordScore;
		}
		set {
			_longestWordScore = value;
		}
  }

  public int BestWinStreak {
		get {
			return _bestWinStreak;
		}
		set {
			_bestWinStreak = value;
		}
	}

  public int CurWinStreak {
		get {
			return _curWinStreak;
		}
		set {
			_curWinStreak = value;
		}
	}
  public int CurWinStreakAtLevel {
		get {
			return _curWinStreakAtLevel;
		}
		set {
			_curWinStreakAtLevel = value;
		}
	}

	public int NonPlayingOpenGames {
		get {
			return _nonPlayingOpenGames;
		}
		set {
			_nonPlayingOpenGames = value;
		}
	}
	#endregion
	#endregion
	int profilePicId;
	public int ProfilePicId {
		get {
			return profilePicId;
		}
		set {
			profilePicId = value;
		}
	}
	/// <summary>
	/// Static, so it is shared by every Game. It is saved only in local copies, and on load it is
	/// set to "mypic.jpeg" when the anonymousImageUpload preference is present.
	/// </summary>
	static string localProfilePicPath = "";

	public static string LocalProfilePicPath{
		get{
			return localProfilePicPath;
		}
		set{
			localProfilePicPath = value;
		}
	}
  
  /// <summary>
  /// While true, every GetGameData call starts an upload of LocalProfilePicPath; this class never
  /// sets it back to false.
  /// </summary>
  static bool uploadPhoto = false;
	public static bool UploadPhoto{
		get{
			return uploadPhoto;
		}
		set{
			uploadPhoto = value;
		}
	}
	public static bool uploadPhotoInProgress = false;
	long lastIapPurchaseTs = 0;

	public long LastIapPurchaseTs {
		get {
			return lastIapPurchaseTs;
		}
		set {
			lastIapPurchaseTs = value;
		}
	}

  bool facebookConnectRewardCollected = false;

  public bool FacebookConnectRewardCollected{
		get{
			return facebookConnectRewardCollected;
		}
		set{
			facebookConnectRewardCollected = value;
		}
	}
	
	long botStatsLastSync;
	public long BotStatsLastSync {
		get {
			return botStatsLastSync;
		}
		set {
			botStatsLastSync = value;
		}
  }


  long lastPauseTime;
	public long LastPauseTime {
		get {
			return lastPauseTime;
		}
		set {
			lastPauseTime = value;
		}
	}

	private ProfileManager profileManager;
  User user;
  /// <summary>
  /// Each construction replaces GameInstance and adds another handler to OnSyncToServer.
  /// </summary>
  public Game () {
		GameInstance = this;
		PSEngineEvents.OnSyncToServer += RequestServerSync;
	}

	/// <summary>
	/// Only events raised for this instance without the force flag go on to
	/// PSGameUtil.RequestedSyncToServer; events for other managers and forced events stop here.
	/// </summary>
	void RequestServerSync (PSGameManager.IGameData manager, bool forceSync = false) {
		if (manager == this && !forceSync) {
			PSGameUtil.RequestedSyncToServer (this);
		}
	}
	#region implemented abstract members of JobManager
	/// <summary>
	/// The index is ignored. Restored content always goes through the local-copy branch of
	/// SetGameData, which expects every numeric field as a string.
	/// </summary>
	public void RestoreContent(JSONObject obj, int index){
		SetGameData(obj,true);
	}

	public JSONObject ResetContent () {
		return new JSONObject();
	}

	/// <summary>
	/// Sends the non-local form of the data, plus the app version and IP address, wrapped in the
	/// d/c/a envelope with the game controller and the save action. The reply is not handled here.
	/// </summary>
	public void SyncToServer(bool forceSync = false) {
		JSONObject gameInfo = GetGameData();
    gameInfo.AddField("cbv", Application.version);
    gameInfo.AddField("ipAddr", Util.GetIpAddress());
		JSONObject syncInfo = new JSONObject();
		syncInfo.AddField("d", gameInfo);
		syncInfo.AddField("c", PSConstants.NetworkController.game.ToString());
		syncInfo.AddField("a", PSConstants.ActionController.save.ToString());
		ConnectionWrapper conn = ConnectionWrapper.Conn;
		conn.SendRequest ("https://game-server.example:13020/rest", syncInfo);
	}
	
	/// <summary>
	/// Builds the local-copy form, which adds the profile picture path, temporary economy,
	/// match-of-the-day and local notification fields. It then uploads bot stats if they changed
	/// since the last upload.
	/// </summary>
	public JSONObject SaveContent (int index) {
		JSONObject gameContent = GetGameData (true);
    UploadBotStats();
		return gameContent;
	}

	/// <summary>
	/// Only the sync action is handled; any other action passes through the switch without effect.
	/// A false "s" flag is logged and leaves all state unchanged.
	/// </summary>
	public void HandleServerResponse (string data) {
		JSONObject responseJson = new JSONObject (data);
		if (!responseJson.GetField ("s").b) {
			PSGameUtil.LoggerError("Game", "Error in HandleServer Response");
			return;
		}

		try {
			PSConstants.ActionController action;
			string actionString = responseJson.GetField("a").str;
			Enum.TryParse<PSConstants.ActionController>(actionString,out action);
			JSONObject gameData = new JSONObject();
			switch(action) {
				case PSConstants.ActionController.sync:
					JSONObject info = responseJson.GetField("d");
					JSONObject game = info.GetField(PSConstants.NetworkController.game.ToString());
					// The game object arrives as a string; all backslashes are removed from it
					// before it is parsed as JSON.
					gameData = new JSONObject(game.str.Replace("\\",""));
					// syncAhead arrives as a string such as "true" or "false"; when it is true,
					// the bot stats file is fetched as well.
					bool syncAhead = Convert.ToBoolean(info.GetField("syncAhead").str);
					SetGameData (gameData);
					if(syncAhead){
						DownloadBotStats();
					}
					// The order matters: data is loaded first, then IsSynced fires the completion
					// event, then the loaded data is saved locally.
					IsSynced = true;
					PSGameUtil.RequestSaveContent(this);
				break;
			}
		} catch (Exception err) {
			PSGameUtil.LoggerError ("Game::HandleServerResponse", "Error decoding response data" + err.Data + " : " + err.Message + ": " + err.StackTrace);
		}
	}
	#endregion

	#region PSGameManager.IGameData properties
	public void PostLoad () {
	}
	public void PreSave () {
	}

	public void RegisterComponent(List<string> fileNames, PSGameUtil.LoadContentActionType type, PSConstants.NetworkController controller) {
		PSGameUtil.MapComponentToContent (this, fileNames, type, controller, PSConstants.ActionController.NONE);
	}
  #endregion

  /// <summary>
  /// Writes every statistic as a string, so a local copy can be read back with the Parse calls in
  /// SetGameData. Fields are added in order inside one try block, so an exception stops the
  /// remaining fields and the partial object is still returned. With localCopy false, the object
  /// holds only the shared fields.
  /// </summary>
  public JSONObject GetGameData(bool localCopy = false){
    JSONObject gameInfo = new JSONObject ();
    try{
			User.UserInstance.GetUserInfo (gameInfo);
			gameInfo.AddField(TOTAL_TURN_COUNT, TotalTurnCount.ToString());
			gameInfo.AddField(PUSH_ID, PushId);
			gameInfo.AddField(LAST_SYNC, LastSync.ToString());
			gameInfo.AddField(CREATED, Created.ToString());
			gameInfo.AddField(NON_PLAYING_GAMES, NonPlayingOpenGames.ToString());
			gameInfo.AddField(FB_ID, User.UserInstance.FbId);
			gameInfo.AddField(DETAILS, UserDetails);
			gameInfo.AddField(PLAYER_LEVEL, PlayerLevel.ToString());
			gameInfo.AddField(TOTAL_PLAYING_GAMES, TotalPlayingGames.ToString());
			gameInfo.AddField(TOTAL_GAMES_CREATED, TotalCreatedGames.ToString());
			gameInfo.AddField(TOTAL_LOSSES, TotalLosses.ToString());
			gameInfo.AddField(TOTAL_WINS, TotalWins.ToString());
			gameInfo.AddField(TOTAL_TILES_USED, TotalTilesUsed.ToString());
			gameInfo.AddField(AVERAGE_GAME_SCORE, AvgGameScore.ToString());
			gameInfo.AddField(AVERAGE_WORD_SCORE, AvgWordScore.ToString());
			gameInfo.AddField(TOTAL_GAME_SCORE, TotalGameScore.ToString());
			gameInfo.AddField(TOTAL_WORD_SCORE, TotalWordsScore.ToString());
			gameInfo.AddField(ADVERTISER_ID, AdvertiserId);
			gameInfo.AddField(HIGHEST_SCORE, HighestScore.ToString());
			gameInfo.AddField(COUNTRY, Country);
			gameInfo.AddField(INSTANT_TOTAL_WINS, InstantTotalWins.ToString());
			gameInfo.AddField(INSTANT_TOTAL_LOSSES, InstantTotalLosses.ToString());
			gameInfo.AddField(USER_NAME, UserName);
			gameInfo.AddField(PROFILE_PIC_ID, ProfilePicId.ToString());
			gameInfo.AddField(BINGO_GAMES, BingoGames.ToString());
			gameInfo.AddField(HIGHEST_WIN_MARGIN, HighestWinMargin.ToString());
			gameInfo.AddField(BEST_WORD, BestWordId.ToString());
			gameInfo.AddField(BEST_WORD_SCORE, BestWordScore.ToString());
			gameInfo.AddField(LONGEST_WORD, LongestWordId.ToString());
			gameInfo.AddField(LONGEST_WORD_SCORE, LongestWordScore.ToString());
			gameInfo.AddField(BEST_WIN_STREAK, BestWinStreak.ToString());
			gameInfo.AddField(CURRENT_WIN_STREAK, CurWinStreak.ToString());
			gameInfo.AddField(CURRENT_WIN_STREAK_LEVEL, CurWinStreakAtLevel.ToString());

      string ftueSeenData = FTUEManager.Instance.EncodeFTUESeenData();
			gameInfo.AddField(FTUEManager.FTUE_SEEN, ftueSeenData);

			string encodedWowMoments = EncodeWowMoments();
			gameInfo.AddField(WOW_MOMENTS, encodedWowMoments);

			string encodedWordsUsed = EncodeUniqueWords();
			gameInfo.AddField(UNIQUE_WORDS_FORMED, encodedWordsUsed);

			gameInfo.AddField(LAST_IAP_PURCHASE_TS, lastIapPurchaseTs.ToString());
			gameInfo.AddField(FB_CONNECT_REWARD_COLLECTED, FacebookConnectRewardCollected.ToString());
			gameInfo.AddField(IS_PAYER, IsPayer.ToString());
			Economy.Instance.AddEconomyFields(gameInfo);
			// These extra fields go only to local storage and are read back only by the local
			// branch of SetGameData.
			if(localCopy){
				gameInfo.AddField(LOCAL_PROFILE_PIC_PATH, LocalProfilePicPath);
				Economy.Instance.AddTempEconomyFields(gameInfo);
				MatchOfTheDay.Instance.GetMatchOfTheDayFields(gameInfo);
				LocalNotifs.Instance.AddLocalNotificationData(gameInfo);
			}
			
		}catch(Exception e){
      PSGameUtil.LoggerError("GetGameData", "Error in getting game data" + e);
		}
		// Runs outside the try block, so the upload starts even when building the data threw.
		if(UploadPhoto){
			S3Uploader.UploadPhotoToServer (LocalProfilePicPath, "WordOn/profilepicture_st");
		}
		return gameInfo;
	}

	/// <summary>
	/// Handles two formats: server data carries numbers read through .i and .b, while local copies
	/// carry strings read with Int32.Parse, long.Parse and TryParse. Fields are assigned one by
	/// one, so a field that fails to read stops the rest and leaves earlier ones already updated.
	/// The error is logged, not thrown. Name is always taken from User.UserInstance, not from the
	/// data.
	/// </summary>
	void SetGameData (JSONObject gameData, bool localCopy = false) {
		try {
			RefId = gameData.GetField(REFID).str;
			PushId = gameData.GetField(PUSH_ID).str;
      Name = User.UserInstance.Name;
			FbId = gameData.GetField(FB_ID).str;
			UserDetails = gameData.GetField(DETAILS).str;
			AdvertiserId = gameData.GetField(ADVERTISER_ID).str;
			Country = gameData.GetField(COUNTRY).str;
			UserName = gameData.GetField(USER_NAME).str;
			
			if(!localCopy){
				Economy.Instance.RecieveDataFromServer(gameData);
				NonPlayingOpenGames = (int)gameData.GetField(NON_PLAYING_GAMES).i;
				LastSync = (int)gameData.GetField(LAST_SYNC).i;
				Created = (int)gameData.GetField(CREATED).i;
				PlayerLevel = (int)gameData.GetField(PLAYER_LEVEL).i;
				TotalPlayingGames = (int)gameData.GetField(TOTAL_PLAYING_GAMES).i;
				TotalCreatedGames = (int)gameData.GetField(TOTAL_GAMES_CREATED).i;
				TotalLosses = (int)gameData.GetField(TOTAL_LOSSES).i;
				TotalWins = (int)gameData.GetField(TOTAL_WINS).i;
				TotalTilesUsed = (int)gameData.GetField(TOTAL_TILES_USED).i;
				AvgGameScore = (int)gameData.GetField(AVERAGE_GAME_SCORE).i;
				AvgWordScore = (int)gameData.GetField(AVERAGE_WORD_SCORE).i;
				TotalGameScore = gameData.GetField(TOTAL_GAME_SCORE).i;
				TotalWordsScore = gameData.GetField(TOTAL_WORD_SCORE).i;
				HighestScore = (int)gameData.GetField(HIGHEST_SCORE).i;
				InstantTotalWins = (int)gameData.GetField(INSTANT_TOTAL_WINS).i;
				InstantTotalLosses = (int)gameData.GetField(INSTANT_TOTAL_LOSSES).i;
				ProfilePicId = (int)gameData.GetField(PROFILE_PIC_ID).i;
				BingoGames = (int)gameData.GetField(BINGO_GAMES).i;
				HighestWinMargin = (int)gameData.GetField(HIGHEST_WIN_MARGIN).i;
				BestWordId = (int)gameData.GetField(BEST_WORD).i;
				BestWordScore = (int)gameData.GetField(BEST_WORD_SCORE).i;
				LongestWordId = (int)gameData.GetField(LONGEST_WORD).i;
				LongestWordScore = (int)gameData.GetField(LONGEST_WORD_SCORE).i;
				BestWinStreak = (int)gameData.GetField(BEST_WIN_STREAK).i;
				CurWinStreak = (int)gameData.GetField(CURRENT_WIN_STREAK).i;
				CurWinStreakAtLevel = (int)gameData.GetField(CURRENT_WIN_STREAK_LEVEL).i;
				// Assigning through the property raises OnMovePlayed and may rebuild the
				// best-match list, as any other assignment does.
				TotalTurnCount = (int)gameData.GetField(TOTAL_TURN_COUNT).i;
				this.LastIapPurchaseTs = gameData.GetField(LAST_IAP_PURCHASE_TS).i;
				this.FacebookConnectRewardCollected = gameData.GetField(FB_CONNECT_REWARD_COLLECTED).b;
				IsPayer = gameData.GetField(IS_PAYER).b;
			}else{
				Economy.Instance.RecieveDataOnLoad(gameData);
				MatchOfTheDay.Instance.SetMatchOfTheDayFields(gameData);
				LocalNotifs.Instance.SetLocalNotificationsData(gameData);
				LocalProfilePicPath = gameData.GetField(LOCAL_PROFILE_PIC_PATH).str;
				// A one-time override: the preference is deleted and saved right away, so the next
				// load keeps the stored path.
				if(PlayerPrefs.HasKey("anonymousImageUpload")){
					LocalProfilePicPath = "mypic.jpeg";
					PlayerPrefs.DeleteKey("anonymousImageUpload");
					PlayerPrefs.Save();
				}
				NonPlayingOpenGames = Int32.Parse(gameData.GetField(NON_PLAYING_GAMES).str);
				TotalTurnCount = Int32.Parse(gameData.GetField(TOTAL_TURN_COUNT).str);
				LastSync = Int32.Parse(gameData.GetField(LAST_SYNC).str);
				Created = Int32.Parse(gameData.GetField(CREATED).str);
				PlayerLevel = Int32.Parse(gameData.GetField(PLAYER_LEVEL).str);
				TotalPlayingGames = Int32.Parse(gameData.GetField(TOTAL_PLAYING_GAMES).str);
				TotalCreatedGames = Int32.Parse(gameData.GetField(TOTAL_GAMES_CREATED).str);
				TotalLosses = Int32.Parse(gameData.GetField(TOTAL_LOSSES).str);
				TotalWins = Int32.Parse(gameData.GetField(TOTAL_WINS).str);
				TotalTilesUsed = Int32.Parse(gameData.GetField(TOTAL_TILES_USED).str);
				AvgGameScore = Int32.Parse(gameData.GetField(AVERAGE_GAME_SCORE).str);
				AvgWordScore = Int32.Parse(gameData.GetField(AVERAGE_WORD_SCORE).str);
				TotalGameScore = long.Parse(gameData.GetField(TOTAL_GAME_SCORE).str);
				TotalWordsScore = long.Parse(gameData.GetField(TOTAL_WORD_SCORE).str);
				HighestScore = Int32.Parse(gameData.GetField(HIGHEST_SCORE).str);
				InstantTotalWins = Int32.Parse(gameData.GetField(INSTANT_TOTAL_WINS).str);
				InstantTotalLosses = Int32.Parse(gameData.GetField(INSTANT_TOTAL_LOSSES).str);
				ProfilePicId = Int32.Parse(gameData.GetField(PROFILE_PIC_ID).str);
				BingoGames = Int32.Parse(gameData.GetField(BINGO_GAMES).str);
				HighestWinMargin = Int32.Parse(gameData.GetField(HIGHEST_WIN_MARGIN).str);
				BestWordId = Int32.Parse(gameData.GetField(BEST_WORD).str);
				BestWordScore = Int32.Parse(gameData.GetField(BEST_WORD_SCORE).str);
				LongestWordId = Int32.Parse(gameData.GetField(LONGEST_WORD).str);
				LongestWordScore = Int32.Parse(gameData.GetField(LONGEST_WORD_SCORE).str);
				BestWinStreak = Int32.Parse(gameData.GetField(BEST_WIN_STREAK).str);
				CurWinStreak = Int32.Parse(gameData.GetField(CURRENT_WIN_STREAK).str);
				CurWinStreakAtLevel = Int32.Parse(gameData.GetField(CURRENT_WIN_STREAK_LEVEL).str);

        // TryParse writes straight to the backing fields; an unparsable value leaves 0 or false
        // instead of throwing.
        Int64.TryParse(gameData.GetField(LAST_IAP_PURCHASE_TS).str, out lastIapPurchaseTs);
        bool.TryParse(gameData.GetField(FB_CONNECT_REWARD_COLLECTED).str, out facebookConnectRewardCollected);
				bool.TryParse(gameData.GetField(IS_PAYER).str, out isPayer);
			}

			// Shared by both branches, so these three strings must be present in both formats.
			FTUEManager.Instance.DecodeFTUESeen(gameData.GetField(FTUEManager.FTUE_SEEN).str);
			DecodeWowMoments(gameData.GetField(WOW_MOMENTS).str);
			DecodeUniqueWords(gameData.GetField(UNIQUE_WORDS_FORMED).str);
		}catch(Exception e){
			PSGameUtil.LoggerError("SetGameData", "Error in setting game data" + e);
		}
	}

	/// <summary>
	/// Each id is followed by a colon, so {12, 45} becomes "12:45:", and an empty list becomes an
	/// empty string.
	/// </summary>
	string EncodeUniqueWords(){
		string encodedWordsUsed = "";
		foreach(int w in UniqueWordsFormed){
			encodedWordsUsed += w + ":";
		}
		return encodedWordsUsed;
	}

	/// <summary>
	/// Merges into the existing list instead of replacing it, and skips ids already present. The
	/// split drops empty entries, such as the one after the trailing colon. A non-numeric entry
	/// ends the loop, keeping the ids added before it.
	/// </summary>
	void DecodeUniqueWords(string encodedUniqueWords){
		if(string.IsNullOrEmpty(encodedUniqueWords)) {
			return;
		}
		List <string> wordsUsed = encodedUniqueWords.Split(new[] {':'}, StringSplitOptions.RemoveEmptyEntries).ToList();
		try{
			foreach(string wordId in wordsUsed){
				int value  = int.Parse(wordId);
				if(UniqueWordsFormed != null && !UniqueWordsFormed.Contains(value))
					UniqueWordsFormed.Add(value);
			}
		}catch(Exception e){
			PSGameUtil.LoggerError("DecodeUniqueWords", "Error in decoding unique words" + e);
		}
	}

	/// <summary>
	/// Each pair is written as name, colon, count, semicolon, so a single entry with count 3 gives
	/// "WOW_MOMENT_50_PLUS:3;".
	/// </summary>
	string EncodeWowMoments () {
		string encodedData = "";
		foreach (KeyValuePair <WowMomentType, int> wowData in WowMoments) {
			encodedData = encodedData + wowData.Key.ToString () + ":" + wowData.Value.ToString () + ";";
		}
		return encodedData;
	}

	/// <summary>
	/// Records are split on semicolons, and each record into a name and a count. Names match
	/// case-insensitively; a matching name overwrites the count already held, and a new one is
	/// added. An entry without a colon or with a non-numeric count stops decoding of the rest.
	/// </summary>
	void DecodeWowMoments (string wowMoments) {
		if (string.IsNullOrEmpty (wowMoments)) {
			return;
		}
		List<string> wowRecords = wowMoments.Split (new[] {';'}, StringSplitOptions.RemoveEmptyEntries).ToList ();
		try{
		foreach (string wowData in wowRecords) {
			string[] splitWowData = wowData.Split (':');
			int wowValue = int.Parse (splitWowData [1]);
			WowMomentType wmType;
				Enum.TryParse (splitWowData [0], true, out wmType);
			if (WowMoments.ContainsKey (wmType)) {
					WowMoments[wmType] = wowValue;
			} else {
				WowMoments.Add (wmType, wowValue);
			}
		}
		}catch(Exception){
			PSGameUtil.LoggerError("DecodeWowMoments", "Error in decoding wow moments");
		}
	}

  /// <summary>
  /// Rounds the average up and stores it: 257 points over 10 turns gives 25.7, which is stored as
  /// 26.
  /// </summary>
  public int GetAverageWordScore(){
    AvgWordScore = Mathf.CeilToInt(GetAverageWordScoreFloat());
    return AvgWordScore;
  }

  /// <summary>
  /// Returns 0 before any turn to avoid dividing by zero. Otherwise it rounds to two places, so 100
  /// points over 3 turns gives 33.33.
  /// </summary>
  public float GetAverageWordScoreFloat(){
    if(TotalTurnCount>0){
			return (float)Math.Round((float)totalWordsScore/TotalTurnCount, 2);
    }
    return 0;
  }

	/// <summary>
	/// Counts the turn before recomputing the average, so both the new score and the new turn are
	/// included. It then raises a sync and requests a save.
	/// </summary>
	public void UpdateTurnParameters(int score, string word){
		TotalTurnCount++;
		totalWordsScore+=score;		
		GetAverageWordScore();
		UpdateBestPlayedWord(score, word);

		PSEngineEvents.RaiseSyncToServer(this);
		PSGameUtil.RequestSaveContent(this);	
	}

	/// <summary>
	/// Only a strictly higher score replaces the best word, so a tie keeps the earlier word.
	/// </summary>
	void UpdateBestPlayedWord(int score, string word){
		if(_bestWordScore < score){
			_bestWordScore = score;
			_bestWordId = WordListManager.GetWordId(word);
		}
	}

	/// <summary>
	/// A created game counts both as created and as currently playing; UpdateGameStreak later
	/// lowers the playing count.
	/// </summary>
	public void UpdateGameCreated(){
		TotalCreatedGames ++;
		TotalPlayingGames ++;
		PSEngineEvents.RaiseSyncToServer(this);
		PSGameUtil.RequestSaveContent(this);
	}

  /// <summary>
  /// Bot_level_change index 1 applies unless BotDifficulty is 0, which selects index 0.
  /// </summary>
  public void UpdateGameStreak(bool won){
		int botDifficulty = Experiments.BotDifficulty;
		int botLevelChange = Runtime.Bot_level_change[1];
		if(botDifficulty==0){
			botLevelChange = Runtime.Bot_level_change[0];
		}

		//really used to set back to zero in case there was transition from loss to win and win to loss
		if((won && CurWinStreak<0) || (!won && CurWinStreak>0)){
			CurWinStreak = 0;
			CurWinStreakAtLevel = 0;
		}

		// CurWinStreak is signed: positive for consecutive wins and negative for consecutive
		// losses. After a run of two losses (-2), a win resets it to 0 and then makes it 1.
		CurWinStreak = won ? CurWinStreak + 1 : CurWinStreak - 1;
		CurWinStreakAtLevel = won ? CurWinStreakAtLevel + 1 : CurWinStreakAtLevel - 1;
		// The per-level counter moves the level one step once it reaches plus or minus
		// botLevelChange, then starts over. With a value of 3, three straight wins raise level 2
		// to 3. PlayerLevel stays within 1..5.
		if(CurWinStreakAtLevel == botLevelChange){
			CurWinStreakAtLevel = 0;
			if(PlayerLevel < 5){
				PlayerLevel ++;
			}
		}else if(CurWinStreakAtLevel == (botLevelChange * -1)){
			CurWinStreakAtLevel = 0;
			if(PlayerLevel > 1){
				PlayerLevel--;
			}
		}

		// Only winning runs can raise BestWinStreak, since losing runs make CurWinStreak negative.
		if(CurWinStreak > BestWinStreak){
			BestWinStreak = CurWinStreak;
		}
		
		// Lowers the playing count, but never below 0.
		if(TotalPlayingGames > 0){
            TotalPlayingGames --;
        }
		PSEngineEvents.RaiseSyncToServer(this);
		PSGameUtil.RequestSaveContent(this);
	}

	/// <summary>
	/// Returns without changes unless the game and both players are present. Only the three won and
	/// three lost statuses change the win and loss counters, while any other status still adds to
	/// the bingo and score totals. In bot games the opponent's profile gets the opposite result and
	/// BotStatsUpdated is set, so the next SaveContent uploads bot stats.
	/// </summary>
	public void UpdateGameCompleteParameters(MultiPlayerGame mp) {
		if (mp == null || mp.CurrentPlayer == null || mp.OpponentPlayer == null) {
			return;
		}

		if (mp.CurrentPlayer.GameCompletionStatus == MultiPlayerGame.GameCompletionType.WON
			|| mp.CurrentPlayer.GameCompletionStatus == MultiPlayerGame.GameCompletionType.WON_BY_RESIGN
			|| mp.CurrentPlayer.GameCompletionStatus == MultiPlayerGame.GameCompletionType.WON_BY_TIMEOUT) {
			_total_wins++;
			ProfileData profileData =  profileManager.GetProfile (mp.CurrentPlayer.PlayerId);
			profileData.UpdateWinLoss(true);

			if(mp.Bot){
				ProfileData botData = profileManager.GetProfile (mp.OpponentPlayer.PlayerId);
				botData.UpdateWinLoss(false);
				profileManager.BotStatsUpdated = true;
			}
    } else if (mp.CurrentPlayer.GameCompletionStatus ==  MultiPlayerGame.GameCompletionType.LOST
							 || mp.CurrentPlayer.GameCompletionStatus == MultiPlayerGame.GameCompletionType.LOSS_BY_RESIGN
							 || mp.CurrentPlayer.GameCompletionStatus ==
               MultiPlayerGame.GameCompletionType.LOSS_BY_TIMEOUT) {
      _total_losses++;
			ProfileData profileData =  profileManager.GetProfile(mp.CurrentPlayer.PlayerId);
			profileData.UpdateWinLoss(false);

			if(mp.Bot){
				ProfileData botData = profileManager.GetProfile (mp.OpponentPlayer.PlayerId);
				botData.UpdateWinLoss(true);
				profileManager.BotStatsUpdated = true;
			}
    }

    if (mp.isBingoGame(mp.CurrentPlayer)) {
			BingoGames++;
		}

    // Integer division: a total of 1050 over 4 counted games gives 262. The guard skips the
    // average while no game has been counted as a win or a loss.
    totalGameScore += mp.CalculateOverallScore(mp.CurrentPlayer);

		if (TotalGamesPlayed > 0)
			AvgGameScore = (int)(totalGameScore / TotalGamesPlayed);
		
			PSEngineEvents.RaiseSyncToServer(this);
			PSGameUtil.RequestSaveContent(this);	
	}

  public void SetLastIapPurchaseTimestamp(){
		LastIapPurchaseTs = PSUtil.GetCurrentTimestamp();
	}

	/// <summary>
	/// Sends the nudge without a response callback. The payload is stringified before it is placed
	/// under nudgeData.
	/// </summary>
	public void SendNudgeNotif(string gameId, string receiverRefId){
		JSONObject nudgeJson = new JSONObject();
		JSONObject nudgeData = new JSONObject();
		nudgeData.SetField(NUDGE_DATA, PSUtil.StringifyInnerJson(GetNudgeData(gameId, receiverRefId)));
		nudgeJson.SetField("d", nudgeData);
		nudgeJson.SetField("c", PSConstants.NetworkController.game.ToString());
		nudgeJson.SetField("a", PSConstants.ActionController.nudge.ToString());
		ConnectionWrapper.Conn.SendRequest("https://game-server.example:13020/rest", nudgeJson, null);
	}

	/// <summary>
	/// Sender details come from this player's profile, looked up by sync id. The name field and the
	/// message both use only the first name, which replaces the %NAME% placeholder.
	/// </summary>
	JSONObject GetNudgeData(string gameId, string receiverRefId){
		ProfileData myProfile = ProfileManager.profileManager.GetProfile (User.UserInstance.SyncId);
		JSONObject nudgeData = new JSONObject();
		nudgeData.SetField(GAME_ID, gameId);
		nudgeData.SetField(SENDER_REFID, myProfile.RefId);
		nudgeData.SetField(FACEBOOK_ID, myProfile.FbId);
		nudgeData.SetField(PLAYER_NAME, Util.GetFirstName(myProfile.Name));
		nudgeData.SetField(PP_ID, myProfile.ProfilePicId.ToString());
		nudgeData.SetField(CLIENT, PSUtil.GetTrackingClient().ToString());
		nudgeData.SetField(RECEIVER_REFID, receiverRefId);
		StringBuilder message = new StringBuilder("%NAME% nudged you! Play your turn");
		message.Replace("%NAME%", Util.GetFirstName(myProfile.Name));
		nudgeData.SetField(MESSAGE, message.ToString());
		return nudgeData;
		
	}

  /// <summary>
  /// A field rather than a local variable; it is reassigned on each upload attempt.
  /// </summary>
  ConnectionWrapper conn;
  /// <summary>
  /// Runs from SaveContent and does nothing if the user, connection or profile manager is missing,
  /// or if no bot game has finished since the last upload. The flag is cleared as soon as the
  /// upload call returns. The file is named "bstat_" plus the sync id plus ".txt", the same name
  /// DownloadBotStats fetches.
  /// </summary>
  void UploadBotStats(){
    conn = ConnectionWrapper.Conn;
		user = User.UserInstance;
		if (user == null || conn == null || profileManager == null) {
			return;
		}
		if(!profileManager.BotStatsUpdated)
			return;
		botStatsLastSync = PSUtil.GetCurrentTimestamp();

		string botStatsDataString = profileManager.GetBotStatsString();
		string remotePath = "bstat_" + user.SyncId + ".txt";
		conn.UploadTextFileToS3(botStatsDataString, remotePath, "botstat_st");
		profileManager.BotStatsUpdated = false;
	}

  /// <summary>
  /// Called when a sync reply says the server is ahead. It builds the URL from the same file name
  /// that UploadBotStats writes.
  /// </summary>
  public void DownloadBotStats(){
		if (User.UserInstance == null) {
			PSGameUtil.LoggerError ("DownloadBotStats", "Error downloading bot stats, User is not yet initialized");
			return;
		}
	  string urlDownload = "https://storage.example/botstat_st/bstat_" + User.UserInstance.SyncId + ".txt";
	  ConnectionWrapper conn = ConnectionWrapper.Conn;
	  conn.downloadNormalFile(urlDownload, "",DownloadBotStatsCallback, null);
  }

  /// <summary>
  /// Empty data, or a profile manager not yet set, leaves bot stats untouched; the version argument
  /// is not used.
  /// </summary>
  public void DownloadBotStatsCallback(string botStatData, string version){
		if(!string.IsNullOrEmpty(botStatData)){
			if(profileManager!=null){
				profileManager.DecodeDownloadedBotStats(botStatData);
			}
		}
	}

	/// <summary>
	/// Treats LastSync and the current timestamp as Unix seconds and truncates to whole days, so 36
	/// hours gives 1. A LastSync of 0 returns 0.
	/// </summary>
	public int CalculateDaysPassed(){
		if(LastSync == 0){
			return 0;
		}
		DateTime dtLastSync = new DateTime(1970, 1, 1, 0,0,0, DateTimeKind.Utc).AddSeconds(LastSync);
		DateTime dtCurSync = new DateTime(1970, 1, 1, 0,0,0, DateTimeKind.Utc).AddSeconds(PSUtil.GetCurrentTimestamp());
		return (int)((dtCurSync - dtLastSync).TotalDays);
	}

  /// <summary>
  /// Joins the sync id, an underscore, the id and ".jpg". GetLocalProfilePicId returns 1, so the
  /// result is always the sync id followed by "_1.jpg".
  /// </summary>
  public string GetLocalProfilePicName()
  {
		int localProfilePicId = GetLocalProfilePicId();
		return User.UserInstance.SyncId + "_" + localProfilePicId + ".jpg";
  }

  public int GetLocalProfilePicId(){
    return 1;
  }

  /// <summary>
  /// Same pattern, but with the saved ProfilePicId: an id of 3 gives the sync id followed by
  /// "_3.jpg".
  /// </summary>
  public string GetCurrentProfilePicName(){
		return User.UserInstance.SyncId + "_" + this.profilePicId + ".jpg";
  }
}
