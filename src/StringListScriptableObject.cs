/*
 * Unity asset that stores a single serialized array of strings.
 */
using UnityEngine;

public class StringListScriptableObject : ScriptableObject
{
    public string[] arr;
}
