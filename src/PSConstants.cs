/*
 * Shared constants: controller and action enums, server endpoints, time spans in seconds,
 * experiment variant numbers, client type codes, game ids and save file names.
 */
using UnityEngine;

public class PSConstants
{	
	//DuplicateActionMap Start
	public enum ActionController{		
		/// <summary>
		/// NONE is 0 and the rest follow in declaration order, so inserting a member shifts every
		/// value after it.
		/// </summary>
		NONE = 0,
		RandomPlayers,
		start,
		sync,
		openGames,
		completedGames,
		updateGame,
		completeGame,
		save,
		fetchGame,
		getGame,
		dailyPing2,
		login2,
		privacy,
		getSingleOnlineStatus,
		getOnlineStatus,
        nudge,
        updateSyncId,
	};
	
	/// <summary>
	/// Every member has an explicit value, so reordering does not change numbers, but existing
	/// values must stay as they are.
	/// </summary>
	public enum NetworkController{
		NONE = 0,
		user = 1,
		game = 2,
		profiledata = 3,
		mpGame = 4,
		FRIEND_CONTROLLER = 5,//not used anymore. kept to maintain numbering
		psfriends = 6,
		FBREQUEST_CONTROLLER = 7,
		MSG_CENTER_CONTROLLER = 8,
		Exp = 9,
		WOTD_CONTROLLER = 10,
		LEADERBOARD_CONTROLLER = 11,
		TRACK_CONTROLLER = 12,
		Runtime = 13,
		track = 14,
        dau_mapping=15,
	};
	//DuplicateActionMap End

	//the servers. choose based on the game/launch environment
	public const string GAME_ID = "10";
    /// <summary>
    /// Integer form of GAME_ID; keep the two equal.
    /// </summary>
    public const int GAME_ID_INT = 10;
	public const string STAGING = "staging";
	public const string PROD = "production";
	/// <summary>
	/// LOGIN_SERVER_LOGIN below picks the staging entry of these two.
	/// </summary>
	public const string LOGIN_SERVER_LOGIN_STAGING = "https://game-server.example:9007/login";
	public const string LOGIN_SERVER_LOGIN_PROD = "https://game-server.example:9005/login";

	//set the login server
	public const string LOGIN_SERVER_LOGIN = LOGIN_SERVER_LOGIN_STAGING;

    public const string LOGIN_SERVER_REST = "https://game-server.example:9001/rest";

	public const string TRACKING_SERVER = "https://game-server.example:11000/rest";
	public const string PIPELINE_SERVER = "https://game-server.example:11000/pipeline";
	
	//timing stuffs start
	public const int SECONDS_IN_HOUR = 3600;
	/// <summary>
	/// 24 * 3600.
	/// </summary>
	public const int SECONDS_IN_DAY = 86400;
	/// <summary>
	/// 7 * 86400.
	/// </summary>
	public const int SECONDS_IN_WEEK = 604800;
	public const int SECONDS_IN_HALF_HOUR = 1800;
	/// <summary>
	/// 12 * 3600.
	/// </summary>
	public const int SECONDS_IN_HALF_DAY = 43200;
	/// <summary>
	/// 3 * 86400.
	/// </summary>
	public const int SECONDS_IN_THREE_DAYS = 259200;
	public const int SECONDS_IN_MINUTES = 60;
	public const int DAYS_IN_WEEK = 7;
	//timing stuffs end

    //time stuffs start
    public const int TIME_MINUTE_MS = 60 * 1000;
    //time stuffs end

    //Experiment Variants
    public const int EXP_VAR_CONTROL = 0;
    /// <summary>
    /// ExperimentWrapper.TrackExpAllocation turns 0 to 8 into the labels control and var1 through
    /// var8. GetChosenVariant returns EXP_VAR_CONTROL when no experiment is found.
    /// </summary>
    public const int EXP_VAR_1 = 1;
    public const int EXP_VAR_2 = 2;
    public const int EXP_VAR_3 = 3;
    public const int EXP_VAR_4 = 4;
    public const int EXP_VAR_5 = 5;
    public const int EXP_VAR_6 = 6;
    public const int EXP_VAR_7 = 7;
    public const int EXP_VAR_8 = 8;
    //Experiment Variants end

    // Client type start
    public const int CLIENT_UNKNOWN = -1;
    /// <summary>
    /// CLIENT_UNKNOWN (-1) has no matching TrackingClient member.
    /// </summary>
    public const int CLIENT_ANDROID = 0;
    public const int CLIENT_IOS = 1;
    public const int CLIENT_AMAZON = 2;
    public const int CLIENT_FACEBOOK = 3;
    public const int CLIENT_MAC_OS = 4;

    public const string CLIENT_NAME_ANDROID = "Android";
    public const string CLIENT_NAME_IOS = "iOS";

    /// <summary>
    /// Members reuse the client codes, so casting gives 0 for Android and 1 for iOS.
    /// </summary>
    public enum TrackingClient{
        ANDROID = CLIENT_ANDROID,
        IOS = CLIENT_IOS,
    };
    // Client type end

    //Network actions start
    public class NetworkAction{
        public const string MOVE_ACTION_PLAY = "play";
    };
    //Network actions end

    //processor start
    public const int WIDTH_HIGH_RES = 1080;
    public const int HEIGHT_HIGH_RES = 1280;
    public const int PROCESSOR_FREQUENCY_HIGH_RES = 1200;
    //processor end

	// existing games	
	public const int WORD_WARS_GAME_ID = 10;
	public const int WORD_TREK_GAME_ID = 4;//existing
	public const int WORD_TRIP_GAME_ID = 9;//existing
	public const int CROSSWORD_JAM_GAME_ID = 11;//existing

	// to be implemented games
	public const int WORD_BLISS_GAME_ID = 14;
	public const int DTC_GAME_ID = 8;
	public const int SOLITAIRE_GAME_ID = 16;
	public const int GUESS_UP_GAME_ID = 12;
	public const int WORD_PLANET_GAME_ID = 15;
	public const int CROSSWORD_EXPLORER_GAME_ID = 17;

    //Game data start
    public const string FILE_USER_INFO = "playerInfo.dat";
    public const string FILE_GAME_DATA = "gameInfo.dat";
    /// <summary>
    /// ExperimentWrapper declares its own file name constant, expinfoV2.dat, separately from this
    /// one.
    /// </summary>
    public const string FILE_EXP_DATA = "expinfo.dat";
    public const string FILE_RUNTIME_DATA = "runtime.dat";
    public const string FILE_MP_GAME_DATA = "mpGameInfo.dat";
    public const string FILE_FRIENDS_DATA = "friendsData.dat";	
	public const string PROFILE_DATA = "profileData.dat";
	public const string FILE_IMAGE_DATA = "imageData.dat";
    public const string FILE_DYNAMIC_LINKS = "dynamicLinks.dat";

    public const string FILE_VERSUS_STATS = "vsStats.dat";
    public const string FILE_TRACKING = "track.dat";
    //Game data end

	// asset server data path
	public const string PLAYERPREF_INTERNAL_PATH = "INTERNAL_PATH";
}
