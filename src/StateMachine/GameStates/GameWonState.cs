/*
 * Finishes a game the player has won. It marks the game over, reorders the game lists, spawns a
 * board, updates versus stats, the streak and the completion data, and shows the result.
 */
namespace StateMachine.GameStates {
    using UnityEngine;

    public class GameWonState : GenericGameState {
        /// <summary>
        /// Game Won State - common entry for all the games
        /// </summary>
        private void CommonEntry(bool fromStorage = true) {
            this.game.GameOver = true;

            if (this.game.mpGameDataManager != null) {
                // Re-order games list
                this.game.mpGameDataManager.UpdateAssociatedLists(this.game);
            }

            this.game.InitGridAndLetterBag();
            // Both callers clear mainGameBoard just before calling, so this condition always holds
            // and a fresh board is spawned on every entry.
            if (this.mainGameBoard == null || this.mainGameBoard.AssociatedGame != null && this.mainGameBoard.AssociatedGame.GameId != this.game.GameId) {
                this.mainGameBoard = this.UIManager.SpawnGameBoard(new object[] { this.game, this.stateManager });
                this.stateManager.MainGameBoard = this.mainGameBoard;
            }

            if (VersusStatsDataManager.instance != null) {
                VersusStatsDataManager.instance.UpdateVersusStats(this.game);
            }

            // The end-game sequence plays only on the first result view. The counter is then
            // raised and the content saved, so later entries, such as from storage, show the exit
            // UI directly.
            if (game.ResultScreenViews == 0)
            {
                ActionSequenceManager.instance.ExecuteSequence(END_GAME_SEQUENCE);
                game.ResultScreenViews++;
                PSGameUtil.RequestSaveContent(Game.GameInstance,false);
            }
            else
            {
                UIManager.ShowExitUI(game.DetermineGameCompletionType(),game);
            }

            if (Game.GameInstance != null)
            {
                // Runs each time CommonEntry runs, including entries from storage, whenever a Game
                // instance exists.
                Game.GameInstance.UpdateGameStreak(true);
                Game.GameInstance.UpdateGameCompleteParameters(this.game);
            }
        }

        public override void OnEntry() {
            try {
                base.OnEntry();

                // Entry by transition proceeds only when the state manager held a board.
                // Exceptions are logged with their text and swallowed.
                if (this.mainGameBoard != null && this.game != null) {
                    this.mainGameBoard = null;
                    this.CommonEntry(false);
                }
            }
            catch (System.Exception e) {
                PSGameUtil.LoggerError("GameWonState", "OnEntry " + e);
            }
        }

        public override void OnExit() {
            try {
                // base.OnExit refreshes the fields only while no board is held.
                if (this.mainGameBoard == null && this.game != null) {
                    base.OnExit();
                }
            }
            catch (System.Exception e) {
                PSGameUtil.LoggerError("GameWonState", "OnExit " + e);
            }
        }

        public override void OnEntryFromStorage() {
            try {
                base.OnEntryFromStorage();

                if (this.game != null) {
                    this.mainGameBoard = null;
                    this.CommonEntry(true);
                }
            }
            catch (System.Exception e) {
                PSGameUtil.LoggerError("GameWonState", "OnEntryFromStorage " + e);
            }
        }

        private bool IsCurrentState =>
            StateMachineManager.Instance.currentStateExtension.CurrentGameState ==
            StateMachineManager.GameStates.GameWonState;

        public override void TriggerState(StateMachineManager.Events curEvent) {
            StateMachineManager.Instance.GetStateMachine().Fire(curEvent);
        }
    }
}
