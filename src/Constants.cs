using System.Collections.Generic;
using UnityEngine;

public static class Constants
{
    public static readonly Vector3 VECTOR3_ONE = Vector3.one;
    public static readonly Vector3 VECTOR3_ZERO = Vector3.zero;

    /// <summary>
    /// Background colour of a board slot, and of the multiplier badge of a tile, for each
    /// multiplier; None is the plain slot.
    /// </summary>
    public static readonly Dictionary<ScoreMultiplier, Color> smTileColorMap = new Dictionary<ScoreMultiplier, Color>()
    {
        {ScoreMultiplier.None, new Color32(231, 233, 245, 255)},
        {ScoreMultiplier.DL, new Color32(74, 176, 253, 255)},
        {ScoreMultiplier.TL, new Color32(50, 212, 122, 255)},
        {ScoreMultiplier.DW, new Color32(252, 180, 68, 255)},
        {ScoreMultiplier.TW, new Color32(228, 100, 118, 255)},
    };

    /// <summary>
    /// Colour of the multiplier icon shown on a slot once a letter covers its label; a darker shade
    /// of the slot colour.
    /// </summary>
    public static readonly Dictionary<ScoreMultiplier, Color> smIconColorMap = new Dictionary<ScoreMultiplier, Color>()
    {
        {ScoreMultiplier.None, new Color32(198, 202, 230, 255)},
        {ScoreMultiplier.DL, new Color32(85, 89, 201, 255)},
        {ScoreMultiplier.TL, new Color32(2, 153, 81, 255)},
        {ScoreMultiplier.DW, new Color32(251, 151, 88, 255)},
        {ScoreMultiplier.TW, new Color32(170, 62, 68, 255)},
    };

    /// <summary>
    /// %N% is replaced with the inviting player's name.
    /// </summary>
    public const string INVITE_GAME_MESSAGE = "%N% has challenged you to a game!";

    public const string IAP_MAX_LIMIT_REACHED = "You have reached the maximum number of coins you can hold.";

    /// <summary>
    /// {} is replaced with the number of coins granted.
    /// </summary>
    public const string IAP_PURCHASE_SUCCESSFUL_MESSAGE = "Purchase successful! {} coins have been added.";

    /// <summary>
    /// Words a player name may not contain as a word of its own. Entries are lower case, because
    /// the check lower-cases each word of the name before looking it up.
    /// </summary>
    public static readonly HashSet<string> SWEAR_WORDS = new HashSet<string>()
    {
        "admin",
        "administrator",
        "moderator",
        "mod",
        "official",
        "staff",
        "support",
        "system",
        "idiot",
        "stupid",
        "moron",
        "dumb",
        "loser",
        "jerk",
        "crap",
        "damn",
        "hell",
    };
}
