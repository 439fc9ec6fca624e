// Stand-in for the frame8 scroll adapter's item views holder: the root object of one item, cloned
// from the item prefab, and the index of the item it shows.
using UnityEngine;

namespace frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter
{
    public class BaseItemViewsHolder
    {
        public RectTransform root;

        public int ItemIndex { get; set; }

        public virtual void Init(RectTransform rootPrefab, int itemIndex, bool activateRootGameObject = true, bool callCollectViews = true)
        {
            root = Object.Instantiate(rootPrefab);
            if (activateRootGameObject) root.gameObject.SetActive(true);
            ItemIndex = itemIndex;
            if (callCollectViews) CollectViews();
        }

        /// <summary>Called after Init to find the views under root; a holder with views overrides it.</summary>
        public virtual void CollectViews() { }
    }
}
