/*
 * Handles the wait for the opponent's move. Entry first runs InitialCheckForCompletion and stops
 * there if it returns true. A restore then also rebuilds the grid and letter bag, ensures a board
 * for this game, and shows the opponent's side. Entry then either plays the wait sequence and
 * defers the progress check to its completion event, or runs the check at once. The check either
 * fires PassToPlayer while this game is on screen or records the player's turn on the game and
 * saves it. On exit the opponent's last word is played out on the board, and unless the game is
 * over the lists are refreshed and the UI switches to the player.
 */
using UnityEngine;

namespace StateMachine.GameStates
{
    public class WaitForTurnState : GenericGameState
    {
        public void CheckForProgress(MultiPlayerGame _game)
        {
            // The manager's currently played game overrides the state's own field, and the
            // argument is used only when the manager has none.
            game = stateManager.CurrentlyPlayedGame;
            if(game == null)
            {
                game = _game;
            }
            if(game == null)
            {
                //do nothing as the game is invalid
            }
            else
            if(!game.IsReflectedOnUI(MultiPlayerGame.PlayerType.OPPONENT))
            {
                // A live transition happens only when this game is the one being played and the
                // gameboard screen is on top. Otherwise the player's turn is written into the
                // game's own status, lists and save, so it opens in that turn later.
                if (stateManager.CurrentlyPlayedGame == game && PSScreenManager.IsTopTweenedScreenOfType(typeof(GameboardScreen)))
                {
                    TriggerState(StateMachineManager.Events.PassToPlayer);
                }
                else
                {
                    game.CurrentPlayer.GameStatus = StateMachineManager.GameStates.PlayerTurnState;
                    game.mpGameDataManager.UpdateAssociatedLists(game);
                    game.SaveGame();
                }
            }
        }

        /// <summary>
        /// Subscribes just before the wait sequence starts so its completion is not missed. From
        /// round 1 on, with a board and a non-instant bot type, input is disabled and the progress
        /// check waits for OnSequenceComplete. Otherwise it runs at once, with nothing subscribed.
        /// Bot games never run the progress check.
        /// </summary>
        private void CommonEntryFunc(bool fromStorage = true)
        {
            bool runLogic = true;
            if (game.CurrentPlayer.LastPlayedSet.PlayerRoundNo >= 1 && mainGameBoard != null)
            {
                if (game.GetBotGameType != MultiPlayerGame.BotGameType.BOT_INSTANT)
                {
                    runLogic = false;
                    GameEvents.OnSequenceComplete += OnSequenceComplete;
                    GameEvents.RaiseOnToggleEventSystem(false);
                    ActionSequenceManager.instance.ExecuteSequence(WAIT_FOR_TURN_SEQUENCE);
                }
            }
            if (runLogic)
            {
                if (!game.Bot)
                {
                    CheckForProgress(game);
                }
            }
        }

        /// <summary>
        /// Receives every completion event while subscribed and acts on any name that
        /// IsSequenceCompleted confirms. It then re-enables input and unsubscribes, so it runs once
        /// per subscription.
        /// </summary>
        private void OnSequenceComplete(string seqName)
        {
            if (ActionSequenceManager.instance.IsSequenceCompleted(seqName))
            {
                if (!game.Bot)
                {
                    CheckForProgress(game);
                }
                GameEvents.RaiseOnToggleEventSystem(true);
                GameEvents.OnSequenceComplete -= OnSequenceComplete;
                PSGameUtil.LoggerUtil("PlayerTurnState", "OnSequenceComplete");
            }
        }

        public override void OnEntry()
        {
            try
            {
                base.OnEntry();
                // When the completion check returns true, the board and sequence work below is
                // skipped.
                if (!InitialCheckForCompletion())
                {
                    if (game != null)
                    {
                        CommonEntryFunc(false);
                    }
                }
            }
            catch (System.Exception e)
            {
                PSGameUtil.LoggerError("WaitForTurnState", "Error OnEntry" + e);
            }
        }

        public override void OnExit()
        {
            try
            {
                base.OnExit();
                if (game != null)
                {
                    // The opponent's last set is played out even when the game is over; only the
                    // list refresh and the switch to the player UI are skipped then.
                    if (mainGameBoard != null)
                    {
                        mainGameBoard.PlayOutLastWord(game.GetLastPlayedSet(MultiPlayerGame.PlayerType.OPPONENT), MultiPlayerGame.PlayerType.OPPONENT);
                        if (!game.GameOver)
                        {
                            game.mpGameDataManager.UpdateAssociatedLists(game);
                            mainGameBoard.ChangeUI(MultiPlayerGame.PlayerType.PLAYER);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                PSGameUtil.LoggerError("WaitForTurnState", "Error OnExit" + e);
            }
        }

        public override void OnEntryFromStorage()
        {
            try
            {
                base.OnEntryFromStorage();
                if (!InitialCheckForCompletion())
                {
                    // Set only when no board existed; replacing a board that belonged to another
                    // game does not replay the start sequence.
                    bool spawnedNewBoard = false;
                    game.InitGridAndLetterBag();
                    if (mainGameBoard == null || (mainGameBoard.AssociatedGame != null && mainGameBoard.AssociatedGame.GameId != game.GameId))
                    {
                        if (mainGameBoard == null)
                        {
                            spawnedNewBoard = true;
                        }
                        mainGameBoard = UIManager.SpawnGameBoard(new object[] { game, stateManager });
                        stateManager.MainGameBoard = mainGameBoard;
                    }
                    if (spawnedNewBoard)
                    {
                        ActionSequenceManager.instance.ExecuteSequence(GAME_START_SEQUENCE);
                    }
                    // The opponent's side is shown before CommonEntryFunc, which may then start
                    // the wait sequence on this board.
                    mainGameBoard.ChangeUI(MultiPlayerGame.PlayerType.OPPONENT);
                    CommonEntryFunc(true);
                }
            }
            catch (System.Exception e)
            {
                PSGameUtil.LoggerError("WaitForTurnState", "Error OnEntryFromStorage" + e);
            }
        }

        /// <summary>
        /// Returns false instead of throwing when the manager or its current state extension is
        /// missing.
        /// </summary>
        public bool IsCurrentState
        {
            get
            {
                if (StateMachineManager.Instance == null)
                {
                    return false;
                }
                else
                {
                    if (StateMachineManager.Instance.currentStateExtension == null)
                    {
                        return false;
                    }
                    if (StateMachineManager.Instance.currentStateExtension.CurrentGameState == StateMachineManager.GameStates.WaitForTurnState)
                    {
                        return true;
                    }
                    else
                        return false;
                }
            }
        }

        public override void TriggerState(StateMachineManager.Events curEvent)
        {
            // Delegates straight to the shared state machine, with no check that this state is
            // current.
            StateMachineManager.Instance.GetStateMachine().Fire(curEvent);
        }
    }
}
