/*
 * Base asset for one step of a scripted action sequence. Subclasses read the four string
 * parameters in their own way. A runner calls StartGameAction and then runs
 * GameActionLogicEnumerator as a coroutine. The default coroutine runs the logic, marks the step
 * complete and raises GameActionCompleted, which is what lets a sequence move past blocking steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class GameAction : ScriptableObject, IGameAction
{
   public bool isCompleted = false;
   public bool blocking = false;
   public bool isExecuting = false;

   public delegate void Action();

   public event Action GameActionCompleted;

   public void RaiseGameActionCompleted()
   {
      if (GameActionCompleted != null) GameActionCompleted();
   }

   public string param1 = "";
   public string param2 = "";
   public string param3 = "";
   public string param4 = "";

   public virtual void StartGameAction()
   {
      isExecuting = true;
   }
   public void OnGameActionCompleted()
   {
      // isExecuting is cleared before the event is raised, so listeners already see the step as
      // finished.
      isExecuting = false;
      RaiseGameActionCompleted();
   }

   public virtual void GameActionLogic()
   {

   }

   public virtual IEnumerator GameActionLogicEnumerator()
   {
      GameActionLogic();
      isCompleted = true;
      OnGameActionCompleted();
      yield return null;
   }

}
