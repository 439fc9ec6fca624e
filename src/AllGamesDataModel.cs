/*
 * Holds one player's per-game profile record and converts it to and from a colon-separated form.
 * Serialize builds the text from the fields in a fixed order, and Deserialize fills the same
 * fields by position from an already split array, so both methods must keep the same field order.
 */
using System.Text;

public class AllGamesDataModel
{
    public int gameId;
    public string refId;
    public int versionCode;
    public long userCreated;
    public long lastGameOpenTime;
    public int movesPlayed;
    /// <summary>
    /// Serialize writes this field and the three below only as a group. A record holding only the
    /// first six values leaves all four at whatever they held when it is read back.
    /// </summary>
    public string advertiserId;
    public int coinWallet;
    public int payerflag;
    public int fbFlag;

    public AllGamesDataModel()
    {
    }

    public AllGamesDataModel(bool getValues)
    {
    }

    /// <summary>
    /// Always writes the first six fields. The last four are appended when advertiserId is non-empty
    /// or the coin wallet, payer flag or social flag is set. Example: gameId 10, refId "r1",
    /// versionCode 3, userCreated 100, lastGameOpenTime 200, movesPlayed 7 with no advertiserId and
    /// none of the three set gives "10:r1:3:100:200:7".
    /// </summary>
    public string Serialize()
    {
        StringBuilder profileStringBuilder = new StringBuilder();
        profileStringBuilder.Append(gameId);
        profileStringBuilder.Append(":");
        profileStringBuilder.Append(refId);
        profileStringBuilder.Append(":");
        profileStringBuilder.Append(versionCode);
        profileStringBuilder.Append(":");
        profileStringBuilder.Append(userCreated);
        profileStringBuilder.Append(":");
        profileStringBuilder.Append(lastGameOpenTime);
        profileStringBuilder.Append(":");
        profileStringBuilder.Append(movesPlayed);
        if (!string.IsNullOrEmpty(advertiserId) || coinWallet != 0 || payerflag != 0 || fbFlag != 0)
        {
            profileStringBuilder.Append(":");
            profileStringBuilder.Append(advertiserId);
            profileStringBuilder.Append(":");
            profileStringBuilder.Append(coinWallet);
            profileStringBuilder.Append(":");
            profileStringBuilder.Append(payerflag);
            profileStringBuilder.Append(":");
            profileStringBuilder.Append(fbFlag);
        }

        return profileStringBuilder.ToString();
    }

    /// <summary>
    /// Fills fields by position and returns this same instance. Positions past the array's end
    /// leave their fields untouched. A numeric element that fails to parse sets its field to 0,
    /// because TryParse writes 0 on failure. Example: {"10", "r1", "x"} sets gameId 10, refId "r1"
    /// and versionCode 0, and keeps the other seven fields as they were.
    /// </summary>
    public AllGamesDataModel Deserialize(string[] data)
    {
        if (data.Length > 0)
        {
            int.TryParse(data[0], out gameId);
        }

        if (data.Length > 1)
        {
            refId = data[1];
        }

        if (data.Length > 2)
        {
            int.TryParse(data[2], out versionCode);
        }

        if (data.Length > 3)
        {
            long.TryParse(data[3], out userCreated);
        }

        if (data.Length > 4)
        {
            long.TryParse(data[4], out lastGameOpenTime);
        }

        if (data.Length > 5)
        {
            int.TryParse(data[5], out movesPlayed);
        }

        if (data.Length > 6)
        {
            advertiserId = data[6];
        }

        if (data.Length > 7)
        {
            int.TryParse(data[7], out coinWallet);
        }

        if (data.Length > 8)
        {
            int.TryParse(data[8], out payerflag);
        }

        if (data.Length > 9)
        {
            int.TryParse(data[9], out fbFlag);
        }

        return this;
    }
}
