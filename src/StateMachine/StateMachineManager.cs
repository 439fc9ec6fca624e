/*
 * Owns the single state machine that drives a multiplayer game's turn flow, plus one state
 * component per playable state. On Awake it creates the components and then builds the machine,
 * wiring each component's OnEntry and OnExit as entry and exit actions. Setting
 * CurrentlyPlayedGame either starts a new game by firing StartGame or loads the game's saved
 * state. CurrentStateExtension writes the state back into the game after every switch and load.
 * States fire events back through GetStateMachine, and ApplyTurn routes an event via the component
 * for the game's stored status.
 */
namespace StateMachine {
    using Appccelerate.StateMachine;
    using Appccelerate.StateMachine.Extensions;
    using Appccelerate.StateMachine.Infrastructure;
    using Appccelerate.StateMachine.Machine;
    using Appccelerate.StateMachine.Machine.States;
    using Appccelerate.StateMachine.Persistence;
    using GameStates;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class StateMachineManager : MonoBehaviour {
        /// <summary>
        /// A passive machine runs each fired event on the calling thread; events fired during a
        /// transition are queued until that transition finishes.
        /// </summary>
        private PassiveStateMachine<GameStates, Events> machine;

        // Singleton
        public static StateMachineManager Instance;

        /// <summary>
        /// NotSet has no entry, which is why ApplyTurn rejects that status before indexing.
        /// </summary>
        private Dictionary<GameStates, GenericGameState> allStates;
        public Dictionary<GameStates, GenericGameState> AllStates {
            get => this.allStates;
            set => this.allStates = value;
        }

        /// <summary>
        /// Tracks the machine's state as switches and loads happen; the states read it through
        /// IsCurrentState.
        /// </summary>
        public CurrentStateExtension currentStateExtension;

        public enum Events {
            StartGame,
            PassToBot,
            PassToOpponent,
            PassToPlayer,
            Loss,
            Won,
            Complete
        }

        /// <summary>
        /// NotSet is the machine's initial state, and the load, save and apply guards treat it as
        /// not yet set.
        /// </summary>
        public enum GameStates {
            NotSet,
            PlayerTurnState,
            WaitForTurnState,
            BotTurnState,
            GameWonState,
            GameLostState,
            CompletedState
        }

        private void CreateStateInstances() {
            this.allStates = new Dictionary<GameStates, GenericGameState>();

            // Add the states as components to the Game Object
            this.allStates[GameStates.PlayerTurnState] = this.gameObject.AddComponent<PlayerTurnState>();
            this.allStates[GameStates.BotTurnState] = this.gameObject.AddComponent<BotTurnState>();
            this.allStates[GameStates.WaitForTurnState] = this.gameObject.AddComponent<WaitForTurnState>();
            this.allStates[GameStates.GameLostState] = this.gameObject.AddComponent<global::StateMachine.GameStates.CommonEngine.GameStates.GameLostState>();
            this.allStates[GameStates.GameWonState] = this.gameObject.AddComponent<GameWonState>();
            this.allStates[GameStates.CompletedState] = this.gameObject.AddComponent<CompletedState>();
        }

        public void Awake() {
            // Instance is set first so the state components' Awake can find it, and the states
            // must exist before CreateGameConfig reads their OnEntry and OnExit from allStates.
            Instance = this;
            this.CreateStateInstances();
            this.CreateGameConfig();
        }

        private MultiPlayerGame _currentlySelectedGame;

        public MultiPlayerGame CurrentlySelectedGame {
            get => this._currentlySelectedGame;
            set => this._currentlySelectedGame = value;
        }

        private MultiPlayerGame _currentlyPlayedGame;
        public GameboardScreen MainGameBoard;

        /// <summary>
        /// The field is written before any event fires, so entry actions and the save in
        /// SwitchedState read the new game. The first game set with an id containing "nogid" fires
        /// StartGame, and any other first game is loaded from its saved state. Null only clears the
        /// field and leaves CurrentlySelectedGame as it was.
        /// </summary>
        public MultiPlayerGame CurrentlyPlayedGame {
            get => this._currentlyPlayedGame;
            set {
                if (value == null) {
                    this._currentlyPlayedGame = null;
                }
                else {
                    if (this._currentlyPlayedGame == null) {
                        this._currentlyPlayedGame = value;
                        if (this._currentlyPlayedGame.GameId.Contains("nogid")) {
                            //start new game
                            this.machine.Fire(Events.StartGame);
                        }
                        else {
                            //load back existing game
                            this.LoadExistingGameContent(this._currentlyPlayedGame);
                        }
                    }
                    else {
                        // A replacement game is always loaded, even one whose id contains "nogid".
                        this._currentlyPlayedGame = value;
                        this.LoadExistingGameContent(this._currentlyPlayedGame);
                    }
                    // The selected game follows the played game on every non-null set.
                    this._currentlySelectedGame = this._currentlyPlayedGame;
                }
            }
        }

        public void LoadExistingGameContent(MultiPlayerGame game) {
            // The check only logs; machine.Load runs either way, with the game acting as the
            // loader.
            if (!(this.machine != null && game != null && game.CurrentPlayer != null) || game.CurrentPlayer.GameStatus == GameStates.NotSet) {
                PSGameUtil.LoggerError("InitalizeStateContent", "machine not started/passing empty game/game status not yet set");
            }
            this.machine.Load(game);
        }

        public void SaveStateContent(MultiPlayerGame game) {
            if (!(this.machine != null && game != null) || game.CurrentPlayer.GameStatus == GameStates.NotSet) {
                PSGameUtil.LoggerError("SaveStateContent", "machine not started/passing empty game/game status not yet set");
            }
            // The game is passed as the saver, so the machine's current state is written into it.
            this.machine.Save(game);
        }

        public void ApplyTurn(MultiPlayerGame game, Events gameEvent) {
            if (!(this.machine != null && game != null) || game.CurrentPlayer.GameStatus == GameStates.NotSet) {
                PSGameUtil.LoggerError("SaveStateContent", "machine not started/passing empty game/game status not yet set");
                return;
            }
            // The event goes to the component for the stored status. States overriding
            // TriggerState fire it on the shared machine, while the base version ignores it.
            this.allStates[game.CurrentPlayer.GameStatus].TriggerState(gameEvent);
        }

        public enum GameConfigType {
            FirstTurn,
            BotFirstTurn,
        }
        private void CreateGameConfig(GameConfigType type = GameConfigType.FirstTurn) {
            // NotSet goes to PlayerTurnState on StartGame. PlayerTurnState passes to
            // WaitForTurnState or BotTurnState, and both pass back on PassToPlayer. Won and Loss
            // lead from the three turn states to GameWonState or GameLostState, Complete leads
            // from those to CompletedState, and CompletedState has no exits. An event with no
            // transition from the current state leaves it unchanged.
            var builder = new StateMachineDefinitionBuilder<GameStates, Events>();

            try {
                // Define the events (includes describing the initial state as a parameter)
                builder.WithInitialState(GameStates.NotSet);

                // NotSet has no entry or exit action, so starting a game runs only
                // PlayerTurnState.OnEntry.
                builder
                    .In(GameStates.NotSet)
                    .On(Events.StartGame)
                    .Goto(GameStates.PlayerTurnState);



                builder
                .In(GameStates.PlayerTurnState)
                .ExecuteOnEntry(this.allStates[GameStates.PlayerTurnState].OnEntry)
                .ExecuteOnExit(this.allStates[GameStates.PlayerTurnState].OnExit)
                .On(Events.PassToOpponent)
                .Goto(GameStates.WaitForTurnState);

                builder
                .In(GameStates.PlayerTurnState)
                .On(Events.Won)
                .Goto(GameStates.GameWonState);

                builder
                .In(GameStates.PlayerTurnState)
                .On(Events.Loss)
                .Goto(GameStates.GameLostState);

                builder
                .In(GameStates.WaitForTurnState)
                .ExecuteOnEntry(this.allStates[GameStates.WaitForTurnState].OnEntry)
                .ExecuteOnExit(this.allStates[GameStates.WaitForTurnState].OnExit)
                .On(Events.PassToPlayer)
                .Goto(GameStates.PlayerTurnState);

                builder
                .In(GameStates.WaitForTurnState)
                .On(Events.Won)
                .Goto(GameStates.GameWonState);

                builder
                .In(GameStates.WaitForTurnState)
                .On(Events.Loss)
                .Goto(GameStates.GameLostState);

                builder
                .In(GameStates.GameWonState)
                .ExecuteOnEntry(this.allStates[GameStates.GameWonState].OnEntry)
                .ExecuteOnExit(this.allStates[GameStates.GameWonState].OnExit)
                .On(Events.Complete)
                .Goto(GameStates.CompletedState);

                builder
                .In(GameStates.GameLostState)
                .ExecuteOnEntry(this.allStates[GameStates.GameLostState].OnEntry)
                .ExecuteOnExit(this.allStates[GameStates.GameLostState].OnExit)
                .On(Events.Complete)
                .Goto(GameStates.CompletedState);

                builder
                .In(GameStates.CompletedState)
                .ExecuteOnEntry(this.allStates[GameStates.CompletedState].OnEntry);

                // WaitForTurnState has no PassToBot transition, so a bot turn starts only from
                // PlayerTurnState.
                builder.In(GameStates.PlayerTurnState)
                    .On(Events.PassToBot)
                    .Goto(GameStates.BotTurnState);

                // For example, PassToBot from PlayerTurnState runs PlayerTurnState.OnExit and then
                // this BotTurnState.OnEntry.
                builder
                .In(GameStates.BotTurnState)
                .ExecuteOnEntry(this.allStates[GameStates.BotTurnState].OnEntry)
                .ExecuteOnExit(this.allStates[GameStates.BotTurnState].OnExit)
                .On(Events.PassToPlayer)
                .Goto(GameStates.PlayerTurnState);

                builder
                .In(GameStates.BotTurnState)
                .On(Events.Won)
                .Goto(GameStates.GameWonState);

                builder
                .In(GameStates.BotTurnState)
                .On(Events.Loss)
                .Goto(GameStates.GameLostState);
            }
            catch (Exception e) {
                // Errors while defining are only logged; Build and Start below still run with
                // whatever was defined.
                PSGameUtil.LoggerError("StateMachineManager", "Exception while creating game config" + e);
            }

            this.machine = builder.Build().CreatePassiveStateMachine();
            // The extension is added before Start, so it is told when the machine enters the
            // initial state NotSet.
            this.currentStateExtension = new CurrentStateExtension();
            this.machine.AddExtension(this.currentStateExtension);
            this.machine.Start();
        }

        /// <summary>
        /// Keeps CurrentGameState in step with the machine and writes the state into the current
        /// game after each change.
        /// </summary>
        public class CurrentStateExtension : ExtensionBase<GameStates, Events> {
            private StateMachineManager _stateMachineManager;

            public GameStates CurrentGameState { get; private set; }

            public override void SwitchedState(IStateMachineInformation<GameStates, Events> stateMachine, IStateDefinition<GameStates, Events> oldState, IStateDefinition<GameStates, Events> newState) {
                this.CurrentGameState = newState.Id;
                // Saving after every switch keeps the game's stored state equal to the machine's;
                // with no game on screen nothing is saved.
                this._stateMachineManager = StateMachineManager.Instance;

                if (this._stateMachineManager.CurrentlyPlayedGame != null) {
                    this._stateMachineManager.SaveStateContent(this._stateMachineManager.CurrentlyPlayedGame);
                }
            }

            public override void Loaded(IStateMachineInformation<GameStates, Events> stateMachineInformation, IInitializable<GameStates> loadedCurrentState, IReadOnlyDictionary<GameStates, GameStates> loadedHistoryStates, IReadOnlyCollection<EventInformation<Events>> events) {
                this._stateMachineManager = StateMachineManager.Instance;
                // Without a played game the load is ignored, and CurrentGameState keeps its old
                // value.
                if (this._stateMachineManager.CurrentlyPlayedGame == null) {
                    return;
                }
                base.Loaded(stateMachineInformation, loadedCurrentState, loadedHistoryStates, events);
                // ExtractOrThrow throws when the loaded data has no current state. The state's
                // OnEntryFromStorage is then called here directly rather than OnEntry, and the
                // game is saved again afterwards.
                this.CurrentGameState = loadedCurrentState.ExtractOrThrow();
                this._stateMachineManager.allStates[this.CurrentGameState].OnEntryFromStorage();
                this._stateMachineManager.SaveStateContent(this._stateMachineManager.CurrentlyPlayedGame);
            }

            public override void EnteredInitialState(IStateMachineInformation<GameStates, Events> stateMachine, GameStates state, ITransitionContext<GameStates, Events> context) {
                base.EnteredInitialState(stateMachine, state, context);
                this.CurrentGameState = state;
            }
        }

        /// <summary>
        /// The states' TriggerState uses this to fire events.
        /// </summary>
        public PassiveStateMachine<GameStates, Events> GetStateMachine() {
            return this.machine;
        }
    }
}
