using UnityEngine;

public class TileRackSlot : MonoBehaviour
{
	private bool isEmpty = false;
	public bool IsEmpty => isEmpty;

	private UITile _uiTile;
	public UITile UiTile => _uiTile;


	private int index = -1;
	public int Index => index;

	/// <summary>
	/// Index is set before ShowSlot, so the active set records the index the registry keys the
	/// slot by.
	/// </summary>
	public void Init(int index, bool showSlot = false)
	{
		isEmpty = true;
		_uiTile = null;
		this.index = index;
		ShowSlot(showSlot);
		TileRack.instance.RegisterTileRackSlot(this);
	}

	public void SetUITile(UITile uiTile)
	{
		if (uiTile != null)
		{
			_uiTile = uiTile;
			isEmpty = false;
		}
	}

	/// <summary>
	/// A hidden slot moves to the end so shown slots stay contiguous at the front of the row.
	/// </summary>
	public void ShowSlot(bool showSlot)
	{
		gameObject.SetActive(showSlot);
		if (showSlot)
		{
			TileRack.instance.AddToActiveSlots(this);
		}
		else
		{
			TileRack.instance.RemoveFromActiveSlots(this);
			gameObject.transform.SetAsLastSibling();
		}
	}

	public void ResetTileRackSlot()
	{
		isEmpty = true;
		_uiTile = null;
	}

	/// <summary>
	/// Unlike ShowSlot(false), this leaves the active set and the sibling order unchanged.
	/// </summary>
	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
