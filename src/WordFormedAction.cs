/*
 * Places the last word played by one side onto the board grid. param1 picks the side. For the
 * opponent, an animation plays first, and its callback puts the word on the grid and then releases
 * any waiting WaitForNextGameAction, so a sequence blocked on that action moves on only after the
 * animation. For the player, the word goes on the grid straight away, with no animation and no
 * release. The row's score is taken from that player's per-row score array. Nothing happens if the
 * state manager, the board or the current game is missing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using StateMachine;
using UnityEngine.Events;

public class WordFormedAction : GameAction
{

   public const string OPPONENT = "Opponent";
      public const string PLAYER = "Player";

   public override IEnumerator GameActionLogicEnumerator()
   {
      GameActionLogic();
      isCompleted = true;
      OnGameActionCompleted();
      yield return null;
   }

      public override void GameActionLogic()
      {
         StateMachineManager smm = StateMachineManager.Instance;

         if (smm == null || smm.MainGameBoard == null ||
             smm.CurrentlyPlayedGame == null)
         {
            return;
         }

         GameboardScreen gameboard = smm.MainGameBoard;
            MultiPlayerGame mpGame = smm.CurrentlyPlayedGame;
            // Any param1 other than "Player" fetches the opponent's last set.
            MultiPlayerGame.LastPlayedSet playSet=
                  mpGame.GetLastPlayedSet(param1 == PLAYER ? MultiPlayerGame.PlayerType.PLAYER : MultiPlayerGame.PlayerType.OPPONENT);

            switch (param1)
           {
              case OPPONENT:
                 // The callback runs when the opponent animation ends and uses the set fetched
                 // above.
                 gameboard.PlayOpponentWordFormedAnimation( delegate {
                                                    // A skip or a timeout placed no word.
                                                    if (playSet.LastRowPlayed != -1)
                                                    gameboard.PlayWordOnGrid(playSet.LastWordPlayed,
                            playSet.LastRowPlayed,
                            mpGame.OpponentPlayer.playerScores[ playSet.LastRowPlayed],
                            mpGame.OpponentPlayer.LastPlayedSet.PlayerRoundNo,
                            true);

                                    // This completion runs even when no word was placed, so a
                                    // waiting sequence is never left stuck after a skip.
                                    ActionSequenceManager ams =
                                          ActionSequenceManager.instance;
                                    if (ams.CurrentlyActiveGameAction is
                                          WaitForNextGameAction)
                                    {
                                          WaitForNextGameAction wfng =
                                                ams.CurrentlyActiveGameAction as
                                                      WaitForNextGameAction;
                                          wfng.CompleteAction();
                                    }
                                 });
            break;

                  case PLAYER:
                     // The player path doesn't touch the waiting action, so a
                     // WaitForNextGameAction must be completed some other way.
                     gameboard.PlayWordOnGrid(playSet.LastWordPlayed,
                                            playSet.LastRowPlayed,
                                            mpGame.CurrentPlayer.playerScores[
                                                      playSet.LastRowPlayed],
                                       mpGame.CurrentPlayer.LastPlayedSet.
                                                      PlayerRoundNo,
                                            false);
                     break;
              }
      }
}
