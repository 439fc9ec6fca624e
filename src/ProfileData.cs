/*
 * Holds one player's profile (identity, push and social ids, and game statistics) and moves it
 * between three forms: copied from a Game object, built from a bot Stat, or turned into and out of
 * a JSONObject. GetProfileData writes each field under a short key with numbers as strings.
 * SetProfileData reads the data back, taking strings when localCopy is true and numeric JSON
 * values otherwise. SaveContent and RestoreContent are thin entry points onto those two. IsOnline
 * combines the device's internet check with either the bot flag or the age of LastSync, and the
 * win/loss helpers change the counters in place.
 */
using System;
using System.Collections.Generic;

[System.Serializable]
public class ProfileData
{
    /// <summary>
    /// Fixed pool that GetRandomTag draws from, shared by every instance because it is static.
    /// </summary>
    private static readonly List<string> playerTagList = new List<string>()
    {
        "Competitive",
        "Accepts challenges",
        "Advanced player",
        "Intermediate player",
        "Plays Quickly"
    };

    private string refId;
    private int _totalTurnCount;
    private string name;
    private string fbId;
    private string _gender;
    private string _details;
    private int _playerLevel;
    private int _total_wins;
    private int _total_losses;
    private int _avgGameScore;
    private int avg_word_score;
    private int total_tiles_used;
    private int highestScore;
    private string country;
    private string pushId = null;
    private long _created;
    private long _lastSync;
    private string _userName;
    private bool isBotOnline = false;
    private int profilePicId;
    private int _nonPlayingOpenGames;

    /// <summary>
    /// All parameters have defaults, so new ProfileData() gives empty-string refId, fbId and name
    /// and a ProfilePicId of -1. Every other field is left at its type default: 0, null or false.
    /// </summary>
    public ProfileData(string refId = "", string fbId = "",
        string name = "", int profilePicId = -1)
    {
        RefId = refId;
        FbId = fbId;
        Name = name;
        ProfilePicId = profilePicId;
    }

    public string RefId
    {
        get { return refId; }
        set { refId = value; }
    }

    public int TotalTurnCount
    {
        get { return _totalTurnCount; }
        set { _totalTurnCount = value; }
    }

    public string Name
    {
        get { return name; }
        set
        {
            name = value;
        }
    }

    public string FbId
    {
        get { return fbId; }
        set { fbId = value; }
    }

    public string Gender
    {
        get { return _gender; }
        set { _gender = value; }
    }

    public string UserDetails
    {
        get { return _details; }
        set { _details = value; }
    }

    public int PlayerLevel
    {
        get { return _playerLevel; }
        set { _playerLevel = value; }
    }

    public int TotalWins
    {
        get { return _total_wins; }
        set { _total_wins = value; }
    }

    public int TotalLosses
    {
        get { return _total_losses; }
        set { _total_losses = value; }
    }

    public int AvgGameScore
    {
        get { return _avgGameScore; }
        set { _avgGameScore = value; }
    }

    public int AvgWordScore
    {
        get { return avg_word_score; }
        set { avg_word_score = value; }
    }

    public int TotalTilesUsed
    {
        get { return total_tiles_used; }
        set { total_tiles_used = value; }
    }

    public int HighestScore
    {
        get { return highestScore; }
        set { highestScore = value; }
    }

    public string Country
    {
        get { return country; }
        set { country = value; }
    }

    public string PushId
    {
        get { return this.pushId; }
        set { this.pushId = value; }
    }

    public long Created
    {
        get { return this._created; }
        set { this._created = value; }
    }

    public long LastSync
    {
        get { return this._lastSync; }
        set { this._lastSync = value; }
    }

    public string UserName
    {
        get { return this._userName; }
        set { this._userName = value; }
    }

    public int ProfilePicId
    {
        get { return profilePicId; }
        set { profilePicId = value; }
    }

    public int NonPlayingOpenGames
    {
        get { return _nonPlayingOpenGames; }
        set { _nonPlayingOpenGames = value; }
    }

    public bool IsBotOnline
    {
        get { return isBotOnline; }
        set { isBotOnline = value; }
    }

