/*
 * Models one two-player word game of five rounds and carries its whole life cycle: creation,
 * serialization, turn passing, scoring, timeout and completion checks, and bot move selection. A
 * game is built either by CreateNewGame or by RestoreContent, from a local save or from a server
 * response, and GetMultiPlayerGameObject writes the same fields back. When the local user joined a
 * game as the opponent, the two player slots are swapped on the way in and on the way out. Turns
 * go through PlayTurn to StateMachineManager, which reads and writes the current player's
 * GameStatus through the loader and saver methods. Scoring combines GridData, a per-row list of
 * slot multipliers built by GenerateGridData, with the LetterBag's letter scores, while bot turns
 * fill possibleMoves on a background worker before CalculateMoveToPlay picks a SelectedMove.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Text;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.Persistence;
using UnityEngine;
using Appccelerate.StateMachine.Infrastructure;
using StateMachine;
using StateMachine.GameStates;

/// <summary>
/// Implements the Appccelerate loader and saver so that the state machine's current state is stored
/// in CurrentPlayer.GameStatus; history states and events are neither saved nor loaded. CompareTo
/// orders games by LastPlayed with the newest first, and the equality comparer matches games by
/// GameId alone.
/// </summary>
public class MultiPlayerGame : IStateMachineLoader<StateMachineManager.GameStates, StateMachineManager.Events>,
    IStateMachineSaver<StateMachineManager.GameStates, StateMachineManager.Events>, IComparable<MultiPlayerGame>,
    IEqualityComparer<MultiPlayerGame> {
    /// <summary>
    /// Short keys for the fields of the serialized game and of the player metadata. RestoreContent
    /// and SetPlayerMetaFromJson read back exactly these keys, so renaming one stops older saves
    /// and server data from being read.
    /// </summary>
    public const string PLAYER_META = "pm";
    public const string OPPONENT_PLAYER_META = "opm";
    public const string GAME_ID = "id";
    public const string TEMP_ID = "tempid";
    public const string GAME_CREATED = "gc";
    public const string GAME_TYPE = "gt";
    public const string BOT_GAME_TYPE = "bgt";
    public const string LAST_UPDATED = "lu";
    public const string GAME_STATUS = "gs";
    public const string GRID_DATA = "gd";
    public const string ROUND_NO = "rn";
    public const string DYNAMAIC_LINK = "dl";
    public const string PLAYER_NAME = "nm";
    public const string FACEBOOK_ID = "fid";
    public const string PLAYER_ID = "pid";
    public const string OPPONENT_PLAYER_ID = "oid";
    public const string LETTER_BAG = "lbg";
    public const string PLAYER_MOVES = "plm";
    public const string ROW_ROUND_MAPPING = "rrm";
    public const string RACK = "rack";
    public const string NO_OF_SWAPS_USED = "nosu";
    public const string PLAYER_SCORES = "ps";
    public const string PLAYER_ROUND_NO = "prn";
    public const string LAST_PLAYED = "lp";
    public const string LAST_PLAYED_BY = "lpb";
    public const string BOT_GAME = "bot";
    public const string LAST_WORD_PLAYED = "lwp";
    public const string LAST_ROW_WORD_PLAYED = "lwrp";
    public const string TIME_OUT_COUNTER = "toc";
    public const string GRID = "grid";
    public const string GAME_OVER = "go";
    public const string GAME_COMPLETION_STATUS = "gcs";
    public const string GAME_START_TRACKING = "game_start_tracking";
    public const string RESULT_SCREEN_VIEW = "rsv";

    /// <summary>
    /// Keys of the selected-move object, which GetMultiPlayerGameObject writes only into the local
    /// copy.
    /// </summary>
    public const string MOVE = "sm";
    public const string MOVE_WORD = "mw";
    public const string MOVE_ROUND_NO = "mrn";
    public const string MOVE_SCORE = "mscore";
    public const string MOVE_ROW_NO = "mrowno";
    public const string MOVE_DURATION = "md";

    /// <summary>
    /// Stored by name through ToString and read back with Enum.TryParse, so renaming a member makes
    /// existing data fall back to NONE, the zero value.
    /// </summary>
    public enum BotGameType {
        NONE,
        BOT_INSTANT,
        BOT_LONG,
        BOT_SHORT
    }

    /// <summary>
    /// Always from the local user's point of view: CheckForGameCompletion writes it into
    /// CurrentPlayer, and FireGameOverTracking groups the values into finish, resign and forfeit.
    /// </summary>
    public enum GameCompletionType {
        NONE,
        LOSS_BY_TIMEOUT,
        WON_BY_TIMEOUT,
        WON_BY_RESIGN,
        LOSS_BY_RESIGN,
        WON,
        LOST,
        PLAYER_DECLINED,
        OPPONENT_DECLINED
    }

    /// <summary>
    /// Singletons captured once by the constructor; every turn, save and completion call goes
    /// through these references.
    /// </summary>
    private StateMachineManager stateManager;
    private Game gameInstance;

    /// <summary>
    /// Set at the start of SyncToServer and cleared at the end of HandleServerResponse.
    /// </summary>
    public bool IsSyncInProgress = false;
    public MultiplayerGameDataManager mpGameDataManager;

    /// <summary>
    /// Stored by name; an unknown name restores as MATCH_OF_THE_DAY because Enum.TryParse yields
    /// the zero value on failure.
    /// </summary>
    public enum GameType {
        MATCH_OF_THE_DAY,
        BOT,
        REAL,
        REMATCH
    }

    /// <summary>
    /// Also the number of grid rows, since each row is played once per player. STARTING_NO_OF_SLOTS
    /// is the shortest word the bot considers.
    /// </summary>
    public const int MAX_NO_OF_ROUNDS = 5;
    public const int STARTING_NO_OF_SLOTS = 3;

    /// <summary>
    /// Keys written only to the local copy and read only when RestoreContent runs with localCopy
    /// set.
    /// </summary>
    public const string PLAYING_AS_OPPONENT = "opponent";
    public const string PSUEDO_DECLINE = "psuedoDecline";
    public const string ACCEPTED_GAME = "acceptedGame";

    /// <summary>
    /// True when the local user is stored under OPPONENT_PLAYER_META in the server record.
    /// RestoreContent recomputes it by comparing the PLAYER_META id with the user's SyncId.
    /// </summary>
    private bool _isPlayingAsOpponent = false;
    private string _gameId;
    private long _gameCreated;

    private BotGameType _botGameType;
    private GameType _gameType;

    /// <summary>
    /// Row index to slot count, which is also the longest word a row takes: row 0 holds 3 letters
    /// and row 4 holds 7. Grid generation, the bingo check and the bot's move filters all read it.
    /// </summary>
    private Dictionary<int, int> gridRowSlotsMap = new Dictionary<int, int> {
        {0, 3},
        {1, 4},
        {2, 5},
        {3, 6},
        {4, 7}
    };

    /// <summary>
    /// Scratch map used by GenerateGridData: row index to the multiplier codes still to be placed
    /// in that row, in the order they were added.
    /// </summary>
    private SortedDictionary<int, List<int>> rowScoreMultiplierMap = new SortedDictionary<int, List<int>>();

    /// <summary>
    /// True only while GeneratePossibleMoves runs inside GenerateBotMoves; AreMovesGenerated
    /// reports nothing while it is set.
    /// </summary>
    private bool isBackgroundWorkerRunning = false;

    public bool IsPlayingAsOpponent {
        get => _isPlayingAsOpponent;
        set => _isPlayingAsOpponent = value;
    }

    public string GameId {
        get => _gameId;
        set {
            // A first assignment or a real change passes this check; assigning the same non-empty
            // id again does nothing.
            if (string.IsNullOrEmpty(_gameId) || _gameId != value) {
                //Added this for new games, since only if the gameid changed, is update list called
                bool shouldUpdateNew = false;
                // Runs when a temporary id containing "nogid" is replaced by one without it, as
                // when a start response passes through RestoreContent. The calls with the flag run
                // while _gameId still holds the temporary id, and the calls without it run after
                // the new id is stored, followed by a save.
                if (!string.IsNullOrEmpty(_gameId) && !string.IsNullOrEmpty(value)
                                                   && _gameId.Contains("nogid") && !value.Contains("nogid")) {
                    mpGameDataManager.UpdateGamesList(this, MultiplayerGameDataManager.MpListType.YOUR_MOVE, true);
                    mpGameDataManager.UpdateGamesList(this, MultiplayerGameDataManager.MpListType.OPEN_GAMES, true);
                    shouldUpdateNew = true;
                }

                _gameId = value;
                if (shouldUpdateNew && mpGameDataManager != null) {
                    mpGameDataManager.UpdateGamesList(this, MultiplayerGameDataManager.MpListType.YOUR_MOVE);
                    mpGameDataManager.UpdateGamesList(this, MultiplayerGameDataManager.MpListType.OPEN_GAMES);
                    PSGameUtil.RequestSaveContent(mpGameDataManager);
                }
            }
        }
    }

    public long GameCreated {
        get => _gameCreated;
        set => _gameCreated = value;
    }

    public BotGameType GetBotGameType {
        get => _botGameType;
        set => _botGameType = value;
    }

    public GameType GetGameType {
        get => _gameType;
        set => _gameType = value;
    }

    /// <summary>
    /// Timestamp of the last recorded move. The timeout and expiry checks subtract it from
    /// Game.ServerTime and treat the difference as seconds.
    /// </summary>
    private long lastPlayed;

    public long LastPlayed {
        get => lastPlayed;
        set => lastPlayed = value;
    }

    private string lastPlayedBy;

    public string LastPlayedBy {
        get => lastPlayedBy;
        set => lastPlayedBy = value;
    }

    private long _lastUpdated;

    public long LastUpdated {
        get => _lastUpdated;
        set => _lastUpdated = value;
    }

    private bool _bot;

    public bool Bot {
        get => _bot;
        set => _bot = value;
    }

    private bool gameOver = false;

    public bool GameOver {
        get => gameOver;
        set => gameOver = value;
    }

    private string _dynamicLink;

    public string DynamicLink {
        get => _dynamicLink;
        set => _dynamicLink = value;
    }

    private PlayerMetaData _currentPlayer = null;

    public PlayerMetaData CurrentPlayer {
        get => _currentPlayer;
        set => _currentPlayer = value;
    }

    private PlayerMetaData _opponentPlayer = null;

    public PlayerMetaData OpponentPlayer {
        get => _opponentPlayer;
        set => _opponentPlayer = value;
    }

    /// <summary>
    /// Row index to one multiplier per slot, so a generated row i has gridRowSlotsMap[i] entries.
    /// It is null until InitGridAndLetterBag or RestoreContent fills it.
    /// </summary>
    public Dictionary<int, List<ScoreMultiplier>> GridData;

    private int roundNo = 0;

    public int RoundNo {
        get => roundNo;
        // The round-changed event fires only when the value actually changes; SyncLastPlayedSet
        // sets it once both players have reached the same round count.
        set {
            if (roundNo != value) {
                roundNo = value;
                GameEvents.RaiseOnRoundChanged();
            }
        }
    }

    private LetterBag _letterBag;

    public LetterBag LBag {
        get => _letterBag;
        set => _letterBag = value;
    }

    private bool isPseudoDecline = false;

    public bool IsPseudoDecline {
        get => isPseudoDecline;
        set => isPseudoDecline = value;
    }

    private bool acceptedGame = false;

    public bool AcceptedGame {
        get => acceptedGame;
        set => acceptedGame = value;
    }


    private List<ScoreMultiplier> scoreMultipliersToApply;

    /// <summary>
    /// True only when both players have played exactly MAX_NO_OF_ROUNDS rounds: counts of 5 and 5
    /// give true, while 5 and 4 give false.
    /// </summary>
    public static bool IsGameCompleted(PlayerMetaData player, PlayerMetaData opponent) {
        if (player.LastPlayedSet.PlayerRoundNo == opponent.LastPlayedSet.PlayerRoundNo
            && player.LastPlayedSet.PlayerRoundNo == MAX_NO_OF_ROUNDS) {
            return true;
        }

        return false;
    }

    private Move _selectedMove = null;

    public Move SelectedMove {
        get => _selectedMove;
        set => _selectedMove = value;
    }

    private long duration = 0;

    public long Duration {
        get => duration;
        set => duration = value;
    }

    //Tracking Params for Game Start
    private Tracking gameStartTracking;

    public Tracking GameStartTracking {
        get => gameStartTracking;
        set => gameStartTracking = value;
    }

    public int ResultScreenViews { get; set; }

    /// <summary>
    /// Scores a word placed on a grid row: letter i takes the multiplier in slot i, DL and TL
    /// multiply that letter, and DW or TW set the word multiplier, which is applied once at the
    /// end. For the word "cat" on slots [DL, other, DW] with C worth 3 and A and T worth 1, the
    /// result is (2*3 + 1 + 1) * 2 = 16. Letters missing from the score map add nothing but still
    /// take their slot. The letter on a DW or TW slot counts once, and a later word slot replaces
    /// an earlier one rather than multiplying it.
    /// </summary>
    public int CalculateRowScore(string wordSelected, int row, PlayerType type, bool toShow = false) {
        if (string.IsNullOrEmpty(wordSelected)
            || GridData == null || CurrentPlayer == null || OpponentPlayer == null) {
            //if this gets called without initialization
            PSGameUtil.LoggerError("CalculateRowScore", "Game is null/ wordSelected is empty");
            return 0;
        }

        int score = 0;
        try {
            if (LBag != null && LBag.LetterScoreMap != null && GridData != null) {
                int playerRoundNo = type == PlayerType.PLAYER
                    ? CurrentPlayer.LastPlayedSet.PlayerRoundNo
                    : OpponentPlayer.LastPlayedSet.PlayerRoundNo;
                // A preview for the round about to be played uses the next round's letter values,
                // since PlayerRoundNo only increments after the move is recorded.
                if (toShow) {
                    playerRoundNo++;
                }

                // Rebuilds the bag's shared score map for this round on every call, so the map
                // keeps the values from the most recent call.
                LBag.MakeLetterScoreMap(playerRoundNo);
                // A row missing from GridData throws here, and the catch below returns 0 for it.
                var currentMultipliers = GridData[row];

                int wordMultiplier = 1;

                for (int i = 0; i < wordSelected.Length; i++) {
                    char c = wordSelected[i];
                    c = Char.ToUpper(c);
                    if (LBag.LetterScoreMap.ContainsKey(c.ToString())) {
                        var multiplierToPick = currentMultipliers[i];
                        var letterMultiplier = 1;

                        switch (multiplierToPick) {
                            case ScoreMultiplier.DL:
                                letterMultiplier = 2;
                                break;
                            case ScoreMultiplier.TL:
                                letterMultiplier = 3;
                                break;
                            case ScoreMultiplier.DW:
                                wordMultiplier = 2;
                                break;
                            case ScoreMultiplier.TW:
                                wordMultiplier = 3;
                                break;
                        }

                        score += letterMultiplier * LBag.LetterScoreMap[c.ToString()];
                    }
                }

                // The word multiplier applies to the whole sum, so a DW row doubles the summed
                // letter scores, including any letter multipliers.
                score = wordMultiplier * score;
            }
        }
        catch (Exception e) {
            PSGameUtil.LoggerError("CalculateRowScore", "Error calculating score");
        }

        return score;
    }

    /// <summary>
    /// Captures the shared singletons and an empty move table; players, ids and grid are filled
    /// later by CreateNewGame or RestoreContent.
    /// </summary>
    public MultiPlayerGame() {
        mpGameDataManager = MultiplayerGameDataManager.instance;
        stateManager = StateMachineManager.Instance;
        gameInstance = Game.GameInstance;
        possibleMoves = new Dictionary<int, List<string>>();
    }

    /// <summary>
    /// Sums the stored row scores and adds 100 when isBingoGame holds. Scores {0:"12", 1:"20"} give
    /// 32. Int32.Parse throws on a non-numeric entry, unlike GetUserScore, which counts it as 0. A
    /// player without a score dictionary gets -1.
    /// </summary>
    public int CalculateOverallScore(PlayerMetaData player) {
        if (player.playerScores == null) {
            return -1;
        }

        int score = 0;
        foreach (var kvp in player.playerScores) {
            score += Int32.Parse(kvp.Value);
        }

        if (isBingoGame(player)) {
            score += 100;
        }

        return score;
    }

    /// <summary>
    /// Compares the argument's LastPlayed to this game's, which reverses the natural order so that
    /// more recently played games sort first; a null argument sorts this game first.
    /// </summary>
    public int CompareTo(MultiPlayerGame mp) {
        if (mp == null) {
            return -1;
        }

        return mp.LastPlayed.CompareTo(this.LastPlayed);
    }

    /// <summary>
    /// Two games are equal when their ids match, whatever their other data, so list lookups treat a
    /// restored copy as the same game.
    /// </summary>
    public bool Equals(MultiPlayerGame x, MultiPlayerGame y) {
        if (x.GameId == y.GameId) return true;
        return false;
    }

    public int GetHashCode(MultiPlayerGame obj) {
        return obj.GameId.GetHashCode();
    }

    /// <summary>
    /// Always produces the local-copy form; the index argument is not used.
    /// </summary>
    public JSONObject SaveContent(int index = -1) {
        return GetMultiPlayerGameObject(true);
    }

    /// <summary>
    /// Serializes the game. localCopy adds the device-only fields, AsOpponent keeps the two players
    /// in their own slots, and tofetch leaves out LAST_PLAYED_BY, both status fields of each
    /// player, and either the opponent's meta or the opposing player id. Any exception is logged
    /// and the object built so far is returned.
    /// </summary>
    public JSONObject GetMultiPlayerGameObject(bool localCopy = false, bool AsOpponent = false, bool tofetch = false) {
        JSONObject mpJObj = new JSONObject();
        // Example: the local user joined a real game as opponent and AsOpponent is false, so
        // swapSides is true and the current player is written back under the opponent keys. The
        // server record then keeps the creator under PLAYER_META, matching the side check in
        // RestoreContent.
        bool swapSides = _isPlayingAsOpponent && !AsOpponent && !Bot;
        try {
            mpJObj.AddField(GAME_ID, GameId);
            if (swapSides) {
                mpJObj.AddField(OPPONENT_PLAYER_ID, _currentPlayer.PlayerId);
                if (!tofetch) {
                    mpJObj.AddField(PLAYER_ID, _opponentPlayer.PlayerId);
                }
                // Player meta is nested as a string. RestoreContent destringifies it only for
                // local copies and reads server responses as plain objects, so the two formats
                // differ.
                mpJObj.AddField(OPPONENT_PLAYER_META, PSUtil.StringifyInnerJson(GetPlayerMetaJson(_currentPlayer, tofetch)));
                mpJObj.AddField(PLAYER_META, PSUtil.StringifyInnerJson(GetPlayerMetaJson(_opponentPlayer, tofetch)));
            }
            else {
                mpJObj.AddField(PLAYER_ID, _currentPlayer.PlayerId);
                mpJObj.AddField(OPPONENT_PLAYER_ID, _opponentPlayer.PlayerId);
                mpJObj.AddField(PLAYER_META, PSUtil.StringifyInnerJson(GetPlayerMetaJson(_currentPlayer, tofetch)));

                if (!tofetch) {
                    mpJObj.AddField(OPPONENT_PLAYER_META,
                        PSUtil.StringifyInnerJson(GetPlayerMetaJson(_opponentPlayer, tofetch)));
                }
            }


            mpJObj.AddField(LAST_PLAYED, LastPlayed.ToString());
            if (!tofetch) {
                mpJObj.AddField(LAST_PLAYED_BY, LastPlayedBy);
            }

            mpJObj.AddField(GAME_CREATED, GameCreated);
            mpJObj.AddField(GAME_TYPE, GetGameType.ToString());
            mpJObj.AddField(BOT_GAME_TYPE, GetBotGameType.ToString());
            mpJObj.AddField(LAST_UPDATED, LastUpdated.ToString());
            mpJObj.AddField(ROUND_NO, RoundNo.ToString());
            // The grid becomes a dictionary from "0".."4" to digit strings joined with the "[:]"
            // and "[*]" separators, which DecodeGridData reads back in the same form.
            mpJObj.AddField(GRID_DATA, PSUtil.ConvertAnyDictToString(GetGridDataJson(), "[:]",
                "[*]"));
            mpJObj.AddField(BOT_GAME, Bot.ToString());
            mpJObj.AddField(GAME_OVER, GameOver.ToString());
            // These fields exist only in the local save, so the server form lacks them, and
            // RestoreContent reads them only when localCopy is set.
            if (localCopy) {
                mpJObj.AddField(PLAYING_AS_OPPONENT, IsPlayingAsOpponent.ToString());
                mpJObj.AddField(DYNAMAIC_LINK, DynamicLink);
                mpJObj.AddField(PSUEDO_DECLINE, IsPseudoDecline.ToString());
                mpJObj.AddField(ACCEPTED_GAME, AcceptedGame.ToString());
                mpJObj.AddField(MOVE, GetSelectedMoveJson(SelectedMove));
                mpJObj.AddField(MOVE_DURATION, duration);
                mpJObj.AddField(RESULT_SCREEN_VIEW, ResultScreenViews.ToString());
                if (gameStartTracking != null) {
                    mpJObj.AddField(GAME_START_TRACKING, PSUtil.StringifyInnerJson(gameStartTracking.GetJsonObj()));
                }
            }
        }
        catch (Exception e) {
            PSGameUtil.LoggerError("GetMultiPlayerGameObject", "Error in creating mpgame data" + e.Message + e.StackTrace);
        }

        return mpJObj;
    }

    /// <summary>
    /// Rebuilds the game from JSON. Numeric and boolean fields are first read as typed values; for
    /// a local copy they are read again from strings, because the local save stores them through
    /// ToString. A missing field throws, and the catch leaves the fields set so far in place.
    /// Afterwards the server-side or bot checks run on whatever state was restored.
    /// </summary>
    public void RestoreContent(JSONObject obj, int index, bool localCopy = false) {
        try {
            // Goes through the GameId setter, so replacing a temporary id also updates the game
            // lists.
            GameId = obj.GetField(GAME_ID).str;
            GameOver = obj.GetField(GAME_OVER).b;
            Bot = obj.GetField(BOT_GAME).b;
            LastPlayed = obj.GetField(LAST_PLAYED).i;
            LastUpdated = obj.GetField(LAST_UPDATED).i;
            // Goes through the RoundNo setter and raises the round-changed event when the value
            // differs.
            RoundNo = (int) obj.GetField(ROUND_NO).i;
            if (localCopy) {
                DynamicLink = obj.GetField(DYNAMAIC_LINK).str;
                IsPlayingAsOpponent = bool.Parse(obj.GetField(PLAYING_AS_OPPONENT).str);
                GameOver = bool.Parse(obj.GetField(GAME_OVER).str);
                IsPseudoDecline = bool.Parse(obj.GetField(PSUEDO_DECLINE).str);
                AcceptedGame = bool.Parse(obj.GetField(ACCEPTED_GAME).str);
                SelectedMove = SetSelectedMoveMetaFromJson(obj.GetField(MOVE));
                Duration = obj.GetField(MOVE_DURATION).i;
                Bot = bool.Parse(obj.GetField(BOT_GAME).str);
                LastPlayed = int.Parse(obj.GetField(LAST_PLAYED).str);
                LastUpdated = int.Parse(obj.GetField(LAST_UPDATED).str);
                RoundNo = int.Parse(obj.GetField(ROUND_NO).str);
                if (obj.HasField(RESULT_SCREEN_VIEW)) {
                    ResultScreenViews = int.Parse(obj.GetField(RESULT_SCREEN_VIEW).str);
                }

                if (obj.HasField(GAME_START_TRACKING)) {
                    string gameStartTrackingString = obj.GetField(GAME_START_TRACKING).str;
                    // Undoes escaped quotes before the stored tracking string is parsed as JSON.
                    gameStartTrackingString = gameStartTrackingString.Replace("\\\"", "\"");
                    GameStartTracking = new Tracking(new JSONObject(gameStartTrackingString, -2, false, false));
                }
            }

            LastPlayedBy = obj.GetField(LAST_PLAYED_BY).str;
            // The local save nests player meta as strings that must be destringified first; server
            // responses carry plain objects.
            var playerJson = !localCopy ? obj.GetField(PLAYER_META) : new JSONObject(PSUtil.DestringifyInnerJsonString(obj.GetField(PLAYER_META).str), -2, false, false);
            var opponentJson = !localCopy ? obj.GetField(OPPONENT_PLAYER_META) : new JSONObject(PSUtil.DestringifyInnerJsonString(obj.GetField(OPPONENT_PLAYER_META).str), -2, false, false);
            var playerRefId = playerJson.GetField(PLAYER_ID).str;
            // The local user counts as the opponent whenever the PLAYER_META id is not its own
            // SyncId; the branch below then swaps the two JSON objects so that CurrentPlayer is
            // always the local user.
            _isPlayingAsOpponent = User.UserInstance.SyncId != playerRefId;

            if (_isPlayingAsOpponent) {
                //Player meta local copy should contain anything but! swapping of 1
                _currentPlayer = SetPlayerMetaFromJson(_currentPlayer, opponentJson, PlayerType.PLAYER,
                    localCopy);
                _opponentPlayer = SetPlayerMetaFromJson(_opponentPlayer, playerJson, PlayerType.OPPONENT,
                    localCopy);
            }
            else {
                _currentPlayer = SetPlayerMetaFromJson(_currentPlayer, playerJson, PlayerType.PLAYER, localCopy);
                _opponentPlayer = SetPlayerMetaFromJson(_opponentPlayer, opponentJson, PlayerType.OPPONENT,
                    localCopy);
            }

            GameCreated = obj.GetField(GAME_CREATED).i;
            // On an unknown name TryParse yields the zero value, MATCH_OF_THE_DAY here and NONE
            // for the bot type below.
            Enum.TryParse<GameType>(obj.GetField(GAME_TYPE).str, out GameType gameType);
            GetGameType = gameType;
            Enum.TryParse<BotGameType>(obj.GetField(BOT_GAME_TYPE).str, out BotGameType botGameType);
            GetBotGameType = botGameType;

            // The grid in the JSON replaces any grid already held in memory.
            GridData = DecodeGridData(obj.GetField(GRID_DATA).str);
        }
        catch (Exception e) {
            PSGameUtil.LoggerError("MultiPlayerGame", "Error while restoringContent");
        }

        // The server-side checks run only for non-bot games restored from a server response. The
        // state's completion check goes first, and progress and timeouts are examined only if the
        // game is not complete. Progress comes first, so a timeout is charged to whoever's turn
        // the server's copy shows.
        if (!localCopy && !Bot && CurrentPlayer != null && stateManager != null &&
            stateManager.AllStates.ContainsKey(CurrentPlayer.GameStatus)) {
            var state = stateManager.AllStates[CurrentPlayer.GameStatus];
            if (!state.InitialCheckForCompletion(this)) {
                if (!Bot) {
                    var waitForPlayer = state as WaitForTurnState;
                    if (waitForPlayer != null) {
                        waitForPlayer.CheckForProgress(this);
                    }
                }
                state.CheckForTimeOuts(this);
            }
        }

        // A locally restored bot game whose current status is BotTurnState lets that state check
        // for pending bot moves right after loading.
        if (localCopy && Bot && CurrentPlayer != null && stateManager != null &&
            stateManager.AllStates.ContainsKey(CurrentPlayer.GameStatus)) {
            var state = stateManager.AllStates[CurrentPlayer.GameStatus];
            var botTurn = state as BotTurnState;
            if (botTurn != null) {
                botTurn.CheckForBotMoves(this);
            }
        }
    }

    /// <summary>
    /// Hands this game to the state manager, which reads its state back through LoadCurrentState.
    /// </summary>
    public void LoadGameState() {
        stateManager.LoadExistingGameContent(this);
    }

    /// <summary>
    /// Chooses the event from whose turn it is: from PlayerTurnState the turn passes to the bot or
    /// the opponent, and from WaitForTurnState or BotTurnState it comes back to the player. Any
    /// other status is logged, and nothing is sent to the state machine.
    /// </summary>
    public void PlayTurn() {
        if (CurrentPlayer == null) {
            return;
        }

        switch (CurrentPlayer.GameStatus) {
            case StateMachineManager.GameStates.PlayerTurnState:
                StateMachineManager.Events eventToPost =
                    Bot ? StateMachineManager.Events.PassToBot : StateMachineManager.Events.PassToOpponent;
                stateManager.ApplyTurn(this, eventToPost);
                break;
            case StateMachineManager.GameStates.WaitForTurnState:
            case StateMachineManager.GameStates.BotTurnState:
                stateManager.ApplyTurn(this, StateMachineManager.Events.PassToPlayer);
                break;
            default:
                PSGameUtil.LoggerError("PlayTurn", "Can only be player or opponents turn");
                break;
        }
    }

    /// <summary>
    /// Reads the stored result only; CheckForGameCompletion is what computes and stores it.
    /// </summary>
    public GameCompletionType DetermineGameCompletionType() {
        if (CurrentPlayer == null) {
            return GameCompletionType.NONE;
        }

        return CurrentPlayer.GameCompletionStatus;
    }

    /// <summary>
    /// Decides the result from the local user's side, in this order: opponent timeout, own timeout,
    /// own resign, opponent resign, then the final score once both players have played every round.
    /// Equal totals such as 40 and 40 fall to the else branch, which gives LOST and returns
    /// OPPONENT. NONE means the game is still running and leaves GameCompletionStatus as it was.
    /// </summary>
    public PlayerType CheckForGameCompletion() {
        if (CurrentPlayer == null) {
            return PlayerType.NONE;
        }

        if (CheckForGameCompletionByTimeOut(PlayerType.OPPONENT)) {
            CurrentPlayer.GameCompletionStatus = GameCompletionType.WON_BY_TIMEOUT;
            return PlayerType.PLAYER;
        }
        else if (CheckForGameCompletionByTimeOut(PlayerType.PLAYER)) {
            CurrentPlayer.GameCompletionStatus = GameCompletionType.LOSS_BY_TIMEOUT;
            return PlayerType.OPPONENT;
        }
        else if (CurrentPlayer.LastPlayedSet.ResignGame) {
            CurrentPlayer.GameCompletionStatus = GameCompletionType.LOSS_BY_RESIGN;
            return PlayerType.OPPONENT;
        }
        else if (OpponentPlayer.LastPlayedSet.ResignGame) {
            CurrentPlayer.GameCompletionStatus = GameCompletionType.WON_BY_RESIGN;
            return PlayerType.PLAYER;
        }
        else if (IsGameCompleted(CurrentPlayer, OpponentPlayer)) {
            if (CalculateOverallScore(CurrentPlayer) > CalculateOverallScore(OpponentPlayer)) {
                CurrentPlayer.GameCompletionStatus = GameCompletionType.WON;
                return PlayerType.PLAYER;
            }
            else {
                CurrentPlayer.GameCompletionStatus = GameCompletionType.LOST;
                return PlayerType.OPPONENT;
            }
        }

        return PlayerType.NONE;
    }

    /// <summary>
    /// A side has timed out once its counter reaches 2, the value at which CheckForTimeouts stops
    /// incrementing it.
    /// </summary>
    private bool CheckForGameCompletionByTimeOut(PlayerType type) {
        var playerMeta = type == PlayerType.PLAYER ? CurrentPlayer : OpponentPlayer;
        if (playerMeta.TimeOutCounter == 2) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true once BotTimeOutInMinutes minutes have passed since the last move; with a
    /// setting of 60, a gap of 3600 seconds or more counts. In a bot game or on the player's own
    /// turn the current player is charged; otherwise the opponent is. Each charge adds one to that
    /// side's counter, up to 2, and records an empty move through SyncLastPlayedSet, which advances
    /// that side's round and resets lastPlayed, so a further charge needs another full interval.
    /// </summary>
    public bool CheckForTimeouts() {
        const long secInMinute = 60;
        var isPlayerTurn =
            CurrentPlayer.GameStatus == StateMachineManager.GameStates.PlayerTurnState;
        if (Game.ServerTime - lastPlayed >= Runtime.BotTimeOutInMinutes * secInMinute) {
            if (Bot || isPlayerTurn) {
                if (CurrentPlayer.TimeOutCounter < 2) {
                    Debug.LogError("MSP_DLOGS player has timedout");
                    CurrentPlayer.TimeOutCounter++; //only can timeout 2 times 
                    // The empty word and row -1 mark a move without a word; SyncLastPlayedSet
                    // leaves the timeout counter alone for an empty word.
                    SyncLastPlayedSet("", -1);
                }

                if (!Bot && OpponentPlayer.LastPlayedSet.PlayerRoundNo == 0) {
                    // this is given for the case when the player never plays the first move
                    // if player plays the first move, then the above code will not be reachable
                    if (OpponentPlayer.TimeOutCounter < 2) {
                        Debug.LogError("MSP_DLOGS opponent has timedout");
                        OpponentPlayer.TimeOutCounter++;
                        SyncLastPlayedSet("", -1, PlayerType.OPPONENT);
                    }
                }
            }
            else {
                if (OpponentPlayer.TimeOutCounter < 2) {
                    Debug.LogError("MSP_DLOGS opponent has timedout");
                    OpponentPlayer.TimeOutCounter++;
                    SyncLastPlayedSet("", -1, PlayerType.OPPONENT);
                }
            }

            //Exceptional Case: The player and the opponender never played the first round and 24 hrs expired.
            //Even in that case, both players will get minus 1.
            //This is to fix if the player does that - so that he cannot get unlimited games.
            //We are seeing only one timeout for the player if he timesout in the first round for the both
            //This is handled by checking the roundno=1 (which means they havent played the first round)
            //If that is true, then we check if timeoutCounters are equal, only reduce timeout for both only if equal
            if (OpponentPlayer.LastPlayedSet.PlayerRoundNo == 1 && CurrentPlayer.LastPlayedSet.PlayerRoundNo == 1) {
                // Example: both sides at round 1 with counters of 1 each are both pushed to 2,
                // which ends the game by timeout on the next completion check.
                if (OpponentPlayer.TimeOutCounter == CurrentPlayer.TimeOutCounter
                    && CurrentPlayer.TimeOutCounter == 1) {
                    Debug.LogError("MSP_DLOGS player and opponent have timed out in the very first round");
                    CurrentPlayer.TimeOutCounter = 2;
                    OpponentPlayer.TimeOutCounter = 2;
                }
            }

            return true;
        }
        else {
            return false;
        }
    }

    /// <summary>
    /// Defaults to the opponent's set; null, with a logged error, when that player's meta is
    /// missing.
    /// </summary>
    public LastPlayedSet GetLastPlayedSet(PlayerType type = PlayerType.OPPONENT) {
        PlayerMetaData playerMeta = type == PlayerType.OPPONENT ? _opponentPlayer : _currentPlayer;
        if (playerMeta != null) {
            return playerMeta.LastPlayedSet;
        }

        PSGameUtil.LoggerError("GetLastPlayedSet", "Player meta is null");
        return null;
    }

    /// <summary>
    /// Blocks a move while the game still has a temporary "nogid" id or when the round counts are
    /// more than one apart: 2 against 1 is allowed, 3 against 1 is not.
    /// </summary>
    public bool CanAllowPlayerMove() {
        if (CurrentPlayer == null || OpponentPlayer == null) {
            return false;
        }

        if (GameId.Contains("nogid")) {
            return false;
        }

        int playerRoundNo = CurrentPlayer.LastPlayedSet.PlayerRoundNo;
        int opponentRoundNo = OpponentPlayer.LastPlayedSet.PlayerRoundNo;
        int diff = Math.Abs(playerRoundNo - opponentRoundNo);
        if (diff > 1) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Starts a fresh game with the local user as current player. An opponent ref id containing
    /// "%BOT%" marks a bot game. Both players start in PlayerTurnState, and the game id is a
    /// temporary "&lt;player&gt;_&lt;opponent&gt;_nogid_&lt;timestamp&gt;" that makes SyncToServer
    /// send the start action.
    /// </summary>
    public void CreateNewGame(string oppRefId, string oppFbId, string oppName, GameType gameType = GameType.BOT,
        bool continueGame = true, params object[] trackArgs) {
        _isPlayingAsOpponent = false;
        _currentPlayer = new PlayerMetaData(User.UserInstance.SyncId, User.UserInstance.Name,
            User.UserInstance.Fbbid);
        _opponentPlayer = new PlayerMetaData(oppRefId, oppName, oppFbId);
        _bot = false;
        if (oppRefId.Contains("%BOT%")) {
            _bot = true;
        }

        // _gameId is still null here, so the setter stores the id without touching the game lists,
        // because the "nogid" swap needs an old id.
        GameId = _currentPlayer.PlayerId + "_" + _opponentPlayer.PlayerId + "_nogid_" + PSUtil.GetCurrentTimestamp();
        CurrentPlayer.GameStatus = StateMachineManager.GameStates.PlayerTurnState;
        OpponentPlayer.GameStatus = StateMachineManager.GameStates.PlayerTurnState;
        GameOver = false;
        lastPlayed = PSUtil.GetCurrentTimestamp();
        lastPlayedBy = _currentPlayer.PlayerId;
        _gameType = gameType;
        _botGameType = _bot ? mpGameDataManager.GetMpGameBotType(oppRefId) : BotGameType.NONE;
        var friendType = FriendsDataManager.FriendsDataManagerInstance.TypeOfFriend(oppRefId);
        // With continueGame, the game becomes the one being played and the previous board
        // reference is cleared.
        if (continueGame) {
            stateManager.MainGameBoard = null;
            stateManager.CurrentlyPlayedGame = this;
            gameInstance.UpdateGameCreated();
        }

        mpGameDataManager.UpdateAssociatedLists(this);
        CurrentPlayer.GameCompletionStatus = GameCompletionType.NONE;
        OpponentPlayer.GameCompletionStatus = GameCompletionType.NONE;
        AcceptedGame = true;
        StoreGameStartTracking(trackArgs);
    }

    /// <summary>
    /// Saves the data manager locally, then raises the sync event for it; SaveGame below only
    /// saves.
    /// </summary>
    public void SaveAndSyncGame() {
        PSGameUtil.RequestSaveContent(mpGameDataManager, false);
        PSEngineEvents.RaiseSyncToServer(mpGameDataManager, true);
    }

    public void SaveGame() {
        PSGameUtil.RequestSaveContent(mpGameDataManager, false);
    }

    /// <summary>
    /// Records one turn for either side: last word and row, the current round's reflection slot set
    /// to false, and the round count incremented. An empty word with row -1 stands for timeouts,
    /// skips and resigns. Only a real word from the player clears that player's timeout counter.
    /// </summary>
    public void SyncLastPlayedSet(string wordPlayed, int rowNo, PlayerType type = PlayerType.PLAYER) {
        if (CurrentPlayer == null || OpponentPlayer == null) {
            return;
        }

        var playedSet = type == PlayerType.PLAYER ? CurrentPlayer.LastPlayedSet : OpponentPlayer.LastPlayedSet;
        if (playedSet != null) {
            playedSet.LastWordPlayed = wordPlayed;
            playedSet.LastRowPlayed = rowNo;
            // ReflectedOnUi holds MAX_NO_OF_ROUNDS entries, so only rounds 0 to 4 are marked; a
            // higher count is still incremented.
            if (playedSet.PlayerRoundNo >= 0
                && playedSet.PlayerRoundNo < MAX_NO_OF_ROUNDS) {
                playedSet.ReflectedOnUi[playedSet.PlayerRoundNo] = false;
            }

            playedSet.PlayerRoundNo++;

            if (type == PlayerType.PLAYER && !string.IsNullOrEmpty(wordPlayed)) {
                CurrentPlayer.TimeOutCounter = 0;
            }
        }

        if (type == PlayerType.OPPONENT) {
            OpponentPlayer.LastPlayedSet = playedSet;
            LastPlayedBy = OpponentPlayer.PlayerId;
            // In a bot game, the bot's move also refreshes its online status in the profile
            // manager.
            if (Bot && ProfileManager.profileManager != null) {
                ProfileManager.profileManager.UpdateBotOnlineStatus(OpponentPlayer.PlayerId);
            }
        }
        else {
            CurrentPlayer.LastPlayedSet = playedSet;
            LastPlayedBy = User.UserInstance.SyncId;
        }
        // Timeouts and the expiry count from the last move.
        lastPlayed = PSUtil.GetCurrentTimestamp();

        // The shared round advances only when both sides have played equally: with the player at 2
        // and the opponent moving from 1 to 2, RoundNo becomes 2.
        if (CurrentPlayer.LastPlayedSet.PlayerRoundNo == OpponentPlayer.LastPlayedSet.PlayerRoundNo) {
            RoundNo = CurrentPlayer.LastPlayedSet.PlayerRoundNo;
        }
    }

    /// <summary>
    /// True when the current player's latest move has not yet been shown. SyncLastPlayedSet marks
    /// the slot before incrementing the count, so a count of 3 checks index 2.
    /// </summary>
    public bool CheckForReflection() {
        if (CurrentPlayer != null && CurrentPlayer.LastPlayedSet != null &&
            CurrentPlayer.LastPlayedSet.PlayerRoundNo > 0) {
            return
                !CurrentPlayer.LastPlayedSet.ReflectedOnUi[
                    CurrentPlayer.LastPlayedSet.PlayerRoundNo - 1]; //because the count increments
        }

        return false;
    }

    /// <summary>
    /// Reports whether the given side's move has been shown yet, indexed by the other side's round
    /// count. Example: with the opponent's set and the current player at round 2, index 1 is read
    /// for the creator and index 2 for a user who joined as opponent. Missing players give true, so
    /// nothing is treated as pending.
    /// </summary>
    public bool IsReflectedOnUI(PlayerType type = PlayerType.OPPONENT) {
        if (CurrentPlayer == null || OpponentPlayer == null) {
            return true;
        }

        var playedSet = (type == PlayerType.OPPONENT) ? OpponentPlayer.LastPlayedSet : CurrentPlayer.LastPlayedSet;
        var roundNo = (type == PlayerType.OPPONENT)
            ? CurrentPlayer.LastPlayedSet.PlayerRoundNo
            : OpponentPlayer.LastPlayedSet.PlayerRoundNo;
        // The player who accepted the game moves second in each round, so its turn waits for the
        // opponent's next round. A round without a word (a skip or a timeout) counts as one with.
        if (playedSet.ReflectedOnUi.Count > roundNo && roundNo > 0) {
            return playedSet.ReflectedOnUi[_isPlayingAsOpponent ? roundNo : roundNo - 1];
        }

        return true;
    }

    /// <summary>
    /// Builds the server form of the game, adds the user info, and chooses the action: start while
    /// the id is temporary, otherwise completeGame or updateGame depending on gameOver. A game
    /// whose rounds have drifted more than one apart is not sent.
    /// </summary>
    public void SyncToServer(bool forceSync = false, bool AsOpponent = false, bool tofetch = false) {
        IsSyncInProgress = true;
        JSONObject param = new JSONObject();

        JSONObject gameJson = GetMultiPlayerGameObject(false, AsOpponent, tofetch);
        User.UserInstance.GetUserInfo(gameJson);

        if (_gameId.Contains("nogid")) {
            param.AddField("a", PSConstants.ActionController.start.ToString());
        }
        else {
            if (!CanAllowPlayerMove()) {
                return;
            }

            if (gameOver) {
                param.AddField("a", PSConstants.ActionController.completeGame.ToString());
            }
            else {
                param.AddField("a", PSConstants.ActionController.updateGame.ToString());
            }
        }

        param.AddField("c", PSConstants.NetworkController.mpGame.ToString());
        param.AddField("d", gameJson);

        var connection = ConnectionWrapper.Conn;
        connection.SendRequest("https://wordgame-api.example:13020/rest", param, null);
    }

    /// <summary>
    /// Restores the response as server data and then fires tracking. Start always fires the start
    /// event, and the update and complete actions fire the game-over event only when gameOver
    /// changed, which is why the flag is captured before RestoreContent overwrites it.
    /// </summary>
    public void HandleServerResponse(JSONObject responseData, PSConstants.ActionController actionType) {
        bool prevGameOverFlag = gameOver;
        RestoreContent(responseData, 0);
        switch (actionType) {
            case PSConstants.ActionController.start:
                FireGameStartTracking();
                break;
            case PSConstants.ActionController.updateGame:
                if (prevGameOverFlag != gameOver) {
                    FireGameOverTracking();
                }

                break;
            case PSConstants.ActionController.completeGame:
                if (prevGameOverFlag != gameOver) {
                    FireGameOverTracking();
                }

                break;
            default:
                break;
        }

        IsSyncInProgress = false;
    }

    /// <summary>
    /// Prepares a playable board: a letter bag for the coming round, a shared letter queue when
    /// neither player has one yet, a grid when none exists, and then racks. The bag must come
    /// before AssignRack, which draws from LetterBag.
    /// </summary>
    public void InitGridAndLetterBag() {
        int currentRound = RoundNo + 1;
        LBag = new LetterBag(currentRound);

        if (string.IsNullOrEmpty(_currentPlayer.LetterBag) && string.IsNullOrEmpty(_opponentPlayer.LetterBag)) {
            // Both players receive the same letter sequence, so their racks start with the same
            // letters.
            _currentPlayer.LetterBag = _opponentPlayer.LetterBag = LBag.MakeLetterQueue();
        }

        if (GridData == null || GridData.Count == 0) {
            GenerateGridData();
        }

        AssignRack();
    }

    /// <summary>
    /// Gives each player without a rack the first seven letters of its bag and removes them from
    /// it: a bag "ABCDEFGHIJ" gives the rack "ABCDEFG" and leaves "HIJ". Racks that already exist
    /// are kept, and a bag shorter than seven letters throws.
    /// </summary>
    private void AssignRack() {
        if (string.IsNullOrEmpty(_currentPlayer.Rack)) {
            _currentPlayer.Rack = _currentPlayer.LetterBag.Substring(0, 7);
            _currentPlayer.LetterBag =
                _currentPlayer.LetterBag.Remove(0, 7);
        }

        if (string.IsNullOrEmpty(_opponentPlayer.Rack)) {
            _opponentPlayer.Rack = _opponentPlayer.LetterBag.Substring(0, 7);
            _opponentPlayer.LetterBag =
                _opponentPlayer.LetterBag.Remove(0, 7);
        }
    }

    /// <summary>
    /// Places multipliers: three distinct random rows get DL, the two other rows get TL, rows 2 and
    /// 3 get DW, and row 4 gets TW. Each row is then written as digit codes, one per slot, with
    /// zeros for the free slots. Because a row's word multiplier is always added after its letter
    /// multiplier and is always appended, it ends up in the row's last slot, so a word must fill
    /// the row to reach it.
    /// </summary>
    public void GenerateGridData() {
        List<int> dlRows = new List<int>();
        // Draws rows until three distinct ones have come up; repeated draws are discarded.
        while (dlRows.Count < 3) {
            int rowsIndexForDl = GetRowsForDL();
            if (!dlRows.Contains(rowsIndexForDl)) {
                dlRows.Add(rowsIndexForDl);
                CheckAndAddDataInGridMap(ScoreMultiplier.DL, rowsIndexForDl);
            }
        }

        List<int> tlRows = new List<int>();

        // Every row not chosen for DL gets TL, so each row carries one letter multiplier.
        for (int i = 0; i < MAX_NO_OF_ROUNDS; i++) {
            if (!dlRows.Contains(i)) {
                tlRows.Add(i);
                CheckAndAddDataInGridMap(ScoreMultiplier.TL, i);
            }
        }

        CheckAndAddDataInGridMap(ScoreMultiplier.DW, 2);
        CheckAndAddDataInGridMap(ScoreMultiplier.DW, 3);
        CheckAndAddDataInGridMap(ScoreMultiplier.TW, 4);
        if (rowScoreMultiplierMap.Count != MAX_NO_OF_ROUNDS) {
            Debug.LogError("Something wrong with logic.. Please check where it is broken");
        }

        var keys = rowScoreMultiplierMap.Keys.ToList();
        keys.Sort();
        StringBuilder sb = new StringBuilder();
        // Iterating the sorted map emits the rows in ascending index order, each terminated by
        // ';'. ParseGrid relies on that order, because it keys rows by their position in the
        // split string.
        foreach (KeyValuePair<int, List<int>> kvp in rowScoreMultiplierMap) {
            StringBuilder finalValue = new StringBuilder();
            var existingList = kvp.Value;
            var noOfSlots = GetSlotsForRow(kvp.Key);
            // Example: row 4 has 7 slots and two codes (TL and TW), so 5 zeros are written first.
            var currentNoOfSlots = noOfSlots - existingList.Count;

            for (int i = 0; i < currentNoOfSlots; i++) {
                finalValue.Append(0);
            }

            for (int j = 0; j < existingList.Count; j++) {
                // A letter multiplier goes at a random position, clamped to the end when the index
                // is past it; word multipliers always go at the end.
                int index = PSUtil.getRandomIntInRange(0, noOfSlots);
                if (index >= finalValue.Length || existingList[j] == (int) ScoreMultiplier.DW || existingList[j] == (int) ScoreMultiplier.TW) {
                    index = finalValue.Length;
                }

                // Inserts the code's decimal digits; ParseGrid reads one character per slot, so
                // each code must be a single digit.
                finalValue.Insert(index, existingList[j]);
            }

            sb.Append(finalValue);
            sb.Append(";");
        }

        Debug.Log("Sb is : " + sb);
        GridData = ParseGrid(sb.ToString());
    }

    private int GetSlotsForRow(int rowNumber) {
        return gridRowSlotsMap[rowNumber];
    }

    private int GetRowsForDL() {
        return PSUtil.getRandomIntInRange(0, MAX_NO_OF_ROUNDS); //can dl on one row only once
    }

    /// <summary>
    /// Splits the grid string on ';' and turns each character into a multiplier; a row is keyed by
    /// its position in the string, and a non-digit character becomes code 0.
    /// </summary>
    private Dictionary<int, List<ScoreMultiplier>> ParseGrid(string gridData) {
        var gridMap = new Dictionary<int, List<ScoreMultiplier>>();
        string[] rows = gridData.Split(new string[] {";"}, StringSplitOptions.RemoveEmptyEntries);

        for (int i = 0; i < rows.Length; i++) {
            var row = rows[i];
            var localList = new List<ScoreMultiplier>();
            for (int j = 0; j < row.Length; j++) {
                int.TryParse(row[j].ToString(), out int code);
                var multiplier = (ScoreMultiplier) code;
                localList.Add(multiplier);
            }

            gridMap[i] = localList;
        }

        return gridMap;
    }

    /// <summary>
    /// Appends the code to the row's pending list, creating the list on the first code for that
    /// row.
    /// </summary>
    private void CheckAndAddDataInGridMap(ScoreMultiplier scoreMultiplierType, int rowIndex) {
        int typeIndex = (int) scoreMultiplierType;
        var existingList = rowScoreMultiplierMap.ContainsKey(rowIndex) ? rowScoreMultiplierMap[rowIndex] : new List<int>();
        existingList.Add(typeIndex);
        rowScoreMultiplierMap[rowIndex] = existingList;
    }

    /// <summary>
    /// Builds new player meta from JSON. Numbers are read as typed values, and for a local copy
    /// they are read again from strings. Escaped quotes are undone before the three row
    /// dictionaries are parsed. Status and completion come from the JSON for a local copy, for the
    /// opponent or when there is no earlier meta; otherwise the current player keeps its earlier
    /// values, so a server response cannot move the local state machine. On an exception the partly
    /// filled object is returned.
    /// </summary>
    private PlayerMetaData SetPlayerMetaFromJson(PlayerMetaData previousMeta, JSONObject playerMetaJson, PlayerType type,
        bool localCopy = false) {
        PlayerMetaData playerMetaData = new PlayerMetaData();
        try {
            playerMetaData.PlayerId = playerMetaJson.GetField(PLAYER_ID).str;
            playerMetaData.PlayerFacebookId = playerMetaJson.GetField(FACEBOOK_ID).str;
            playerMetaData.PlayerName = playerMetaJson.GetField(PLAYER_NAME).str;
            int playerRoundNo = (int) playerMetaJson.GetField(PLAYER_ROUND_NO).i;
            int lastRowWordPlayed = (int) playerMetaJson.GetField(LAST_ROW_WORD_PLAYED).i;
            int timeOutCounter = (int) playerMetaJson.GetField(TIME_OUT_COUNTER).i;
            playerMetaData.NoofSwapsUsed = (int) playerMetaJson.GetField(NO_OF_SWAPS_USED).i;
            if (localCopy) {
                playerRoundNo = int.Parse(playerMetaJson.GetField(PLAYER_ROUND_NO).str);
                lastRowWordPlayed = int.Parse(playerMetaJson.GetField(LAST_ROW_WORD_PLAYED).str);
                playerMetaData.NoofSwapsUsed = int.Parse(playerMetaJson.GetField(NO_OF_SWAPS_USED).str);
                timeOutCounter = int.Parse(playerMetaJson.GetField(TIME_OUT_COUNTER).str);
            }

            var lastPlayedWord = playerMetaJson.GetField(LAST_WORD_PLAYED).str;
            // Built with reflection marking on, so each round already played starts as not yet
            // shown.
            playerMetaData.LastPlayedSet =
                new LastPlayedSet(lastPlayedWord, lastRowWordPlayed, playerRoundNo, true);
            playerMetaData.TimeOutCounter = timeOutCounter;
            playerMetaData.Rack = playerMetaJson.GetField(RACK).str;
            playerMetaData.LetterBag = playerMetaJson.GetField(LETTER_BAG).str;
            var playerMovesString = playerMetaJson.GetField(PLAYER_MOVES).str;
            playerMovesString = playerMovesString.Replace("\\\"", "\"");
            playerMetaData.playerMoves = PSUtil.ConvertStringToIntStringDictionary(playerMovesString,
                "[:]", "[*]");
            var playerScoresString = playerMetaJson.GetField(PLAYER_SCORES).str;
            playerScoresString = playerScoresString.Replace("\\\"", "\"");
            playerMetaData.playerScores = PSUtil.ConvertStringToIntStringDictionary(playerScoresString,
                "[:]", "[*]");
            var rowRoundString = playerMetaJson.GetField(ROW_ROUND_MAPPING).str;
            rowRoundString = rowRoundString.Replace("\\\"", "\"");
            playerMetaData.rowToRoundMapping = PSUtil.ConvertStringToIntIntDictionary(rowRoundString,
                "[:]", "[*]");

            StateMachineManager.GameStates gameStatus;
            string gameStatusString = playerMetaJson.GetField(GAME_STATUS).str;
            Enum.TryParse(gameStatusString, out gameStatus);
            if (localCopy || type == PlayerType.OPPONENT || previousMeta == null) {
                playerMetaData.GameStatus = gameStatus;
                GameCompletionType completionType;
                string completionString = playerMetaJson.GetField(GAME_COMPLETION_STATUS).str;
                Enum.TryParse(completionString, out completionType);
                playerMetaData.GameCompletionStatus = completionType;
                // A resign (also a declined request) is sent as the completion status.
                playerMetaData.LastPlayedSet.ResignGame = completionType == GameCompletionType.LOSS_BY_RESIGN;
            }
            else {
                playerMetaData.GameStatus = previousMeta.GameStatus;
                playerMetaData.GameCompletionStatus = previousMeta.GameCompletionStatus;
            }
        }
        catch (Exception e) {
            PSGameUtil.LoggerError("SetPlayerMetaFromJson", "Error while setting player data from local ");
        }

        return playerMetaData;
    }

    /// <summary>
    /// Same total as CalculateOverallScore, including the 100-point bingo bonus, but an unparseable
    /// score counts as 0 and missing scores give 0 rather than -1.
    /// </summary>
    public int GetUserScore() {
        int score = 0;
        if (_currentPlayer.playerScores == null)
            return score;
        foreach (KeyValuePair<int, string> kvp in _currentPlayer.playerScores) {
            int.TryParse(kvp.Value, out int movescore);
            score += movescore;
        }

        if (isBingoGame(_currentPlayer)) {
            score += 100;
        }

        return score;
    }

    public int GetOpponentScore() {
        int score = 0;
        if (_opponentPlayer.playerScores == null)
            return score;
        foreach (KeyValuePair<int, string> kvp in _opponentPlayer.playerScores) {
            int.TryParse(kvp.Value, out int movescore);
            score += movescore;
        }

        if (isBingoGame(_opponentPlayer)) {
            score += 100;
        }

        return score;
    }

    public bool IsMyTurn() {
        return this._currentPlayer.GameStatus == StateMachineManager.GameStates.PlayerTurnState;
    }

    /// <summary>
    /// The resign flag is set before the turn is recorded and passed, so CheckForGameCompletion
    /// finds it once the turn has moved.
    /// </summary>
    public void Resign() {
        this._currentPlayer.LastPlayedSet.ResignGame = true;
        SyncLastPlayedSet("", -1);
        this.PlayTurn();
    }

    /// <summary>
    /// Records an empty move with the skip flag set, then passes the turn the same way a played
    /// word would.
    /// </summary>
    public void SkipCurrentTurn() {
        this._currentPlayer.LastPlayedSet.SkipTurn = true;
        SyncLastPlayedSet("", -1);
        this.PlayTurn();
    }

    /// <summary>
    /// A null move gives an empty object, and SetSelectedMoveMetaFromJson turns that back into
    /// null.
    /// </summary>
    private JSONObject GetSelectedMoveJson(Move selectedMove) {
        JSONObject moveJson = new JSONObject();
        try {
            if (selectedMove != null) {
                moveJson.AddField(MOVE_WORD, selectedMove.WordSelected);
                moveJson.AddField(MOVE_ROW_NO, selectedMove.RowSelected.ToString());
                moveJson.AddField(MOVE_ROUND_NO, selectedMove.RoundPlayed.ToString());
                moveJson.AddField(MOVE_SCORE, selectedMove.CalculatedScore.ToString());
            }
        }
        catch (Exception e) {
            PSGameUtil.LoggerError("GetSelectedMoveJson", "Error in getting selected move");
        }

        return moveJson;
    }

    /// <summary>
    /// Returns null for an empty object or when any field is missing or not numeric.
    /// </summary>
    private Move SetSelectedMoveMetaFromJson(JSONObject moveJson) {
        Move move = null;
        try {
            if (PSUtil.IsJsonObjectNull(moveJson)) {
                return null;
            }

            string wordSelected = moveJson.GetField(MOVE_WORD).str;
            int rowSelected = int.Parse(moveJson.GetField(MOVE_ROW_NO).str);
            int roundNo = int.Parse(moveJson.GetField(MOVE_ROUND_NO).str);
            int score = int.Parse(moveJson.GetField(MOVE_SCORE).str);
            move = new Move(wordSelected, rowSelected, roundNo, score);
        }
        catch (Exception e) {
            PSGameUtil.LoggerError("SetSelectedMoveMetaFromJson", "Error in setting move from json");
        }

        return move;
    }

    /// <summary>
    /// Writes numbers as strings and flattens the three row dictionaries with the "[:]" and "[*]"
    /// separators; tofetch leaves out both status fields.
    /// </summary>
    private JSONObject GetPlayerMetaJson(PlayerMetaData playerObj, bool tofetch = false) {
        JSONObject playerMetaJson = new JSONObject();
        try {
            playerMetaJson.AddField(PLAYER_NAME, playerObj.PlayerName);
            playerMetaJson.AddField(FACEBOOK_ID, playerObj.PlayerFacebookId);
            playerMetaJson.AddField(PLAYER_ID, playerObj.PlayerId);
            playerMetaJson.AddField(PLAYER_ROUND_NO, playerObj.LastPlayedSet.PlayerRoundNo.ToString());
            playerMetaJson.AddField(TIME_OUT_COUNTER, playerObj.TimeOutCounter.ToString());
            playerMetaJson.AddField(LAST_WORD_PLAYED, playerObj.LastPlayedSet.LastWordPlayed);
            playerMetaJson.AddField(LAST_ROW_WORD_PLAYED, playerObj.LastPlayedSet.LastRowPlayed.ToString());
            playerMetaJson.AddField(RACK, playerObj.Rack);
            playerMetaJson.AddField(NO_OF_SWAPS_USED, playerObj.NoofSwapsUsed.ToString());
            playerMetaJson.AddField(LETTER_BAG, playerObj.LetterBag);
            playerMetaJson.AddField(PLAYER_MOVES, PSUtil.ConvertAnyDictToString(playerObj.playerMoves,
                "[:]", "[*]"));
            playerMetaJson.AddField(PLAYER_SCORES, PSUtil.ConvertAnyDictToString(playerObj.playerScores,
                "[:]", "[*]"));
            playerMetaJson.AddField(ROW_ROUND_MAPPING, PSUtil.ConvertAnyDictToString(playerObj.rowToRoundMapping,
                "[:]", "[*]"));

            if (!tofetch) {
                playerMetaJson.AddField(GAME_STATUS, playerObj.GameStatus.ToString());
                playerMetaJson.AddField(GAME_COMPLETION_STATUS, playerObj.GameCompletionStatus.ToString());
            }
        }
        catch (Exception e) {
            PSGameUtil.LoggerError("GetPlayerMetaJson", "Error in getting player meta");
        }


        return playerMetaJson;
    }

    /// <summary>
    /// Concatenates the row's codes, for example "00302"; a row index at or past the row count
    /// gives an empty string.
    /// </summary>
    private string EncodeGridValue(int rowId) {
        string encodedRow = "";
        if (GridData.Count <= rowId) {
            return encodedRow;
        }

        for (int i = 0; i < GridData[rowId].Count; i++) {
            int code = (int) GridData[rowId][i];
            encodedRow += code.ToString();
        }

        return encodedRow;
    }

    /// <summary>
    /// Rows are numbered in the order the decoded dictionary enumerates them, not by their keys. A
    /// bad digit stops decoding, and the rows finished so far are returned.
    /// </summary>
    private Dictionary<int, List<ScoreMultiplier>> DecodeGridData(string gridData) {
        Dictionary<int, List<ScoreMultiplier>> gridMap = new Dictionary<int, List<ScoreMultiplier>>();
        Dictionary<string, string> itemsMap = PSUtil.ConvertStringToStringDictionary(gridData,
            "[:]",
            "[*]");
        try {
            int count = 0;
            foreach (KeyValuePair<string, string> kvp in itemsMap) {
                gridMap[count] = new List<ScoreMultiplier>();

                for (int j = 0; j < kvp.Value.Length; j++) {
                    string val = kvp.Value[j].ToString();
                    var code = int.Parse(val);
                    gridMap[count].Add((ScoreMultiplier) code);
                }

                count++;
            }
        }
        catch (Exception e) {
            PSGameUtil.LoggerError("DecodeGridData", "Error while decoding grid data");
        }


        return gridMap;
    }

    /// <summary>
    /// Always emits the keys "0" to "4"; an exception is logged, and the entries added before it
    /// are kept.
    /// </summary>
    private Dictionary<string, string> GetGridDataJson() {
        Dictionary<string, string> gridDataObject = new Dictionary<string, string>();
        try {
            for (int i = 0; i < MAX_NO_OF_ROUNDS; i++) {
                gridDataObject.Add(i.ToString(),
                    EncodeGridValue(i));
            }
        }
        catch (Exception e) {
            PSGameUtil.LoggerError("GetGridDataJson", "Error in getting grid data");
        }

        return gridDataObject;
    }

    #region StateMachineLoader

    /// <summary>
    /// Called by the state machine after a transition. The current player's status, the game lists
    /// and a save with sync are updated only when the state changed or the id is still temporary,
    /// so a game with a temporary id syncs on every call.
    /// </summary>
    public void SaveCurrentState(IInitializable<StateMachineManager.GameStates> currentStateId) {
        if (currentStateId.IsInitialized && CurrentPlayer != null) {
            bool gameDataChanged = false;
            var gameState = currentStateId.ExtractOrThrow();
            if (CurrentPlayer.GameStatus != gameState || GameId.Contains("nogid")) {
                CurrentPlayer.GameStatus = gameState;
                mpGameDataManager.UpdateAssociatedLists(this);
                gameDataChanged = true;
            }

            if (gameDataChanged) {
                SaveAndSyncGame();
            }
        }
    }

    /// <summary>
    /// History states are not persisted, so nothing is stored here.
    /// </summary>
    public void SaveHistoryStates(
        IReadOnlyDictionary<StateMachineManager.GameStates, StateMachineManager.GameStates> historyStates) {
    }

    /// <summary>
    /// Events are not persisted, so nothing is stored here.
    /// </summary>
    public void SaveEvents(
        IReadOnlyCollection<EventInformation<StateMachineManager.Events>> events) {
    }


    /// <summary>
    /// Gives the state machine the stored status of the current player, or null when there is no
    /// player yet.
    /// </summary>
    public IInitializable<StateMachineManager.GameStates> LoadCurrentState() {
        if (CurrentPlayer != null) {
            return Initializable<StateMachineManager.GameStates>.Initialized(CurrentPlayer.GameStatus);
        }

        return null;
    }

    public IReadOnlyDictionary<StateMachineManager.GameStates, StateMachineManager.GameStates>
        LoadHistoryStates() {
        return null;
    }

    public IReadOnlyCollection<EventInformation<StateMachineManager.Events>> LoadEvents() {
        return null;
    }

    #endregion

    public void SaveLetterBag(string letterBag, PlayerType type = PlayerType.PLAYER) {
        if (type == PlayerType.OPPONENT) {
            _opponentPlayer.LetterBag = letterBag;
        }
        else {
            _currentPlayer.LetterBag = letterBag;
        }
    }

    /// <summary>
    /// For the player, an empty rack argument draws the first seven letters of the bag and removes
    /// them; a given rack is stored and the bag is left as it is. For the opponent, the rack is
    /// always the first seven letters of its bag.
    /// </summary>
    public void SaveRack(string rack = "", PlayerType type = PlayerType.PLAYER) {
        if (type == PlayerType.OPPONENT) {
            _opponentPlayer.Rack = _opponentPlayer.LetterBag.Substring(0, 7);
            _opponentPlayer.LetterBag =
                _opponentPlayer.LetterBag.Remove(0, 21);
        }
        else {
            if (string.IsNullOrEmpty(rack)) {
                _currentPlayer.Rack = _currentPlayer.LetterBag.Substring(0, 7);
                _currentPlayer.LetterBag =
                    _currentPlayer.LetterBag.Remove(0, 7);
            }
            else {
                _currentPlayer.Rack = rack;
            }
        }
    }

    public string GetOpponentRefId() {
        return _opponentPlayer.PlayerId;
    }

    public string GetOpponentName() {
        return _opponentPlayer.PlayerName;
    }

    public string GetOpponentFbId() {
        return _opponentPlayer.PlayerFacebookId;
    }

    /// <summary>
    /// Per-player state. playerMoves, playerScores and rowToRoundMapping are all keyed by row index
    /// and stay in step, because UpdatePlayerMovesScores adds to all three or to none.
    /// </summary>
    public class PlayerMetaData {
        private StateMachineManager.GameStates _gameStatus;
        private GameCompletionType _gameCompletionType;
        private string _playerId;
        private string _playerName;
        private string _playerFacebookId;
        private string _rack;
        /// <summary>
        /// Letters drawn from the front; racks take the first seven.
        /// </summary>
        public string LetterBag;
        public int NoofSwapsUsed = 0;

        public Dictionary<int, string> playerMoves;
        public Dictionary<int, string> playerScores;
        public Dictionary<int, int> rowToRoundMapping;

        public LastPlayedSet LastPlayedSet;
        private int timeOutCounter = 0;

        public PlayerMetaData() {
            playerScores = new Dictionary<int, string>();
            playerMoves = new Dictionary<int, string>();
            rowToRoundMapping = new Dictionary<int, int>();
            LastPlayedSet = new LastPlayedSet("", -1, 0);
        }

        public PlayerMetaData(string playerId, string playerName, string fbId) {
            PlayerId = playerId;
            PlayerName = playerName;
            PlayerFacebookId = fbId;
            LastPlayedSet = new LastPlayedSet("", -1, 0);
            playerScores = new Dictionary<int, string>();
            playerMoves = new Dictionary<int, string>();
            rowToRoundMapping = new Dictionary<int, int>();
        }

        /// <summary>
        /// Records a finished row. Any row already present in one of the three dictionaries is
        /// rejected with a log entry, so a row scores once: a second call for row 2 changes
        /// nothing.
        /// </summary>
        public void UpdatePlayerMovesScores(int rowNo, string wordSelected, int score, int roundNo) {
            if (playerMoves.ContainsKey(rowNo) || playerScores.ContainsKey(rowNo)
                                               || rowToRoundMapping.ContainsKey(rowNo)) {
                PSGameUtil.LoggerError("UpdatePlayerMovesScores", "Row move already completed");
                return;
            }

            playerMoves.Add(rowNo, wordSelected);
            playerScores.Add(rowNo, score.ToString());
            rowToRoundMapping.Add(rowNo, roundNo);
        }

        public StateMachineManager.GameStates GameStatus {
            get => _gameStatus;
            set {
                // A status of NotSet is always overwritten. Otherwise the field is assigned only
                // when the value differs.
                if (_gameStatus == StateMachineManager.GameStates.NotSet || _gameStatus != value) {
                    _gameStatus = value;
                }
            }
        }

        public GameCompletionType GameCompletionStatus {
            get => _gameCompletionType;
            set => _gameCompletionType = value;
        }

        public string PlayerId {
            get => _playerId;
            set => _playerId = value;
        }

        public string PlayerName {
            get => _playerName;
            set => _playerName = value;
        }

        public string PlayerFacebookId {
            get => _playerFacebookId;
            set => _playerFacebookId = value;
        }

        public string Rack {
            get => _rack;
            set => _rack = value;
        }

        public int TimeOutCounter {
            get => timeOutCounter;
            set => timeOutCounter = value;
        }
    }

    /// <summary>
    /// One candidate or chosen move: the word, its row, the round in which it was played and its
    /// computed score.
    /// </summary>
    public class Move {
        private int rowSelected;
        private int roundPlayed;
        private String wordSelected;
        private int calculatedScore;

        public int RowSelected {
            get => rowSelected;
            set => rowSelected = value;
        }

        public int RoundPlayed {
            get => roundPlayed;
            set => roundPlayed = value;
        }

        public string WordSelected {
            get => wordSelected;
            set => wordSelected = value;
        }

        public int CalculatedScore {
            get => calculatedScore;
            set => calculatedScore = value;
        }

        public Move(string word, int row, int round, int score) {
            WordSelected = word;
            RowSelected = row;
            RoundPlayed = round;
            CalculatedScore = score;
        }
    }

    /// <summary>
    /// ReflectedOnUi holds one flag per round, true once that round's move has been shown;
    /// PlayerRoundNo counts the moves recorded so far.
    /// </summary>
    public class LastPlayedSet {
        private List<bool> _reflectedOnUI;
        private int _playerRoundNo;
        private string _lastWordPlayed;
        private int _lastRowPlayed;

        public bool ResignGame {
            get => resignGame;
            set => resignGame = value;
        }

        public bool SkipTurn {
            get => skipTurn;
            set => skipTurn = value;
        }

        public List<bool> ReflectedOnUi {
            get => _reflectedOnUI;
            set => _reflectedOnUI = value;
        }

        public int PlayerRoundNo {
            get => _playerRoundNo;
            set => _playerRoundNo = value;
        }

        public string LastWordPlayed {
            get => _lastWordPlayed;
            set => _lastWordPlayed = value;
        }

        public int LastRowPlayed {
            get => _lastRowPlayed;
            set => _lastRowPlayed = value;
        }

        private bool resignGame = false;
        private bool skipTurn = false;

        /// <summary>
        /// Every round starts as shown. With setUIReflection, the first min(roundNo, 5) rounds are
        /// marked as not shown, so round 3 gives [false, false, false, true, true].
        /// </summary>
        public LastPlayedSet(string word, int rowNo, int roundNo, bool setUIReflection = false) {
            _lastWordPlayed = word;
            _lastRowPlayed = rowNo;
            _playerRoundNo = roundNo;
            _reflectedOnUI = new List<bool>();
            for (int i = 0; i < MAX_NO_OF_ROUNDS; i++) {
                _reflectedOnUI.Add(true);
            }

            if (setUIReflection) {
                int playedRounds = _playerRoundNo > MAX_NO_OF_ROUNDS ? MAX_NO_OF_ROUNDS : _playerRoundNo;
                for (int i = 0; i < playedRounds; i++) {
                    _reflectedOnUI[i] = false;
                }
            }
        }
    }

    public enum PlayerType {
        NONE,
        OPPONENT,
        PLAYER
    }

    public static int MaxFreeSwapsAllowed => 2;

    public bool IsBackgroundWorkerRunning {
        get => isBackgroundWorkerRunning;
        set => isBackgroundWorkerRunning = value;
    }

    /// <summary>
    /// True only when the worker has finished, at least one word was found, and BotGameManager
    /// lists this game, matched by GameId, among the games to perform.
    /// </summary>
    public bool AreMovesGenerated() {
        if (!isBackgroundWorkerRunning && BotGameManager.instance != null && possibleMoves.Count > 0) {
            foreach (var mpGame in BotGameManager.instance.gamesToPerform) {
                if (mpGame.GameId == this.GameId) {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Clears the previous turn's candidates, choice and duration before a new bot turn.
    /// </summary>
    public void ResetMovesForTurn() {
        possibleMoves = new Dictionary<int, List<string>>();
        SelectedMove = null;
        duration = 0;
    }

    /// <summary>
    /// DoWork handler for a BackgroundWorker. possibleMoves is filled on the worker thread while
    /// the flag is set, and the game is handed back as the result for the completion handler.
    /// </summary>
    public void GenerateBotMoves(object sender, DoWorkEventArgs e) {
        isBackgroundWorkerRunning = true;
        GeneratePossibleMoves();
        isBackgroundWorkerRunning = false;
        e.Result = this;
    }

    /// <summary>
    /// Removes the letters of the bot's last word from the first 21 letters of its bag, one
    /// occurrence per letter and ignoring case. With "ABCA..." and the last word "ca", the C goes
    /// first, then the first A. The result stays empty when no letter of the word is found.
    /// </summary>
    public string GetRemainingCharacters() {
        var remaining = string.Empty;
        if (Bot && OpponentPlayer != null && !string.IsNullOrEmpty(OpponentPlayer.LetterBag) && !GameOver) {
            var available = OpponentPlayer.LetterBag.Substring(0, 21);
            var lastWord = OpponentPlayer.LastPlayedSet.LastWordPlayed;

            for (int i = 0; i < lastWord.Length; i++) {
                var c = lastWord[i];
                c = char.ToUpper(c);
                var index = available.IndexOf(c);
                if (index == -1) {
                    continue;
                }

                if (index == 0) {
                    remaining = available.Substring(index + 1);
                }
                else if (index == available.Length - 1) {
                    remaining = available.Substring(0, index);
                }
                else {
                    remaining = available.Substring(0, index) + available.Substring(index + 1);
                }

                available = remaining;
            }
        }

        return remaining;
    }

    /// <summary>
    /// Scans the word list for words of 3 to 7 letters that Util.MatchFrequency accepts against the
    /// letter counts of the bot's first 21 bag letters, and groups them by length.
    /// </summary>
    private void GeneratePossibleMoves() {
        if (Bot && OpponentPlayer != null && !string.IsNullOrEmpty(OpponentPlayer.LetterBag) && !GameOver) {
            var available = OpponentPlayer.LetterBag.Substring(0, 21);
            var words = WordListManager.GetDictionaryList();
            var availCharFrequency = Util.FindFrequency(available);

            for (int i = 0; i < words.Count; i++) {
                var word = words[i];
                var wordLen = word.Length;

                if (wordLen < STARTING_NO_OF_SLOTS || wordLen > 7) {
                    continue;
                }

                var wordCharFrequency = Util.FindFrequency(word);

                if (Util.MatchFrequency(availCharFrequency, wordCharFrequency)) {
                    if (possibleMoves.ContainsKey(wordLen)) {
                        var existing = possibleMoves[wordLen];
                        existing.Add(word);
                        possibleMoves[wordLen] = existing;
                    }
                    else {
                        possibleMoves.Add(wordLen, new List<string> {word});
                    }
                }
            }
        }
    }

    /// <summary>
    /// Chooses the bot's move. For every row the bot has not filled, each candidate that fits the
    /// row is scored, and scores inside the range set by IsWordInRange become choices. The first
    /// candidate outside the range is kept as a fallback, used when no choice can be picked. With
    /// no candidates at all, SelectedMove becomes null.
    /// </summary>
    public void CalculateMoveToPlay() {
        string bestWord = "";
        int rowToPlay = -1;
        var possibleMovesSet = new List<Move>();
        Move defaultMove = null;
        int roundNo = CurrentPlayer.LastPlayedSet.PlayerRoundNo;
        // Must run first: it sets the score range and may set playBingo, which PickRandomMove
        // reads.
        CalculateFixedParams();

        for (int i = 0; i < MAX_NO_OF_ROUNDS; i++) {
            if (OpponentPlayer.playerMoves.ContainsKey(i)) {
                continue;
            }

            var noOfSlotsForRow = gridRowSlotsMap[i];
            // Lengths run from 3 up to the row's slot count, so row 2 tries words of 3, 4 and 5
            // letters.
            for (int j = STARTING_NO_OF_SLOTS; j <= noOfSlotsForRow; j++) {
                if (possibleMoves.ContainsKey(j)) {
                    List<string> matchingWords = possibleMoves[j];
                    foreach (var word in matchingWords) {
                        int score = CalculateRowScore(word, i, PlayerType.PLAYER);
                        if (IsWordInRange(score)) {
                            bestWord = word;
                            rowToPlay = i;
                            possibleMovesSet.Add(new Move(bestWord, rowToPlay, roundNo, score));
                        }
                        else {
                            if (defaultMove == null) {
                                defaultMove = new Move(word, i, roundNo, score);
                            }
                        }
                    }
                }
            }
        }

        var move = PickRandomMove(possibleMovesSet);
        SelectedMove = move == null ? defaultMove : move;
    }

    /// <summary>
    /// Shuffles the choices and draws at random until one passes AllowSelectedMove, and with
    /// playBingo it must also fill its row exactly. attemptsToGenerate is an instance field, so the
    /// MAX_ATTEMPTS limit counts draws over every call on this game. When the draws run out, the
    /// last drawn move is returned even if it failed the checks.
    /// </summary>
    private Move PickRandomMove(List<Move> possibleMovesSet) {
        //Select a move from this list
        try {
            if (possibleMovesSet.Count == 0) {
                return null;
            }

            PSUtil.Shuffle(possibleMovesSet);
            var selectedMove = Util.RandomFromList(possibleMovesSet);
            bool moveFound = false;
            while (!moveFound && attemptsToGenerate < MAX_ATTEMPTS) {
                selectedMove = Util.RandomFromList(possibleMovesSet);
                attemptsToGenerate++;
                if (playBingo) {
                    if (selectedMove.WordSelected.Length == gridRowSlotsMap[selectedMove.RowSelected]) {
                        if (AllowSelectedMove(selectedMove)) {
                            moveFound = true;
                        }
                    }
                }
                else {
                    if (AllowSelectedMove(selectedMove)) {
                        moveFound = true;
                    }
                }
            }

            return selectedMove;
        }
        catch (Exception e) {
            PSGameUtil.LoggerError("PickRandomMove", "error selecting bot move");
        }

        return null;
    }

    //Additional checks turn No to select a move
    private bool AllowSelectedMove(Move move) {
        var row = move.RowSelected;
        var round = move.RoundPlayed;
        var word = move.WordSelected;
        var wordLen = word.Length;

        switch (round) {
            case 1:

                //only see intersections here
                if (row <= round && wordLen <= (gridRowSlotsMap[round - 1] + 1)) {
                    return true;
                }

                break;
            case 2:
                if (row <= round && wordLen <= (gridRowSlotsMap[round - 1] + 1)) {
                    return true;
                }

                break;
            case 3:
                if (row >= 1 && row <= round
                             && wordLen >= gridRowSlotsMap[round - 1] - 1
                             && wordLen <= (gridRowSlotsMap[round - 1] + 1)) {
                    return true;
                }

                break;
            case 4:
                if (wordLen >= (gridRowSlotsMap[round - 1] - 2) && wordLen <= (gridRowSlotsMap[round - 1])) {
                    return true;
                }

                break;
            case 5:
                if (wordLen >= (gridRowSlotsMap[round - 1] - 2) && wordLen <= (gridRowSlotsMap[round - 1])) {
                    return true;
                }

                break;
        }

        return false;
    }

    /// <summary>
    /// Creates a game against a profile. When continueGame is false, the grid, bag and racks are
    /// set up here, and the game becomes the selected one and is saved and synced if a state
    /// manager exists.
    /// </summary>
    public static void CreateNewGame(ProfileData pd, GameType gameType = GameType.REAL, bool continueGame = true,
        params object[] trackArgs) {
        MultiPlayerGame mpGame = new MultiPlayerGame();
        mpGame.CreateNewGame(pd.RefId, pd.FbId, pd.Name, gameType, continueGame, trackArgs);
        if (!continueGame) {
            //Only create the grid and letter bag and set content here
            //If its a real game, ie, if you are the user who created it
            //Otherwise for rematch, game screen will be created
            mpGame.InitGridAndLetterBag();

            if (StateMachineManager.Instance != null) {
                StateMachineManager.Instance.CurrentlySelectedGame = mpGame;
                mpGame.SaveAndSyncGame();
            }
        }
    }

    /// <summary>
    /// Searches the YOUR_MOVE list and then the THIER_MOVE list; a game found in neither gives
    /// null.
    /// </summary>
    public static MultiPlayerGame GetGameWithGameId(string gameId) {
        MultiPlayerGame game = null;
        if (MultiplayerGameDataManager.instance != null) {
            if (MultiplayerGameDataManager.instance.MpGameDictionary[MultiplayerGameDataManager.MpListType.YOUR_MOVE] != null) {
                var yourMoveList = MultiplayerGameDataManager.instance.MpGameDictionary[
                    MultiplayerGameDataManager.MpListType.YOUR_MOVE];
                foreach (var mp in yourMoveList) {
                    if (mp.GameId == gameId) {
                        game = mp;
                        return game;
                    }
                }
            }

            if (MultiplayerGameDataManager.instance.MpGameDictionary[MultiplayerGameDataManager.MpListType.THIER_MOVE] != null) {
                var theirMoveList = MultiplayerGameDataManager.instance.MpGameDictionary[
                    MultiplayerGameDataManager.MpListType.THIER_MOVE];
                foreach (var mp in theirMoveList) {
                    if (mp.GameId == gameId) {
                        game = mp;
                        return game;
                    }
                }
            }
        }
        else {
            Debug.LogError("-=-= Mpgame data manager instance was null");
        }

        return game;
    }

    public void SetPsuedoDecline(bool hasDeclined) {
        isPseudoDecline = hasDeclined;
    }

    /// <summary>
    /// Lets the state for the current status mark the game completed; a status missing from
    /// AllStates throws.
    /// </summary>
    public void SetCurrentGameAsCompleted() {
        var state = stateManager.AllStates[CurrentPlayer.GameStatus];
        state.MarkGameAsCompleted(this);
    }

    /// <summary>
    /// True once more than 72 hours, that is 259200 seconds, have passed since the last move.
    /// </summary>
    public bool IsGameExpiring() {
        if (Game.ServerTime - lastPlayed > 72 * 60 * 60) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True when all five rows are played and each word fills its row exactly, as with lengths 3,
    /// 4, 5, 6 and 7; scoring then adds a 100-point bonus.
    /// </summary>
    public bool isBingoGame(PlayerMetaData player) {
        if (player.playerMoves.Count == MAX_NO_OF_ROUNDS) {
            bool bingo = true;
            foreach (KeyValuePair<int, string> kvp in player.playerMoves) {
                if (kvp.Value.Length != gridRowSlotsMap[kvp.Key]) {
                    bingo = false;
                    break;
                }
            }

            return bingo;
        }

        return false;
    }

    public static int CompareToIncreasing(MultiPlayerGame obj1, MultiPlayerGame obj2) {
        // This will return -1 if either of the elements is NULL as
        // NULL  cannot be compared to any value.
        if (obj1 == null || obj2 == null) {
            return -1;
        }

        return obj1.lastPlayed.CompareTo(obj2.lastPlayed);
    }

    /// <summary>
    /// Negates the increasing comparison, so a null argument gives 1 here.
    /// </summary>
    public static int CompareToDecreasing(MultiPlayerGame obj1, MultiPlayerGame obj2) {
        return -1 * CompareToIncreasing(obj1, obj2);
    }

    /// <summary>
    /// Chooses the list panel. A finished game shows the completed or result panel by status. On
    /// the player's turn, a game joined as opponent and not yet accepted shows accept or decline,
    /// any other shows your move. Bot or waiting turns show their move, and a MatchOfTheDay
    /// argument shows its own panel; anything else stays None and is logged.
    /// </summary>
    public static MovePanelType GetMovePanelTypeFromMpGame(params object[] args) {
        MovePanelType panelType = MovePanelType.None;
        if (args[0] is MultiPlayerGame) {
            var mpGame = (MultiPlayerGame) args[0];
            var gameStatus = mpGame.CurrentPlayer.GameStatus;
            if (mpGame.GameOver) {
                if (gameStatus == StateMachineManager.GameStates.CompletedState) {
                    panelType = MovePanelType.CompletedPanel;
                }
                else if (gameStatus == StateMachineManager.GameStates.GameLostState ||
                         gameStatus == StateMachineManager.GameStates.GameWonState) {
                    panelType = MovePanelType.ResultPanel;
                }
            }
            else if (gameStatus == StateMachineManager.GameStates.PlayerTurnState) {
                if (mpGame.IsPlayingAsOpponent && !mpGame.AcceptedGame) {
                    panelType = MovePanelType.AcceptDeclinePanel;
                }
                else {
                    panelType = MovePanelType.YourMovePanel;
                }
            }
            else if (gameStatus == StateMachineManager.GameStates.BotTurnState ||
                     gameStatus == StateMachineManager.GameStates.WaitForTurnState) {
                panelType = MovePanelType.TheirMovePanel;
            }
        }
        else if (args[0] is MatchOfTheDay) {
            panelType = MovePanelType.MotdPanel;
        }

        if (panelType == MovePanelType.None) {
            Debug.LogError("Something went wrong: Fix the issue");
        }

        return panelType;
    }

    /// <summary>
    /// Fractions of the human's last row score that bound the bot's target score, plus the chance
    /// of going for a bingo. These defaults are replaced by CalculateFixedParams.
    /// </summary>
    private float minRange = 0.6f;
    private float maxRange = 1.0f;
    private float bingoRange = 0.1f;

    /// <summary>
    /// Reads the tuning row for the player's level, using PlayerLevel - 1 as the LEVEL index, and
    /// turns its percentages into fractions: [60, 100, 10] gives 0.6, 1.0 and 0.1. Experiment value
    /// 0 takes the control table instead. Only before the bot's first move does a random roll below
    /// bingoRange make the bot aim for a bingo, so a roll of 0.05 against 0.1 sets playBingo.
    /// </summary>
    private void CalculateFixedParams() {
        int playerLevel = 1;
        if (Game.GameInstance != null) {
            playerLevel = Game.GameInstance.PlayerLevel;
        }

        Game.LEVEL levelObj = Game.LEVEL.LEVEL1;

        levelObj = (Game.LEVEL) (Game.GameInstance.PlayerLevel - 1);

        minRange = Runtime.BotDifficultyTuning[levelObj][0] / 100f;
        maxRange = Runtime.BotDifficultyTuning[levelObj][1] / 100f;
        bingoRange = Runtime.BotDifficultyTuning[levelObj][2] / 100f;
        int control = Experiments.BotDifficulty;
        if (control == 0) {
            //control
            minRange = Runtime.BotDifficultyTuningControl[levelObj][0] / 100f;
            maxRange = Runtime.BotDifficultyTuningControl[levelObj][1] / 100f;
            bingoRange = Runtime.BotDifficultyTuningControl[levelObj][2] / 100f;
        }

        if (OpponentPlayer != null && OpponentPlayer.LastPlayedSet != null &&
            OpponentPlayer.LastPlayedSet.PlayerRoundNo == 0) {
            double bingoRoll = PSUtil.GetRandomDouble();
            if (bingoRoll < bingoRange) {
                //to decide whether bot should opt for bingo in first row or not
                playBingo = true;
            }
        }
    }

    /// <summary>
    /// Accepts a score between the truncated fractions of the human's score on its last played row:
    /// with 25 points and a range of 0.6 to 1.0, scores from 15 to 25 pass. Without a last row or a
    /// score for that row, every candidate fails, so the fallback move is used.
    /// </summary>
    private bool IsWordInRange(int score) {
        if (CurrentPlayer == null || OpponentPlayer == null || CurrentPlayer.LastPlayedSet == null
                                   || CurrentPlayer.LastPlayedSet.LastRowPlayed < 0) {
            return false;
        }

        int row = CurrentPlayer.LastPlayedSet.LastRowPlayed;
        if (CurrentPlayer.playerScores.ContainsKey(row)) {
            int rowScore = Int32.Parse(CurrentPlayer.playerScores[row]);
            int minScore = (int) (rowScore * minRange);
            int maxScore = (int) (rowScore * maxRange);

            if (score >= minScore && score <= maxScore) {
                return true;
            }
        }

        return false;
    }

    bool playBingo = false;
    public const int MAX_ATTEMPTS = 500;
    private int attemptsToGenerate = 0;

    /// <summary>
    /// Word length to matching words, filled by GeneratePossibleMoves and cleared by
    /// ResetMovesForTurn.
    /// </summary>
    private Dictionary<int, List<string>> possibleMoves;

    /// <summary>
    /// Prepares the start event when the game is created: view, mode and friend type come from
    /// exactly three arguments, otherwise they stay empty and the friend type is looked up.
    /// Opponent online status is "1" or "0". FireGameStartTracking adds the game id later, once the
    /// start response has supplied the server's id.
    /// </summary>
    public void StoreGameStartTracking(params object[] trackArgs) {
        string gameView = string.Empty;
        string gamemode = string.Empty;
        string friendlyType = string.Empty;
        string opponentRefId = string.Empty;

        if (trackArgs.Length == 3) {
            gameView = trackArgs[0] as string;
            gamemode = trackArgs[1] as string;
            friendlyType = trackArgs[2] as string;
        }

        var oppPd = ProfileManager.profileManager.GetProfile(GetOpponentRefId());
        opponentRefId = GetOpponentRefId();
        if (string.IsNullOrEmpty(friendlyType)) {
            friendlyType = FriendsDataManager.FriendsDataManagerInstance.TypeOfFriend(opponentRefId);
        }

        string isOppOnlineStatus = oppPd == null || !oppPd.IsOnline() ? "0" : "1";

        this.GameStartTracking = new Tracking {
            K = "game",
            C = "start",
            O = gameView,
            F = gamemode,
            G = friendlyType,
            S = opponentRefId,
            Co = isOppOnlineStatus
        };
    }

    /// <summary>
    /// Sends the stored start event with the current GameId. Without one, it builds the event from
    /// the opponent's profile and friend type.
    /// </summary>
    public void FireGameStartTracking() {
        if (GameStartTracking != null) {
            this.GameStartTracking.P = this.GameId;
            Track.TrackCounter(this.GameStartTracking.K, this.GameStartTracking.P, this.GameStartTracking.C,
                this.GameStartTracking.O, this.GameStartTracking.F, this.GameStartTracking.G, this.GameStartTracking.S,
                this.GameStartTracking.Co);
        }
        else {
            var refId = GetOpponentRefId();
            var pd = ProfileManager.profileManager.GetProfile(refId);
            var friendType = FriendsDataManager.FriendsDataManagerInstance.TypeOfFriend(refId);
            string oppStatus = pd == null || !pd.IsOnline() ? "0" : "1";
            Track.TrackCounter("game", this.GameId, "start", "", "", friendType, refId, oppStatus);
        }
    }

    /// <summary>
    /// Derives won or lost from the current status and finish, resign or forfeit from the
    /// completion type; any other value leaves that field empty.
    /// </summary>
    public void FireGameOverTracking() {
        var finishStatus = "";
        var wonOrLost = "";
        if (this._currentPlayer.GameStatus == StateMachineManager.GameStates.GameWonState) {
            wonOrLost = "won";
        }
        else if (this._currentPlayer.GameStatus == StateMachineManager.GameStates.GameLostState) {
            wonOrLost = "lost";
        }

        if (this._currentPlayer.GameCompletionStatus == GameCompletionType.WON ||
            this._currentPlayer.GameCompletionStatus == GameCompletionType.LOST) {
            finishStatus = "finish";
        }
        else if (this._currentPlayer.GameCompletionStatus == GameCompletionType.WON_BY_RESIGN ||
                 this._currentPlayer.GameCompletionStatus == GameCompletionType.LOSS_BY_RESIGN) {
            finishStatus = "resign";
        }
        else if (this._currentPlayer.GameCompletionStatus == GameCompletionType.WON_BY_TIMEOUT ||
                 this._currentPlayer.GameCompletionStatus == GameCompletionType.LOSS_BY_TIMEOUT) {
            finishStatus = "forfeit";
        }

        Track.TrackCounter("game", this.GameId, "end", FriendsDataManager.FriendsDataManagerInstance.TypeOfFriend(GetOpponentRefId()),
            finishStatus, wonOrLost, GetOpponentRefId(), "");
    }
}
