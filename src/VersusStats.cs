/*
 * Keeps head-to-head totals against one opponent: wins on each side, games played and summed
 * scores, with integer averages. UpdateStat folds one finished game into the totals. The stats
 * round-trip through JSON using the key constants, so the serializer and the JSON constructor must
 * use the same names.
 */
using UnityEngine;

public class VersusStats {

    #region Totals

    private int playerWins;
    private int opponentWins;
    private int totalGames;
    private int playerTotalGameScore;
    private int opponentTotalGameScore;

    public int PlayerWins { get => playerWins; }
    public int OpponentWins { get => opponentWins; }
    public int TotalGames { get => totalGames; }
    public int PlayerAverageGameScore { get
        {
            // Integer division already drops the remainder before FloorToInt; for example, a total
            // of 250 over 3 games gives 83.
            return Mathf.FloorToInt(playerTotalGameScore/totalGames);
        } }
    public int OpponentAverageGameScore
    { get
        {
            return Mathf.FloorToInt(opponentTotalGameScore / totalGames);
        }
    }
    #endregion

    #region STRING CONSTANTS
    private const string PLAYER_WINS_STRING = "playerWins";
    private const string OPPONENT_WINS_STRING = "opponentWins";
    /// <summary>
    /// Renaming any of these keys makes the JSON constructor miss data that was written under the
    /// old name.
    /// </summary>
    private const string TOTAL_GAMES_STRING = "totalGame";
    private const string PLAYER_GAME_SCORE_STRING = "playerTotalGameScore";
    private const string OPPONENT_GAME_SCORE_STRING = "opponentTotalGameScore";
    #endregion
    public JSONObject GetVersusStatJsonObject()
    {
        JSONObject obj = new JSONObject();
        obj.AddField(PLAYER_WINS_STRING, playerWins);
        obj.AddField(OPPONENT_WINS_STRING, opponentWins);
        obj.AddField(TOTAL_GAMES_STRING, totalGames);
        obj.AddField(PLAYER_GAME_SCORE_STRING, playerTotalGameScore);
        obj.AddField(OPPONENT_GAME_SCORE_STRING, opponentTotalGameScore);
        return obj;
    }

    public VersusStats(JSONObject obj)
    {
        // Each field is read as the JSON integer value and narrowed with Convert.ToInt32, which
        // throws OverflowException for values outside int range.
        playerWins = System.Convert.ToInt32(obj.GetField(PLAYER_WINS_STRING).i);
        opponentWins = System.Convert.ToInt32(obj.GetField(OPPONENT_WINS_STRING).i);
        totalGames = System.Convert.ToInt32(obj.GetField(TOTAL_GAMES_STRING).i);
        playerTotalGameScore = System.Convert.ToInt32(obj.GetField(PLAYER_GAME_SCORE_STRING).i);
        opponentTotalGameScore = System.Convert.ToInt32(obj.GetField(OPPONENT_GAME_SCORE_STRING).i);
    }

    public VersusStats()
    {
        // totalGames is not set here and keeps the field default of 0.
        opponentWins = 0;
        playerWins = 0;
        opponentTotalGameScore = 0;
        playerTotalGameScore = 0;
    }

    public void UpdateStat(MultiPlayerGame mp)
    {
        // The outcome is judged from the current player's side. The three win types count for the
        // player, the three loss types count for the opponent, and any other type counts only
        // toward totalGames.
        if(mp.CurrentPlayer.GameCompletionStatus == MultiPlayerGame.GameCompletionType.WON || mp.CurrentPlayer.GameCompletionStatus == MultiPlayerGame.GameCompletionType.WON_BY_RESIGN
         || mp.CurrentPlayer.GameCompletionStatus == MultiPlayerGame.GameCompletionType.WON_BY_TIMEOUT)
        {
            playerWins++;
        }
        else if( mp.CurrentPlayer.GameCompletionStatus == MultiPlayerGame.GameCompletionType.LOST || mp.CurrentPlayer.GameCompletionStatus == MultiPlayerGame.GameCompletionType.LOSS_BY_RESIGN
           || mp.CurrentPlayer.GameCompletionStatus == MultiPlayerGame.GameCompletionType.LOSS_BY_TIMEOUT)
        {
            opponentWins++;
        }
        totalGames++;
        // Scores are added for every game, whatever the outcome.
        playerTotalGameScore += mp.CalculateOverallScore(mp.CurrentPlayer);
        opponentTotalGameScore += mp.CalculateOverallScore(mp.OpponentPlayer);
    }
}
