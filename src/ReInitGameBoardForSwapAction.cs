/*
 * Completes at once after passing its four string parameters, in order, to the game board's reinit
 * event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ReInitGameBoardForSwapAction : GameAction
{

	public override IEnumerator GameActionLogicEnumerator()
   {
      GameActionLogic();
      isCompleted = true;
      OnGameActionCompleted();
      yield return null;
   }

   public override void GameActionLogic()
   {
		GameboardFTUEScreen.RaiseOnReintGameBoard(new[] {this.param1, this.param2, this.param3, this.param4 });
   }
}
