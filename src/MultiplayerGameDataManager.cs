/*
 * Keeps the player's multiplayer games in memory, files each game into status lists (your move,
 * their move, won, lost, completed, open), and keeps those lists in step with a REST game server
 * and a Firebase realtime node. Initialize must run first: it sets the static instance and state
 * manager, registers the save file, hooks the sync event and starts a once-a-minute timer for
 * timeouts and bot moves. Server responses arrive through HandleServerResponse and realtime change
 * records through HandleChildChanged, which triggers further fetches. Each response is filed
 * through UpdateAssociatedLists and UpdateGamesList, and sync counts as complete once both the
 * open-games and completed-games responses have been handled.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Firebase.Database;
using StateMachine;
using StateMachine.GameStates;
using System.Linq;

public class MultiplayerGameDataManager : MonoBehaviour, PSGameManager.IGameData, PSGameManager.IRegistry, PSJobManager.IManager {

	public enum MpListType
	{
		OPEN_GAMES,
		COMPLETED_GAMES,
		WON_GAMES,
		LOST_GAMES,
		YOUR_MOVE,
		THIER_MOVE,
	}
	/// <summary>
	/// Set and read back through SetDependency and GetDependency for the job manager; this class
	/// never reads it itself.
	/// </summary>
	private List<PSJobManager.IManager> dependencySet;
    /// <summary>
    /// Parallel to MpGameIdDictionary: for each list type, position i in the game list holds the
    /// game whose id sits at position i in the id list, which is why every removal here looks up
    /// the index in the id list and removes at that index from both.
    /// </summary>
    public Dictionary<MpListType, List<MultiPlayerGame>> MpGameDictionary = new Dictionary<MpListType, List<MultiPlayerGame>>();
	public Dictionary<MpListType, List<string>> MpGameIdDictionary ;
	private bool isSyncinProgress = false;
	private bool isOldUser = false;
    private bool isSynced = false;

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
	public bool IsSyncInProgress()
	{
		return IsSyncinProgress;
	}
	public static MultiplayerGameDataManager instance;
	public static StateMachineManager stateManager;
	public const int NO_OF_DEBUG_GAMES = 20;
	
	public string refId = null;
	/// <summary>
	/// Live Firebase query for this user's change records; it is swapped in subscribeForNewData so
	/// the handlers are detached from the old query before a new one is built.
	/// </summary>
	Query newDataQuery = null;
	/// <summary>
	/// Highest server timestamp seen in a change record; a new subscription starts just above it so
	/// records already handled are not delivered again.
	/// </summary>
	public long lastGameUpdateFetched = 0;
	/// <summary>
	/// Keys of the form gameId/lastPlayed/serverTime for change records already handled, so that a
	/// record reported by both ChildAdded and ChildChanged, or reported twice, triggers only one
	/// fetch.
	/// </summary>
	private List<string> dataReceived = new List<string>();
	
	/// <summary>
	/// Sets up shared state and hooks; the dictionaries are recreated here, so any games added
	/// before this call are dropped.
	/// </summary>
	public void Initialize()
	{
		instance = this;
		stateManager = StateMachineManager.Instance;
		List<string> fileNames = new List<string>();
		fileNames.Add("mpGameInfo.dat");
		RegisterComponent(fileNames, PSGameUtil.LoadContentActionType.OnGameLoad, PSConstants.NetworkController.mpGame, PSConstants.ActionController.NONE);
		PSEngineEvents.OnSyncToServer += RequestServerSync;
		MpGameDictionary = new Dictionary<MpListType, List<MultiPlayerGame>>();
		MpGameIdDictionary = new Dictionary<MpListType, List<string>>();
		// The first periodic check runs one minute-length delay after start and then repeats at
		// that interval.
		InvokeRepeating ("OnPeriodicUpdate", PSConstants.SECONDS_IN_MINUTES , PSConstants.SECONDS_IN_MINUTES);
		// A user with the FIRST_LAUNCH preference key counts as an old user, and SyncProgress then
		// skips the server fetch.
		isOldUser = PlayerPrefs.HasKey("FIRST_LAUNCH");
	}
	
	/// <summary>
	/// A new user gets two requests, for open and for completed games; sync finishes only when both
	/// responses come back through HandleServerResponse and set their flags. An old user is marked
	/// synced at once, which also clears the in-progress flag through the IsSynced setter.
	/// </summary>
	public void SyncProgress()
	{
		IsSyncinProgress = true;
		if(!isOldUser)
		{
			GetOpenMultiPlayerGamesData();
			GetCompletedGamesData();
		}
		else
		{
			IsSynced = true;
		}
	}
	
	/// <summary>
	/// Clears both per-list flags as well, so a later sync again waits for both responses before
	/// counting as complete.
	/// </summary>
	public void ResetSyncComplete()
	{
		openGamesSyncDone = false;
		completedGamesSyncDone = false;
		IsSynced = false;
		IsSyncinProgress = false;
	}
	
	public void SetDependency(List<PSJobManager.IManager> dependencies)
	{
		dependencySet = dependencies;
	}

	/// <summary>
	/// The completion event is raised only on a change from false to true; setting true again while
	/// already true raises nothing.
	/// </summary>
	public bool IsSynced
	{
		get{
			return isSynced;
		}
		set
		{
			if(isSynced != value)
			{
				isSynced = value;
				if(value == true)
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
	
	/// <summary>
	/// Applies a move to the game currently on screen. An opponent move is accepted only while the
	/// player waits for a turn, and a player move only in the player's own turn; otherwise an error
	/// is logged and nothing is played.
	/// </summary>
	public void SimulateMove(MultiPlayerGame.PlayerType type, string wordPlayed, int rowNo = 0, int roundNo = 0)
	{
		if(stateManager != null && stateManager.CurrentlyPlayedGame != null)
		{
			// The last played set on the board is updated before the state check, so it changes
			// even when the move is then rejected.
			GameboardScreen.SetLastPlayedSet(wordPlayed, rowNo);
			if((type == MultiPlayerGame.PlayerType.OPPONENT && stateManager.CurrentlyPlayedGame.CurrentPlayer.GameStatus != StateMachineManager.GameStates.WaitForTurnState)
				|| (type == MultiPlayerGame.PlayerType.PLAYER && stateManager.CurrentlyPlayedGame.CurrentPlayer.GameStatus != StateMachineManager.GameStates.PlayerTurnState)
			  )
			{
				PSGameUtil.LoggerError("SimulateMove", "Trying to play opponent move in player state");
				return;
			}
			else
			{
				// For an opponent move the word is uppercased, stored as the last played set,
				// scored for its row and recorded against the opponent's round before the turn
				// advances; a player move goes straight to PlayTurn.
				if(type == MultiPlayerGame.PlayerType.OPPONENT)
				{
					MultiPlayerGame game = stateManager.CurrentlyPlayedGame;
					game.SyncLastPlayedSet(wordPlayed.ToUpper(), rowNo, type);
					game.OpponentPlayer.UpdatePlayerMovesScores(rowNo, wordPlayed.ToUpper(), game.CalculateRowScore(wordPlayed, rowNo, type), game.OpponentPlayer.LastPlayedSet.PlayerRoundNo);
				}
				stateManager.CurrentlyPlayedGame.PlayTurn();
				
			}
		}
	}

	/// <summary>
	/// Debug hook: for "Start", a game whose id is in the open list becomes the currently played
	/// game and the debug menu is closed; other actions do nothing.
	/// </summary>
	public void ApplyDebugAction(string action, MultiPlayerGame game)
	{
		if(!MpGameDictionary.ContainsKey(MpListType.OPEN_GAMES))
		{
			return;
		}
		
		if(action.Equals("Start"))
		{
			List<MultiPlayerGame> openGames = MpGameDictionary[MpListType.OPEN_GAMES];
			List<string> openIds = MpGameIdDictionary[MpListType.OPEN_GAMES];
			
			if(openIds.Contains(game.GameId))
			{
				MainDebugMenu.DestroyDebugMenu();
				stateManager.CurrentlyPlayedGame = game;
			}
		}
	}
	
	public void CreateDebugGame(string oppRefId = "cmstjb7", string oppFbId = "121212", string oppName = "pvp")
	{
		MultiPlayerGame mpGame = new MultiPlayerGame();
		MainDebugMenu.DestroyDebugMenu();
		mpGame.CreateNewGame(oppRefId, oppFbId, oppName, MultiPlayerGame.GameType.REAL, true);
	}

	/// <summary>
	/// Chooses a bot pacing for a new game. Ids without "%BOT%" get BOT_INSTANT, as does a bot id
	/// when no open-games list exists yet.
	/// </summary>
	public MultiPlayerGame.BotGameType GetMpGameBotType(string refId, bool isMotd = false)
	{
		MultiPlayerGame.BotGameType gameType = MultiPlayerGame.BotGameType.BOT_INSTANT;
		Dictionary<MultiPlayerGame.BotGameType, int> botFreq = new Dictionary<MultiPlayerGame.BotGameType, int>{ 
			{ MultiPlayerGame.BotGameType.BOT_INSTANT, 0}, 
			{ MultiPlayerGame.BotGameType.BOT_SHORT, 0}, 
			{ MultiPlayerGame.BotGameType.BOT_LONG, 0} 
		};

		if(refId.Contains("%BOT%"))
		{
			if(MpGameDictionary.ContainsKey(MpListType.OPEN_GAMES))
			{
				var gameList = MpGameDictionary[MpListType.OPEN_GAMES];
				// Counts how many open games use each of the three bot pacings.
				foreach(MultiPlayerGame game in gameList)
				{
					var type = game.GetBotGameType;
					if(type == MultiPlayerGame.BotGameType.BOT_INSTANT || 
						type == MultiPlayerGame.BotGameType.BOT_SHORT ||
						type == MultiPlayerGame.BotGameType.BOT_LONG)
					{
						if(botFreq.ContainsKey(type))
						{
							botFreq[type]++;
						}
					}
				}

				// A pacing with no open game is returned first, so each pacing tends to be present
				// before the random choice applies.
				foreach(var bot in botFreq)
				{
					if(bot.Value == 0)
					{
						return bot.Key;
					}
				}

				// Cumulative ranges over the configured probabilities: with instant 30 and short
				// 40, a roll of 0 to 30 gives BOT_INSTANT, 31 to 70 gives BOT_SHORT and anything
				// higher gives BOT_LONG.
				var randomNum = PSUtil.getRandomIntInRange(0, 100);
				var botProbability = Runtime.BotProbability;
				var instantProb = botProbability[MultiPlayerGame.BotGameType.BOT_INSTANT];
				if(randomNum <= instantProb)
				{
					return MultiPlayerGame.BotGameType.BOT_INSTANT;
				}
				else if(randomNum <= botProbability[MultiPlayerGame.BotGameType.BOT_SHORT] + instantProb && randomNum > instantProb)
				{
					return MultiPlayerGame.BotGameType.BOT_SHORT;
				}
				else
				{
					return MultiPlayerGame.BotGameType.BOT_LONG;
				}
			}
			else
			{
				return MultiPlayerGame.BotGameType.BOT_INSTANT;
			}
		}
		return gameType;
	}

	public void CreateBotGame(ProfileData bot, params object[] trackArgs)
	{
		MultiPlayerGame mpGame = new MultiPlayerGame();
		mpGame.CreateNewGame(bot.RefId, bot.FbId, bot.Name, MultiPlayerGame.GameType.BOT, true, trackArgs);
	}
	
	/// <summary>
	/// Starts a bot game against a randomly picked entry from the bot stats asset; if no profile is
	/// found for that entry's ref id, no game is created.
	/// </summary>
	public void CreateNewInstantGame(params object[] trackArgs)
	{
		BotStats botStats = WordOnAssetLoader.instance.BotStatsScriptableObject;
		int index = PSUtil.getRandomIntInRange(0 ,botStats.stats.Count);
		Stat stat = botStats.stats[index];
		ProfileData botProfile = ProfileManager.profileManager.GetProfile(stat.refId, false);
		if(botProfile != null)
		{
			CreateBotGame(botProfile, trackArgs);
		}
	}

	/// <summary>
	/// True for any status other than PlayerTurnState and WaitForTurnState; BotTurnState is named
	/// separately but already falls in that set. The periodic check skips every game for which this
	/// returns false.
	/// </summary>
	private bool isActiveGame(MultiPlayerGame game)
	{
		if(game.CurrentPlayer.GameStatus != StateMachineManager.GameStates.PlayerTurnState && 
			game.CurrentPlayer.GameStatus != StateMachineManager.GameStates.WaitForTurnState
			|| game.CurrentPlayer.GameStatus == StateMachineManager.GameStates.BotTurnState)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Runs on the InvokeRepeating timer. It walks a copy of the open list, since the state checks
	/// below can refile games and change that list during the loop.
	/// </summary>
	void OnPeriodicUpdate()
	{
		if(MpGameDictionary.ContainsKey(MpListType.OPEN_GAMES))
		{
			List<MultiPlayerGame> games = new List<MultiPlayerGame>(MpGameDictionary[MpListType.OPEN_GAMES]);
			foreach(var game in games)
			{
				// Skips games with no current player, with a status the state manager has no state
				// object for, or already over.
				if(game == null || game.CurrentPlayer == null || !stateManager.AllStates.ContainsKey(game.CurrentPlayer.GameStatus) || game.GameOver)
				{
					continue;
				}
				if(!isActiveGame(game))
				{
					continue;
				}
				var state = stateManager.AllStates[game.CurrentPlayer.GameStatus];
				// Games waiting on their own sync, or found complete by the state's first check,
				// get no timeout or bot processing this round.
				if(game.IsSyncInProgress || state.InitialCheckForCompletion(game))
				{
					continue;
				}
				state.CheckForTimeOuts(game);
				// Only the bot-turn state drives bot moves, and only for games flagged as bot
				// games.
				var botState = state as BotTurnState;
				if(botState != null)
				{
					if(!game.Bot)
					{
						continue;
					}
					botState.CheckForBotMoves(game);
				}
			}
		}
	}
	
	/// <summary>
	/// Writes open and completed games into one object under "mpGames", keyed by game id. Won and
	/// lost games are saved through the open list, since UpdateAssociatedLists keeps every game
	/// that is not completed in OPEN_GAMES as well.
	/// </summary>
	public JSONObject SaveContent(int index)
	{
		var value = new JSONObject();
		var gameValue = new JSONObject();
		if(MpGameDictionary.ContainsKey(MpListType.OPEN_GAMES))
		{
			List<MultiPlayerGame> gameList = new List<MultiPlayerGame>(MpGameDictionary[MpListType.OPEN_GAMES]);
			foreach(MultiPlayerGame game in gameList)
			{
				{
					gameValue.AddField(game.GameId, game.SaveContent(index));
					
				}
			}
		}
		if(MpGameDictionary.ContainsKey(MpListType.COMPLETED_GAMES))
		{
			List<MultiPlayerGame> gameList = new List<MultiPlayerGame>(MpGameDictionary[MpListType.COMPLETED_GAMES]);
			
			foreach(MultiPlayerGame game in gameList)
			{
				{
					gameValue.AddField(game.GameId, game.SaveContent(index));
					
				}
			}
		}
		
		value.AddField("mpGames", gameValue);

		return value;
	}
	
	/// <summary>
	/// Rebuilds each saved game and files it with UpdateAssociatedLists, so list membership comes
	/// from each game's restored status rather than from the saved layout.
	/// </summary>
	public void RestoreContent(JSONObject obj, int index)
	{
		JSONObject gameValue = obj.GetField("mpGames");
		Dictionary<string, JSONObject> gameDict = gameValue.ToDictionaryJson();
		foreach(var game in gameDict)
		{
			{
				MultiPlayerGame mpGame = new MultiPlayerGame();
				mpGame.RestoreContent(game.Value, index, true);
				
				UpdateAssociatedLists(mpGame);
			}
		}
	}
	
	/// <summary>
	/// Drops all lists and the current and selected games, and clears the match-of-the-day local
	/// data; the returned object is always empty.
	/// </summary>
	public JSONObject ResetContent()
	{
		var value = new JSONObject();
		MpGameDictionary = new Dictionary<MpListType, List<MultiPlayerGame>>();
		MpGameIdDictionary = new Dictionary<MpListType, List<string>>();
		
		if(stateManager != null)
		{
			stateManager.CurrentlyPlayedGame = null;
			stateManager.CurrentlySelectedGame = null;
		}
		
		if(MatchOfTheDay.Instance != null)
		{
			MatchOfTheDay.Instance.ResetMOTDLocalData();
		}
			
		return value;
	}
	
	
	/// <summary>
	/// Pushes the played game and, if it is a different object, the selected game to the server, so
	/// one game is not sent twice.
	/// </summary>
	public void SyncToServer(bool forceSync = false)
	{
		IsSyncinProgress = true;
		if(stateManager != null && stateManager.CurrentlyPlayedGame != null)
		{
			stateManager.CurrentlyPlayedGame.SyncToServer(false, false, false);
		}
		
		if(stateManager != null && stateManager.CurrentlySelectedGame != null)
		{
			if(stateManager.CurrentlySelectedGame != stateManager.CurrentlyPlayedGame)
			{
				stateManager.CurrentlySelectedGame.SyncToServer(false, false, false);
			}
		}
	}
	
	/// <summary>
	/// Entry for every REST response on the game controller. The envelope carries a success flag
	/// "s", an action name "a" and data "d"; a failed response returns early and leaves the sync
	/// flags unchanged.
	/// </summary>
	public void HandleServerResponse(string data)
	{
		
		IsSyncinProgress = false;
		List<MultiPlayerGame> openGames = new List<MultiPlayerGame>();
		// Both lists are live references when present, so games filed during this call are visible
		// to the later loops.
		if(MpGameDictionary.ContainsKey(MpListType.OPEN_GAMES)) 
		{
			openGames = MpGameDictionary[MpListType.OPEN_GAMES];
		}
		List<MultiPlayerGame> yourMoveGames = new List<MultiPlayerGame>();
		if(MpGameDictionary.ContainsKey(MpListType.YOUR_MOVE))
		{
			yourMoveGames = MpGameDictionary[MpListType.YOUR_MOVE];
		}
		JSONObject jsonActionData = new JSONObject(data);
		bool isSuccess = jsonActionData.GetField("s").b;
		if(!isSuccess)
		{
			Debug.Log("Failure in response for starting a game");
			return;
		}
				
		PSConstants.ActionController actionEnum;
				
		var actionString = jsonActionData.GetField("a").str;
		Enum.TryParse<PSConstants.ActionController>(actionString, false, out actionEnum) ;
		
		var responseData = jsonActionData.GetField("d");
		switch (actionEnum)
		{
			case PSConstants.ActionController.openGames:
			case PSConstants.ActionController.completedGames:
			{
				// The game list comes back as a JSON string with escaped quotes; backslashes are
				// stripped before it is parsed as an array.
				var jsonGame = responseData.GetField("mpGames");
				if(jsonGame.str != "null")
				{
					string mpGameStr = jsonGame.str.Replace("\\", "");
					responseData = new JSONObject(mpGameStr);
					foreach(var jsonVal in responseData.list)
					{
						string tempId = jsonVal.GetField("tempid").str;
						string fetchedId = jsonVal.GetField("id").str;
						bool found = false;
						// A game is matched by the server id or by the temporary id it had before
						// the server assigned one. The loop runs over a copy because
						// UpdateAssociatedLists moves games between lists.
						foreach(var game in openGames.ToList())
						{
							if(game.GameId == fetchedId || game.GameId == tempId)
							{
								game.HandleServerResponse(jsonVal, actionEnum);
								UpdateAssociatedLists(game);
								found = true;
							}
						}
						// Games the client does not hold yet are created from the response and
						// filed.
						if(!found)
						{
							var game = new MultiPlayerGame();
							game.HandleServerResponse(jsonVal, actionEnum);
							UpdateAssociatedLists(game);
						}
						PSGameUtil.RequestSaveContent(this);
					}
				}
				// Each of the two list responses sets only its own flag; the sync completion check
				// at the end needs both.
				if(actionEnum == PSConstants.ActionController.openGames)
				{
					openGamesSyncDone = true;
				}
				else
				{
					completedGamesSyncDone = true;
				}
			}
			break;
			// A game learned of through a change record: built fresh, saved and then filed.
			case PSConstants.ActionController.fetchGame:
			{
				jsonActionData = responseData.GetField(PSConstants.NetworkController.mpGame.ToString());
				string mpGameStr = jsonActionData.str.Replace("\\", "");
				jsonActionData = new JSONObject(mpGameStr);
				MultiPlayerGame game = new MultiPlayerGame();
				game.HandleServerResponse(jsonActionData, actionEnum);
				PSGameUtil.RequestSaveContent(this);
				UpdateAssociatedLists(game);
			}
			break;
			case PSConstants.ActionController.start:
			case PSConstants.ActionController.updateGame:
			case PSConstants.ActionController.getGame:
			case PSConstants.ActionController.completeGame:
			{

				jsonActionData = responseData.GetField(PSConstants.NetworkController.mpGame.ToString());
				string mpGameStr = jsonActionData.str.Replace("\\", "");
				jsonActionData = new JSONObject(mpGameStr);
				string tempId = jsonActionData.GetField("tempid").str;
				string fetchedId = jsonActionData.GetField("id").str;
				// A start response is matched against your-move games; update, get and complete
				// responses are matched against open games. When the local user made the last
				// move, the opponent's change record is written so their client fetches the game.
				if(actionEnum == PSConstants.ActionController.start)
				{
					foreach(var game in yourMoveGames.ToList())
					{
						if(game.GameId == fetchedId || game.GameId == tempId)
						{
							game.HandleServerResponse(jsonActionData, actionEnum);
							if(game.LastPlayedBy == User.UserInstance.SyncId)
							{
								UpdateOpponentData(game);
							}
						}
					}
				}
				else
				{
					foreach(var game in openGames.ToList())
					{
						if(game.GameId == fetchedId || game.GameId == tempId)
						{
							game.HandleServerResponse(jsonActionData, actionEnum);
							if(game.LastPlayedBy == User.UserInstance.SyncId)
							{
								UpdateOpponentData(game);
							}
							
						}
					}
				}
			}

			break;
		}
		{
			// Checked after every response, so sync completes on whichever of the two list
			// responses arrives second.
			if(openGamesSyncDone && completedGamesSyncDone)
			{
				if(!isSynced)
				{
					IsSynced = true;
				}
			}
		}
	}
	
	public void PreSave()
	{
	}
	
	public void PostLoad()
	{
	}
	
	
	/// <summary>
	/// The type argument is not passed on; the mapping always uses OnGameLoad.
	/// </summary>
	public void RegisterComponent(List<string> fileNames, PSGameUtil.LoadContentActionType type,
	                              PSConstants.NetworkController controller, PSConstants.ActionController actionController = PSConstants.ActionController.NONE )
	{
		PSGameUtil.MapComponentToContent(this, fileNames, PSGameUtil.LoadContentActionType.OnGameLoad, controller, actionController);
	}

	/// <summary>
	/// Handles the global sync request only when it targets this manager and is not forced.
	/// </summary>
	void RequestServerSync(PSGameManager.IGameData manager, bool forceSync = false)
	{
		
		if(manager == this && !forceSync)
		{
			PSGameUtil.RequestedSyncToServer(this);
		}
	}

	/// <summary>
	/// Moves the realtime subscription to the current user's node. Handlers are removed from the
	/// previous query before a new one is made, so one change record does not fire twice.
	/// </summary>
	public void subscribeForNewData(string userRefId = null)
	{
		Debug.LogWarning("**Subscribe new open games data");
		if(userRefId == null)
		{
			userRefId = User.UserInstance.SyncId;
		}
		if(!String.IsNullOrEmpty(refId))
		{
			Debug.LogWarning("**Unsubscribing for refid - " + refId);
			newDataQuery.ChildChanged -= HandleChildChanged;
			newDataQuery.ChildAdded -= HandleChildChanged;
		}
		refId = User.UserInstance.SyncId;
		if(!String.IsNullOrEmpty(refId))
		{
			Debug.LogWarning("**Subscribing for refid - " + refId);
			// Records are ordered by their server timestamp "st" and start just above the last one
			// handled, so after a resubscribe only newer changes arrive.
			newDataQuery = FirebaseDatabase.DefaultInstance.GetReference("mpgames_st3/" + refId)
			.OrderByChild("st").StartAt(lastGameUpdateFetched + 1);
			newDataQuery.ChildChanged += HandleChildChanged;
			newDataQuery.ChildAdded += HandleChildChanged;
		}
	}
	
	/// <summary>
	/// Writes a change record to each opponent's node for every open game where the local user
	/// moved last; games without an opponent id are logged and skipped.
	/// </summary>
	public void WriteOldDataToDB()
	{
		if(!MpGameDictionary.ContainsKey(MpListType.OPEN_GAMES))
		{
			return;
		}
		List<MultiPlayerGame> openGames = MpGameDictionary[MpListType.OPEN_GAMES];
		foreach(var gameObj in openGames)
		{
			if(gameObj == null || gameObj.OpponentPlayer == null || String.IsNullOrEmpty(gameObj.OpponentPlayer.PlayerId) || gameObj.LastPlayedBy != User.UserInstance.SyncId)
			{
				PSGameUtil.LoggerError("WriteOldDataToDB", "Null game content");
				continue;
			}
			JSONObject gameMask = new JSONObject();
			gameMask.AddField("gi", gameObj.GameId);
			gameMask.AddField("lp", gameObj.LastPlayed);
			JSONObject serverTime = new JSONObject();
			// {".sv": "timestamp"} is Firebase's server-value placeholder, so "st" is filled with
			// the server's write time, which the opponent's query orders and filters by.
			serverTime.AddField(".sv", "timestamp");
			gameMask.AddField("st", serverTime);
			FirebaseDB.getDBRef().Child("mpgames_st3").Child(gameObj.OpponentPlayer.PlayerId + "/" + gameObj.GameId).SetRawJsonValueAsync(gameMask.ToString())
			.ContinueWith(task => {
				if (task.IsCompleted)
				{
					Debug.LogWarning("DB write successful for game " + gameObj.GameId);
				}
				else if (task.IsCanceled || task.IsFaulted)
				{
					Debug.LogError("DB write failed for gameId "+ gameObj.GameId + " with " + task.Exception.Message);
				}
    		});	
		}
	}
	
	/// <summary>
	/// Tells the opponent's client that a game changed by writing gi, lp and a server timestamp
	/// under their node and this game's id. Bot opponents have no listening client, so nothing is
	/// written for them.
	/// </summary>
	public void UpdateOpponentData(MultiPlayerGame gameObj)
	{
		if(gameObj == null || gameObj.OpponentPlayer == null || String.IsNullOrEmpty(gameObj.OpponentPlayer.PlayerId) || gameObj.LastPlayedBy != User.UserInstance.SyncId)
		{
			PSGameUtil.LoggerError("UpdateOpponentData", "Null game content");
			return;
		}
		if(gameObj.OpponentPlayer.PlayerId.Contains("%BOT%"))
		{
			return;
		}
		JSONObject gameMask = new JSONObject();
		gameMask.AddField("gi", gameObj.GameId);
		gameMask.AddField("lp", gameObj.LastPlayed);
		JSONObject serverTime = new JSONObject();
		serverTime.AddField(".sv", "timestamp");
		gameMask.AddField("st", serverTime);
		FirebaseDB.getDBRef().Child("mpgames_st3").Child(gameObj.OpponentPlayer.PlayerId + "/" + gameObj.GameId).SetRawJsonValueAsync(gameMask.ToString())
		.ContinueWith(task => {
			if (task.IsCompleted)
			{
				UnityEngine.Debug.LogWarning("DB write successful for game " + gameObj.GameId);
			}
			else if (task.IsCanceled || task.IsFaulted)
			{
				UnityEngine.Debug.LogError("DB write failed for gameId "+ gameObj.GameId + " with " + task.Exception.Message);
			}
    	});	
		
	}
	/// <summary>
	/// Runs for both added and changed records on this user's node. A record newer than or equal to
	/// the local copy of a known open game triggers a full fetch; an unknown game id triggers a
	/// fetch of a new game.
	/// </summary>
	void HandleChildChanged(object sender, ChildChangedEventArgs args) {

		Debug.Log("****child changed/added called");
		if (args.DatabaseError != null)
		{
			Debug.LogError(args.DatabaseError.Message);
			return;
		}
		DataSnapshot snapshot = args.Snapshot;
		var dict = (Dictionary<string, object>)snapshot.Value;
		
		if(dict == null)
		{
			Debug.Log("No data received, returning");
			return;
		}
		string gameid = dict["gi"].ToString();
		// The casts assume Firebase returns these numeric fields as long.
		long lp = (long)dict["lp"];
		long st = (long)dict["st"];
		string mapKey = gameid + "/" + lp + "/" + st;
		Debug.Log("Gameid/lp/st" + mapKey);
		
		if(dataReceived.Contains(mapKey)) //already processed data
		{
			Debug.Log("** data already processed, ignored");
			return;
		}
		dataReceived.Add(mapKey);
		
		// Keeps the highest server time seen, so the next subscription begins after it.
		if(st > lastGameUpdateFetched)
		{
			lastGameUpdateFetched = st;
		}
		MultiPlayerGame mpGame = GetMpgameFromOpenGamesList(gameid);
		if(mpGame != null)
		{
			// A record older than the local game's last move is ignored; equal counts as new so a
			// change at the same move is still fetched.
			if(lp >= mpGame.LastPlayed)
			{
				FetchGame(mpGame);
			}
		}
		else
		{
			FetchNewGame(gameid);
		}
	}
	/// <summary>
	/// Refiles a game by its current status. It is first removed from every list holding its id,
	/// then added to the list for its status; any status other than CompletedState also puts it in
	/// OPEN_GAMES, so won and lost games sit in two lists.
	/// </summary>
	public void UpdateAssociatedLists(MultiPlayerGame game)
	{
		
		if(game == null || game.CurrentPlayer == null)
		{
			PSGameUtil.LoggerError("UpdateAssociatedLists", "Game/CurrentPlayer is null");
			return;
		}

		foreach(var idListEntry in MpGameIdDictionary)
		{
			var gameIdList = idListEntry.Value;
			if(gameIdList.Contains(game.GameId))
			{
				if(MpGameDictionary.ContainsKey(idListEntry.Key))
				{
					var gameList = MpGameDictionary[idListEntry.Key];
					int index = gameIdList.IndexOf(game.GameId);
					gameList.RemoveAt(index);
					gameIdList.Remove(game.GameId);
				}
			}
		}

		// A status not covered by any case files the game only in OPEN_GAMES.
		switch (game.CurrentPlayer.GameStatus)
        {
            case StateMachineManager.GameStates.PlayerTurnState:
                UpdateGamesList(game, MpListType.YOUR_MOVE);
                break;
            case StateMachineManager.GameStates.WaitForTurnState:
            case StateMachineManager.GameStates.BotTurnState:
                UpdateGamesList(game, MpListType.THIER_MOVE);
                break;
            case StateMachineManager.GameStates.GameWonState:
                UpdateGamesList(game, MpListType.WON_GAMES);
                break;
            case StateMachineManager.GameStates.GameLostState:
                UpdateGamesList(game, MpListType.LOST_GAMES);
                break;
            case StateMachineManager.GameStates.CompletedState:
                UpdateGamesList(game, MpListType.COMPLETED_GAMES);
            	break;
        }
        if (game.CurrentPlayer.GameStatus != StateMachineManager.GameStates.CompletedState)
		{
			UpdateGamesList(game, MpListType.OPEN_GAMES);
		}
    }

	/// <summary>
	/// Adds or moves a game in one list pair, or with onlyRemove just takes it out. Adding to
	/// completed, won or lost first trims the finished games so their total stays small.
	/// </summary>
	public void UpdateGamesList(MultiPlayerGame game, MpListType listType, bool onlyRemove = false)
	{
		if(!onlyRemove && (listType == MpListType.COMPLETED_GAMES || listType == MpListType.WON_GAMES || listType == MpListType.LOST_GAMES))
		{
			LimitCompletedAndResultsGames();
		}
		// Both dictionaries are created for a list type together; a key present in only one is not
		// repaired here.
		if(!MpGameDictionary.ContainsKey(listType) && !MpGameIdDictionary.ContainsKey(listType)) 
		{
			MpGameDictionary.Add(listType, new List<MultiPlayerGame>());
			MpGameIdDictionary.Add(listType, new List<string>());
		}

		var list = MpGameDictionary[listType];
		var gameIdList = MpGameIdDictionary[listType];
		if(gameIdList.Contains(game.GameId))
		{
			int index = gameIdList.IndexOf(game.GameId);
			list.RemoveAt(index);
			gameIdList.Remove(game.GameId);
		}

		// Adds only while both lists have equal length, so a pair that has drifted apart is not
		// made worse. With onlyRemove the game is just taken out.
		if(!onlyRemove && list.Count == gameIdList.Count && !gameIdList.Contains(game.GameId))
		{
			list.Add(game);
			gameIdList.Add(game.GameId);
		}

		MpGameDictionary[listType] = list;
		MpGameIdDictionary[listType] = gameIdList;

		// No update event is raised for games whose id still contains "nogid", nor when a game is
		// only removed from the completed list.
		if(!game.GameId.Contains("nogid") && (!onlyRemove || listType != MpListType.COMPLETED_GAMES))
        {
            GameEvents.RaiseOnSuccessfullMpGameUpdate(listType, game);
        }
	}

	/// <summary>
	/// Drops the oldest game of one finished list. The list is sorted by
	/// MultiPlayerGame.CompareToIncreasing and the id list rebuilt from it, so both stay aligned
	/// and position 0 is the oldest.
	/// </summary>
	void RemoveGameFromList(MpListType listType)
	{
		List<MultiPlayerGame> list = MpGameDictionary[listType];
		List<string> gameIdList = MpGameIdDictionary[listType];
		list.Sort(MultiPlayerGame.CompareToIncreasing);
		gameIdList = list.ConvertAll(game => game.GameId);
		MultiPlayerGame oldestGame = list[0];
		// Won and lost games are also held in OPEN_GAMES, so the same game is taken out of that
		// pair too.
		if(listType == MpListType.WON_GAMES || listType == MpListType.LOST_GAMES)
		{
			List<MultiPlayerGame> listOpenGame = MpGameDictionary[MpListType.OPEN_GAMES];
			List<string> listOpenId = MpGameIdDictionary[MpListType.OPEN_GAMES];
			int index = 0;
			for(int i=0;i<listOpenGame.Count;i++)
			{
				if(listOpenGame[i].GameId == oldestGame.GameId)
				{
					index = i;
					break;
				}
			}
			listOpenGame.RemoveAt(index);
			
			listOpenId.Remove(oldestGame.GameId);
			MpGameDictionary[MpListType.OPEN_GAMES] = listOpenGame;
			MpGameIdDictionary[MpListType.OPEN_GAMES] = listOpenId;
		}
		list.RemoveAt(0);
		gameIdList.Remove(oldestGame.GameId);

		MpGameDictionary[listType] = list;
		MpGameIdDictionary[listType] = gameIdList;
		// Tells the UI to destroy the panel of the removed game.
		GameEvents.RaiseOnGamePanelDestroyed(oldestGame.GameId);
			
	}

	/// <summary>
	/// Allows at most 10 finished games across completed, won and lost. Completed games go first,
	/// then losses, then wins. With 0 completed, 6 lost and 5 won the total is 11, so the oldest
	/// lost game is dropped. It runs before the new game is added and removes one game per call.
	/// </summary>
	void LimitCompletedAndResultsGames()
	{
		var completedCount = MpGameDictionary.ContainsKey(MpListType.COMPLETED_GAMES) ? MpGameDictionary[MpListType.COMPLETED_GAMES].Count : 0;
		var winCount = MpGameDictionary.ContainsKey(MpListType.WON_GAMES) ? MpGameDictionary[MpListType.WON_GAMES].Count : 0;
		var lossCount = MpGameDictionary.ContainsKey(MpListType.LOST_GAMES) ? MpGameDictionary[MpListType.LOST_GAMES].Count : 0;
		var count = winCount + lossCount + completedCount;
		if(count > 10)
		{
			if(completedCount > 0)
			{
				RemoveGameFromList(MpListType.COMPLETED_GAMES);
			}
			else
			{
				if(lossCount > 0)
				{
					RemoveGameFromList(MpListType.LOST_GAMES);
				}
				else if(winCount > 0)
				{
					RemoveGameFromList(MpListType.WON_GAMES);
				}
			}
		}
	}
	
	/// <summary>
	/// Asks the server for a game this client does not hold; the reply comes back to
	/// HandleServerResponse as fetchGame.
	/// </summary>
	public static void FetchNewGame(string gameId)
	{
		JSONObject jsonObj = new JSONObject();
		jsonObj = User.UserInstance.GetUserInfo(jsonObj);
		jsonObj.AddField("gameid", gameId);
		JSONObject jsonRestRequest = new JSONObject();
		jsonRestRequest.AddField("d",jsonObj);
		jsonRestRequest.AddField("c", PSConstants.NetworkController.mpGame.ToString());
		jsonRestRequest.AddField("a",PSConstants.ActionController.fetchGame.ToString());
		
		ConnectionWrapper conn = ConnectionWrapper.Conn;
		conn.SendRequest("https://game-api.example:13020/rest", jsonRestRequest, null);
	}

	/// <summary>
	/// Asks the server for the latest state of a known game; the reply comes back as getGame and
	/// updates the matching open game.
	/// </summary>
	public static void FetchGame(MultiPlayerGame game)
	{
		JSONObject jsonObj = new JSONObject();
		jsonObj = User.UserInstance.GetUserInfo(jsonObj);
		jsonObj.AddField("id", game.GameId);
		JSONObject jsonRestRequest = new JSONObject();
		jsonRestRequest.AddField("d",jsonObj);
		jsonRestRequest.AddField("c", PSConstants.NetworkController.mpGame.ToString());
		jsonRestRequest.AddField("a",PSConstants.ActionController.getGame.ToString());
		
		ConnectionWrapper conn = ConnectionWrapper.Conn;
		conn.SendRequest("https://game-api.example:13020/rest", jsonRestRequest, null);
	}
	private bool openGamesSyncDone = false;
	private bool completedGamesSyncDone = false;
	public bool OpenGamesSyncDone
	{
		get
		{
			return openGamesSyncDone;
		}
		set
		{
			openGamesSyncDone = value;
			if(value) { Debug.LogWarning("open game sync done"); }
		}
	}
	public bool CompletedGamesSyncDone
	{
		get
		{
			return completedGamesSyncDone;
		}
		set
		{
			completedGamesSyncDone = value;
			if(value) { Debug.LogWarning("completed game sync done"); }
		}
	}

	public static bool fetchDLinkGame(Dictionary<string, string> map, string receivedUrl)
	{
		return false;
	}

	public static void checkAndRemoveDLinkGame(Dictionary<string, string> map)
	{
	}
	
	/// <summary>
	/// Requests the user's open games from index 0; nothing is sent when the user has no sync id,
	/// and the open-games flag then stays unset.
	/// </summary>
	public void GetOpenMultiPlayerGamesData()
	{		
		if(User.UserInstance.SyncId == "")
		{
			return;
		}
		JSONObject jsonActionValue = new JSONObject();
		JSONObject jsonData = new JSONObject();
		jsonData.AddField("rid", User.UserInstance.SyncId);
		jsonData = User.UserInstance.GetUserInfo(jsonData);
		jsonData.AddField("ver", "1");
		jsonData.AddField("startIndex", (0).ToString());
		jsonActionValue.AddField("c", PSConstants.NetworkController.mpGame.ToString());
		jsonActionValue.AddField("a", PSConstants.ActionController.openGames.ToString());
		jsonActionValue.AddField("d", jsonData);
		ConnectionWrapper.Conn.SendRequest("https://game-api.example:13020/rest", jsonActionValue, false, null);
	}

	/// <summary>
	/// Requests the user's completed games with a "gc" value of 10; it also sends nothing when the
	/// user has no sync id.
	/// </summary>
	public void GetCompletedGamesData()
	{
		if(User.UserInstance.SyncId == "")
		{
			return;
		}
		JSONObject jsonActionValue = new JSONObject();
		JSONObject jsonData = new JSONObject();
		jsonData.AddField("rid", User.UserInstance.SyncId);
		jsonData = User.UserInstance.GetUserInfo(jsonData);
		jsonData.AddField("gc", (10).ToString());
		jsonActionValue.AddField("c", PSConstants.NetworkController.mpGame.ToString());
		jsonActionValue.AddField("a", PSConstants.ActionController.completedGames.ToString());
		jsonActionValue.AddField("d", jsonData);
		ConnectionWrapper.Conn.SendRequest("https://game-api.example:13020/rest", jsonActionValue, null);
	}

	/// <summary>
	/// Takes the game out of the completed list only, without raising an update event, and then
	/// saves the game.
	/// </summary>
	public void RemoveGameFromCompletedList(MultiPlayerGame mpGame)
	{
		UpdateGamesList(mpGame, MpListType.COMPLETED_GAMES, true);
		mpGame.SaveGame();
	}
	/// <summary>
	/// Linear search of the open list by id; returns null when there is no list, it is empty or no
	/// id matches.
	/// </summary>
	public MultiPlayerGame GetMpgameFromOpenGamesList(string gameId)
	{
		MultiPlayerGame game = null;
		if(!MpGameDictionary.ContainsKey(MpListType.OPEN_GAMES))
		{
			return game;
		}
		List<MultiPlayerGame> list = MpGameDictionary[MpListType.OPEN_GAMES];
		if(list == null || list.Count == 0)
		{
			return game;
		}
		int count = list.Count;
		for(int i = 0; i < count; i++)
		{
			game = list[i];
			if(game.GameId.Equals(gameId))
			{
				break;
			}
			game = null;
		}
		return game;
	}
}
