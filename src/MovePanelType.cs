/// <summary>
/// Kind of lobby row; None marks a game that gets no row.
/// </summary>
public enum MovePanelType
{
    None,
    YourMovePanel,
    TheirMovePanel,
    AcceptDeclinePanel,
    ResultPanel,
    CompletedPanel,
    MotdPanel,
}
