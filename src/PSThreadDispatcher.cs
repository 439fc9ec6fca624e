using System.Collections;

/// <summary>
/// Runs a coroutine on the main thread's player loop, hosted by the screen manager. The manager
/// outlives the screens and popups, so a popup can hand over work that goes on after it is
/// destroyed.
/// </summary>
public static class PSThreadDispatcher
{
    public static void RunOnMainThread(IEnumerator routine)
    {
        PSScreenManager.StartSmCoroutine(routine);
    }
}
