using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

// Two players on one server stand-in, each with its own save folder, as two phones.
public class TwoPlayerTests
{
    /// <summary>
    /// Each call makes a fresh save folder whose prefs set WO_loginflow to 0, so two players
    /// created this way never share saved state.
    /// </summary>
    static GameSession NewPlayer(GameServer server, string name) => NewPlayer(server, name, GameRun.NewSave(server, "{\"WO_loginflow\":0}"));

    /// <summary>
    /// Signs in as a guest under the given name, runs the tutorial, then clicks ContinueButton and
    /// waits, so every caller gets a session already past the first-run screens.
    /// </summary>
    static GameSession NewPlayer(GameServer server, string name, string save)
    {
        var game = new GameSession(server, save);
        FirstRunTests.SignInAsGuest(game, name);
        game.Show(FirstRunTests.Tutorial);
        game.Show("click ContinueButton", "wait 2");
        return game;
    }

    static string PlayRound(GameSession game, string board) => BotGameTests.PlayRound(game, board);

    // Each word one player played shows its letters on the other's side of the other's board.
    static void SameWords(string board, string otherBoard)
    {
        // Each side's tile map must match the opposite side of the other board: B's UserRow equals
        // A's OppRow, and A's UserRow equals B's OppRow.
        Assert.Equal(BotGameTests.Tiles(board, "UserRow"), BotGameTests.Tiles(otherBoard, "OppRow"));
        Assert.Equal(BotGameTests.Tiles(board, "OppRow"), BotGameTests.Tiles(otherBoard, "UserRow"));
    }

    /// <summary>
    /// Counts the rows on one side whose played flag is set, which is the number of words that side
    /// has put down.
    /// </summary>
    static int Played(string board, string side) => BotGameTests.Rows(board, side).Count(r => r.Value.played);

    /// <summary>
    /// Reads the quoted digits right after the name, so `UserScore "42"` gives "42"; with no match
    /// Groups[1].Value is an empty string, so two missing scores would still compare equal.
    /// </summary>
    static string Score(string board, string name) => Regex.Match(board, name + " \"(\\d+)\"").Groups[1].Value;

    [Fact]
    public void BStartsAGameFromABestMatchCardAndBothBoardsFollowEachOthersMovesToTheGameOver()
    {
        using (var server = new GameServer())
        using (var a = NewPlayer(server, "Anna Able"))
        using (var b = NewPlayer(server, "Bob Baker"))
        {
            // The first click on Anna's PlayButton only opens the best match carousel; the same
            // click repeated below starts the game, and B plays its first word.
            var carousel = b.Show("click \"Anna\" PlayButton", "wait 1");
            Assert.Contains("popups: BestMatchCarouselPopup", carousel);
            var bBoard = PlayRound(b, b.Show("click \"Anna\" PlayButton", "wait 8"));

            // A receives B's request just by waiting; accepting it opens a board where B's one
            // word already sits on A's OppRow.
            var request = a.Show("wait 3");
            Assert.Contains("resultRoundText \"New Request\"", request);
            var aBoard = a.Show("click \"B\" AcceptButton", "wait 12");
            Assert.Equal(1, Played(aBoard, "OppRow"));
            SameWords(bBoard, aBoard);

            // A skips its first turn: B's open board gets the turn and a rack.
            a.Show("click OptionsButton", "wait 1", "click SkipTurnButton", "wait 8");
            // After A's skip, B's already open board moves on to round 2 without B reopening it.
            bBoard = b.Show("wait 8");
            Assert.Contains("RoundText \"ROUND 2 OF 5\"", bBoard);
            Assert.NotEmpty(BotGameTests.Rack(bBoard));

            // B moves first in every round and A skipped round 1, so A sees `round` words from B
            // while B sees `round - 1` from A; in round 2, for example, A's OppRow has 2 played
            // rows and B's has 1.
            for (int round = 2; round <= 5; round++)
            {
                bBoard = PlayRound(b, bBoard);
                aBoard = a.Show("wait 8");
                // Each open board shows the other's word, score and round as it arrives.
                Assert.Equal(round, Played(aBoard, "OppRow"));
                Assert.Equal(Score(bBoard, "UserScore"), Score(aBoard, "OpponentScore"));
                SameWords(bBoard, aBoard);
                // Round 3 also checks that closing and reopening the game from home rebuilds the
                // same tiles, not only the live updates.
                if (round == 3)
                {
                    // So does A's board opened again from home.
                    aBoard = a.Show("wait 5", "click BackButton", "wait 3", "click \"Bob\"", "wait 8");
                    SameWords(bBoard, aBoard);
                }
                // A plays on the board just read, and B then waits for A's move to arrive.
                aBoard = PlayRound(a, aBoard);
                bBoard = b.Show("wait 8");
                Assert.Equal(round - 1, Played(bBoard, "OppRow"));
                Assert.Equal(Score(aBoard, "UserScore"), Score(bBoard, "OpponentScore"));
                // After round 5 there is no next round, so only the game-over popups checked below
                // are expected.
                if (round < 5) Assert.Contains("RoundText \"ROUND " + (round + 1) + " OF 5\"", bBoard);
            }

            Assert.Contains("popups: GameOverScreen", a.Show("wait 8"));
            Assert.Contains("popups: GameOverScreen", b.Show("wait 8"));
            // Each player has exactly one finished game, hence the results header count of 1.
            Assert.Contains("Header \"Results (1):\"", a.Show("click ContinueButton", "wait 3"));
            Assert.Contains("Header \"Results (1):\"", b.Show("click ContinueButton", "wait 3"));
            // Both reviews show every word played with its letters.
            SameWords(Review(a), Review(b));
        }
    }

