// Stand-in for the parameters of the frame8 scroll adapter (Optimized ScrollView Adapter, SRIA
// generation): the base every adapter's parameters derive from, and the kind that carries the item
// prefab and the items' data. The data list is not serialized: the adapter's owner fills it.
using System;
using System.Collections.Generic;
using UnityEngine;
using frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter;

namespace frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter
{
    [Serializable]
    public class BaseParams { }
}

namespace frame8.ScrollRectItemsAdapter.Util
{
    [Serializable]
    public class BaseParamsWithPrefab : BaseParams
    {
        public RectTransform itemPrefab;
    }

    [Serializable]
    public class BaseParamsWithPrefabAndData<TData> : BaseParamsWithPrefab
    {
        public List<TData> Data { get; set; } = new List<TData>();
    }
}
