/// <summary>
/// A step of an action sequence; GameAction and its kinds implement it.
/// </summary>
public interface IGameAction
{
}
