using System;

/// <summary>
/// The match of the day: each day the player is offered one game against a featured bot, shown as
/// a row of its own in the lobby until the player starts that game. RefId is the bot's reference
/// id. The choice of the day is kept with the local game data.
/// </summary>
public class MatchOfTheDay
{
    private const string MOTD_REFID = "motdRefId";
    private const string MOTD_DAY = "motdDay";
    private const string MOTD_PLAYED = "motdPlayed";

    public static MatchOfTheDay Instance { get; } = new MatchOfTheDay();

    private string refId = "";
    /// <summary>
    /// The local calendar day, counted in days, that refId was chosen for.
    /// </summary>
    private long motdDay = 0;
    private bool played = false;

    public string RefId => refId;

    private MatchOfTheDay()
    {
        // The match-of-the-day rows remove themselves, keyed by RefId, when the player starts the
        // game from them; that is when today's match counts as taken.
        GameEvents.onGamePanelDestroyed += OnGamePanelDestroyed;
    }

    /// <summary>
    /// Today's match, or null once the player has started it. On the first call of a day a bot
    /// is picked at random for that day.
    /// </summary>
    public MatchOfTheDay GetMatchOfTheDay()
    {
        long today = GetToday();
        if (today != motdDay || string.IsNullOrEmpty(refId))
        {
            BotStats botStats = WordOnAssetLoader.instance.BotStatsScriptableObject;
            int index = PSUtil.getRandomIntInRange(0, botStats.stats.Count);
            refId = botStats.stats[index].refId;
            motdDay = today;
            played = false;
            PSGameUtil.RequestSaveContent(Game.GameInstance);
        }

        return played ? null : this;
    }

    /// <summary>
    /// Adds the match-of-the-day fields to the local game data.
    /// </summary>
    public JSONObject GetMatchOfTheDayFields(JSONObject gameData)
    {
        gameData.AddField(MOTD_REFID, refId);
        gameData.AddField(MOTD_DAY, motdDay.ToString());
        gameData.AddField(MOTD_PLAYED, played.ToString());
        return gameData;
    }

    /// <summary>
    /// Reads back the fields GetMatchOfTheDayFields added; data saved before they existed keeps
    /// the defaults, so a match is picked on the next call.
    /// </summary>
    public void SetMatchOfTheDayFields(JSONObject gameData)
    {
        if (gameData.HasField(MOTD_REFID))
        {
            refId = gameData.GetField(MOTD_REFID).str;
            long.TryParse(gameData.GetField(MOTD_DAY).str, out motdDay);
            bool.TryParse(gameData.GetField(MOTD_PLAYED).str, out played);
        }
    }

    public void ResetMOTDLocalData()
    {
        refId = "";
        motdDay = 0;
        played = false;
    }

    private void OnGamePanelDestroyed(string id)
    {
        if (!played && !string.IsNullOrEmpty(refId) && id == refId)
        {
            played = true;
            PSGameUtil.RequestSaveContent(Game.GameInstance);
        }
    }

    private static long GetToday()
    {
        return DateTime.Now.Date.Ticks / TimeSpan.TicksPerDay;
    }
}
