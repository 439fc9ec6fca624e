using frame8.ScrollRectItemsAdapter.Util;
using JetBrains.Annotations;
using frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter;
using frame8.Logic.Misc.Visual.UI;

public class BestMatchScrollPrefabHolder : BaseItemViewsHolder
{
}
