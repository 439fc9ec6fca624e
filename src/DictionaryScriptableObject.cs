/*
 * Unity asset holding an array of words and an array of integer scores.
 */
using UnityEngine;

public class DictionaryScriptableObject : ScriptableObject {
	public string[] words;
	public int[] scores;
}
