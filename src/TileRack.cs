/*
 * Keeps the player's tile rack as child slots under one parent, whose sibling order is the
 * on-screen order. Each slot reports to the single instance: its Init adds it to a registry keyed
 * by its index, and its ShowSlot adds its index to, or removes it from, the active set. Most
 * lookups scan the children in sibling order. Recall walks the active set and looks each index up
 * in the registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class TileRack : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so slots must not call Init before this Awake has run.
	/// </summary>
	public static TileRack instance;

	private HashSet<int> activeTileRackSlots;
	private Dictionary<int, TileRackSlot> tileRackRegistery;

	public HashSet<int> ActiveTileRackSlots => activeTileRackSlots;

	public Dictionary<int, TileRackSlot> TileRackRegistery => tileRackRegistery;

	[Space]
	[Header("GAMEOBJECT REFERENCES")]
	[SerializeField]
	private Transform _tileRackParent;

	public Transform TileRackParent => _tileRackParent;

	private void Awake()
	{
		instance = this;
		activeTileRackSlots = new HashSet<int>();
		tileRackRegistery = new Dictionary<int, TileRackSlot>();
	}

	/// <summary>
	/// Returns the first slot in sibling order that is empty, visible and has no tile, or null.
	/// Each child must carry a TileRackSlot.
	/// </summary>
	public TileRackSlot GetEmptySlot()
	{
		int childCount = _tileRackParent.childCount;
		for (int i = 0; i < childCount; i++)
		{
			TileRackSlot child = _tileRackParent.GetChild(i).GetComponent<TileRackSlot>();
			if (child.IsEmpty && child.gameObject.activeSelf && child.UiTile == null)
			{
				return child;
			}
		}

		return null;
	}

	public void EnableOtherSlot(int siblingIndex = -1)
	{
		Debug.LogError("Other slot enabled");
		TileRackSlot firstTileRackSlot = null;
		int childCount = _tileRackParent.childCount;
		for (int i = 0; i < childCount; i++)
		{
			firstTileRackSlot = _tileRackParent.GetChild(i).GetComponent<TileRackSlot>();
			// The null return below covers a parent with no children.
			if (firstTileRackSlot.IsEmpty && !firstTileRackSlot.gameObject.activeSelf) break;
		}

		if (firstTileRackSlot == null) return;

		if (siblingIndex != -1) firstTileRackSlot.transform.SetSiblingIndex(siblingIndex);
		firstTileRackSlot.ShowSlot(true);
	}

	public void AddToActiveSlots(TileRackSlot slot)
	{
		activeTileRackSlots.Add(slot.Index);
	}

	public void RemoveFromActiveSlots(TileRackSlot slot)
	{
		activeTileRackSlots.Remove(slot.Index);
	}

	public void RegisterTileRackSlot(TileRackSlot slot)
	{
		tileRackRegistery[slot.Index] = slot;
	}

	public void Recall()
	{
		// A copy is needed because ShowSlot(false) removes indices from the set, and changing a
		// HashSet while looping over it throws.
		List<int> activeSlotsInList = new List<int>(activeTileRackSlots);
		foreach (int activeSlotIndex in activeSlotsInList)
		{
			// Throws if an active index was never registered.
			var tileRackSlot = tileRackRegistery[activeSlotIndex];
			if (tileRackSlot.UiTile != null)
			{
				tileRackSlot.UiTile.Recall();
			}
			else
			{
				tileRackSlot.ShowSlot(false);
			}
		}
	}

	/// <summary>
	/// Returns the slot's position among the children by matching Index, or -1 if no child matches.
	/// </summary>
	public int GetChildIndex(TileRackSlot tileRackSlot)
	{
		int childCount = _tileRackParent.childCount;
		for (int i = 0; i < childCount; i++)
		{
			TileRackSlot child = _tileRackParent.GetChild(i).GetComponent<TileRackSlot>();
			if (child.Index == tileRackSlot.Index)
			{
				return i;
			}
		}

		return -1;
	}

	public void EnableAndMoveSlotPostion(bool positiveDirection)
	{
		EnableOtherSlot();
		// The slot moved is the first empty visible slot in sibling order, which is not
		// necessarily the one that was just enabled.
		TileRackSlot emptySlot = GetEmptySlot();
		if (positiveDirection)
		{
			emptySlot.transform.SetAsFirstSibling();
		}
		else
		{
			emptySlot.transform.SetAsLastSibling();
		}
	}

	public List<TileRackSlot> GetAllTileRackSlots()
	{
		int childCount = _tileRackParent.childCount;
		List<TileRackSlot> tileRackSlots = new List<TileRackSlot>();

		for (int i = 0; i < childCount; i++)
		{
			TileRackSlot child = _tileRackParent.GetChild(i).GetComponent<TileRackSlot>();
			tileRackSlots.Add(child);
		}

		return tileRackSlots;
	}

	/// <summary>
	/// Lists slots in on-screen order that hold a tile and are marked not empty.
	/// </summary>
	public List<TileRackSlot> GetActiveTileRackSlots()
	{
		int childCount = _tileRackParent.childCount;
		List<TileRackSlot> tileRackSlots = new List<TileRackSlot>();

		for (int i = 0; i < childCount; i++)
		{
			TileRackSlot child = _tileRackParent.GetChild(i).GetComponent<TileRackSlot>();
			if (child.UiTile != null && !child.IsEmpty)
			{
				tileRackSlots.Add(child);
			}
		}

		return tileRackSlots;
	}
}