    /// <summary>
    /// Opens the game's review and requires 9 played rows across both sides, matching B's five
    /// words and A's four after its skipped turn.
    /// </summary>
    static string Review(GameSession game)
    {
        var review = BotGameTests.Review(game);
        Assert.Equal(9, BotGameTests.Tiles(review, "UserRow").Values.Concat(BotGameTests.Tiles(review, "OppRow").Values).Count(t => t > 0));
        return review;
    }

    internal static readonly JsonSerializerOptions Relaxed = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    // Three days pass: the last move of each real game is set back in the server's data (also in
    // the push messages waiting for a closed install) and in the saves.
    static void ThreeDaysPass(GameServer server, params string[] saves)
    {
        // Rewrites each save's game info file and the server's state.json in place: parse, shift
        // through SetBack, serialize with Relaxed.
        foreach (var file in saves.Select(s => Path.Combine(s, "_mpGameInfo_st.dat")).Append(Path.Combine(server.Folder, "server-data", "state.json")))
            File.WriteAllText(file, SetBack(JsonNode.Parse(File.ReadAllText(file))).ToJsonString(Relaxed));
    }

    /// <summary>
    /// Walks the tree recursively and returns the same node, except for a string holding a JSON
    /// object with "lp", which is parsed, shifted and returned as a new string node.
    /// </summary>
    static JsonNode SetBack(JsonNode node)
    {
        // 73 hours, one hour more than three days, so every shifted game is past a three-day
        // window.
        const long seconds = 73 * 3600;
        // Catches game data stored as a JSON string inside another message, such as a waiting push
        // payload, which a plain object walk would skip.
        if (node is JsonValue text && text.TryGetValue(out string json) && json.StartsWith("{\"") && json.Contains("\"lp\""))
            return SetBack(JsonNode.Parse(json)).ToJsonString(Relaxed);
        if (node is JsonObject o)
        {
            // The keys are copied to a list first, because assigning o[key] while enumerating the
            // object would change it mid-loop.
            foreach (var key in o.Select(p => p.Key).ToList())
            {
                var value = SetBack(o[key]);
                // Only rebuilt string payloads come back as a different node; every other child
                // was changed in place and is left attached.
                if (value != o[key]) o[key] = value;
            }
            // Only real games, where bot reads "false" or "False", are moved back; lp keeps its
            // kind, so "1000000" becomes "737200" and 1000000 becomes 737200.
            if (o["lp"] != null && o["bot"]?.ToString() is "false" or "False")
                o["lp"] = o["lp"].GetValueKind() == JsonValueKind.String
                    ? (JsonNode)(long.Parse(o["lp"].GetValue<string>()) - seconds).ToString()
                    : o["lp"].GetValue<long>() - seconds;
        }
        return node;
    }

