namespace StateMachine.GameStates {
    using UnityEngine;

    public class PlayerTurnState : GenericGameState {
        /// <summary>
        /// Spawns the board only when it is missing or shows another game. A "nogid" game plays the
        /// start sequence only when a board was spawned here.
        /// </summary>
        private void CommonEntryFunc(bool fromStorage = true) {
            bool gameStarted = false;
            this.game.InitGridAndLetterBag();
            if (this.mainGameBoard == null || this.mainGameBoard.AssociatedGame != null && this.mainGameBoard.AssociatedGame.GameId != this.game.GameId) {
                if (this.game.GameId.Contains("nogid")) {
                    gameStarted = true;
                }

                this.mainGameBoard = this.UIManager.SpawnGameBoard(new object[] { this.game, this.stateManager });
                this.stateManager.MainGameBoard = this.mainGameBoard;
            }

            // Bot moves are computed as the player's turn begins, so they are ready when the turn
            // passes to the bot.
            if (this.game.Bot) {
                BotGameManager.instance.ComputeMovesForGame(this.game);
            }

            if (gameStarted)
                ActionSequenceManager.instance.ExecuteSequence(GAME_START_SEQUENCE);
            // The player who accepted a game moves second: the opponent's word of its round
            // comes first, from round 1 on.
            else if (this.game.RoundNo >= 1 || this.game.IsPlayingAsOpponent) {
                ActionSequenceManager.instance.ExecuteSequence(CONTINUE_GAME_SEQUENCE);
            }
        }

        public override void OnEntry() {
            try {
                base.OnEntry();
                if (this.UIManager != null) {
                    if (!this.InitialCheckForCompletion()) {
                        //game swtiched, legacy code, leaving here for possible logic needs
                        this.CommonEntryFunc(false);
                    }
                }
            }
            catch (System.Exception e) {
                PSGameUtil.LoggerError("PlayerTurnState", "Error in entering the game" + e);
            }
        }

        public override void OnExit() {
            try {
                base.OnExit();
                // Plays out and scores the player's last word as the turn is left. The score and
                // word are then passed to the game manager. A turn left for the result after both
                // players finished the last round played no word, so nothing is played out again.
                if (this.mainGameBoard != null && this.game != null && this.game.mpGameDataManager != null
                    && !MultiPlayerGame.IsGameCompleted(this.game.CurrentPlayer, this.game.OpponentPlayer)) {
                    int score = this.mainGameBoard.PlayOutLastWord(this.game.GetLastPlayedSet(MultiPlayerGame.PlayerType.PLAYER), MultiPlayerGame.PlayerType.PLAYER);
                    string wordSelected = this.game.GetLastPlayedSet(MultiPlayerGame.PlayerType.PLAYER).LastWordPlayed;

                    if (!this.game.GameOver) {
                        this.game.mpGameDataManager.UpdateAssociatedLists(this.game);
                        this.mainGameBoard.ChangeUI(MultiPlayerGame.PlayerType.OPPONENT);
                    }

                    if (this.gameManger != null) {
                        this.gameManger.UpdateTurnParameters(score, wordSelected);
                    }

                    // Pays 20 coins when a match-of-the-day game's current player has exactly one
                    // entry in playerMoves.
                    if (this.game.GetGameType == MultiPlayerGame.GameType.MATCH_OF_THE_DAY &&
                        this.game.CurrentPlayer.playerMoves.Keys.Count == 1) {
                        Economy.instance.AddCoins(20);
                        CoinsCounter.RaiseOnRefreshEconomy();
                    }

                    // Instant bot games skip the play-turn sequence.
                    if (this.game.GetBotGameType != MultiPlayerGame.BotGameType.BOT_INSTANT)
                        ActionSequenceManager.instance.ExecuteSequence(PLAY_TURN_SEQUENCE);
                }
            }
            catch (System.Exception e) {
                PSGameUtil.LoggerError("PlayerTurnState", "Error in exiting the game" + e);
            }
        }

        public override void OnEntryFromStorage() {
            base.OnEntryFromStorage();

            try {
                if (this.UIManager != null && this.game != null) {
                    //do checks to see if game is finished
                    //perform corresponding actions if not
                    if (!this.InitialCheckForCompletion()) {
                        this.CommonEntryFunc();
                        var opponentLastSet = this.game.GetLastPlayedSet(MultiPlayerGame.PlayerType.OPPONENT);
                        //check if the last set played by opponent content is available and not already shown on screen
                        if (this.game.RoundNo > 1 && this.mainGameBoard != null && !string.IsNullOrEmpty(opponentLastSet.LastWordPlayed)) {
                            this.mainGameBoard.PlayOutLastWord(opponentLastSet, MultiPlayerGame.PlayerType.OPPONENT);
                        }
                    }
                }
            }
            catch (System.Exception e) {
                PSGameUtil.LoggerError("PlayerTurnState", "Error in entering the game from storage " + e.Message + e.StackTrace);
            }
        }

        private bool IsCurrentState =>
            StateMachineManager.Instance.currentStateExtension.CurrentGameState ==
            StateMachineManager.GameStates.PlayerTurnState;

        public override void TriggerState(StateMachineManager.Events curEvent) {
            StateMachineManager.Instance.GetStateMachine().Fire(curEvent);
        }
    }
}
