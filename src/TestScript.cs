/*
 * Opens the gameboard screen when the object starts, logging before and after.
 */
using ObsaRioEngine;
using UnityEngine;

public class TestScript : MonoBehaviour
{
	void Start()
	{
		Debug.Log("Will show gameboard screen");
		PSScreenManager.ShowScreen<GameboardScreen>();
		Debug.Log("After gameboard screen shown");
	}
}
