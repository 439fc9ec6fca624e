/*
 * Tracks a sync state for the quest feature. Once sync is marked done, it builds one JSON payload
 * from player, device and experiment data and hands it to a native bridge that forwards it to a
 * Flutter module. SyncProgress sets IsSynced. That setter clears the in-progress flag and raises
 * PSJobManager.RaiseSyncComplete only on a change from false to true, and SyncProgress then calls
 * InitializeFlutterQuestCenter. Each data class is filled by Initialize from game singletons and
 * turned into a sub-object by GetJson, so Initialize must run first or the declared defaults are
 * sent.
 */
using System.Collections.Generic;
using commonInfra.Unity;
using UnityEngine;

public class SytezoQuestsManager : PSJobManager.IManager, PSGameManager.IGameData, PSGameManager.IRegistry
{
	/// <summary>
	/// Cleared by the IsSynced setter when sync completes, and by ResetSyncComplete together with
	/// the sync flag.
	/// </summary>
	private bool isSyncinProgress = false;
	public static SytezoQuestsManager instance;

	public const string QUEST_DATA = "wordon_quests.json";
	List<PSJobManager.IManager> dependencySet;

	/// <summary>
	/// Reads the backing field directly, so it always agrees with IsSynced.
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
	/// Backing field for IsSynced; write it through the property so the completion event fires on a
	/// change to true.
	/// </summary>
	bool isSynced = false;
	public bool IsSyncInProgress()
	{
		return IsSyncinProgress;
	}

	/// <summary>
	/// Order matters: IsSynced goes true first, which raises the completion event, and only then is
	/// the quest payload built and sent. Calling this again while already synced raises no second
	/// event but sends the payload again.
	/// </summary>
	public void SyncProgress()
	{
		PSGameUtil.LoggerError("flutter", "IsSynced is set to true");
		IsSynced = true;
		InitializeFlutterQuestCenter();
	}

	/// <summary>
	/// Returns to the unsynced state without raising any event, because the IsSynced setter only
	/// notifies on a change to true.
	/// </summary>
	public void ResetSyncComplete()
	{
		IsSynced = false;
		IsSyncinProgress = false;
	}

	/// <summary>
	/// The advertiser id returned here is discarded; SytezoQuestsInitState.Initialize asks for it
	/// again when the payload is built.
	/// </summary>
	public void Initialize()
	{
		PSUtil.getAdvertiserId();
		PSGameUtil.LoggerError("flutter", "Inside Initialize of" + GetType().ToString());
	}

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
			// Acting only on a real change keeps repeated sets to true from raising
			// PSJobManager.RaiseSyncComplete more than once; setting false just stores the value.
			if (isSynced != value)
			{
				isSynced = value;
				if (value)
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

	public void RegisterComponent(List<string> fileNames, PSGameUtil.LoadContentActionType type, PSConstants.NetworkController controller, PSConstants.ActionController actionController)
	{
		PSGameUtil.MapComponentToContent(this, fileNames, type, controller, actionController);
	}

	// The manager keeps no state of its own, so there is nothing to save, restore or sync.
	public JSONObject SaveContent(int index)
	{
		return new JSONObject();
	}

	public void RestoreContent(JSONObject obj, int index)
	{
	}

	public void SyncToServer(bool forceSync = false)
	{
	}

	public void HandleServerResponse(string data)
	{
	}

	public void PreSave()
	{
	}

	public void PostLoad()
	{
	}

	public JSONObject ResetContent()
	{
		return new JSONObject();
	}

	/// <summary>
	/// Builds a routing header (route, controller, action, env) and four sub-objects: init,
	/// gameState, gameProgress and initAdwall. Each state object gets Initialize before GetJson,
	/// because GetJson only reads fields that Initialize fills. Values are read from the game
	/// singletons at call time, so the payload is a snapshot of that moment.
	/// </summary>
	public void InitializeFlutterQuestCenter()
	{
		JSONObject finalData = new JSONObject();
		finalData.AddField("route", "sytezo");
		finalData.AddField("controller", "quests");
		finalData.AddField("action", "initialize");
		finalData.AddField("env", "staging");

		SytezoQuestsInitState initData = new SytezoQuestsInitState();
		initData.Initialize();

		SytezoQuestsGameState gameState = new SytezoQuestsGameState();
		gameState.Initialize();

		SytezoQuestsAdwallState adwallState = new SytezoQuestsAdwallState();
		adwallState.Initialize();

		SytezoQuestsGameProgress gameProgress = new SytezoQuestsGameProgress();
		gameProgress.Initialize();

		finalData.AddField("init", initData.GetJson());
		finalData.AddField("gameState", gameState.GetJson());
		finalData.AddField("gameProgress", gameProgress.GetJson());
		finalData.AddField("initAdwall", adwallState.GetJson());

		// * Send call to Flutter
		using (AndroidJavaClass flutterBridge = new AndroidJavaClass("in.obsario.common.flutter.FlutterBridge"))
		{
			// The payload crosses to the native side as the string from Print(false); the two
			// trailing booleans are passed through as given. The using block disposes the Java
			// class handle after the call.
			flutterBridge.CallStatic("sendDataToFlutterModule", finalData.Print(false), false, true);
		}
	}
}

#region Data Classes

/// <summary>
/// Device, user and experiment fields for the init section; the values in the declarations are what
/// GetJson sends if Initialize has not run.
/// </summary>
public class SytezoQuestsInitState
{
	int _gameId = 0;
	int _clientId = 0;
	string _refId = "";
	string _adId = "";
	bool _isLat = false;
	bool _isLatWithoutAdjust = false;
	string _country = "";
	int _build = -1;
	int _maxCoins = -1;
	string _baseFile = "";
	JSONObject _questVersion = null;
	string _questAllocation = "";
	int _minPayout = -1;
	int _payoutRoundOff = -1;