    [Fact]
    public void ATurnThatTimesOutPassesToTheOtherPlayerAndASecondTimeoutInARowEndsTheGame()
    {
        using (var server = new GameServer())
        {
            // Save folders are kept by name so ThreeDaysPass can rewrite them between sessions.
            var saveA = GameRun.NewSave(server, "{\"WO_loginflow\":0}");
            var saveB = GameRun.NewSave(server, "{\"WO_loginflow\":0}");
            using (var a = NewPlayer(server, "Anna Able", saveA))
            using (var b = NewPlayer(server, "Bob Baker", saveB))
            {
                b.Show("click \"Anna\" PlayButton", "wait 1");
                PlayRound(b, b.Show("click \"Anna\" PlayButton", "wait 8"));
                // A accepts and goes back home; both sessions then close, so neither install is
                // running when time is shifted.
                a.Show("wait 3", "click \"B\" AcceptButton", "wait 12", "click BackButton", "wait 3");
            }

            // A lets its turn time out: the turn passes to B, who plays while A is closed.
            server.Restart(() => ThreeDaysPass(server, saveA, saveB));
            using (var b = new GameSession(server, saveB))
            {
                using (var a = new GameSession(server, saveA))
                    Assert.Contains("Header \"Their moves (1):\"", a.Show("wait 5"));
                var board = b.Show("wait 5", "click \"Anna\"", "wait 8");
                Assert.Contains("RoundText \"ROUND 2 OF 5\"", board);
                PlayRound(b, board);
                b.Show("click BackButton", "wait 3");
            }

            // A's next turn times out too: A loses the game by timeout.
            server.Restart(() => ThreeDaysPass(server, saveA, saveB));
            using (var a = new GameSession(server, saveA))
            using (var b = new GameSession(server, saveB))
            {
                Assert.Contains("resultRoundText \"You timed out\"", a.Show("wait 5"));
                Assert.Contains("resultRoundText \"They timed out\"", b.Show("wait 5"));
            }
        }
    }

    [Fact]
    public void ADeclinesBsRequestAndBsGameEndsAsTheyResigned()
    {
        using (var server = new GameServer())
        using (var a = NewPlayer(server, "Anna Able"))
        using (var b = NewPlayer(server, "Bob Baker"))
        {
            b.Show("click \"Anna\" PlayButton", "wait 1");
            PlayRound(b, b.Show("click \"Anna\" PlayButton", "wait 8"));
            // B's move leaves the game in B's "Their moves" list until A answers.
            Assert.Contains("Header \"Their moves (1):\"", b.Show("click BackButton", "wait 3"));

            Assert.Contains("You Declined the Request", a.Show("wait 3", "click \"B\" DeclineButton", "wait 2"));
            // The next visit home resigns the declined game.
            Assert.Contains("resultRoundText \"You resigned\"", a.Show("click CreateButton", "wait 2", "click GamesButton", "wait 3"));

            // B's home must show the resignation and must no longer list the game among its
            // waiting moves.
            var home = b.Show("wait 4");
            Assert.Contains("resultRoundText \"They resigned\"", home);
            Assert.DoesNotContain("Their moves", home);
        }
    }

    [Fact]
    public void AMoveMadeWhileAIsClosedIsHandledOnItsNextStartAndANudgeReachesItRunning()
    {
        using (var server = new GameServer())
        {
            var save = GameRun.NewSave(server, "{\"WO_loginflow\":0}");
            // A's session is disposed at once, so only its save remains while B sends the request
            // and plays.
            NewPlayer(server, "Anna Able", save).Dispose();
            using (var b = NewPlayer(server, "Bob Baker"))
            {
                b.Show("click \"Anna\" PlayButton", "wait 1");
                PlayRound(b, b.Show("click \"Anna\" PlayButton", "wait 8"));
                using (var a = new GameSession(server, save))
                {
                    // On its next start A reports B's move and the new request together.
                    var start = a.Show("wait 3");
                    Assert.Contains("inGameNotifText \"Bob played their move.\"", start);
                    Assert.Contains("resultRoundText \"New Request\"", start);
                    a.Show("wait 8");

                    // B nudges from its home list while A's session is still running, and A sees
                    // the nudge after a short wait.
                    b.Show("click BackButton", "wait 3", "click \"Anna\" NudgeButton", "wait 2");
                    Assert.Contains("inGameNotifText \"Bob nudged you! Play your turn\"", a.Show("wait 2"));
                }
            }
        }
    }

