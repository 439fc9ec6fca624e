using System.Collections.Generic;

/// <summary>
/// What one board row shows: how many slots, whose row it is, the multiplier code at each slot
/// position, and the word and score played on it.
/// </summary>
public struct GridRowData
{
    public int rowIndex;
    public int noOfBoardSlotsToBeShown;
    public bool isOpponentRow;
    public Dictionary<int, int> scoreMultiplierPosData;
    public string word;
    public string score;
}
