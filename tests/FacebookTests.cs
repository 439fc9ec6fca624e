/*
 * Drives whole game sessions against a test server to check Facebook sign-in. Each test writes the
 * Facebook profile or error that the login should see to a settings file, opens sessions on fresh
 * or reused saves, plays scripted clicks and waits through Show, and checks the screen text that
 * Show returns. Settings must run before a session opens, because the started game takes the
 * file's path from the environment. The last test skips the UI and calls the login's profile
 * callback directly by reflection.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Facebook.Unity;
using Xunit;

// Facebook sign-in through the start's scene, the Facebook stand-in reading its settings file
// (GAME_FACEBOOK, inherited by the game the test starts) at each login.
public class FacebookTests
{
    /// <summary>
    /// Ann and Bob list each other as friends, so after both sign in each should see the other;
    /// only Ann's profile carries an email.
    /// </summary>
    const string Ann = "{\"id\":\"1001\",\"name\":\"Ann Lee\",\"email\":\"ann@example.com\",\"friends\":[{\"id\":\"1002\",\"name\":\"Bob Ray\"}]}";
    const string Bob = "{\"id\":\"1002\",\"name\":\"Bob Ray\",\"friends\":[{\"id\":\"1001\",\"name\":\"Ann Lee\"}]}";

    /// <summary>
    /// Picks another country, accepts, and logs in with Facebook, leaving 30 seconds for the login
    /// and what follows it.
    /// </summary>
    static readonly string[] SignIn =
    {
        "wait 5", "click OtherCountryButton", "wait 1", "click AcceptButton", "wait 1", "click FacebookLoginButton", "wait 30"
    };

    static string Settings(GameServer server, string json)
    {
        // The path is the same on every call for a server, so rewriting this file changes what the
        // next login reads without touching the variable.
        var file = Path.Combine(server.Folder, "facebook.json");
        File.WriteAllText(file, json);
        Environment.SetEnvironmentVariable("GAME_FACEBOOK", file);
        return file;
    }

    [Fact]
    public void FacebookSignInReachesHomeAndASecondInstallTakesTheAccountOver()
    {
        using (var server = new GameServer())
        {
            var settings = Settings(server, "{\"error\":\"Network error\"}");
            using (var first = new GameSession(server, GameRun.NewSave(server, "{\"WO_loginflow\":0}")))
            {
                var failed = first.Show("wait 5", "click OtherCountryButton", "wait 1", "click AcceptButton", "wait 1",
                    "click FacebookLoginButton", "wait 3");
                // The \r is stripped so the trailing newline matches on either line ending; that
                // newline makes sure the screen is exactly FbLogin.
                Assert.Contains("== screen: FbLogin\n", failed.Replace("\r", ""));

                // The game is still on the login screen, so the retry below reads Ann's profile
                // from the rewritten file.
                File.WriteAllText(settings, Ann);
                Assert.Contains("== screen: GameboardFTUEScreen", first.Show("click FacebookLoginButton", "wait 30"));
                first.Show(FirstRunTests.Tutorial);
                var home = first.Show("click ContinueButton", "wait 2");
                Assert.Contains("nameText \"Ann\"", home);
                // The Facebook picture replaced the name's letter.
                Assert.DoesNotContain("nameLetterText \"A\"", home);
            }
            // A fresh save on the same server stands for a second install; signing in as Ann lands
            // on her home screen with her coins and moves instead of the tutorial.
            using (var second = new GameSession(server, GameRun.NewSave(server, "{\"WO_loginflow\":0}")))
            {
                var home = second.Show(SignIn);
                Assert.Contains("== screen: HomeScreen", home);
                Assert.Contains("nameText \"Ann\"", home);
                Assert.Contains("coinsCounterText \"100\"", home);
                Assert.Contains("Header \"Your moves (4):\"", home);
            }
        }
    }

    [Fact]
    public void GuestConnectingFacebookAtHomeGetsTheRewardAndTheLoadingPopupCloses()
    {
        using (var server = new GameServer())
        {
            Settings(server, Ann);
            using (var game = new GameSession(server, GameRun.NewSave(server, "{\"WO_loginflow\":0}")))
            {
                FirstRunTests.SignInAsGuest(game, "Sam Player");
                game.Show(FirstRunTests.Tutorial);
                Assert.Contains("coinsCounterText \"100\"", game.Show("click ContinueButton", "wait 2"));

                // The reward for connecting shows as the coins going from 100 to 200.
                var home = game.Show("click ButtonPanel/FacebookButton", "wait 30");
                Assert.Contains("== screen: HomeScreen\n", home.Replace("\r", ""));
                Assert.Contains("coinsCounterText \"200\"", home);
            }
        }
    }

    [Fact]
    public void FacebookFriendsWhoPlaySeeEachOtherAndOneStartsAGame()
    {
        using (var server = new GameServer())
        {
            var annSave = GameRun.NewSave(server, "{\"WO_loginflow\":0}");
            Settings(server, Ann);
            using (var ann = new GameSession(server, annSave))
            {
                ann.Show(SignIn);
            }
            Settings(server, Bob);
            using (var bob = new GameSession(server, GameRun.NewSave(server, "{\"WO_loginflow\":0}")))
            {
                bob.Show(SignIn);
                bob.Show(FirstRunTests.Tutorial);
                bob.Show("click ContinueButton", "wait 2");
                Assert.Contains("name \"Ann Lee\"", bob.Show("click FriendsButton", "wait 3"));
                var board = bob.Show("click FriendPanel(Clone)/PlayButton", "wait 5");
                Assert.Contains("== screen: GameboardScreen", board);
                Assert.Contains("nameText \"Ann\"", board);
            }
            Settings(server, Ann);
            using (var ann = new GameSession(server, annSave))
            {
                Assert.Contains("name \"Bob Ray\"", ann.Show("wait 40", "click FriendsButton", "wait 3"));
            }
            // A friends request that fails keeps the playing friends Ann had.
            var playing = PlayingFriends(annSave);
            Assert.NotEqual("", playing);
            Settings(server, "{\"error\":\"Network error\"}");
            using (var ann = new GameSession(server, annSave))
            {
                ann.Show("wait 40");
            }
            Assert.Equal(playing, PlayingFriends(annSave));
        }
    }

    static string PlayingFriends(string save) =>
        Regex.Match(File.ReadAllText(Path.Combine(save, "_friendsData_st.dat")), "\"playingFriendsRids\":\"([^\"]*)\"").Groups[1].Value;

    sealed class FailedFetch : IGraphResult
    {
        public string Error => "Network error";
        public bool Cancelled => false;
        public string RawResult => "";
    }

    [Fact]
    public void AProfileFetchThatFailsAfterLoginEndsTheLoginAsFailed()
    {
        int errors = 0;
        Action failed = () => errors++;
        // The event is static, so the handler is removed in finally to keep it from counting
        // errors in other tests.
        FacebookWrappper.OnFbLoginError += failed;
        try
        {
            // Invoked directly with a result that carries an error, as if the profile request had
            // failed after a successful login.
            typeof(FacebookWrappper).GetMethod("UserDetailCallback", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { new FailedFetch() });
        }
        finally
        {
            FacebookWrappper.OnFbLoginError -= failed;
        }
        Assert.Equal(1, errors);
    }
}
