/*
 * Checks the lobby from a signed-in home screen: the carousel, friends, profile, settings, help
 * centre popups, store, nav bar history and in-game notices. Each test starts its own server and
 * game, most through BotGameTests.SignedIn, and asserts on the text dumps that Show returns.
 * CentredCard cuts one card out of a dump, so two dumps can be compared and the card's player
 * found again on the next board. The settings test makes its own save so it can start the game
 * twice on it.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The lobby's screens and popups, opened from home as a player taps them.
public class LobbyTests
{
    // The centred card is drawn last: the last card of the carousel popup, and its player's name.
    static string CentredCard(string screen, out string name)
    {
        // Cuts from the popup's node to the header after it. A dump lacking either marker throws,
        // which fails the test.
        var popup = screen.Substring(screen.IndexOf("BestMatchCarouselPopup(Clone)"));
        popup = popup.Substring(0, popup.IndexOf("TopProfileHeaderParent"));
        // The leading space matches only where Card begins a name, not a name that merely ends in
        // Card. The last such node is the centred card.
        var card = popup.Substring(popup.LastIndexOf(" Card"));
        // Takes the first nameText in the card. With none, the name is empty.
        name = Regex.Match(card, "nameText \"(.+)\"").Groups[1].Value;
        return card;
    }

    [Fact]
    public void BestMatchCarouselSwipesToTheNextCardAndItsPlayStartsAGame()
    {
        using (var server = new GameServer())
        using (var game = BotGameTests.SignedIn(server))
        {
            var carousel = game.Show("click PlayButton", "wait 1");
            Assert.Contains("== screen: HomeScreen  popups: BestMatchCarouselPopup", carousel);
            var first = CentredCard(carousel, out _);

            // Drags the card 60 to the left, which brings the next card to the centre.
            var swiped = game.Show("swipe Card(Clone) -60 0", "wait 1");
            Assert.NotEqual(first, CentredCard(swiped, out var next));

            // Play on the carousel starts a game with the centred card's player.
            var board = game.Show("click PlayButton", "wait 3");
            Assert.Contains("== screen: GameboardScreen", board);
            // The \s+ lets the name sit on the line after OpponentImage in the dump.
            Assert.Matches("OpponentImage\\s+nameText \"" + next + "\"", board);
        }
    }

    [Fact]
    public void FriendsScreenOffersFacebookToAGuestAndPlayOnARecommendedPlayerStartsAGame()
    {
        using (var server = new GameServer())
        using (var game = BotGameTests.SignedIn(server))
        {
            var friends = game.Show("click FriendsButton", "wait 2");
            Assert.Contains("== screen: FriendScreen", friends);
            // A guest is offered an account to connect and sees no friends list title.
            Assert.Contains("ConnectFacebookButton [button]", friends);
            Assert.DoesNotContain("YourFriendsTitle", friends);
            // Each match captures a small card's player name, and the guest gets four
            // recommendations.
            var cards = Regex.Matches(friends, "BestMatchCardSmall\\(Clone\\)\\s+PlayerImage\\s+nameText \"(.+)\"");
            Assert.Equal(4, cards.Count);

            var board = game.Show("click PlayButton", "wait 3");
            Assert.Contains("== screen: GameboardScreen", board);
            // The board's opponent is the fourth card's player.
            Assert.Matches("OpponentImage\\s+nameText \"" + cards[3].Groups[1].Value + "\"", board);
        }
    }

    [Fact]
    public void ProfileShowsTheStatsOfAGameWithAWordPlayedThenResigned()
    {
        using (var server = new GameServer())
        using (var game = BotGameTests.SignedIn(server))
        {
            // One round against Emma followed by a resignation gives one loss and no win.
            BotGameTests.PlayRound(game, game.Show("click \"Emma\"", "wait 8"));
            game.Show("click OptionsButton", "wait 1", "click ResignButton", "wait 8", "click ContinueButton", "wait 3");

            var profile = game.Show("click ProfileImage", "wait 2");
            Assert.Contains("== screen: ProfileScreen", profile);
            Assert.Contains("winGameCount \"0\"", profile);
            Assert.Contains("lostGameCount \"1\"", profile);
            Assert.Contains("numberOfBingos \"0\"", profile);
            // Any nonzero leading digit shows that the played word scored, without fixing the
            // score.
            Assert.Matches("averageWordScore \"[1-9]", profile);
            // The best word, drawn as lettered tiles, takes the place of the empty best-word
            // placeholder.
            Assert.Matches("Tile\\(Clone\\)\\s+Letter \"[A-Z]\"", profile);
            Assert.DoesNotContain("NoBestWordYet", profile);
            // The join date is checked by its form: day, month word and four-digit year.
            Assert.Matches("joinedOn \"JOINED ON : \\d+ \\w+ \\d{4}\"", profile);
            Assert.Contains("== screen: HomeScreen", game.Show("click BackButton", "wait 2"));
        }
    }

    [Fact]
    public void SettingsSoundStaysOffOnTheNextStartAndHowToPlayAndProfileOpenFromThere()
    {
        using (var server = new GameServer())
        {
            // Its own save with the login flag, so the second session reopens the same
            // preferences.
            var save = GameRun.NewSave(server, "{\"WO_loginflow\":0}");
            using (var first = new GameSession(server, save))
            {
                FirstRunTests.SignInAsGuest(first, "Alex Player");
                first.Show(FirstRunTests.Tutorial);
                var settings = first.Show("click ContinueButton", "wait 2", "click SettingsButton", "wait 1");
                Assert.Contains("popups: SettingsScreen", settings);
                Assert.Contains("SoundToggle [on]", settings);
                // Turned off in the first session, so the next start must read it back as off.
                Assert.Contains("SoundToggle [off]", first.Show("click SoundToggle", "wait 1"));
            }
            using (var again = new GameSession(server, save))
            {
                Assert.Contains("SoundToggle [off]", again.Show("wait 6", "click SettingsButton", "wait 1"));
                // Turned back on, leaving the sound on.
                Assert.Contains("SoundToggle [on]", again.Show("click SoundToggle", "wait 1"));

                var page1 = again.Show("click HowToPlayButton", "wait 2");
                Assert.Contains("== screen: HowToPlayScreen", page1);
                Assert.Contains("Play words to get maximum points on the board", page1);
                Assert.Contains("Use SWAP to replace letters", again.Show("click NextButton", "wait 1"));
                // A right-to-left swipe across the screen turns to the third page.
                var page3 = again.Show("swipe 600 500 200 500", "wait 1");
                Assert.Contains("leave no tile blank", page3);
                // The apostrophe is a typographic one and is matched exactly.
                Assert.Contains("Text \"LET’S GO!\"", page3);
                Assert.Contains("== screen: HomeScreen", again.Show("click SkipButton", "wait 2"));

                var profile = again.Show("click SettingsButton", "wait 1", "click ViewProfileButton", "wait 2");
                Assert.Contains("== screen: ProfileScreen", profile);
                // The profile shows the full typed name, where home shows only its first word.
                Assert.Contains("nameText \"Alex Player\"", profile);
            }
        }
    }

    // What the help centre's native side sends back to the game for its privacy actions.
    static string HelpCentre(string json) => "call Canvas UIController.SendDataToCCPAv3 " + json;

    [Fact]
    public void HelpCentreOpensTheDataSharingPopupAndTheDeletionLockThatOnlyCancelCloses()
    {
        using (var server = new GameServer())
        using (var game = BotGameTests.SignedIn(server))
        {
            // A data sharing action opens its popup, which the back key closes.
            var sharing = game.Show(HelpCentre("{\"action\":\"data_sharing\"}"), "wait 1");
            Assert.Contains("popups: CCPAv3DataSharingPopup", sharing);
            Assert.DoesNotContain("CCPAv3DataSharingPopup", game.Show("key back", "wait 1"));

            // The deletion time is two days, three hours and thirty minutes ahead: (2 × 24 + 3) ×
            // 3600 + 1800 = 185400 seconds. The half hour keeps the hour count at 3 while the test
            // runs, so the countdown's days and hours can be matched without its minutes.
            long deletion = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() + (2 * 24 + 3) * 3600 + 1800;
            var locked = game.Show(HelpCentre("{\"action\":\"delete\",\"ts\":\"" + deletion + "\"}"), "wait 1");
            Assert.Contains("popups: CCPAv3DeleteOrCancelPopup", locked);
            Assert.Contains("You have - 2 days: 3 hrs : ", locked);
            // Back leaves the deletion popup open.
            Assert.Contains("popups: CCPAv3DeleteOrCancelPopup", game.Show("key back", "wait 1"));

            var cancelled = game.Show("click CancelDeletionButton", "wait 5");
            // Carriage returns are dropped so the newline after the screen name proves no popup is
            // left.
            Assert.Contains("== screen: HomeScreen\n", cancelled.Replace("\r", ""));
        }
    }

    [Fact]
    public void StoreShowsThePriceOfEveryPackAndAnUnpaidPurchaseGrantsNothing()
    {
        using (var server = new GameServer())
        using (var game = BotGameTests.SignedIn(server))
        {
            var store = game.Show("click StoreButton", "wait 2");
            Assert.Contains("== screen: StoreScreen", store);
            // Each pack's price in pack order. The lazy match stops at the first Price after each
            // CoinPack.
            Assert.Equal(new[] { "$4.99", "$9.99", "$19.99", "$49.99" },
                Regex.Matches(store, "CoinPack\\d[\\s\\S]*?Price \"(.*)\"").Select(m => m.Groups[1].Value));

            // The purchase is not paid, so an error shows and the coins stay at the 100 a new
            // player has.
            var declined = game.Show("click CoinPack0/BuyButton", "wait 2");
            Assert.Contains("Oops!  Error occured. Please try again later", declined);
            Assert.Contains("coinsCounterText \"100\"", declined);
        }
    }

    [Fact]
    public void NavBarCreateClosesAfterATabLeftItMidTurnASecondToastShowsItsTimeAndBackWalksEachTabOnce()
    {
        using (var server = new GameServer())
        using (var game = BotGameTests.SignedIn(server))
        {
            // The create screen left by another tab while its icon still turns: Create opens it, then closes it.
            game.Show("click CreateButton", "wait 0.2", "click GamesButton", "wait 2");
            // After the earlier tab change, this tap on Create opens the screen and the next one
            // closes it back to home.
            Assert.Contains("== screen: CreateScreen", game.Show("click CreateButton", "wait 2"));
            Assert.Contains("== screen: HomeScreen", game.Show("click CreateButton", "wait 2"));

            // A second toast while the first fades out replaces it, and goes after its own time.
            const string toast = "Quests will be available soon";
            // The second tap comes 2.2 seconds after the first, and only one toast text is on
            // screen.
            Assert.Single(Regex.Matches(game.Show("click QuestsButton", "wait 2.2", "click QuestsButton", "wait 1"), toast));
            // Two seconds on, the second toast has gone.
            Assert.DoesNotContain(toast, game.Show("wait 2"));

            // A tab opened again keeps one place in the history: back goes to the tab before it, then home.
            game.Show("click StoreButton", "wait 2", "click FriendsButton", "wait 2", "click StoreButton", "wait 2");
            // Store was opened twice, but back from it lands on Friends and then home.
            Assert.Contains("== screen: FriendScreen", game.Show("key back", "wait 2"));
            Assert.Contains("== screen: HomeScreen", game.Show("key back", "wait 2"));
        }
    }

    [Fact]
    public void ANoticeSwipedAwayLetsTheNextStayItsTimeAndADraggedBannerTakesTapsAgain()
    {
        using (var server = new GameServer())
        using (var game = BotGameTests.SignedIn(server))
        {
            // Liam answers in minutes: his game waits at home, where a second nudge tells he was nudged.
            BotGameTests.PlayRound(game, game.Show("click \"Liam\"", "wait 8"));
            // Goes back to home and sends a first nudge. The second nudge is the one that shows
            // the notice.
            game.Show("click BackButton", "wait 3", "click \"Liam\" NudgeButton", "wait 1");
            const string notice = "inGameNotifText \"Liam was recently nudged, please try after some time\"";
            Assert.Contains(notice, game.Show("click \"Liam\" NudgeButton", "wait 1"));
            // Calls the slider's drag handlers directly. After the drag the banner is listed as a
            // button again.
            Assert.Contains("InGameNotifSlider [button]", game.Show("call InGameNotifSlider OnBeginDrag", "call InGameNotifSlider OnEndDrag"));

            // Swiped away, then the next notice: it stays past the time the first would have closed.
            Assert.Contains(notice, game.Show("call InGameNotifSlider NotifClosed", "wait 1", "click \"Liam\" NudgeButton", "wait 2.5"));
        }
    }
}
