/*
 * Plays the bot opponent's move once its randomly drawn response delay has passed.
 * CheckForBotMoves starts a coroutine that asks BotGameManager to compute moves. The coroutine
 * then polls each frame until moves are generated and a SelectedMove exists, and plays the move
 * only if CanPlayMove finds enough server time since the last play. Entering the state by a
 * transition or from storage goes through CommonEntryFunc, which asks for a move only when moves
 * are already generated and then tries WaitForFixedTime. Playing a move syncs the opponent's last
 * set, records its score and hands the turn back to the player, either by firing PassToPlayer or
 * by setting the stored status and saving.
 */
namespace StateMachine.GameStates {
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Networking;

    public class BotTurnState : WaitForTurnState {
        /// <summary>
        /// Wait for Turn State - checks whether the bot can move or not
        /// CommonEntry() on game startup
        /// </summary>
        /// <param name="_game"></param>

        public void CheckForBotMoves(MultiPlayerGame _game) {
            // The coroutine runs on this component, so it only keeps going while the component and
            // its object are active. The game passed in replaces the game field for the whole run.
            this.StartCoroutine(this.CheckAndPlayBotMove(_game));
        }

        private IEnumerator CheckAndPlayBotMove(MultiPlayerGame _game) {
            this.game = _game;

            if (this.game != null && this.game.CurrentPlayer != null && this.game.CurrentPlayer.LastPlayedSet != null && this.game.CurrentPlayer.LastPlayedSet.ResignGame == false &&
                BotGameManager.instance != null) {
                // When the move can be played already, generation is skipped and the stored
                // SelectedMove is applied straight away. When a move exists but its time has not
                // come, the coroutine stops, and so it does for a move generated here until its
                // delay has passed.
                if (this.game.CurrentPlayer.GameStatus == StateMachineManager.GameStates.BotTurnState && !this.CanPlayMove(this.game.GetBotGameType)) {
                    if (this.game.SelectedMove == null) {
                        //generate move for the bot
                        if (BotGameManager.instance != null) {
                            //compute moves
                            BotGameManager.instance.ComputeMovesForGame(this.game);
                            // The coroutine yields one frame at a time until AreMovesGenerated
                            // reports true, and it keeps waiting for as long as it does not.
                            while (!this.game.AreMovesGenerated()) {
                                yield return null;
                            }

                            //check and perform bot moves
                            BotGameManager.instance.CheckAndPerformBotMoves(this.game);

                            // Waits frame by frame, after CheckAndPerformBotMoves, until
                            // SelectedMove is set.
                            while (this.game.SelectedMove == null) {
                                yield return null;
                            }

                            // When Duration is still zero or less, this call draws and saves the
                            // delay. Stopping here keeps SelectedMove stored, so later runs take
                            // the else branch until CanPlayMove succeeds.
                            if (!this.CanPlayMove(this.game.GetBotGameType)) {
                                yield break;
                            }
                        }
                    }
                    else {
                        yield break;
                    }
                }

                // Reached when the move is already playable, or when the player's status is not
                // BotTurnState. In the second case SelectedMove is played without any delay check.
                var move = this.game.SelectedMove;

                if (move != null)
                {
                    // sync opponents last move
                    this.game.SyncLastPlayedSet(move.WordSelected.ToUpper(), move.RowSelected, MultiPlayerGame.PlayerType.OPPONENT);


                    // update opponent move scores
                    int score = move.CalculatedScore;
                    // The round number is read from the opponent's last set after
                    // SyncLastPlayedSet has run for this move.
                    int round = this.game.OpponentPlayer.LastPlayedSet.PlayerRoundNo;
                    this.game.OpponentPlayer.UpdatePlayerMovesScores(move.RowSelected, move.WordSelected.ToUpper(), score, round);

                    // InitialCheckForCompletion returns true only when it fired Won or Loss on the
                    // machine, and in that case the turn is not passed back here.
                    if (!this.InitialCheckForCompletion(this.game))
                    {
                        //are both the game's currentlyplayed and the currentgame null
                        //means not in game screen
                        //check if the current screen on top is game, if yes change the game state
                        //this change will trigger a pop up, no need to show it now
                        if (this.stateManager.CurrentlyPlayedGame == this.game &&
                            PSScreenManager.IsTopTweenedScreenOfType(typeof(GameboardScreen)))
                        {
                            // Going through the machine runs BotTurnState.OnExit and then
                            // PlayerTurnState.OnEntry, so the turn reset and board set-up happen
                            // there instead of here.
                            this.TriggerState(StateMachineManager.Events.PassToPlayer);
                        }
                        else if (this.game.CurrentPlayer !=
                                 null) //if not on game screen, still perform the state change
                        {
                            // Off the game screen the machine is not used. The stored status, list
                            // order, selection and saved copy are updated directly, and the turn's
                            // moves are reset only after SaveAndSyncGame.
                            this.game.CurrentPlayer.GameStatus = StateMachineManager.GameStates.PlayerTurnState;
                            //update it's position in home card container view
                            this.game.mpGameDataManager.UpdateAssociatedLists(this.game);
                            this.stateManager.CurrentlySelectedGame = this.game;
                            this.game.SaveAndSyncGame();
                            this.game.ResetMovesForTurn();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Asks BotGameManager to pick a move on entry only when moves were already generated, and
        /// computes none here. WaitForFixedTime then plays SelectedMove if its delay has passed,
        /// unless InitialCheckForCompletion reports the game finished.
        /// </summary>
        private void CommonEntryFunc(bool fromStorage = true) {
            if (this.game != null && this.game.CurrentPlayer != null && this.game.CurrentPlayer.LastPlayedSet != null && this.game.CurrentPlayer.LastPlayedSet.ResignGame == false && this.game.AreMovesGenerated() &&
                BotGameManager.instance != null) {
                BotGameManager.instance.CheckAndPerformBotMoves(this.game);
            }
            if (!this.InitialCheckForCompletion(this.game))
                this.WaitForFixedTime(game.GetBotGameType);
        }

        /// <summary>
        /// Returns false when there is no move. A Duration of zero or less means no delay has been
        /// drawn yet. One is then picked between min and max, scaled by SECONDS_IN_MINUTES for
        /// BOT_INSTANT and BOT_SHORT or by SECONDS_IN_HOUR for BOT_LONG, and saved so later calls
        /// reuse it. Any other bot type saves 0.
        /// </summary>
        private bool CanPlayMove(MultiPlayerGame.BotGameType gameType) {
            if (this.game.SelectedMove == null)
                return false;

            int min = Runtime.BotResponseRate[gameType][0];
            int max = Runtime.botResponseRate[gameType][1];

            // An Experiments.BotResponse of 0 swaps in the control ranges, so both groups run the
            // same code with different bounds.
            if (Experiments.BotResponse == 0) {
                min = Runtime.BotResponseRateControl[gameType][0];
                max = Runtime.BotResponseRateControl[gameType][1];
            }

            if (this.game.Duration <= 0) {
                long delay = 0;
                switch (gameType) {
                    case MultiPlayerGame.BotGameType.BOT_INSTANT:
                        delay = PSUtil.getRandomIntInRange(PSConstants.SECONDS_IN_MINUTES * min, PSConstants.SECONDS_IN_MINUTES * max);
                        break;
                    case MultiPlayerGame.BotGameType.BOT_SHORT:
                        delay = PSUtil.getRandomIntInRange(PSConstants.SECONDS_IN_MINUTES * min, PSConstants.SECONDS_IN_MINUTES * max);
                        break;
                    case MultiPlayerGame.BotGameType.BOT_LONG:
                        delay = PSUtil.getRandomIntInRange(PSConstants.SECONDS_IN_HOUR * min, PSConstants.SECONDS_IN_HOUR * max);
                        break;
                }

                this.game.Duration = delay;
                this.game.SaveGame();
            }

            // Worked example: LastPlayed 1000 and Duration 300 make the move playable from
            // ServerTime 1300 on; at 1299 this returns false.
            if (Game.ServerTime - this.game.LastPlayed >= this.game.Duration) {
                //time diff criteria met
                Debug.LogError("CanPlayMove: time constraint met for" + this.game.OpponentPlayer.PlayerName + " duration" + this.game.Duration);
                return true;
            }   else {
                Debug.LogError("CanPlayMove: Can move yet" + this.game.OpponentPlayer.PlayerName + " duration" + this.game.Duration);
                return false;
            }
        }

        private void WaitForFixedTime(MultiPlayerGame.BotGameType gameType) {
            // CanPlayMove returns false without a SelectedMove, so move is non-null below. Unlike
            // the coroutine, this fires PassToPlayer without checking which screen is shown.
            if (this.CanPlayMove(gameType) && this.game != null) {
                var move = game.SelectedMove;
                this.game.SyncLastPlayedSet(move.WordSelected.ToUpper(), move.RowSelected, MultiPlayerGame.PlayerType.OPPONENT);

                // update opponent move scores
                int score = move.CalculatedScore;
                int round = this.game.OpponentPlayer.LastPlayedSet.PlayerRoundNo;

                this.game.OpponentPlayer.UpdatePlayerMovesScores(move.RowSelected, move.WordSelected.ToUpper(), score, round);

                //Trigger UI state change
                this.TriggerState(StateMachineManager.Events.PassToPlayer);

            }
        }

        /// <summary>
        /// Base OnEntry loads game and board from the state manager before CommonEntryFunc uses
        /// them. Any exception is logged without its details and swallowed, so the machine sees the
        /// entry as done.
        /// </summary>
        public override void OnEntry() {
            try {
                base.OnEntry();
                this.CommonEntryFunc(true);
            }
            catch (System.Exception) {
                PSGameUtil.LoggerError("BotTurnState", "Error in Entry");
            }
        }

        public override void OnExit() {
            try {
                // The guard reads the game held from before. base.OnExit then reloads it from
                // CurrentlyPlayedGame, and that game's moves for the turn are reset.
                if (this.game != null && this.game.CurrentPlayer != null && this.game.CurrentPlayer.LastPlayedSet != null && this.game.CurrentPlayer.LastPlayedSet.ResignGame == false) {
                    base.OnExit();
                    this.game.ResetMovesForTurn();
                }
            }
            catch (System.Exception) {
                PSGameUtil.LoggerError("BotTurnState", "Error in Exit");
            }
        }

        public override void OnEntryFromStorage() {
            try {
                base.OnEntryFromStorage();
                this.CommonEntryFunc(true);
            }
            catch (System.Exception) {
                PSGameUtil.LoggerError("BotTurnState", "Error in EntryFromStorage");
            }
        }


        private bool IsCurrentState =>
            StateMachineManager.Instance.currentStateExtension.CurrentGameState ==
            StateMachineManager.GameStates.BotTurnState;

        /// <summary>
        /// Fires on the one shared passive machine, so the event is handled by whichever state the
        /// machine is in, not necessarily this one.
        /// </summary>
        public override void TriggerState(StateMachineManager.Events curEvent) {
            StateMachineManager.Instance.GetStateMachine().Fire(curEvent);
        }
    }
}
