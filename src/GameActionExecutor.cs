/*
 * Holds a serialized list of action-sequence assets on a GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameActionExecutor : MonoBehaviour {
   public List<GameActionSequenceScriptableObject> seqList;
}
