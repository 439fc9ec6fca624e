/*
 * Waits the number of seconds parsed from param1, for example "1.5" waits 1.5 seconds, then
 * completes. Text that can't be parsed gives 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WaitForTimeGameAction : GameAction
{
   private float durationInSecs;

   public override IEnumerator GameActionLogicEnumerator()
   {
      if (!float.TryParse(param1, out durationInSecs))
      {
         durationInSecs = 0f;
      }

      yield return new WaitForSeconds(durationInSecs);

      GameActionLogic();
      isCompleted = true;
      OnGameActionCompleted();
      yield return null;
   }

}
