/// <summary>
/// Lazily creates a single shared instance the first time XPromoQuestRuntimesObj is read and
/// returns that same instance on every later read.
/// </summary>
public class XPromoQuestRuntimes
{
    private static XPromoQuestRuntimes xPromoQuestRuntimesObj = null;
    public static XPromoQuestRuntimes XPromoQuestRuntimesObj
    {
        get
        {
            if (xPromoQuestRuntimesObj == null)
            {
                xPromoQuestRuntimesObj = new XPromoQuestRuntimes();
            }
            return xPromoQuestRuntimesObj;
        }
    }

    public void HandleFetchRuntimes(long curTimestamp, JSONObject data)
    {

    }
}
