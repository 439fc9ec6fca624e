/*
 * Views holder type for the best-match scroll; it adds nothing to its base.
 */
using frame8.ScrollRectItemsAdapter.Util;
using frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter;

public class BestMatchScrollPrefabHolder : BaseItemViewsHolder
{
}
