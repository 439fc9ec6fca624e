using System.Text.RegularExpressions;
using Xunit;

// The lobby's screens and popups, opened from home as a player taps them.
public class LobbyTests
{
    // The centred card is drawn last: the last card of the carousel popup, and its player's name.
    static string CentredCard(string screen, out string name)
    {
        var popup = screen.Substring(screen.IndexOf("BestMatchCarouselPopup(Clone)"));
        popup = popup.Substring(0, popup.IndexOf("TopProfileHeaderParent"));
        var card = popup.Substring(popup.LastIndexOf(" Card"));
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

            var swiped = game.Show("swipe Card(Clone) -60 0", "wait 1");
            Assert.NotEqual(first, CentredCard(swiped, out var next));

            var board = game.Show("click PlayButton", "wait 3");
            Assert.Contains("== screen: GameboardScreen", board);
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
            Assert.Contains("ConnectFacebookButton [button]", friends);
            Assert.DoesNotContain("YourFriendsTitle", friends);
            var cards = Regex.Matches(friends, "BestMatchCardSmall\\(Clone\\)\\s+PlayerImage\\s+nameText \"(.+)\"");
            Assert.Equal(4, cards.Count);

            var board = game.Show("click PlayButton", "wait 3");
            Assert.Contains("== screen: GameboardScreen", board);
            Assert.Matches("OpponentImage\\s+nameText \"" + cards[3].Groups[1].Value + "\"", board);
        }
    }
}
