/*
 * Shows the end-of-game exit UI for a finished game, sets its stored status to CompletedState and
 * spawns a game board when none is held for this game.
 */
namespace StateMachine.GameStates {
    using UnityEngine;

    public class CompletedState : GenericGameState {
        /// <summary>
        /// Game Over State
        /// </summary>

        public void CommonEntry(bool fromStorage = true) {
            // Calling base.OnEntry again reloads game and mainGameBoard from the state manager,
            // undoing the null set by the callers, so an existing board for the same game is
            // reused.
            base.OnEntry();
            if (this.game != null && this.game.CurrentPlayer != null) {
                this.game.CurrentPlayer.GameStatus = StateMachineManager.GameStates.CompletedState;
                this.game.InitGridAndLetterBag();
                // && binds before ||, so a board is spawned when none exists or when it belongs to
                // another game id; a board with no associated game is kept.
                if (this.mainGameBoard == null || this.mainGameBoard.AssociatedGame != null && this.mainGameBoard.AssociatedGame.GameId != this.game.GameId) {
                    this.mainGameBoard = this.UIManager.SpawnGameBoard(new object[] { this.game, this.stateManager });
                    this.stateManager.MainGameBoard = this.mainGameBoard;
                }

                //Show Exit UI
                this.UIManager.ShowExitUI(this.game.DetermineGameCompletionType(), this.game);
            }
        }

        public override void OnEntry() {
            try {
                base.OnEntry();

                // Proceeds only when the state manager already holds a board; otherwise entry does
                // nothing.
                if (this.mainGameBoard != null && this.game != null) {
                    this.mainGameBoard = null;
                    this.CommonEntry(false);
                }
            }
            catch (System.Exception e) {
                PSGameUtil.LoggerError("Completed State", "OnEntry " + e);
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
                PSGameUtil.LoggerError("Completed state", "OnEntryFromStorage " + e);
            }
        }
    }
}
