/*
 * Scrolls the main game board to the opponent's or the player's side, chosen by param1, and
 * completes at once. It does nothing if the state manager, the board or the current game is
 * missing, or if param1 matches neither constant.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using StateMachine;

public class ScrollGameBoardAction : GameAction
{
   public const string OPPONENT = "Opponent";
	 public const string PLAYER = "Player";
   public const string SHOW = "show";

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

			switch (param1)
      {
         case OPPONENT:
           gameboard.ScrollTo( GameboardScreen.GAME_BOARD_SECTION.OPPONENT_SIDE);
					 break;

					case PLAYER:
           gameboard.ScrollTo( GameboardScreen.GAME_BOARD_SECTION.PLAYER_SIDE);
					 break;
      }
   }
}
