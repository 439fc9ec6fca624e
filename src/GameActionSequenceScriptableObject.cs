/*
 * Serialized asset pairing a sequence name and a condition flag with the ordered action list that
 * GameActionSequence.Setup copies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GameActionSequenceScriptableObject : ScriptableObject
{
   public string sequenceName = "";
   public string conditionFlag = "";

   [SerializeField]
   public List<GameAction> actionsList = new List<GameAction>();
}
