/*
 * Horizontal scroll adapter that shows a small card for each profile in a static best-match list,
 * which the carousel also reads. ShowBestMatchPanels replaces that list. Before Start has run it
 * only stores the list, and Start then loads whatever is stored into the adapter.
 */
using System.Collections.Generic;
using UnityEngine;
using frame8.ScrollRectItemsAdapter.Util;
using frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter;
using ObsaRioEngine;
public class BestMatchScroll : SRIA<BestMatchScrollParam, BestMatchScrollPrefabHolder>
{
	//=========================== PUBLIC VARIABLES  ===============================
	public static List<ProfileData> BestMatchList { get { return bestMatchList; } }

	//=========================== PRIVATE VARIABLES  ===============================

	private bool scrollInitialised = false;
	private static List<ProfileData> bestMatchList = new List<ProfileData>();


	protected override void Start()
	{
		base.Start();
		scrollInitialised = true;
		OnItemCountChangeRequested();
		Debug.LogError("Scroll Initailised ");
	}


	public void ShowBestMatchPanels(List<ProfileData> dataList)
	{
		// The list is kept by reference, so later changes the caller makes to it are seen by the
		// cards and the carousel.
		bestMatchList = dataList;

		if (!scrollInitialised)
		{
			return;
		}
		OnItemCountChangeRequested();
	}

	/// <summary>
	/// Copies the shared list into the adapter's own data, then resets the adapter to that item
	/// count.
	/// </summary>
	void OnItemCountChangeRequested()
	{
		_Params.Data.Clear();

		int count = BestMatchList.Count;
		for (int i = 0; i < count; ++i)
			_Params.Data.Add(BestMatchList[i]);
		ResetItems(count);
	}

	protected override BestMatchScrollPrefabHolder CreateViewsHolder(int itemIndex)
	{
		BestMatchScrollPrefabHolder holder = new BestMatchScrollPrefabHolder();
		holder.Init(_Params.itemPrefab, itemIndex, true, true);

		return holder;
	}

	protected override void UpdateViewsHolder(BestMatchScrollPrefabHolder newOrRecycled)
	{
		var model = _Params.Data[newOrRecycled.ItemIndex];

		newOrRecycled.root.gameObject.SetActive(true);
		newOrRecycled.root.GetComponent<BestMatchCardSmall>().Init(model, newOrRecycled.ItemIndex);
	}
}

[System.Serializable]
public class BestMatchScrollParam : BaseParamsWithPrefabAndData<ProfileData> { }
