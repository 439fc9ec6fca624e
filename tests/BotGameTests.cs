using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

// A game against a bot through the start's scene, played as a player reads the board: the rack's
// letters, the free rows, a dictionary word tapped tile by tile.
public class BotGameTests
{
    static HashSet<string> words;

    // The dictionary's words the game won't play.
    static readonly HashSet<string> Explicit = (HashSet<string>)typeof(WordListManager)
        .GetField("EXPLICIT_WORDS", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    static HashSet<string> Words
    {
        get
        {
            if (words == null)
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "Game.slnx"))) dir = dir.Parent;
                using (var doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(dir.FullName, "StreamingAssets", "content", "Dictionary.json"))))
                    words = new HashSet<string>(doc.RootElement.GetProperty("words").EnumerateArray().Select(w => w.GetString())
                        .Where(w => !Explicit.Contains(w)).Select(w => w.ToUpperInvariant()));
            }
            return words;
        }
    }

    // A signed-in player at home with the tutorial's games, the one against Emma an instant bot.
    // The match of the day is a bot drawn at random; a player whose draw is Emma too, so that two
    // panels name her, is passed over.
    internal static GameSession SignedIn(GameServer server)
    {
        for (int attempt = 1; ; attempt++)
        {
            var game = new GameSession(server, GameRun.NewSave(server, "{\"WO_loginflow\":0}"));
            FirstRunTests.SignInAsGuest(game, "Alex Player");
            game.Show(FirstRunTests.Tutorial);
            var home = game.Show("click ContinueButton", "wait 2");
            int cut = home.IndexOf("BestMatchContainer");
            var panels = cut < 0 ? home : home.Substring(0, cut);
            if (Regex.Matches(panels, "nameText \"Emma\"").Count == 1 || attempt == 5) return game;
            game.Dispose();
        }
    }

    // The rack's tiles by name, each with its letter.
    internal static Dictionary<string, char> Rack(string screen)
    {
        var rack = new Dictionary<string, char>();
        string tile = null;
        foreach (var line in Lines(screen))
        {
            var t = line.Trim();
            if (Regex.IsMatch(t, @"^Tile\d$")) tile = t;
            var letter = Regex.Match(t, "^Letter \"(.)\"$");
            if (letter.Success && tile != null) rack[tile] = letter.Groups[1].Value[0];
        }
        return rack;
    }

    // The text of each of a side's rows (UserRow or OppRow), by row number.
    internal static Dictionary<int, string> Blocks(string screen, string side)
    {
        var rows = new Dictionary<int, string>();
        int row = -1;
        foreach (var line in Lines(screen))
        {
            var t = line.Trim();
            var m = Regex.Match(t, @"^(UserRow|OppRow)(\d)$");
            if (m.Success)
            {
                row = m.Groups[1].Value == side ? int.Parse(m.Groups[2].Value) : -1;
                if (row >= 0) rows[row] = "";
                continue;
            }
            if (t == "TileDragArea" || t.StartsWith("GameOverScreen")) row = -1;
            if (row >= 0) rows[row] += t + "\n";
        }
        return rows;
    }

    // Each of a side's rows with whether it holds a played word and whether it offers to play.
    internal static Dictionary<int, (bool played, bool playable)> Rows(string screen, string side = "UserRow") =>
        Blocks(screen, side).ToDictionary(r => r.Key, r => (r.Value.Contains("PlayedScore"), r.Value.Contains("ScoreButton [button]\n")));

    // A side's total: its rows' scores, and the bingo bonus when every row holds a word as long as
    // the row (rows hold 3 to 7 letters).
    static int Total(string screen, string side)
    {
        var blocks = Blocks(screen, side);
        int sum = blocks.Values.Sum(b => Regex.Matches(b, "PlayedScore \"(\\d+)\"").Sum(m => int.Parse(m.Groups[1].Value)));
        bool bingo = Tiles(screen, side).All(t => t.Value == t.Key + 3);
        return sum + (bingo ? 100 : 0);
    }

    static int Score(string screen, string name) => int.Parse(Regex.Matches(screen, name + " \"(\\d+)\"").Last().Groups[1].Value);

    static IEnumerable<string> Lines(string screen) => screen.Replace("\r", "").Split('\n');

    // The longest dictionary word the tiles make, as the tiles to tap, no longer than max.
    internal static List<string> Word(Dictionary<string, char> rack, int max)
    {
        var tiles = rack.Keys.ToList();
        for (int length = Math.Min(max, tiles.Count); length >= 3; length--)
        {
            var found = Find(tiles, rack, length, new List<string>());
            if (found != null) return found;
        }
        return null;
    }

    static List<string> Find(List<string> tiles, Dictionary<string, char> rack, int length, List<string> chosen)
    {
        if (chosen.Count == length)
            return Words.Contains(new string(chosen.Select(t => rack[t]).ToArray())) ? new List<string>(chosen) : null;
        foreach (var t in tiles.Where(t => !chosen.Contains(t)))
        {
            chosen.Add(t);
            var found = Find(tiles, rack, length, chosen);
            chosen.RemoveAt(chosen.Count - 1);
            if (found != null) return found;
        }
        return null;
    }

    // The number of letter tiles in each of a side's rows.
    internal static Dictionary<int, int> Tiles(string screen, string side) =>
        Blocks(screen, side).ToDictionary(r => r.Key, r => Regex.Matches(r.Value, "BoardTile\\(Clone\\)").Count);

    // The result seen once more goes to the completed games; their first one opens for review.
    internal static string Review(GameSession game)
    {
        game.Show("click ResultGamePanel(Clone)", "wait 5", "click ContinueButton", "wait 3");
        return game.Show("click CompletedGamePanel(Clone)/OptionsButton", "wait 1", "click ReviewButton", "wait 5");
    }

    // Plays one round: the longest word that fits a free row, on the shortest row it fits. A rack
    // that makes no dictionary word is swapped first.
    internal static string PlayRound(GameSession game, string board)
    {
        for (int swap = 0; swap < 2 && Word(Rack(board), 3) == null; swap++)
            board = game.Show("click SwapButton", "wait 1");
        var free = Rows(board).Where(r => !r.Value.played).Select(r => r.Key).ToList();
        var tiles = Word(Rack(board), free.Max() + 3);
        Assert.NotNull(tiles);
        var taps = tiles.SelectMany(t => new[] { "click " + t, "wait 0.3" }).ToArray();
        var formed = game.Show(taps);
        int row = Rows(formed).Where(r => r.Value.playable && !r.Value.played && r.Key + 3 >= tiles.Count).Min(r => r.Key);
        return game.Show("click UserRow" + row + "/ScoreSlot/ScoreButton", "wait 13");
    }

    [Fact]
    public void PlayerPlaysFiveWordsAgainstTheBotToTheGameOverAndHomeShowsTheResult()
    {
        using (var server = new GameServer())
        using (var game = SignedIn(server))
        {
            var board = game.Show("click \"Emma\"", "wait 8");
            Assert.Contains("== screen: GameboardScreen", board);
            Assert.Contains("RoundText \"ROUND 1 OF 5\"", board);

            for (int round = 1; round <= 5; round++)
            {
                board = PlayRound(game, board);
                Assert.Equal(round, Rows(board).Count(r => r.Value.played));
                // The bot answers each word with one of its own on its side of the board.
                Assert.Equal(round, Rows(board, "OppRow").Count(r => r.Value.played));
            }

            // The totals are the rows' scores, and the head-to-head count goes to the winner.
            Assert.Contains("popups: GameOverScreen", board);
            int player = Score(board, "PlayerScore"), bot = Score(board, "OpponentScore");
            Assert.Equal(Total(board, "UserRow"), player);
            Assert.Equal(Total(board, "OppRow"), bot);
            Assert.Contains(player > bot ? "PlayerWins \"1\"" : "OpponentWins \"1\"", board);
            var home = game.Show("click ContinueButton", "wait 3");
            Assert.Contains("== screen: HomeScreen", home);
            Assert.Contains("ResultGamePanel(Clone)", home);

            // The review shows all ten words with their letters.
            var review = Review(game);
            var rows = Tiles(review, "UserRow").Concat(Tiles(review, "OppRow"));
            Assert.Equal(10, rows.Count(r => r.Value >= 3 && r.Value <= r.Key + 3));
        }
    }

    [Fact]
    public void ResigningEndsTheGameAsALoss()
    {
        using (var server = new GameServer())
        using (var game = SignedIn(server))
        {
            game.Show("click \"Emma\"", "wait 8");
            var over = game.Show("click OptionsButton", "wait 1", "click ResignButton", "wait 8");
            Assert.Contains("popups: GameOverScreen", over);
            Assert.Contains("You Resigned", over);
            var home = game.Show("click ContinueButton", "wait 3");
            // The game is over for good: it leaves the games waiting for a move for the results.
            Assert.Contains("Header \"Results (1):\"", home);
            Assert.Contains("resultRoundText \"You resigned\"", home);
            Assert.Contains("Header \"Your moves (3):\"", home);
        }
    }

    [Fact]
    public void SwapsAreFreeTwiceThenCostCoinsAndTheStoreOpensWhenCoinsAreShort()
    {
        using (var server = new GameServer())
        using (var game = SignedIn(server))
        {
            game.Show("click \"Emma\"", "wait 8");
            var free = game.Show("click SwapButton", "wait 1", "click SwapButton", "wait 1");
            Assert.Contains("Coins \"100\"", free);
            Assert.Contains("Value \"35\"", free);

            var paid = game.Show("click SwapButton", "wait 1", "click SwapButton", "wait 1");
            Assert.Contains("Coins \"30\"", paid);

            var store = game.Show("click SwapButton", "wait 2");
            Assert.Contains("== screen: StoreScreen", store);
            Assert.Contains("coinsCounterText \"30\"", store);
            // The store's billing answers unpaid: nothing is granted.
            var unpaid = game.Show("click CoinPack0/BuyButton", "wait 2");
            Assert.Contains("coinsCounterText \"30\"", unpaid);
        }
    }
}