    /// <summary>
    /// Copies the profile fields from the game, except Name, which comes from the current user's
    /// singleton, and IsBotOnline, which keeps its existing value. Values are taken as they are,
    /// with no checks.
    /// </summary>
    public void LoadFromCurrentGameCollection(Game game)
    {
        this.RefId = game.RefId;
        this.PushId = game.PushId;
        this.Name = User.UserInstance.Name;
        this.FbId = game.FbId;
        this.UserName = game.UserName;
        this.ProfilePicId = game.ProfilePicId;
        this.LastSync = game.LastSync;

        this.NonPlayingOpenGames = game.NonPlayingOpenGames;
        this.AvgGameScore = game.AvgGameScore;
        this.AvgWordScore = game.AvgWordScore;
        this.HighestScore = game.HighestScore;
        this.TotalLosses = game.TotalLosses;
        this.TotalWins = game.TotalWins;

        this.TotalTurnCount = game.TotalTurnCount;
        this.Country = game.Country;
        this.Created = game.Created;
        this.UserDetails = game.UserDetails;
        this.PlayerLevel = game.PlayerLevel;
        this.TotalTilesUsed = game.TotalTilesUsed;
        this.Gender = game.Gender;
    }

    /// <summary>
    /// Saves the Content of game during the incrementing of turns
    /// </summary>
    /// <returns>The content.</returns>
    public JSONObject SaveContent(bool localCopy)
    {
        // localCopy is passed on, but GetProfileData writes the same keys and formats whatever its
        // value.
        return GetProfileData(localCopy);
    }

    /// <summary>
    /// Restore the content into the game data object from the received object 
    /// </summary>
    /// <param name="obj">Object.</param>
    /// <param name="localCopy">If set to <c>true</c> local copy.</param>
    public void RestoreContent(JSONObject obj, bool localCopy = false)
    {
        SetProfileData(obj, localCopy);
    }

