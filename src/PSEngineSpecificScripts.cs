/*
 * Builds the engine's components and data managers when the game object wakes, registers each data
 * manager with its own file list and load trigger, declares load dependencies between managers
 * through PSJobManager, and finally starts them with PSJobManager.InitializeManagers. Unity
 * components are attached with AddComponent and plain data classes are created with new. Every
 * registration here uses OnGameLoad, so the first LoadPlayerContent call in PSGameManager.Start
 * reads all of them.
 */
using UnityEngine;
using StateMachine;

public class PSEngineSpecificScripts : MonoBehaviour
{
    /// <summary>
    /// Runs when PSGameManager.Awake adds this component, after PSGameUtil.Initialize has created
    /// the registry and queues that the registrations below fill.
    /// </summary>
    private void Awake()
    {
        // Added before any registration; PSGameUtil.MapComponentToContent registers a network
        // connection only if ConnectionWrapper.Conn is non-null at that moment.
        gameObject.AddComponent<ConnectionWrapper>();
        var trackScript = gameObject.AddComponent<Track>();
        // Each registration below uses a distinct prefix with the same build suffix, so no two
        // managers share a prefix.
        trackScript.RegisterComponent(new FileDataReader().FileNameFixed("_track", PSBuildSettings.PSGameEngineTrackSuffix), PSGameUtil.LoadContentActionType.OnGameLoad, PSConstants.NetworkController.track);
        gameObject.AddComponent<LocalNotificationManager>();
        gameObject.AddComponent<FirebaseDynamicLinks>();
        gameObject.AddComponent<FacebookWrappper>();
        gameObject.AddComponent<StateMachineManager>();
        gameObject.AddComponent<ActionSequenceManager>();
        gameObject.AddComponent<BotGameManager>();
        gameObject.AddComponent<ImageDownloader>();
        gameObject.AddComponent<AnimationManager>();
        gameObject.AddComponent<IAPManager>();

        var runtimeScript = new RuntimeWrapper();
        runtimeScript.RegisterComponent(new FileDataReader().FileNameFixed("_runtime", PSBuildSettings.PSGameEngineTrackSuffix), PSGameUtil.LoadContentActionType.OnGameLoad, PSConstants.NetworkController.Runtime);
        PSJobManager.AddDependency(runtimeScript);

        var playerInfoScript = new User();
        playerInfoScript.RegisterComponent(new FileDataReader().FileNameFixed("_playerInfo", PSBuildSettings.PSGameEngineTrackSuffix), PSGameUtil.LoadContentActionType.OnGameLoad, PSConstants.NetworkController.user);
        // gameInfo should load before playerdata and we have included dependeny before registering so that the requests could get called
        var gameInfoScript = new Game();
        gameInfoScript.RegisterComponent(new FileDataReader().FileNameFixed("_gameInfo", PSBuildSettings.PSGameEngineTrackSuffix), PSGameUtil.LoadContentActionType.OnGameLoad, PSConstants.NetworkController.game);
        PSJobManager.AddDependency(gameInfoScript, playerInfoScript);


        var profileMangerScript = new ProfileManager();
        profileMangerScript.RegisterComponent(new FileDataReader().FileNameFixed("_profileData", PSBuildSettings.PSGameEngineTrackSuffix), PSGameUtil.LoadContentActionType.OnGameLoad, PSConstants.NetworkController.profiledata);

        var friendsDataManagerScript = new FriendsDataManager();
        friendsDataManagerScript.RegisterComponent(new FileDataReader().FileNameFixed("_friendsData", PSBuildSettings.PSGameEngineTrackSuffix), PSGameUtil.LoadContentActionType.OnGameLoad, PSConstants.NetworkController.psfriends, PSConstants.ActionController.sync);
        PSJobManager.AddDependency(friendsDataManagerScript);

        var versusStatsManagerScript = new VersusStatsDataManager();
        // Registered without a controller or action and not passed to PSJobManager, as is the
        // image data set further down.
        versusStatsManagerScript.RegisterComponent(new FileDataReader().FileNameFixed("_vsStats", PSBuildSettings.PSGameEngineTrackSuffix), PSGameUtil.LoadContentActionType.OnGameLoad);
        
        var randomPlayersDataScript = new RandomPlayersDataManager();
        randomPlayersDataScript.RegisterComponent(new FileDataReader().FileNameFixed("_randomplayers", PSBuildSettings.PSGameEngineTrackSuffix), PSGameUtil.LoadContentActionType.OnGameLoad, PSConstants.NetworkController.game, PSConstants.ActionController.RandomPlayers);
        PSJobManager.AddDependency(randomPlayersDataScript, gameInfoScript);

        var expDataScript = new ExperimentWrapper();
        expDataScript.RegisterComponent(new FileDataReader().FileNameFixed("_expinfo", PSBuildSettings.PSGameEngineTrackSuffix), PSGameUtil.LoadContentActionType.OnGameLoad, PSConstants.NetworkController.Exp);
        PSJobManager.AddDependency(expDataScript, playerInfoScript);

        var mpGameDataManagerScript = gameObject.AddComponent<MultiplayerGameDataManager>();
        mpGameDataManagerScript.RegisterComponent(new FileDataReader().FileNameFixed("_mpGameInfo", PSBuildSettings.PSGameEngineTrackSuffix), PSGameUtil.LoadContentActionType.OnGameLoad, PSConstants.NetworkController.mpGame);
        PSJobManager.AddDependency(mpGameDataManagerScript, playerInfoScript, gameInfoScript);

        var imageDataScript = new ImageDataSet();
        imageDataScript.RegisterComponent(new FileDataReader().FileNameFixed("_imageData", PSBuildSettings.PSGameEngineTrackSuffix), PSGameUtil.LoadContentActionType.OnGameLoad);

        var firebaseNotificationInitializerScript = gameObject.AddComponent<FirebaseNotificationInitializer>();
        firebaseNotificationInitializerScript.isReady = false;
        var firebaseDBScript = gameObject.AddComponent<FirebaseDB>();
        PSJobManager.AddDependency(firebaseNotificationInitializerScript, mpGameDataManagerScript);
        PSJobManager.AddDependency(firebaseDBScript, mpGameDataManagerScript);

        var psQuestManager = new SytezoQuestsManager();
        // Both controller and action are NONE, so no network endpoint is given for quests.
        psQuestManager.RegisterComponent(new FileDataReader().FileNameFixed("_quests", PSBuildSettings.PSGameEngineTrackSuffix), PSGameUtil.LoadContentActionType.OnGameLoad,PSConstants.NetworkController.NONE, PSConstants.ActionController.NONE);

		// The quest manager is given four prerequisites, more than any other registration here.
		PSJobManager.AddDependency(psQuestManager, runtimeScript, playerInfoScript, gameInfoScript, expDataScript);

        // Called last, after every registration and dependency above is in place.
        PSJobManager.InitializeManagers();
       
    }

}
