/*
 * Board slot holding a UITile; Init marks the slot empty while that tile still has a rack slot.
 */
using UnityEngine;

public class UISlot : MonoBehaviour
{
	private bool isEmpty = false;
	public bool IsEmpty => isEmpty;

	private UITile _uiTile;
	public UITile UiTile => _uiTile;

	public void Init(UITile uiTile)
	{
		_uiTile = uiTile;
		isEmpty = _uiTile.TileRackSlot != null;
		gameObject.SetActive(true);
	}

	public void SetTileEmptyState(bool isEmpty)
	{
		this.isEmpty = isEmpty;
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
