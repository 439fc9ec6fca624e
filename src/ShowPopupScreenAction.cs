/*
 * Shows or hides a named popup. param1 picks the popup, param2 equal to "show" shows it and any
 * other value hides it, and param3 carries the FTUE instruction text. A shown popup is stored as
 * the manager's current popup, and hiding casts that stored popup to the expected type, so only a
 * matching popup is hidden. Every path completes the action at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using StateMachine;

public class ShowPopupScreenAction : GameAction
{
   public const string GAME_START_SCREEN = "GameStartScreen";
   public const string ROUND_INFO_SCREEN = "RoundInfoPopup";
   public const string MULTIPLIER_INFO_SCREEN = "MultiplierInfoPopup";
   public const string FTUE_INSTRUCTIONS_SCREEN = "FtueInstructionsPopup";
   public const string MORE_GAMES_POPUP = "MoreGamesPopup";
   public const string THINKING_POPUP = "ThinkingPopup";
   public const string GAME_OVER_SCREEN = "GameOverScreen";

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
		 ActionSequenceManager actionSequenceMgr = ActionSequenceManager.instance;

		 if (actionSequenceMgr == null)
		 {
		 		PSGameUtil.LoggerError("OpenPopupScreen", "Unable to execute because action sequence manager is null");
		 }
		 else
		 {

	      // An empty or unrecognised param2 means hide.
	      bool show = param2 == SHOW;

	      MultiPlayerGame game;
	      switch (param1)
	      {
		        case GAME_START_SCREEN:

			         // A missing game stops only the show path; hiding still goes ahead because it
			         // needs only the stored popup.
			         if (smm == null || smm.CurrentlyPlayedGame==null)
			         {
										PSGameUtil.LoggerError("OpenPopupScreen", "Unable to execute because game is null");
										if (show) break;
			         }

			        if(show)
			        {
				        actionSequenceMgr.CurrentlyShownPopupScreen=
					        PSScreenManager.ShowPopup<GameStartScreen>(smm.CurrentlyPlayedGame);
			        }
			        else
			        {
				        GameStartScreen gameStartScreen= actionSequenceMgr.CurrentlyShownPopupScreen as GameStartScreen;
				        if (gameStartScreen != null)
				        {
					          gameStartScreen.CheckHide();
					      }
			        }
	              break;

		        case ROUND_INFO_SCREEN:
			         if (show)
			         {
				        // Showing is skipped when there is no game, the game is over, or the round
				        // number has reached the round limit.
				        if (smm.CurrentlyPlayedGame == null || smm.CurrentlyPlayedGame.GameOver || MultiPlayerGame.MAX_NO_OF_ROUNDS <= smm.CurrentlyPlayedGame.RoundNo)
				        {
				          // Returning here has the same effect as break, because nothing follows
				          // the switch.
				          return;
				        }
				        actionSequenceMgr.CurrentlyShownPopupScreen=
					       PSScreenManager.ShowPopup<RoundInfoPopup>(smm.CurrentlyPlayedGame);
			         }
			         else
			         {
						  // The as-cast yields null if a different popup is stored, so hiding then
						  // does nothing.
						  RoundInfoPopup roundInfoPopup= actionSequenceMgr.CurrentlyShownPopupScreen as RoundInfoPopup;
			 	          if (roundInfoPopup != null)
						   {
								roundInfoPopup.AutoHidePopup();
						   }
			         }
	         break;

		        case MULTIPLIER_INFO_SCREEN:
			        if (show)
			         {
				        // Same skip rules as for the round info popup.
				        if (smm.CurrentlyPlayedGame == null || smm.CurrentlyPlayedGame.GameOver || MultiPlayerGame.MAX_NO_OF_ROUNDS <= smm.CurrentlyPlayedGame.RoundNo)
				        {
				          return;
				        }
				        actionSequenceMgr.CurrentlyShownPopupScreen=
					        PSScreenManager.ShowPopup<MultiplierInfoPopup>(smm.CurrentlyPlayedGame);
			         }
			         else
			         {
						      MultiplierInfoPopup multiplierInfoPopup= actionSequenceMgr.CurrentlyShownPopupScreen as MultiplierInfoPopup;
			 	          if (multiplierInfoPopup != null)
			 	          {
								multiplierInfoPopup.AutoHidePopup();
					      }
			         }
	         break;

		        case MORE_GAMES_POPUP:
			         if (show)
			         {
				        actionSequenceMgr.CurrentlyShownPopupScreen = PSScreenManager.ShowPopup<GameboardMoreGamesPopup>();
			         }
			         else
			         {
						      GameboardMoreGamesPopup moreGamePopup= actionSequenceMgr.CurrentlyShownPopupScreen as GameboardMoreGamesPopup;
					        if (moreGamePopup != null)
					        {
						        moreGamePopup.CheckHide();
					        }
			         }
	         break;

		        case THINKING_POPUP:
			         // The thinking indicator lives on the board itself and is not stored as the
			         // current popup.
			         if (null==smm.MainGameBoard)
			         {
			           return;
			         }

			         if (show)
			         {
				        smm.MainGameBoard.ShowThinkingUI(true);
			         }
			         else
			         {
				        smm.MainGameBoard.ShowThinkingUI(false);
			         }
	         break;

		        case GAME_OVER_SCREEN:
			         game=smm.CurrentlyPlayedGame;
			         if(null==game)
			         {
			           return;
			         }

			        if (show)
			        {
				        // The game decides which completion type the game-over screen shows.
				        actionSequenceMgr.CurrentlyShownPopupScreen = PSScreenManager.ShowPopup<GameOverScreen>(game.DetermineGameCompletionType(), game);
			        }
			        else
			        {
						GameOverScreen gameOverScreen= actionSequenceMgr.CurrentlyShownPopupScreen as GameOverScreen;
			 	        if (gameOverScreen != null)
						{
								gameOverScreen.CheckHide();
						}
			        }
	         break;

		        case FTUE_INSTRUCTIONS_SCREEN:
			        if (show)
			        {
				        actionSequenceMgr.CurrentlyShownPopupScreen = PSScreenManager.ShowPopup<FtueInstructionsPopup>(param3);
			        }
			        else
			        {
						FtueInstructionsPopup ftueInstructionsPopup= actionSequenceMgr.CurrentlyShownPopupScreen as FtueInstructionsPopup;
						if (ftueInstructionsPopup != null)
						{
								ftueInstructionsPopup.CheckHide();
						}
			        }
	         break;
	      }
      }
   }
}