    /// <summary>
    /// Determines whether this instance is online.
    /// </summary>
    /// <returns><c>true</c> if this instance is online; otherwise, <c>false</c>.</returns>
    public bool IsOnline()
    {
        // Without connectivity no profile counts as online, and this is checked before any bot or
        // timestamp logic.
        bool isInternetOn = UIController.instance.CheckForInternet(false);
        if (!isInternetOn)
        {
            return false;
        }

        // Bot profiles are recognised by the %BOT% marker in refId, and their status is the stored
        // IsBotOnline flag rather than a time check. refId must be non-null here, since the
        // constructor default is "" but the setter accepts null.
        if (refId.Contains("%BOT%"))
        {
            return IsBotOnline;
        }
        else if (LastSync > 0)
        {
            // A human player counts as online when the time since LastSync is under OnlineInterval
            // times SECONDS_IN_MINUTES. A LastSync of 0 or below never reaches this check and
            // yields false. OnlineInterval is re-read from the runtime config on each call.
            if (PSUtil.GetCurrentTimestamp() -
                LastSync < (Runtime.OnlineInterval * PSConstants.SECONDS_IN_MINUTES))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Init the bot profile fresh to either the generated values or the predefined ones.
    /// </summary>
    public void InitializeBotProfile(Stat bot)
    {
        Gender = bot.gender;
        Name = bot.name;
        RefId = bot.refId;
        // The bot's picture path goes into FbId, the same slot a human profile uses for its social
        // id.
        FbId = bot.profilePicPath;
        AvgGameScore = bot.averageGameScore;
        AvgWordScore = bot.averageWordScore;

        int totalGames = bot.totalGames;
        int winRatePercentage = bot.winPercentage;
        // Integer division truncates. For example, 37 games at 60% gives 2220 / 100 = 22 wins and
        // 37 - 22 = 15 losses, so wins plus losses always equals totalGames.
        int botWins = (totalGames * winRatePercentage) / 100;
        TotalWins = botWins;
        TotalLosses = totalGames - botWins;
    }

    /// <summary>
    /// Adds one to both counters at once, which leaves their difference unchanged.
    /// </summary>
    public void DailyUpdateParams()
    {
        TotalWins += 1;
        TotalLosses += 1;
    }

    public void UpdateWinLoss(bool isWin = true)
    {
        if (isWin)
            TotalWins += 1;
        else
            TotalLosses += 1;
    }

    /// <summary>
    /// Each numeric field is written as its ToString text, which is why SetProfileData's localCopy
    /// branch runs int.Parse on .str. Gender and IsBotOnline are not part of the output. If a step
    /// throws, the error is logged and the object comes back holding only the fields added before
    /// it.
    /// </summary>
    public JSONObject GetProfileData(bool localCopy = false)
    {
        JSONObject gameData = new JSONObject();
        try
        {
            gameData.AddField("refId", this.RefId);
            gameData.AddField("ttc", this.TotalTurnCount.ToString());
            gameData.AddField("ls", this.LastSync.ToString());
            gameData.AddField("c", this.Created.ToString());
            gameData.AddField("name", this.Name);
            gameData.AddField("pushid", this.PushId);
            gameData.AddField("nopg", this.NonPlayingOpenGames.ToString());
            gameData.AddField("fbid", this.FbId);
            gameData.AddField("details", this.UserDetails);
            gameData.AddField("pl", this.PlayerLevel.ToString());
            gameData.AddField("tl", this.TotalLosses.ToString());
            gameData.AddField("tw", this.TotalWins.ToString());
            gameData.AddField("ttu", this.TotalTilesUsed.ToString());
            gameData.AddField("ags", this.AvgGameScore.ToString());
            gameData.AddField("aws", this.AvgWordScore.ToString());
            gameData.AddField("hs", this.HighestScore.ToString());
            gameData.AddField("co", this.Country);
            gameData.AddField("un", this.UserName);
            gameData.AddField("pp", ProfilePicId.ToString());
        }
        catch (Exception e)
        {
            PSGameUtil.LoggerError("GetProfileData",
                "Error in getting profile data" + e);
        }
        return gameData;
    }

    public void SetProfileData(JSONObject gameData, bool localCopy = false)
    {
        try
        {
            // These six string fields are read the same way in both modes. If any read throws, the
            // catch logs it. Fields assigned before the failure keep their new values, and the
            // rest keep their old ones.
            this.RefId = gameData.GetField("refId").str;
            this.PushId = gameData.GetField("pushid").str;
            this.FbId = gameData.GetField("fbid").str;
            this.UserDetails = gameData.GetField("details").str;
            this.Country = gameData.GetField("co").str;
            this.UserName = gameData.GetField("un").str;
            if (!localCopy)
            {
                // Non-local data carries numbers as JSON numbers, read through .i and narrowed to
                // int, and carries the name under the key nm.
                this.Name = gameData.GetField("nm").str;
                this.NonPlayingOpenGames = (int)gameData.GetField("nopg").i;
                this.LastSync = (int)gameData.GetField("ls").i;
                this.Created = (int)gameData.GetField("c").i;
                this.PlayerLevel = (int)gameData.GetField("pl").i;
                this.TotalLosses = (int)gameData.GetField("tl").i;
                this.TotalWins = (int)gameData.GetField("tw").i;
                this.TotalTilesUsed = (int)gameData.GetField("ttu").i;
                this.AvgGameScore = (int)gameData.GetField("ags").i;
                this.AvgWordScore = (int)gameData.GetField("aws").i;
                this.HighestScore = (int)gameData.GetField("hs").i;
                ProfilePicId = (int)gameData.GetField("pp").i;
                this.TotalTurnCount = (int)gameData.GetField("ttc").i;
            }
            else
            {
                // Local data has the layout GetProfileData produces, with the name under name and
                // numbers as strings. Each number therefore goes through int.Parse, which throws
                // on a null or non-numeric string.
                this.Name = gameData.GetField("name").str;
                this.NonPlayingOpenGames = int.Parse(gameData.GetField("nopg").str);
                this.TotalTurnCount = int.Parse(gameData.GetField("ttc").str);
                this.LastSync = int.Parse(gameData.GetField("ls").str);
                this.Created = int.Parse(gameData.GetField("c").str);
                this.PlayerLevel = int.Parse(gameData.GetField("pl").str);
                this.TotalLosses = int.Parse(gameData.GetField("tl").str);
                this.TotalWins = int.Parse(gameData.GetField("tw").str);
                this.TotalTilesUsed = int.Parse(gameData.GetField("ttu").str);
                this.AvgGameScore = int.Parse(gameData.GetField("ags").str);
                this.AvgWordScore = int.Parse(gameData.GetField("aws").str);
                this.HighestScore = int.Parse(gameData.GetField("hs").str);
                ProfilePicId = int.Parse(gameData.GetField("pp").str);
            }
        }
        catch (Exception e)
        {
            PSGameUtil.LoggerError("SetProfileData",
                "Error in setting profile data" + e);
        }
    }

    public string GetRandomTag()
    {
        // The index comes from PSUtil.getRandomIntInRange with the list size as the upper
        // argument, so the list must not be empty.
        int rand = PSUtil.getRandomIntInRange(0, playerTagList.Count);
        return playerTagList[rand];
    }
}