    [Fact]
    public void AChallengeLinkGivenToBOpensAGameWithAOnceAndThenHasExpired()
    {
        using (var server = new GameServer())
        {
            var save = GameRun.NewSave(server, "{\"WO_loginflow\":0}");
            NewPlayer(server, "Anna Able", save).Dispose();
            // Reads the challenge link that A's sign-in stored under CHALLENGE_DYNAMIC_LINK in its
            // PlayerPrefs.json.
            var link = Regex.Match(File.ReadAllText(Path.Combine(save, "PlayerPrefs.json")), "\"CHALLENGE_DYNAMIC_LINK\":\"([^\"]+)\"").Groups[1].Value;
            using (var b = NewPlayer(server, "Bob Baker"))
            {
                // Opening the link from B's install creates a game with Anna on B's own move list.
                var home = b.Show("link " + link, "wait 3");
                Assert.Contains("Header \"Your moves (5):\"", home);
                Assert.Matches("YourMovePanel\\(Clone\\) \\[button\\]\\s+profileImage\\s+nameText \"Anna\"", home);
                // A second use of the same link is refused as expired.
                Assert.Contains("inGameNotifText \"Link Expired\"", b.Show("link " + link, "wait 1"));
            }
        }
    }
}

// The match of the day: its panel at home opens its game, and the first word played earns the reward.
public class MatchOfTheDayTests
{
    [Fact]
    public void TheMatchOfTheDayPanelOpensItsGameAndAPlayedWordGrantsItsReward()
    {
        using (var server = new GameServer())
        using (var game = BotGameTests.SignedIn(server))
        {
            // The round raises coins from 100 to 120, a reward of 20 for the first played word.
            var board = game.Show("click \"MATCH OF THE DAY\"", "wait 8");
            Assert.Contains("== screen: GameboardScreen", board);
            Assert.Contains("Coins \"100\"", board);
            Assert.Contains("Coins \"120\"", BotGameTests.PlayRound(game, board));
        }
    }
}

// The timeout and expiry rules of a game against a real player count from its last move.
public class RealGameTimeoutTests
{
    [Fact]
    public void ATimedOutTurnStartsANewWindowAndASecondTimeoutInARowForfeits()
    {
        // A User is created only when none exists yet.
        if (User.UserInstance == null) new User();
        var game = new MultiPlayerGame();
        game.CurrentPlayer = new MultiPlayerGame.PlayerMetaData("p1", "Player", "");
        game.OpponentPlayer = new MultiPlayerGame.PlayerMetaData("p2", "Opponent", "");
        game.CurrentPlayer.GameStatus = StateMachine.StateMachineManager.GameStates.PlayerTurnState;
        game.OpponentPlayer.LastPlayedSet.PlayerRoundNo = 1;
        // Setting the last move 73 hours back puts the game past its window, so IsGameExpiring is
        // true.
        game.LastPlayed = Game.ServerTime - 73 * 3600;
        Assert.True(game.IsGameExpiring());

        // The player's turn times out once: the round is used up and the last move is now.
        Assert.True(game.CheckForTimeouts());
        // A first timeout raises the counter to 1 and resets the last move, so neither the expiry
        // check nor a second timeout check fires right away.
        Assert.Equal(1, game.CurrentPlayer.TimeOutCounter);
        Assert.False(game.IsGameExpiring());
        Assert.False(game.CheckForTimeouts());

        // Letting the new window lapse as well makes the opponent the winner, with a loss by
        // timeout for the current player.
        game.LastPlayed = Game.ServerTime - 73 * 3600;
        Assert.True(game.CheckForTimeouts());
        Assert.Equal(MultiPlayerGame.PlayerType.OPPONENT, game.CheckForGameCompletion());
        Assert.Equal(MultiPlayerGame.GameCompletionType.LOSS_BY_TIMEOUT, game.CurrentPlayer.GameCompletionStatus);
    }
}

