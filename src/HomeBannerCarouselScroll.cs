/*
 * Drives a recycling scroll view with one item per HomeBannerCarouselType value, built on the SRIA
 * adapter. Start fills _Params.Data with one model per enum value in declaration order and then
 * resets the item count to match. The adapter creates holders from the item prefab. For each new
 * or recycled holder, UpdateViewsHolder reads the model at its index and tells the root's
 * HomBannerCarouselScrollElement which page to show.
 */
using System;
using UnityEngine;
using frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter;
using frame8.ScrollRectItemsAdapter.Util;

public class HomeBannerCarouselScroll : SRIA<HomeBannerCarouselParam, HomeBannerCarouselPrefabHolder>
{
    
    protected override void Start()
    {
        base.Start();
        OnItemCountChangeRequested();
    }

    void OnItemCountChangeRequested()
    {
        // Clearing first keeps repeated calls from growing the list, and the data is filled before
        // ResetItems so that UpdateViewsHolder finds a model at every index.
        _Params.Data.Clear();

        Array bannerCarouselValues = Enum.GetValues(typeof(HomeBannerCarouselType));
        for (int i = 0; i < bannerCarouselValues.Length; i++)
        {
             _Params.Data.Add(CreateNewModel(i,(HomeBannerCarouselType)bannerCarouselValues.GetValue(i)));
        }

        ResetItems(bannerCarouselValues.Length,false,false);
    }
    
    HomeBannerCarouselModel CreateNewModel(int index,HomeBannerCarouselType bannerType)
    {
        return new HomeBannerCarouselModel { itemIndex = index , bannerCarouselType = bannerType};
    }
    
    protected override HomeBannerCarouselPrefabHolder CreateViewsHolder(int itemIndex)
    {
        var holder = new HomeBannerCarouselPrefabHolder();
        holder.Init(_Params.itemPrefab, itemIndex);

        return holder;
    }

    /// <summary> Updates given recycled or new item. Note that at this point, the item is already created and added to the Recycle system of the Holder pattern</summary>
    protected override void UpdateViewsHolder(HomeBannerCarouselPrefabHolder newOrRecycled)
    {
        HomeBannerCarouselModel viewsHolderModel = _Params.Data[newOrRecycled.ItemIndex];
        newOrRecycled.root.GetComponent<HomBannerCarouselScrollElement>().Init(viewsHolderModel.bannerCarouselType);
    }

    public void ScrollToPage(int index)
    {
        SmoothScrollTo(index, 0.7f);
    }
    
    protected override void OnDestroy()
    {
        base.OnDestroy();
    }
}

[Serializable]
public class HomeBannerCarouselParam : BaseParamsWithPrefabAndData<HomeBannerCarouselModel> { }

public class HomeBannerCarouselModel
{
    public HomeBannerCarouselType bannerCarouselType;
    public int itemIndex;
}

public class HomeBannerCarouselPrefabHolder : BaseItemViewsHolder
{
}
