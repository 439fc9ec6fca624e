/*
 * Runs a looping carousel of five reusable cards over a data list of listCount entries. The five
 * element ID fields index the card ring and rotate by one on each swipe. currentID and its
 * neighbours index the data and wrap around the list. Show builds and places the ring. A swipe
 * rotates it, ArrangeElements animates the cards to their slots, and UpdateData loads data into
 * the previous, current and next cards.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class ScrollRecyclerController : MonoBehaviour
{
	#region VARIABLES
	[Header("Settings")]
	[Range(0f,1f)]
	public float swipeThreshold;
	[Range(-1f, 1f)]
	public float cardDistance;
	public GameObject elementPrefab = default;
	public RectTransform content = default;

	[Header("======================================================================")]
	[Header("Note : Code driven values, for reference only. do not change manually")]
	[Header("======================================================================")]
	[Space]
	public int previousID;
	public int currentID;
	public int nextID;
	public float scrollWidth;
	public float cardWidth;
	/// <summary>
	/// Set by ArrangeElements and cleared when an end card's tween completes. Swipes and card drags
	/// are ignored while it is true.
	/// </summary>
	public bool scrollInProgress;
	public int listCount;
	public List<RecyclerElement> elements = new List<RecyclerElement>();
	public int previousplusElementID;
	public int previousElementID;
	public int currentElementID;
	public int nextElementID;
	public int nextPlusElementID;
	public float previousElementPos;
	public float nextElementPos;
	public float currentElementPos;
	#endregion

	#region FUNCTIONS
	#region CALLBACKS

	/// <summary>
	/// The initial ring order is next-plus 0, next 1, current 2, previous 3, previous-plus 4.
	/// startIndex is the data index shown first.
	/// </summary>
	public void Show(int listElementCount, int startIndex = 0)
	{
		gameObject.SetActive(true);
		scrollWidth = GetComponent<RectTransform>().rect.width;
		cardWidth = elementPrefab.transform.GetChild(0).GetComponent<RectTransform>().rect.width;

		nextPlusElementID = 0;
		nextElementID = 1;
		currentElementID = 2;
		previousElementID = 3;
		previousplusElementID = 4;

		// Slot spacing is one card width shrunk by cardDistance. Example: cardWidth 400 and
		// cardDistance 0.1 give next 360, next-plus 720, previous -360 and previous-plus -720.
		nextElementPos = cardWidth + (-cardDistance * cardWidth);
		previousElementPos = -(cardWidth + (-cardDistance * cardWidth));

		if (elements.Count < 5)
		{
			for (int i = 0; i < 5; i++)
			{
				if (i == 0)
				{
					elements.Add(elementPrefab.GetComponent<RecyclerElement>());
				}
				else
				{
					elements.Add(Instantiate(elementPrefab.GetComponent<RecyclerElement>(), content));
				}
				elements[i].scrollRecyclerController = this;
			}
		}

		listCount = listElementCount;

		elements[nextPlusElementID].rect.anchoredPosition = new Vector2(2.0f * nextElementPos, 0);
		elements[nextElementID].rect.anchoredPosition = new Vector2(nextElementPos, 0);
		elements[currentElementID].rect.anchoredPosition = Vector2.zero;
		elements[previousElementID].rect.anchoredPosition = new Vector2(previousElementPos, 0);
		elements[previousplusElementID].rect.anchoredPosition = new Vector2(2.0f * previousElementPos, 0);

		previousID = listElementCount;
		currentID = startIndex;
		nextID = currentID + 1;

		UpdateData();
	}

	/// <summary>
	/// Destroys every card but the first, which is the prefab's own element, and empties the list
	/// so the next Show builds the ring again.
	/// </summary>
	public void Hide()
	{
		for (int i = 1; i < elements.Count; ++i)
		{
			elements[i].transform.SetParent(null);
			Destroy(elements[i].gameObject);
		}
		elements.Clear();
		gameObject.SetActive(false);
	}
	#endregion CALLBACKS

	public void SwipedLeft()
	{
		if (scrollInProgress)
			return;
		// The next-plus card is hidden because the rotation below makes it the previous-plus card,
		// which jumps to the far left. ArrangeElements shows it again when its tween finishes.
		elements[nextPlusElementID].gameObject.SetActive(false);

		// Example: IDs 0,1,2,3,4 become 1,2,3,4,0, so the card that was previous becomes current,
		// matching currentID stepping back by one.
		nextPlusElementID = (int)Mathf.Repeat(nextPlusElementID + 1, elements.Count);
		nextElementID = (int)Mathf.Repeat(nextElementID + 1, elements.Count);
		currentElementID = (int)Mathf.Repeat(currentElementID + 1, elements.Count);
		previousElementID = (int)Mathf.Repeat(previousElementID + 1, elements.Count);
		previousplusElementID = (int)Mathf.Repeat(previousplusElementID + 1, elements.Count);

		ArrangeElements();

		currentID = (int)Mathf.Repeat(currentID - 1, listCount);
		UpdateData();
	}

	public void SwipedRight()
	{
		
		if (scrollInProgress)
			return;
		// Mirror of SwipedLeft: stepping every ID back makes the previous-plus card the next-plus
		// card on the far right, and the card that was next becomes current.
		elements[previousplusElementID].gameObject.SetActive(false);

		nextPlusElementID = (int)Mathf.Repeat(nextPlusElementID - 1, elements.Count);
		nextElementID = (int)Mathf.Repeat(nextElementID - 1, elements.Count);
		currentElementID = (int)Mathf.Repeat(currentElementID - 1, elements.Count);
		previousElementID = (int)Mathf.Repeat(previousElementID - 1, elements.Count);
		previousplusElementID = (int)Mathf.Repeat(previousplusElementID - 1, elements.Count);

		ArrangeElements();

		currentID = (int)Mathf.Repeat(currentID + 1, listCount);

		UpdateData();
	}

	public void ArrangeElements()
	{
		scrollInProgress = true;

		// Both callbacks read the ID fields when the tween finishes, so they show the cards at the
		// ends at that moment, including the one hidden by the last swipe.
		elements[nextPlusElementID].rect.DOAnchorPosX(2.0f * nextElementPos, 0.25f)
			.OnComplete(() => {
				elements[nextPlusElementID].gameObject.SetActive(true);
				scrollInProgress = false;
			});
		elements[nextElementID].rect.DOAnchorPosX(nextElementPos, 0.25f).SetEase(Ease.InSine);

		elements[currentElementID].rect.DOAnchorPosX(0, 0.25f);

		elements[previousElementID].rect.DOAnchorPosX(previousElementPos, 0.25f);

		elements[previousplusElementID].rect.DOAnchorPosX(2.0f * previousElementPos, 0.25f)
			.OnComplete(() => {
				elements[previousplusElementID].gameObject.SetActive(true);
				scrollInProgress = false;
			});
	}

	public void UpdateData()
	{
		// Example: listCount 5 and currentID 0 give previousID 4 and nextID 1. Only three of the
		// five cards get new data; the two end cards keep what they last showed.
		nextID = (int)Mathf.Repeat(currentID + 1, listCount);
		previousID = (int)Mathf.Repeat(currentID - 1, listCount);

		elements[previousElementID].PostInitialize(previousID);
		elements[currentElementID].Initialize(currentID);
		elements[currentElementID].gameObject.transform.SetAsLastSibling();
		elements[nextElementID].PreInitialize(nextID);
	}
	#endregion
}
