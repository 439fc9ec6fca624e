/*
 * Tests the managers' rules in process, without the game's scenes. The fake Manager implements
 * both the job manager's and the game data's interfaces, logs its name when initialized and
 * reports completion when SyncProgress is called, so the order and count of the job manager's
 * events can be read off. The reply routing test sends one request through ConnectionWrapper to a
 * local server and checks which registered handler got the reply. The last two tests call Economy
 * and AllGamesDataModel directly with set numbers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The rules the managers' start and sync rest on: the job manager's order, the routing of the
// server's replies, the coins a sync leaves, and a profile's saved form.
public class SyncTests
{
    /// <summary>
    /// Its sync state is only what SyncProgress and ResetSyncComplete set, and it never reports a
    /// sync in progress. Every data method is empty.
    /// </summary>
    sealed class Manager : PSJobManager.IManager, PSGameManager.IGameData
    {
        /// <summary>
        /// Shared among a test's managers, so its order is the order of the Initialize calls.
        /// </summary>
        readonly List<string> log;
        readonly string name;
        List<PSJobManager.IManager> dependencies;
        bool synced;
        public readonly List<string> Replies = new List<string>();

        public Manager(string name, List<string> log) { this.name = name; this.log = log; }

        public void Initialize() => log.Add(name);
        public List<PSJobManager.IManager> GetDependency() => dependencies;
        public void SetDependency(List<PSJobManager.IManager> d) => dependencies = d;
        public bool IsSyncComplete() => synced;
        public bool IsSyncInProgress() => false;
        public void ResetSyncComplete() => synced = false;
        public void SyncProgress()
        {
            synced = true;
            // Set before the event is raised, so anything checking IsSyncComplete from the event
            // already sees true.
            PSJobManager.RaiseSyncComplete(this);
        }

        /// <summary>
        /// Keeps each reply for the test to inspect.
        /// </summary>
        public void HandleServerResponse(string data) => Replies.Add(data);
        public JSONObject SaveContent(int index) => new JSONObject();
        public void RestoreContent(JSONObject obj, int index) { }
        public void SyncToServer(bool forceSync = false) { }
        public void PreSave() { }
        public void PostLoad() { }
        public JSONObject ResetContent() => new JSONObject();
    }

    [Fact]
    public void JobManagerStartsDependenciesFirstAndReportsAllSyncedOnce()
    {
        var log = new List<string>();
        var user = new Manager("user", log);
        var game = new Manager("game", log);
        var games = new Manager("games", log);
        int allSynced = 0;
        // Counts every all-synced event while subscribed.
        PSEngineEvents.OnAllEntitiesSynced count = args => allSynced++;
        PSEngineEvents.onAllEntitiesSynced += count;
        try
        {
            // Registered before what it waits for, as the scene registers the games manager.
            PSJobManager.AddDependency(games, user, game);
            PSJobManager.AddDependency(game, user);
            PSJobManager.AddDependency(user);
            PSJobManager.InitializeManagers();
            // Dependencies are initialized first, whatever order the managers were registered in.
            Assert.Equal(new[] { "user", "game", "games" }, log);

            user.SyncProgress();
            game.SyncProgress();
            // Two of three managers synced is not enough to raise the event.
            Assert.Equal(0, allSynced);
            games.SyncProgress();
            Assert.Equal(1, allSynced);
            Assert.True(PSJobManager.AllEntitiesSynced);
        }
        finally
        {
            // Unsubscribed even when an assertion fails, so later events are not counted by this
            // test's handler.
            PSEngineEvents.onAllEntitiesSynced -= count;
        }
        // A manager that waits on itself through another is refused.
        var a = new Manager("a", log);
        var b = new Manager("b", log);
        a.SetDependency(new List<PSJobManager.IManager> { b });
        b.SetDependency(new List<PSJobManager.IManager> { a });
        // Sorting a two-manager cycle throws ArgumentException instead of returning an order.
        Assert.Throws<ArgumentException>(() => PSJobManager.Sort(new PSJobManager.IManager[] { a, b }, m => m.GetDependency()));
    }

    [Fact]
    public void RepliesGoToTheManagerOfTheirControllerAndAction()
    {
        using (var server = new GameServer())
        {
            Player.UseThisThread();
            // The connection takes the local server's address from this variable, which is cleared
            // at the end.
            Environment.SetEnvironmentVariable("GAME_SERVER", server.Address);
            var host = new GameObject("Connection");
            var connection = host.AddComponent<ConnectionWrapper>();
            var log = new List<string>();
            var tracking = new Manager("track", log);
            var anyTracking = new Manager("track-any", log);
            var users = new Manager("user", log);
            // Registers handlers for the whole track controller, for track with sync, and for the
            // whole user controller.
            connection.RegisterConnection(PSConstants.NetworkController.track, PSConstants.ActionController.NONE, anyTracking);
            connection.RegisterConnection(PSConstants.NetworkController.track, PSConstants.ActionController.sync, tracking);
            connection.RegisterConnection(PSConstants.NetworkController.user, PSConstants.ActionController.NONE, users);

            var request = new JSONObject();
            var data = new JSONObject();
            data.AddField("tid", "1");
            // The request carries its data under d, its controller under c and its action under a.
            request.AddField("d", data);
            request.AddField("c", "track");
            request.AddField("a", "sync");
            connection.SendRequest("https://api.example:11000/rest", request, false);
            // Gives the request half a second of run time to get its reply.
            Player.Run(0.5f);

            // The exact controller and action wins over the handler for the whole controller.
            Assert.Single(tracking.Replies);
            // The handler gets the reply text, which names the controller.
            Assert.Contains("\"c\":\"track\"", tracking.Replies[0]);
            Assert.Empty(anyTracking.Replies);
            Assert.Empty(users.Replies);
            Environment.SetEnvironmentVariable("GAME_SERVER", null);
            UnityEngine.Object.DestroyImmediate(host);
        }
    }

    [Fact]
    public void ServerCoinsThatTakeInEveryLocalChangeAreTheBalance()
    {
        // Set before the Economy is created, with a coin maximum well above the numbers used here.
        Economy.iapScriptableObject = ScriptableObject.CreateInstance<IAPMangerInfo>();
        Economy.iapScriptableObject.COIN_MAX_VALUE = 100000;
        var economy = new Economy();
        economy.Coins = 100;
        economy.CoinsIncrement = 20;
        // Coins earned while the sync was out, which the server's balance already holds.
        economy.CoinsIncrementTemp = 35;
        var reply = new JSONObject();
        reply.AddField("csh", 155);
        // 155 = 100 coins + 20 pending + 35 earned during the sync. The server figure becomes the
        // total with nothing added on top, so TotalCoins is 155, not 210.
        economy.RecieveDataFromServer(reply);
        Assert.Equal(155, economy.TotalCoins);
    }

    [Fact]
    public void ProfileRecordKeepsCoinsAndFlagsWithoutAnAdvertiserId()
    {
        var profile = new AllGamesDataModel { gameId = 10, refId = "r1", movesPlayed = 7, advertiserId = "", coinWallet = 250, payerflag = 1, fbFlag = 1 };
        // Serialize's output is split on colons. The empty advertiser id leaves an empty piece
        // that Split keeps, so the fields after it stay in place.
        var restored = new AllGamesDataModel().Deserialize(profile.Serialize().Split(':'));
        Assert.Equal(new[] { 7, 250, 1, 1 }, new[] { restored.movesPlayed, restored.coinWallet, restored.payerflag, restored.fbFlag });
    }
}
