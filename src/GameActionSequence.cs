/*
 * Runs a copied list of game actions one at a time from the front on this MonoBehaviour. Setup
 * must be called before ExecuteSequence. ExecuteSequence starts the head action as a coroutine. A
 * blocking action moves the list on through its completion event, and a non-blocking action moves
 * it on at once. When the list is empty, SequenceCompleted is raised with the sequence name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameActionSequence : MonoBehaviour
{
   public delegate void Action();

   public event System.Action<string> SequenceCompleted;

   public void RaiseSequenceCompleted(string seqName)
   {
      if (SequenceCompleted != null) SequenceCompleted(seqName);
   }
   public string sequence;

   public List<GameAction> seq;

   public void Setup(GameActionSequenceScriptableObject sequenceObject, string sequenceName)
   {
      seq = new List<GameAction>();
      sequence = sequenceName;

      foreach(GameAction action in sequenceObject.actionsList)
      {
         // Instantiate clones each asset, so the run's flags change the copies and not the shared
         // assets.
         seq.Add(Instantiate(action));
      }
   }
   public void CompletedAGameActionInSeq()
   {
      if(null==seq||0==seq.Count)
      {
         RaiseSequenceCompleted(sequence);
      }
      else
      {
         // The finished head is unsubscribed before removal so it can't advance the list again.
         seq[0].GameActionCompleted -=
            CompletedAGameActionInSeq;
         seq.RemoveAt(0);

         ExecuteSequence();
      }
   }

   public void ExecuteSequence()
   {
      if(null!=seq&&0<seq.Count)
      {
         if (!seq[0].isExecuting)
         {
            if (seq[0].blocking)
            {
               seq[0].GameActionCompleted +=
                  CompletedAGameActionInSeq;
            }
            seq[0].StartGameAction();
            // StartCoroutine runs the enumerator up to its first yield straight away, so a
            // blocking action that finishes synchronously has already removed itself and started
            // the next one before the check below.
            StartCoroutine(seq[0].GameActionLogicEnumerator());

            // The count check covers the case where the synchronous completion just above emptied
            // the list.
            if (0==seq.Count || !seq[0].blocking)
            {
               CompletedAGameActionInSeq();
            }
         }
      }
      else
      {
         // A null or empty list reports completion at once.
         CompletedAGameActionInSeq();
      }
   }
}
