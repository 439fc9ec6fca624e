using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// Two players on one server stand-in, each with its own save folder, as two phones.
public class TwoPlayerTests
{
    static GameSession NewPlayer(GameServer server, string name) => NewPlayer(server, name, GameRun.NewSave(server, "{\"WO_loginflow\":0}"));

    static GameSession NewPlayer(GameServer server, string name, string save)
    {
        var game = new GameSession(server, save);
        FirstRunTests.SignInAsGuest(game, name);
        game.Show(FirstRunTests.Tutorial);
        game.Show("click ContinueButton", "wait 2");
        return game;
    }

    static string PlayRound(GameSession game, string board) => BotGameTests.PlayRound(game, board);

    static int Played(string board, string side) => BotGameTests.Rows(board, side).Count(r => r.Value.played);

    static string Score(string board, string name) => Regex.Match(board, name + " \"(\\d+)\"").Groups[1].Value;

    [Fact]
    public void BStartsAGameFromABestMatchCardAndBothBoardsFollowEachOthersMovesToTheGameOver()
    {
        using (var server = new GameServer())
        using (var a = NewPlayer(server, "Anna Able"))
        using (var b = NewPlayer(server, "Bob Baker"))
        {
            var carousel = b.Show("click \"Anna\" PlayButton", "wait 1");
            Assert.Contains("popups: BestMatchCarouselPopup", carousel);
            var bBoard = PlayRound(b, b.Show("click \"Anna\" PlayButton", "wait 8"));

            var request = a.Show("wait 3");
            Assert.Contains("resultRoundText \"New Request\"", request);
            var aBoard = a.Show("click \"B\" AcceptButton", "wait 12");
            Assert.Equal(1, Played(aBoard, "OppRow"));

            for (int round = 1; round <= 5; round++)
            {
                aBoard = PlayRound(a, aBoard);
                bBoard = b.Show("wait 8");
                // B's open board shows A's word, score and round as it arrives.
                Assert.Equal(round, Played(bBoard, "OppRow"));
                Assert.Equal(Score(aBoard, "UserScore"), Score(bBoard, "OpponentScore"));
                if (round == 5) break;
                Assert.Contains("RoundText \"ROUND " + (round + 1) + " OF 5\"", bBoard);
                bBoard = PlayRound(b, bBoard);
                aBoard = a.Show("wait 8");
                Assert.Equal(round + 1, Played(aBoard, "OppRow"));
                Assert.Equal(Score(bBoard, "UserScore"), Score(aBoard, "OpponentScore"));
            }

            Assert.Contains("popups: GameOverScreen", a.Show("wait 8"));
            Assert.Contains("popups: GameOverScreen", bBoard = b.Show("wait 8"));
            Assert.Contains("Header \"Results (1):\"", a.Show("click ContinueButton", "wait 3"));
            Assert.Contains("Header \"Results (1):\"", b.Show("click ContinueButton", "wait 3"));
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
            Assert.Contains("Header \"Their moves (1):\"", b.Show("click BackButton", "wait 3"));

            Assert.Contains("You Declined the Request", a.Show("wait 3", "click \"B\" DeclineButton", "wait 2"));
            // The next visit home resigns the declined game.
            Assert.Contains("resultRoundText \"You resigned\"", a.Show("click CreateButton", "wait 2", "click GamesButton", "wait 3"));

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
            NewPlayer(server, "Anna Able", save).Dispose();
            using (var b = NewPlayer(server, "Bob Baker"))
            {
                b.Show("click \"Anna\" PlayButton", "wait 1");
                PlayRound(b, b.Show("click \"Anna\" PlayButton", "wait 8"));
                using (var a = new GameSession(server, save))
                {
                    var start = a.Show("wait 3");
                    Assert.Contains("inGameNotifText \"Bob played their move.\"", start);
                    Assert.Contains("resultRoundText \"New Request\"", start);
                    a.Show("wait 8");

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
            var link = Regex.Match(File.ReadAllText(Path.Combine(save, "PlayerPrefs.json")), "\"CHALLENGE_DYNAMIC_LINK\":\"([^\"]+)\"").Groups[1].Value;
            using (var b = NewPlayer(server, "Bob Baker"))
            {
                var home = b.Show("link " + link, "wait 3");
                Assert.Contains("Header \"Your moves (5):\"", home);
                Assert.Matches("YourMovePanel\\(Clone\\) \\[button\\]\\s+profileImage\\s+nameText \"Anna\"", home);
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
        if (User.UserInstance == null) new User();
        var game = new MultiPlayerGame();
        game.CurrentPlayer = new MultiPlayerGame.PlayerMetaData("p1", "Player", "");
        game.OpponentPlayer = new MultiPlayerGame.PlayerMetaData("p2", "Opponent", "");
        game.CurrentPlayer.GameStatus = StateMachine.StateMachineManager.GameStates.PlayerTurnState;
        game.OpponentPlayer.LastPlayedSet.PlayerRoundNo = 1;
        game.LastPlayed = Game.ServerTime - 73 * 3600;
        Assert.True(game.IsGameExpiring());

        // The player's turn times out once: the round is used up and the last move is now.
        Assert.True(game.CheckForTimeouts());
        Assert.Equal(1, game.CurrentPlayer.TimeOutCounter);
        Assert.False(game.IsGameExpiring());
        Assert.False(game.CheckForTimeouts());

        game.LastPlayed = Game.ServerTime - 73 * 3600;
        Assert.True(game.CheckForTimeouts());
        Assert.Equal(MultiPlayerGame.PlayerType.OPPONENT, game.CheckForGameCompletion());
        Assert.Equal(MultiPlayerGame.GameCompletionType.LOSS_BY_TIMEOUT, game.CurrentPlayer.GameCompletionStatus);
    }
}
