/*
 * Shows or hides the FTUE game board screen and completes at once. Showing opens the screen with
 * param4, sets up its tile drag section from param3 and stores it as the manager's active screen.
 * Hiding looks that stored screen up by type and asks it to hide. If the manager is missing, it
 * only logs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using StateMachine;

public class ShowTweenedScreenAction : GameAction
{
   public const string GAME_BOARD_SCREEN = "GameboardFTUEScreen";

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
		 ActionSequenceManager actionSequenceMgr = ActionSequenceManager.instance;

		 if (actionSequenceMgr == null)
		 {
		 		PSGameUtil.LoggerError("ShowTweenedScreenAction", "Unable to execute because actionsequence manager is null");
		 }
		 else
		 {
	      // Any param2 other than "show" means hide.
	      bool show = param2 == SHOW;

	      switch (param1)
	      {
		        case GAME_BOARD_SCREEN:
			         if (show)
			         {
				        GameboardFTUEScreen gameboardFTUEScreen= PSScreenManager.ShowScreen<GameboardFTUEScreen>(param4);
				        gameboardFTUEScreen.SetupTileDragSection(param3);

						actionSequenceMgr.CurrentlyActiveScreen=gameboardFTUEScreen;
			         }
			         else
			         {
				         // Nothing is hidden if the active screen is of another type.
				         GameboardFTUEScreen gameboardFTUEScreen= actionSequenceMgr.CurrentlyActiveScreen as GameboardFTUEScreen;
				        if (gameboardFTUEScreen != null)
				        {
					          gameboardFTUEScreen.CheckHide();
					      }
			         }
	              break;
	      }
      }
   }
}
