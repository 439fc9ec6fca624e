/*
 * Drives the built game through whole player journeys and checks the screens it prints. A new save
 * gets the login-first flag, then the guest sign-in and the tutorial's taps are typed as commands,
 * and the home screen's name, coins and move count are asserted. A second test reopens the same
 * save folder in new sessions, first as the last session left it and then after its saved records
 * are edited. A third starts from a hand-written user record. SignInAsGuest and Tutorial are
 * shared with the lobby tests, which rely on the same order: sign in, tutorial, then Continue to
 * reach home.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// A new player's first run through the start's scene, the return visit, and an old install's start.
public class FirstRunTests
{
    // The login screen comes before the tutorial; the game otherwise tosses a coin for it.
    const string LoginFirst = "{\"WO_loginflow\":0}";

    /// <summary>
    /// Taps in the order the tutorial asks for them, each followed by a pause for its animation.
    /// Played after sign-in, it ends on the home screen with the coin intro popup, which one more
    /// Continue closes.
    /// </summary>
    internal static readonly string[] Tutorial =
    {
        "click Tile2", "wait 0.3", "click Tile3", "wait 0.3", "click Tile1", "wait 0.3", "click Tile0", "wait 1",
        "click UserRow1/ScoreSlot/ScoreButton", "wait 5", "click ContinueButton", "wait 1",
        "click Tile1", "wait 0.3", "click Tile0", "wait 0.3", "click Tile3", "wait 0.3", "click Tile2", "wait 1",
        "click SwapButton", "wait 1",
        "click Tile0", "wait 0.4", "click Tile3", "wait 0.4", "click Tile3", "wait 0.4", "click Tile4", "wait 0.4", "click Tile0", "wait 1",
        "click SwapButton", "wait 1", "click ContinueButton", "wait 1",
        "click Tile5", "wait 0.3", "click Tile6", "wait 1",
        "click UserRow4/ScoreSlot/ScoreButton", "wait 6", "click ContinueButton", "wait 3",
    };

    /// <summary>
    /// Takes a game from its first screen through the guest path to the tutorial board and returns
    /// that screen. The name typed here is what home and profile later show.
    /// </summary>
    internal static string SignInAsGuest(GameSession game, string name)
    {
        game.Show("wait 5", "click OtherCountryButton", "wait 1", "click AcceptButton", "wait 1",
            "click GuestButton", "wait 1", "click NotNowButton", "wait 1");
        return game.Show("type NameInput " + name, "wait 1", "click DoneButton", "wait 5");
    }

    [Fact]
    public void NewPlayerSignsInAsGuestPlaysTheTutorialAndReachesHome()
    {
        using (var server = new GameServer())
        using (var game = new GameSession(server, GameRun.NewSave(server, LoginFirst)))
        {
            // With the login flag preset, the login screen is the first one, five seconds in.
            Assert.Contains("== screen: FbLogin", game.Show("wait 5"));

            // An invalid name with a dollar sign keeps the name popup open with an error and the
            // Done button disabled, so the test can go on typing in the same popup.
            var guest = game.Show("click OtherCountryButton", "wait 1", "click AcceptButton", "wait 1",
                "click GuestButton", "wait 1", "click NotNowButton", "wait 1", "type NameInput Bad$Name", "wait 1");
            Assert.Contains("popups: AnonymousLogin", guest);
            Assert.Contains("Please enter a valid name.", guest);
            Assert.Contains("DoneButton [button disabled]", guest);

            // The new name takes the place of the bad one in the same input, and Done then opens
            // the tutorial board.
            var tutorial = game.Show("type NameInput Alex Player", "wait 1", "click DoneButton", "wait 5");
            Assert.Contains("== screen: GameboardFTUEScreen", tutorial);
            Assert.Contains("Tap the tiles to make the word EASY.", tutorial);

            var coinIntro = game.Show(Tutorial);
            Assert.Contains("== screen: HomeScreen  popups: FtueInstructionsPopup", coinIntro);

            var home = game.Show("click ContinueButton", "wait 2");
            // Carriage returns are dropped so the newline after the screen name matches on any
            // platform. The newline proves no popup is listed after it.
            Assert.Contains("== screen: HomeScreen\n", home.Replace("\r", ""));
            Assert.Contains("Header \"Your moves (4):\"", home);
            // Home shows only the first word of the typed name.
            Assert.Contains("nameText \"Alex\"", home);
            Assert.Contains("coinsCounterText \"100\"", home);
        }
    }

    [Fact]
    public void ReturningPlayerGoesStraightHomeWithWhatTheFirstRunSaved()
    {
        using (var server = new GameServer())
        {
            // One save folder serves all three sessions, so each start reads what the one before
            // it left.
            var save = GameRun.NewSave(server, LoginFirst);
            using (var first = new GameSession(server, save))
            {
                SignInAsGuest(first, "Sam Player");
                first.Show(Tutorial);
                first.Show("click ContinueButton", "wait 2");
            }
            // The using block has closed the first game and waited for its exit before this one
            // reads the same folder.
            using (var again = new GameSession(server, save))
            {
                var home = again.Show("wait 6");
                Assert.Contains("== screen: HomeScreen", home);
                Assert.DoesNotContain("FbLogin", home);
                Assert.Contains("nameText \"Sam\"", home);
                Assert.Contains("coinsCounterText \"100\"", home);
                Assert.Contains("Header \"Your moves (4):\"", home);
            }
            // The saved user record, which goes to the server as it is, holds the device's id.
            Assert.DoesNotContain("\"deviceId\":\"\"", File.ReadAllText(Path.Combine(save, "_playerInfo_st.dat")));

            // Stats an earlier version saved, and an experiments record saved without its last
            // user sync time: the player still goes home, and the stats are saved again.
            var gameInfo = Path.Combine(save, "_gameInfo_st.dat");
            // Empty values of two fields are swapped for filled ones. The same strings are looked
            // for after the third session, so they must survive its save.
            File.WriteAllText(gameInfo, File.ReadAllText(gameInfo)
                .Replace("\"wms\":\"\"", "\"wms\":\"WOW_MOMENT_50_PLUS:3;\"").Replace("\"uwf\":\"\"", "\"uwf\":\"12:345:\""));
            var experiments = Path.Combine(save, "_expinfo_st.dat");
            // Drops the field, its numeric value and the comma before it, leaving the rest of the
            // record as it was.
            File.WriteAllText(experiments, Regex.Replace(File.ReadAllText(experiments), ",\"lastUserExperimentsSync\":\"\\d*\"", ""));
            using (var third = new GameSession(server, save))
            {
                var home = third.Show("wait 6");
                Assert.Contains("== screen: HomeScreen", home);
                Assert.Contains("Header \"Your moves (4):\"", home);
                // Keeps the game running a while longer before its session closes and the stats
                // file is read back.
                third.Show("wait 10");
            }
            var saved = File.ReadAllText(gameInfo);
            Assert.Contains("\"wms\":\"WOW_MOMENT_50_PLUS:3;\"", saved);
            Assert.Contains("\"uwf\":\"12:345:\"", saved);
        }
    }

    [Fact]
    public void OldInstallWhoseStoredUserHasNoRefIdStarts()
    {
        using (var server = new GameServer())
        {
            // FIRST_LAUNCH is preset alongside the login flag for this older save.
            var save = GameRun.NewSave(server, "{\"FIRST_LAUNCH\":1,\"WO_loginflow\":0}");
            // A user record with every field empty but the name and syncId. The game must still
            // reach the tutorial board from it.
            File.WriteAllText(Path.Combine(save, "playerInfo2.dat"), "{\"refId\":\"\",\"name\":\"Old Player\",\"email\":\"\",\"gender\":\"\"," +
                "\"fbId\":\"\",\"created\":\"\",\"advertiserId\":\"\",\"infoHash\":\"\",\"deviceHash\":\"\",\"deviceId\":\"\"," +
                "\"adjustDeviceId\":\"\",\"fbAccessToken\":\"\",\"syncId\":\"1\"}");
            using (var game = new GameSession(server, save))
            {
                Assert.Contains("== screen: GameboardFTUEScreen", game.Show("wait 8"));
            }
        }
    }
}
