/*
 * Base class for the game-state components. It holds the game, board and manager references each
 * state works on, and refreshes them from the state manager on entry and exit. It also offers
 * shared checks for timeouts and completion. Those checks act through the state machine when a
 * game is on screen (CurrentlyPlayedGame set), and otherwise write the game's stored status and
 * save it directly.
 */
namespace StateMachine.GameStates {
    using UnityEngine;

    public class GenericGameState : MonoBehaviour {
        /// <summary>
        /// Names of action sequences that the derived states pass to
        /// ActionSequenceManager.ExecuteSequence.
        /// </summary>
        public const string GAME_START_SEQUENCE = "GameStartSequence";
        public const string CONTINUE_GAME_SEQUENCE = "ContinueGameSequence";
        public const string PLAY_TURN_SEQUENCE = "PlayTurnSequence";
        public const string WAIT_FOR_TURN_SEQUENCE = "WaitForTurnSequence";
        public const string END_GAME_SEQUENCE = "EndGameSequence";

        public GameboardScreen mainGameBoard;
        /// <summary>
        /// Overwritten by every refresh and check below, so it holds whichever game was set last.
        /// </summary>
        public MultiPlayerGame game;
        public Game gameManger;
        public UIController UIManager;
        public StateMachineManager stateManager;
        public MultiplayerGameDataManager mpGameDataManager;


        /// <summary>
        /// The on-screen game takes priority over the argument. On a timeout, a game on screen
        /// plays its turn. Otherwise the stored status becomes BotTurnState for bot games or
        /// WaitForTurnState for others, and the game is selected, reordered in the lists, saved and
        /// synced.
        /// </summary>
        public void CheckForTimeOuts(MultiPlayerGame _game) {
            this.game = this.stateManager.CurrentlyPlayedGame;

            if (this.game == null) {
                this.game = _game;
            }

            if (this.game == null)
                return;

            //check for timeouts
            if (this.game.CheckForTimeouts()) {
                if (this.stateManager.CurrentlyPlayedGame != null) {
                    this.game.PlayTurn();
                }
                else {
                    //if this game is a bot game,
                    //and the state wasn't updated sind estimeout,
                    //then the only option is that the game is
                    //freshly synched
                    //the bot should play out their move now
                    if (this.game.Bot) {
                        this.game.CurrentPlayer.GameStatus = StateMachineManager.GameStates.BotTurnState;
                    }
                    else {
                        this.game.CurrentPlayer.GameStatus = StateMachineManager.GameStates.WaitForTurnState;
                    }

                    this.stateManager.CurrentlySelectedGame = this.game;
                    //update it's position in home card container view
                    this.game.mpGameDataManager.UpdateAssociatedLists(this.game);
                    this.game.SaveAndSyncGame();
                }
            }
        }

        /// <summary>
        /// returns whether the game was eligible for state transfer
        /// </summary>
        /// <returns></returns>
        public bool InitialCheckForCompletion(MultiPlayerGame _game = null) {
            // Overwrites the game field. Returns true only when Won or Loss was fired. An
            // off-screen result is saved as GameWonState or GameLostState and false is returned,
            // so callers see no state transfer.
            this.game = _game == null ? this.stateManager.CurrentlyPlayedGame : _game;

            if (this.game == null)
                return false;

            // Check for game completion
            MultiPlayerGame.PlayerType result = this.game.CheckForGameCompletion();
            if (result == MultiPlayerGame.PlayerType.PLAYER) {
                if (this.stateManager.CurrentlyPlayedGame != null) {
                    this.TriggerState(StateMachineManager.Events.Won);
                    return true;
                }
                else {
                    //if the screen is not displayed, we save results silently
                    this.game.CurrentPlayer.GameStatus = StateMachineManager.GameStates.GameWonState;
                    this.game.mpGameDataManager.UpdateAssociatedLists(this.game);
                    this.game.SaveGame();
                }
            }

            if (result == MultiPlayerGame.PlayerType.OPPONENT) {
                if (this.stateManager.CurrentlyPlayedGame != null) {
                    this.TriggerState(StateMachineManager.Events.Loss);
                    return true;
                }
                else {
                    //if the screen is not displayed, we save results silently
                    this.game.CurrentPlayer.GameStatus = StateMachineManager.GameStates.GameLostState;
                    this.game.mpGameDataManager.UpdateAssociatedLists(this.game);
                    this.game.SaveGame();
                }
            }

            return false;
        }

        /// <summary>
        /// Fills unassigned references from the singletons. StateMachineManager adds these
        /// components during its own Awake after setting Instance, so stateManager is found here.
        /// </summary>
        private void Awake() {
            if (this.UIManager == null) {
                this.UIManager = UIController.instance;
            }

            if (this.stateManager == null) {
                this.stateManager = StateMachineManager.Instance;
            }

            if (this.mpGameDataManager == null) {
                this.mpGameDataManager = MultiplayerGameDataManager.instance;
            }
        }

        /// <summary>
        /// All three hooks reload the same fields, so a state acts on the manager's current game
        /// and board. They do nothing while stateManager is null.
        /// </summary>
        public virtual void OnEntryFromStorage() {
            if (this.stateManager != null) {
                this.gameManger = Game.GameInstance;
                this.game = this.stateManager.CurrentlyPlayedGame;
                this.mainGameBoard = this.stateManager.MainGameBoard;
            }
        }

        public virtual void OnEntry() {
            if (this.stateManager != null) {
                this.gameManger = Game.GameInstance;
                this.game = this.stateManager.CurrentlyPlayedGame;
                this.mainGameBoard = this.stateManager.MainGameBoard;
            }
        }

        public virtual void OnExit() {
            if (this.stateManager != null) {
                this.gameManger = Game.GameInstance;
                this.game = this.stateManager.CurrentlyPlayedGame;
                this.mainGameBoard = this.stateManager.MainGameBoard;
            }
        }

        /// <summary>
        /// The base version ignores the event; states that drive the machine override it.
        /// </summary>
        public virtual void TriggerState(StateMachineManager.Events curEvent) {
            //nothing now
        }

        /// <summary>
        /// Marks the game over and completed and reorders the lists, with no save here;
        /// CurrentPlayer must be set.
        /// </summary>
        public void MarkGameAsCompleted(MultiPlayerGame mpGame) {
            if (mpGame != null) {
                mpGame.GameOver = true;
                mpGame.CurrentPlayer.GameStatus = StateMachineManager.GameStates.CompletedState;
                mpGame.mpGameDataManager.UpdateAssociatedLists(mpGame);
            }
        }
    }
}