// The games lists of the multiplayer data: the server's copy of a game the player holds, and the
// oldest result dropped once more than ten are kept.
public class GamesListTests
{
    /// <summary>
    /// Builds a game with only its id and last-move time set, which is all the list tests need.
    /// </summary>
    static MultiPlayerGame Game(string id, long lastPlayed)
    {
        var game = new MultiPlayerGame();
        game.GameId = id;
        game.LastPlayed = lastPlayed;
        return game;
    }

    [Fact]
    public void TheServersCopyUpdatesTheHeldGameAndEachIdStaysWithItsGame()
    {
        if (User.UserInstance == null) new User();
        var manager = new UnityEngine.GameObject("Games").AddComponent<MultiplayerGameDataManager>();
        // The id dictionary is given an empty instance by hand before any list is updated.
        manager.MpGameIdDictionary = new System.Collections.Generic.Dictionary<MultiplayerGameDataManager.MpListType, System.Collections.Generic.List<string>>();

        // The other player moved: the copy the server answers for the held game replaces its data.
        var held = Game("g1", 100);
        manager.UpdateGamesList(held, MultiplayerGameDataManager.MpListType.OPEN_GAMES);
        // The server copy has the same id with newer lp and lpb, and is sent as a string nested in
        // d.mpGame, like a real getGame answer.
        var copy = new JsonObject { ["id"] = "g1", ["tempid"] = "", ["go"] = false, ["bot"] = false, ["lp"] = 200, ["lu"] = 200, ["rn"] = 2, ["lpb"] = "p2" };
        manager.HandleServerResponse(new JsonObject { ["c"] = "mpGame", ["a"] = "getGame", ["s"] = true, ["d"] = new JsonObject { ["mpGame"] = copy.ToJsonString() } }.ToJsonString(TwoPlayerTests.Relaxed));
        // The held instance itself must change, so references to it see the server's data.
        Assert.Equal(200, held.LastPlayed);
        Assert.Equal("p2", held.LastPlayedBy);

        // Eleven results, newest first; a twelfth drops the oldest, and the first one then leaves.
        var results = MultiplayerGameDataManager.MpListType.COMPLETED_GAMES;
        // Adds r0 through r11, twelve games with LastPlayed running from 100 down to 89.
        for (int i = 0; i <= 11; i++) manager.UpdateGamesList(Game("r" + i, 100 - i), results);
        // The call passing true for r0 must leave r0 out, keep r9 and leave r10 out, as the checks
        // below require.
        manager.UpdateGamesList(Game("r0", 100), results, true);
        var left = manager.MpGameDictionary[results].Select(g => g.GameId).ToList();
        Assert.DoesNotContain("r0", left);
        Assert.Contains("r9", left);
        Assert.DoesNotContain("r10", left);
    }
}

// What the quest setup reports and how matchmaking ends a search the server answers empty.
public class QuestAndMatchmakingTests
{
    [Fact]
    public void TheQuestSetupReportsTrackingAsAllowedAndAnEmptySearchEndsTheSync()
    {
        if (User.UserInstance == null) new User();
        var init = new SytezoQuestsInitState();
        // The quest setup must report ad tracking as not limited (isLat false).
        init.Initialize();
        // Nothing here limits ad tracking.
        Assert.False(init.GetJson().GetField("isLat").b);

        // The asset loader and profile manager are created only when none exists, before
        // matchmaking initializes.
        if (WordOnAssetLoader.instance == null) new UnityEngine.GameObject("Assets").AddComponent<WordOnAssetLoader>();
        if (ProfileManager.profileManager == null) new ProfileManager();
        var matchmaking = new RandomPlayersDataManager();
        matchmaking.Initialize();
        // The sync is marked as running by hand, so the answer below must be what ends it.
        matchmaking.IsSyncinProgress = true;
        // An answer with null data, meaning no players found, must still count as a finished sync.
        matchmaking.HandleServerResponse("{\"c\":\"game\",\"a\":\"RandomPlayers\",\"s\":true,\"d\":null}");
        Assert.True(matchmaking.IsSyncComplete());
        Assert.False(matchmaking.IsSyncInProgress());
    }
}
