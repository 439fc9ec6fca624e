/// <summary>
/// Multiplier of a board slot. The values are the one-digit codes of a row in the saved grid
/// string, where 0 is a slot without a multiplier.
/// </summary>
public enum ScoreMultiplier
{
    None = 0,
    NONE = None,
    DL = 1,
    TL = 2,
    DW = 3,
    TW = 4,
}
