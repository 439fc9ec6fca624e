/*
 * Registers itself as the manager's current action on start, and its coroutine waits until
 * CompleteAction is called from outside, for example after the opponent's word animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WaitForNextGameAction : GameAction
{
	public override void StartGameAction()
	{
		base.StartGameAction();
		ActionSequenceManager.instance.CurrentlyActiveGameAction = this;
	}

	public void CompleteAction()
	{
		isCompleted = true;
		OnGameActionCompleted();

	}

	public override IEnumerator GameActionLogicEnumerator()
   {
		 GameActionLogic();

		 // Completion and the completed event come only from CompleteAction; this coroutine just
		 // waits for the flag.
		 yield return new WaitUntil(() => isCompleted);
		 yield return null;
	 }
}
