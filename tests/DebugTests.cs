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
    public void DebugPopupOpensFromTheBoardAndItsMenuStartsAGameAndPlaysAMove()
    {
        using (var server = new GameServer())
        using (var game = BotGameTests.SignedIn(server))
        {
            // Opened while the board's start sequence still runs.
            var popup = game.Show("click \"Emma\"", "wait 1", "click DebugButton", "wait 6");
            Assert.Contains("== screen: MagicPopup", popup);
            Assert.Contains("gui: [MultiPlayerGame]", popup);

            var board = game.Show("gui MultiPlayerGame", "wait 0.5", "gui Games", "wait 0.5", "gui Start", "wait 3",
                "gui CurrentGame", "wait 0.5", "gui Simulate Player Move", "wait 5");
            Assert.Contains("== screen: GameboardScreen", board);
            var row = board.Substring(board.IndexOf("UserRow1"), board.IndexOf("UserRow2") - board.IndexOf("UserRow1"));
            Assert.Matches("Letter \"P\"(.|\n)*Letter \"L\"(.|\n)*Letter \"A\"(.|\n)*Letter \"Y\"(.|\n)*PlayedScore", row.Replace("\r", ""));
            Assert.DoesNotContain("Exception", game.Log.ToString());
        }
    }
}