	public void Initialize()
	{
		_gameId = 20;
		_clientId = PSUtil.GetPlatform();
		_refId = User.UserInstance.SyncId;
		_adId = PSUtil.getAdvertiserId();
		// True when the player limits ad tracking.
		_isLat = PSUtil.IsLimitTracking();
		// Both limit-tracking fields carry the same value here.
		_isLatWithoutAdjust = _isLat;
		_country = Util.getCountry();
		_build = 0;
		_maxCoins = 35000;
		_baseFile = SytezoQuestsManager.QUEST_DATA;
		_questVersion = Runtime.SYTEZOQuestVersion;

		// allocation and variant
		int variant = Experiments.SYTEZOQuestVariant;
		// An experiment variant of 0 or below maps to "control"; a positive variant becomes "var"
		// plus the number, so variant 2 gives "var2".
		string allocation = "control";
		if (variant > 0)
        {
			allocation = "var" + variant;
		}
		_questAllocation = allocation;

		// Both payout fields stay at -1, the same value they are declared with.
		_minPayout = -1;
		_payoutRoundOff = -1;
	}

	public JSONObject GetJson()
	{
		JSONObject jsonObject = new JSONObject();

		jsonObject.AddField("gameId", _gameId);
		jsonObject.AddField("clientId", _clientId);
		jsonObject.AddField("refId", _refId);
		jsonObject.AddField("adId", _adId);
		jsonObject.AddField("isLat", _isLat);
		jsonObject.AddField("isLatWithoutAdjust", _isLatWithoutAdjust);
		jsonObject.AddField("country", _country);
		jsonObject.AddField("build", _build);
		jsonObject.AddField("maxCoins", _maxCoins);
		jsonObject.AddField("baseFile", _baseFile);
		jsonObject.AddField("questVersion", _questVersion);
		jsonObject.AddField("questAllocation", _questAllocation);
		jsonObject.AddField("minPayout", _minPayout);
		jsonObject.AddField("payoutRoundOff", _payoutRoundOff);

		return jsonObject;
	}
}

/// <summary>
/// Player progress and account fields for the gameState section; several are fixed values set in
/// Initialize rather than read from the game.
/// </summary>
public class SytezoQuestsGameState
{
	int _userLevel = 0;
	int _consLogins = 0;
	int _appVersion = 0;
	int _ratedVersion = -1;
	int _userCreated = 0;
	bool _fbConnected = false;
	bool _notifPerms = false;
	bool _isOnline = false;
	bool _isPayer = false;
	int _coins = 0;
	string _trackingPhylum = "";
	string _trackingClass = "";
	int _fbConnectCoins = 0;
	int _inviteCoins = 0;
	int _dollarOverride = 0;

	public void Initialize()
	{
		// The user level is reported as the player's total wins.
		_userLevel = Game.GameInstance.TotalWins;
		_consLogins = 0;
		_appVersion = 0;
		_ratedVersion = -1;

		// Created is stored as text: null or empty gives 0, otherwise int.Parse converts it and
		// throws on non-numeric text or values beyond the int range.
		_userCreated = string.IsNullOrEmpty(User.UserInstance.Created) ? 0 : int.Parse(User.UserInstance.Created);
		_fbConnected = Util.IsFbLoggedIn();
		_notifPerms = false;
		// Online status is checked once, when the payload is built.
		_isOnline = UIController.instance.CheckForInternet(false);
		_isPayer = false;
		_coins = Economy.Instance.TotalCoins;
		_trackingClass = "";
		_trackingPhylum = "";
		_fbConnectCoins = 100;
		_inviteCoins = 0;
		_dollarOverride = 0;
	}

	public JSONObject GetJson()
	{
		JSONObject jsonObject = new JSONObject();

		jsonObject.AddField("userLevel", _userLevel);
		jsonObject.AddField("consLogins", _consLogins);
		jsonObject.AddField("appVersion", _appVersion);
		jsonObject.AddField("ratedVersion", _ratedVersion);
		jsonObject.AddField("userCreated", _userCreated);
		jsonObject.AddField("fbConnected", _fbConnected);
		jsonObject.AddField("notifPerms", _notifPerms);
		jsonObject.AddField("isOnline", _isOnline);
		jsonObject.AddField("isPayer", _isPayer);
		jsonObject.AddField("coins", _coins);
		jsonObject.AddField("trackingPhylum", _trackingPhylum);
		jsonObject.AddField("trackingClass", _trackingClass);
		jsonObject.AddField("fbConnectCoins", _fbConnectCoins);
		jsonObject.AddField("inviteCoins", _inviteCoins);
		jsonObject.AddField("dollarOverride", _dollarOverride);

		return jsonObject;
	}
}

public class SytezoQuestsAdwallState
{
	public void Initialize()
	{
	}

	/// <summary>
	/// Returns a new object holding one "_" field; Initialize sets nothing, so the output never
	/// depends on it.
	/// </summary>
	public JSONObject GetJson()
	{
		JSONObject jsonObject = new JSONObject();
		jsonObject.AddField("_", "");
		return jsonObject;
	}
}

public class SytezoQuestsGameProgress
{
	public void Initialize()
	{
	}

	/// <summary>
	/// Same one-field object as the adwall section; this section carries no progress data.
	/// </summary>
	public JSONObject GetJson()
	{
		JSONObject jsonObject = new JSONObject();
		jsonObject.AddField("_", "");
		return jsonObject;
	}
}

#endregion Data Classes
