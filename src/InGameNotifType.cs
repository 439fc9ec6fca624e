/// <summary>
/// Lists the kinds of in-game notice as five named values.
/// </summary>
public enum InGameNotifType
{
    Nudge,
    Chat,
    Move,
    Error,
    Internet,
}
