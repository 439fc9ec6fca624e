/*
 * Unity asset that stores a single serialized array of integers.
 */
using UnityEngine;

public class IntListScriptableObject : ScriptableObject {
	public int[] arr;
}
