/*
 * Asset holding the game id and the staging and production server endpoints; it can be created
 * from the Unity asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ConstantsObject", menuName = "ScriptableObjects/Constants", order = 1)]

public class ConstantsTest : ScriptableObject {

	/// <summary>
	/// Only this const is fixed in code. The other fields are serialized, so a saved asset can hold
	/// values that differ from these defaults.
	/// </summary>
	public const string GAME_ID = "10";
	public	int GAME_ID_INT = 10;
	public  string STAGING = "staging";
	public  string PROD = "production";

	public  string LOGIN_SERVER_LOGIN_STAGING = "https://server.example:9007/login";
	public  string LOGIN_SERVER_LOGIN_PROD = "https://server.example:9005/login";
	public  string LOGIN_SERVER_REST = "https://server.example:9001/rest";

	public  string TRACKING_SERVER = "https://server.example:11000/rest";
	public  string PIPELINE_SERVER = "https://server.example:11000/pipeline";

}
