/*
 * Runs when a game has been lost, whether entered live or restored from storage. Both paths end in
 * one shared routine: it marks the game over, refreshes the data manager's lists, rebuilds the
 * grid and letter bag, makes sure a board for this game exists, and updates versus stats. The
 * end-game sequence plays only on the first result view, and later entries open the exit UI
 * instead. Exceptions from entry and exit are logged, not rethrown.
 */
using UnityEngine;
using System;

namespace StateMachine.GameStates.CommonEngine.GameStates
{
    public class GameLostState : GenericGameState
    {
        private void CommonEntry(bool fromStorage = true)
        {
            game.GameOver = true;
            if (game.mpGameDataManager != null)
            {
                game.mpGameDataManager.UpdateAssociatedLists(game);
            }
            game.InitGridAndLetterBag();
            // A new board is spawned when none is held or the held one belongs to a different
            // game; a board whose AssociatedGame is null is kept.
            if (mainGameBoard == null || (mainGameBoard.AssociatedGame != null && mainGameBoard.AssociatedGame.GameId != game.GameId))
            {
                mainGameBoard = UIManager.SpawnGameBoard(new object[] { game, stateManager });
                stateManager.MainGameBoard = mainGameBoard;
            }

            if (VersusStatsDataManager.instance != null)
            {
                VersusStatsDataManager.instance.UpdateVersusStats(game);
            }

            // At 0 the end sequence plays and the counter becomes 1 before the save is requested,
            // so any later entry takes the exit UI branch.
            if (game.ResultScreenViews == 0)
            {
                ActionSequenceManager.instance.ExecuteSequence(END_GAME_SEQUENCE);
                game.ResultScreenViews++;
                PSGameUtil.RequestSaveContent(Game.GameInstance, false);
            }
            else
            {
                UIManager.ShowExitUI(game.DetermineGameCompletionType(), game);
            }

            if (Game.GameInstance != null)
            {
                Game.GameInstance.UpdateGameStreak(false);
                Game.GameInstance.UpdateGameCompleteParameters(game);
            }
        }

        public override void OnEntry()
        {
            try
            {
                base.OnEntry();
                // Live entry proceeds only when a board is already held; clearing it first makes
                // the shared routine's null check spawn a fresh board bound to this game.
                if (mainGameBoard != null && game != null)
                {
                    mainGameBoard = null;
                    CommonEntry(false);
                }
            }
            catch (Exception e)
            {
                PSGameUtil.LoggerError("GameLostState", "OnEntry " + e);
            }
        }

        public override void OnExit()
        {
            try
            {
                // base.OnExit is skipped whenever a board is still held.
                if (mainGameBoard == null && game != null)
                {
                    base.OnExit();
                }
            }
            catch (Exception e)
            {
                PSGameUtil.LoggerError("GameLostState", "OnExit " + e);
            }
        }

        public override void OnEntryFromStorage()
        {
            try
            {
                base.OnEntryFromStorage();
                if (game != null)
                {
                    // Unlike live entry, a restore needs only a game, not an existing board,
                    // before the board is cleared and respawned.
                    mainGameBoard = null;
                    CommonEntry(true);
                }
            }
            catch (Exception e)
            {
                PSGameUtil.LoggerError("GameLostState", "OnEntryFromStorage " + e);
            }
        }

        private bool IsCurrentState
        {
            get
            {
                if (StateMachineManager.Instance.currentStateExtension.CurrentGameState == StateMachineManager.GameStates.GameLostState)
                {
                    return true;
                }
                else
                    return false;
            }
        }

        public override void TriggerState(StateMachineManager.Events curEvent)
        {
            // Fires the event on the shared machine without checking whether this state is
            // current.
            StateMachineManager.Instance.GetStateMachine().Fire(curEvent);
        }
    }
}
