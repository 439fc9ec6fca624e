using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// The experiments a new player is assigned by the server, and the debug menu on a running game.
public class DebugTests
{
    [Fact]
    public void FirstRunFetchesTheServersExperimentsAndTheNextStartReadsTheSavedOnes()
    {
        using (var server = new GameServer())
        {
            var save = GameRun.NewSave(server, "{\"WO_loginflow\":0}");
            var first = new GameSession(server, save);
            using (first) FirstRunTests.SignInAsGuest(first, "Ann Player");
            var reply = Regex.Match(first.Log.ToString(), @"""c"":""exp"",""a"":""sync"",""s"":true,""d"":\{""refid"":""\d+"",""lastUpdate"":""(\d+)"".*?Experiment\\"":\\""([^\\]*)");
            Assert.True(reply.Success, "no experiments reply");
            var saved = File.ReadAllText(Path.Combine(save, "_expinfo_st.dat"));
            foreach (var name in new[] { "qc_ab", "bot_response", "bot_difficulty" })
            {
                // The variant the server assigned is the one saved.
                var assigned = Regex.Match(reply.Groups[2].Value, name + @":1:(\d+)").Groups[1].Value;
                Assert.Matches(@"\[:\]" + name + @";1;[^;]*;" + assigned + ";", saved);
            }

            var again = new GameSession(server, save);
            using (again) again.Show("wait 6");
            // The fetch carries the saved time, and the saved assignments need no update.
            Assert.Contains("\"lastUpdate\":\"" + reply.Groups[1].Value + "\",\"userExpUpdate\"", again.Log.ToString());
            Assert.Contains("\"c\":\"exp\",\"a\":\"sync\",\"s\":true", again.Log.ToString());
            Assert.DoesNotContain("\"a\":\"update\",\"c\":\"exp\"", again.Log.ToString());
        }
    }

    [Fact]
    public void DebugMenuPlaysAMoveForEachSideAndItsPopupOpensFromTheBoard()
    {
        using (var server = new GameServer())
        using (var game = BotGameTests.SignedIn(server))
        {
            // The corner menu: a new game against another player, then a move for each side.
            var board = game.Show("tap 800 1800", "wait 0.5", "tap 800 1800", "wait 0.5", "gui MultiPlayerGame", "wait 0.5",
                "gui Games", "wait 0.5", "gui Create New Game", "wait 7", "gui CurrentGame", "wait 0.5",
                "gui Simulate Player Move", "wait 2", "gui Simulate Opponent Move", "wait 8").Replace("\r", "");
            Assert.Contains("RoundText \"ROUND 2 OF 5\"", board);
            Assert.Matches("Letter \"P\"(.|\n)*Letter \"L\"(.|\n)*Letter \"A\"(.|\n)*Letter \"Y\"(.|\n)*PlayedScore", Between(board, "UserRow1", "UserRow2"));
            Assert.Contains("PlayedScore", Between(board, "OppRow1", "OppRow2"));

            // The board's debug popup, opened while the next new game's start sequence runs.
            var popup = game.Show("gui Games", "wait 0.5", "gui Create New Game", "wait 1", "click DebugButton", "wait 6");
            Assert.Contains("== screen: MagicPopup", popup);
            Assert.Contains("gui: [MultiPlayerGame]", popup);
            Assert.DoesNotContain("Exception", game.Log.ToString());
        }
    }

    [Fact]
    public void EachCornerTouchTogglesTheDebugMenuOnceTheFirstClosingItsHiddenStart()
    {
        using (var server = new GameServer())
        using (var game = new GameSession(server, GameRun.NewSave(server, "{\"WO_loginflow\":0}")))
        {
            game.Show("wait 5");
            Assert.DoesNotContain("gui:", game.Show("tap 800 1800", "wait 0.5"));
            Assert.Contains("gui: [MultiPlayerGame]", game.Show("tap 800 1800", "wait 0.5"));
            // A touch held over several frames.
            Assert.DoesNotContain("gui:", game.Show("swipe 800 1800 810 1790 5", "wait 0.5"));
        }
    }

    static string Between(string text, string from, string to) =>
        text.Substring(text.IndexOf(from), text.IndexOf(to) - text.IndexOf(from));
}
