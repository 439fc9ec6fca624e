/*
 * Takes part in PSJobManager syncing by setting up the realtime database root reference once
 * Firebase is ready. SyncProgress initialises references if FirebaseDynamicLinks reports Firebase
 * initialised, then marks this manager synced, which the IsSynced setter reports to PSJobManager.
 * InitializeDBRefs does its setup once, guarded by the static initializationNeeded flag, and
 * starts the multiplayer data subscription; an entity reset re-subscribes. getDBRef recreates a
 * missing reference only after that setup.
 */
using Firebase.Database;
using Firebase.Unity.Editor;
using System;
using System.Collections.Generic;
using UnityEngine;

public class FirebaseDB : MonoBehaviour,PSJobManager.IManager
{
	private System.Collections.Generic.List<PSJobManager.IManager> dependencySet;
	private static DatabaseReference dbRef;
	bool isSyncinProgress = false;
	bool isSynced = false;
	public static bool initializationNeeded = true;
	
	public bool IsSyncComplete()
	{
		return isSynced;
	}

	public bool IsSyncinProgress { get => isSyncinProgress; set => isSyncinProgress = value; }
	public bool IsSyncInProgress()
	{
		return IsSyncinProgress;
	}

	public void SyncProgress()
	{
		if (FirebaseDynamicLinks.firebaseInitialized)
		{
			InitializeDBRefs();
		}
		// Marked synced even when Firebase is not initialised, so dependent managers are not held
		// waiting.
		IsSynced = true;
	}

	public void ResetSyncComplete()
	{
		IsSynced = false;
		IsSyncinProgress = false;
	}

	public void Initialize()
	{//subscribe for re-initialization event
		PSEngineEvents.onAllEntitiesReset += ReSubscribeData;
	}

	public void SetDependency(List<PSJobManager.IManager> dependencies)
	{
		dependencySet = dependencies;
	}

	public bool IsSynced
	{
		get => isSynced;
		set
		{
			// Only a change to true raises RaiseSyncComplete, so repeated SyncProgress calls
			// report once until ResetSyncComplete clears the flag.
			if (isSynced != value)
			{
				isSynced = value;
				if (value)
				{
					IsSyncinProgress = false;
					PSJobManager.RaiseSyncComplete(this);
				}
			}
		}
	}

	public List<PSJobManager.IManager> GetDependency()
	{
		return dependencySet;
	}

	public static void InitializeDBRefs()
	{
		// FirebaseDynamicLinks.InitializeFirebase also calls this; whichever caller runs first
		// performs the setup, and later calls do nothing.
		if (initializationNeeded)
		{
			FirebaseEditorExtensions.SetEditorDatabaseUrl(Firebase.FirebaseApp.DefaultInstance, "https://your-project-id.firebaseio.com/");
			dbRef = FirebaseDatabase.DefaultInstance.RootReference;
			dbRef.KeepSynced(false);
			
			MultiplayerGameDataManager.instance.subscribeForNewData(null);
			MultiplayerGameDataManager.instance.WriteOldDataToDB();
			initializationNeeded = false;
		}		
	}

	public void ReSubscribeData(params object[] args)
	{
		MultiplayerGameDataManager.instance.subscribeForNewData(null);
	}
	public static DatabaseReference getDBRef()
	{
		// Returns null while setup has not yet run.
		if (dbRef == null && !initializationNeeded)
		{
			dbRef = FirebaseDatabase.DefaultInstance.RootReference;
		}
		return dbRef;
	}

    /// <summary>
    /// Gets new chat messages since given startTime. 
    /// </summary>
    /// <param name="chatId">Chat identifier.</param>
    /// <param name="startTime">Time in unix timestamp format</param>
    private void getNewChatMessages(string chatId, long startTime)
    {
        DatabaseReference chatReference = FirebaseDatabase.DefaultInstance
            .GetReference("chats/" + chatId);

        chatReference.OrderByChild("ts").StartAt(startTime)
            .ChildAdded += childAdded;
    }

	public void childAdded(object sender, ChildChangedEventArgs args)
	{
		if (args.DatabaseError != null)
		{
			Debug.Log(args.DatabaseError.Message);
			return;
		}
		Firebase.Database.DataSnapshot snapshot = args.Snapshot;
		// The cast expects each chat child to be a map holding a "msg" entry; any other shape
		// throws here.
		Dictionary<string, System.Object> value = (Dictionary<string, System.Object>)snapshot.Value;
		Debug.Log(value["msg"]);
	}
}
