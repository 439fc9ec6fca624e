/*
 * A game action that reads a bot profile id from param1, looks up that profile and starts a new
 * bot-type multiplayer game with it, then completes at once.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CreateBotGameAction : GameAction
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
		 ActionSequenceManager actionSequenceMgr = ActionSequenceManager.instance;
		 ProfileManager profileMgr = ProfileManager.profileManager;

		 // If either manager is missing, the action only logs and still completes through the
		 // enumerator.
		 if (actionSequenceMgr == null || profileMgr == null)
		 {
		 		PSGameUtil.LoggerError("CreateBotGameAction", "Unable to execute because actionsequence manager is null");
		 }
		 else
		 {
				string botId = param1;
				// An empty bot id or an unknown profile id is skipped silently.
				if (!String.IsNullOrEmpty(botId))
				{
						ProfileData botProfile = ProfileManager.profileManager.GetProfile(botId);
						if (botProfile != null)
						{
								MultiPlayerGame.CreateNewGame(botProfile, MultiPlayerGame.GameType.BOT, false);
						}
				}
		 }
   }
}
