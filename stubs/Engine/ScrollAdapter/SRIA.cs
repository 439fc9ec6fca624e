// Stand-in for the frame8 scroll adapter (Optimized ScrollView Adapter, SRIA generation): an
// adapter on a ScrollRect that shows one views holder per item under the ScrollRect's content.
// Nothing is recycled here: every item has a live holder. ResetItems makes the holders match the
// count (new ones from CreateViewsHolder, surplus ones destroyed) and refreshes each through
// UpdateViewsHolder; SmoothScrollTo moves the ScrollRect to an item over the given time. Items are
// spread evenly over the normalized position, left to right or top to bottom.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter
{
    public abstract class SRIA<TParams, TItemViewsHolder> : MonoBehaviour
        where TParams : BaseParams
        where TItemViewsHolder : BaseItemViewsHolder
    {
        [SerializeField] protected TParams _Params;

        readonly List<TItemViewsHolder> viewsHolders = new List<TItemViewsHolder>();
        ScrollRect scrollRect;
        Coroutine smoothScroll;

        protected virtual void Start()
        {
            scrollRect = GetComponent<ScrollRect>();
            if (scrollRect == null) throw new InvalidOperationException(name + ": the adapter needs a ScrollRect on its object");
            if (scrollRect.content == null) throw new InvalidOperationException(name + ": the ScrollRect has no content");
        }

        protected virtual void OnDestroy()
        {
            viewsHolders.Clear();
        }

        protected abstract TItemViewsHolder CreateViewsHolder(int itemIndex);

        protected abstract void UpdateViewsHolder(TItemViewsHolder newOrRecycled);

        /// <summary>
        /// Shows itemsCount items. There is no layout or inertia here, so the last two arguments
        /// change nothing.
        /// </summary>
        public virtual void ResetItems(int itemsCount, bool contentPanEndEdgeStationary = false, bool keepVelocity = false)
        {
            while (viewsHolders.Count > itemsCount)
            {
                var last = viewsHolders[viewsHolders.Count - 1];
                viewsHolders.RemoveAt(viewsHolders.Count - 1);
                if (last.root != null) Destroy(last.root.gameObject);
            }
            for (int i = 0; i < itemsCount; i++)
            {
                TItemViewsHolder holder;
                if (i < viewsHolders.Count)
                {
                    holder = viewsHolders[i];
                    holder.ItemIndex = i;
                }
                else
                {
                    holder = CreateViewsHolder(i);
                    holder.root.SetParent(scrollRect.content, false);
                    viewsHolders.Add(holder);
                }
                UpdateViewsHolder(holder);
            }
        }

        public virtual bool SmoothScrollTo(int itemIndex, float duration)
        {
            int count = viewsHolders.Count;
            float t = count > 1 ? Mathf.Clamp01((float)itemIndex / (count - 1)) : 0f;
            var target = scrollRect.normalizedPosition;
            if (scrollRect.horizontal) target.x = t;
            else target.y = 1f - t;
            if (smoothScroll != null) StopCoroutine(smoothScroll);
            smoothScroll = StartCoroutine(ScrollOverTime(target, duration));
            return true;
        }

        IEnumerator ScrollOverTime(Vector2 target, float duration)
        {
            var start = scrollRect.normalizedPosition;
            for (float elapsed = 0f; elapsed < duration; elapsed += Time.deltaTime)
            {
                scrollRect.normalizedPosition = Vector2.Lerp(start, target, elapsed / duration);
                yield return null;
            }
            scrollRect.normalizedPosition = target;
            smoothScroll = null;
        }
    }
}
