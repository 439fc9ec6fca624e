/*
 * Base for a card in the five-card swipe carousel run by ScrollRecyclerController. The controller
 * fills cards through the three abstract hooks and moves their rects, and each card handles its
 * own drag input. Only the controller's current card reacts, and only while no arrange animation
 * runs. On drag it moves under the pointer and pulls the other four cards along at fixed offsets.
 * On release it either asks the controller to swipe or snaps back.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using DG.Tweening;

public abstract class RecyclerElement : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
{
	
	#region VARIABLES
	public ScrollRecyclerController scrollRecyclerController;
	public RectTransform rect;

	private float dragStartX;
	private Vector3 pivot;
	private float scrollValue;
	#endregion
	
	#region FUNCTIONS

	#region INITIALISE
	/// <summary>
	/// The controller calls PreInitialize for the next card, Initialize for the current card and
	/// PostInitialize for the previous card, each with a data index.
	/// </summary>
	public abstract void PreInitialize(int index);
	public abstract void Initialize(int index);
	public abstract void PostInitialize(int index);
	#endregion

	#region UNITY FUNCTIONS
	private void Awake()
	{
		rect = GetComponent<RectTransform>();
	}
	#endregion

	#region INTERFACE FUNCTIONS

	public void OnBeginDrag(PointerEventData eventData)
	{
		if (scrollRecyclerController.scrollInProgress)
			return;
		if (scrollRecyclerController.elements.IndexOf(this) != scrollRecyclerController.currentElementID)
			return;

		dragStartX = 0;
		// All five cards take the pivot x of the point grabbed on this card. When OnDrag sets this
		// card's position to the pointer x, the grabbed point stays under the pointer rather than
		// the card's centre.
		pivot = GetPivot();
		scrollRecyclerController.elements[scrollRecyclerController.nextPlusElementID].rect.pivot = new Vector2(pivot.x, 0.5f);
		scrollRecyclerController.elements[scrollRecyclerController.nextElementID].rect.pivot = new Vector2(pivot.x, 0.5f);
		scrollRecyclerController.elements[scrollRecyclerController.currentElementID].rect.pivot = new Vector2(pivot.x, 0.5f);
		scrollRecyclerController.elements[scrollRecyclerController.previousElementID].rect.pivot = new Vector2(pivot.x, 0.5f);
		scrollRecyclerController.elements[scrollRecyclerController.previousplusElementID].rect.pivot = new Vector2(pivot.x, 0.5f);
		dragStartX = eventData.position.x;
	}	//IBeginDragHandler

	public void OnDrag(PointerEventData eventData)
	{
		if (scrollRecyclerController.scrollInProgress)
			return;
		if (scrollRecyclerController.elements.IndexOf(this) != scrollRecyclerController.currentElementID)
			return;

		// Neighbours are placed from the current card's new anchored x by one or two slot offsets,
		// so the whole row moves together.
		scrollRecyclerController.elements[scrollRecyclerController.currentElementID].transform.position = new Vector2(eventData.position.x, rect.position.y);

		scrollRecyclerController.elements[scrollRecyclerController.previousElementID].rect.anchoredPosition =
			new Vector2(scrollRecyclerController.elements[scrollRecyclerController.currentElementID].rect.anchoredPosition.x + scrollRecyclerController.previousElementPos, rect.anchoredPosition.y);
		scrollRecyclerController.elements[scrollRecyclerController.previousplusElementID].rect.anchoredPosition =
			new Vector2(scrollRecyclerController.elements[scrollRecyclerController.currentElementID].rect.anchoredPosition.x + 2.0f * scrollRecyclerController.previousElementPos, rect.anchoredPosition.y);
		scrollRecyclerController.elements[scrollRecyclerController.nextPlusElementID].rect.anchoredPosition =
			new Vector2(scrollRecyclerController.elements[scrollRecyclerController.currentElementID].rect.anchoredPosition.x + 2.0f * scrollRecyclerController.nextElementPos, rect.anchoredPosition.y);
		scrollRecyclerController.elements[scrollRecyclerController.nextElementID].rect.anchoredPosition =
			new Vector2(scrollRecyclerController.elements[scrollRecyclerController.currentElementID].rect.anchoredPosition.x + scrollRecyclerController.nextElementPos, rect.anchoredPosition.y);
	}  //IDragHandler

	public void OnEndDrag(PointerEventData eventData)
	{
		// Pivots return to the centre on every release, before the guards run. A drag that ends on
		// a non-current card, or during an animation, still restores them.
		scrollRecyclerController.elements[scrollRecyclerController.nextPlusElementID].rect.DOPivot(new Vector2(0.5f, 0.5f), 0.25f);
		scrollRecyclerController.elements[scrollRecyclerController.nextElementID].rect.DOPivot(new Vector2(0.5f, 0.5f), 0.25f);
		scrollRecyclerController.elements[scrollRecyclerController.currentElementID].rect.DOPivot(new Vector2(0.5f, 0.5f), 0.25f);
		scrollRecyclerController.elements[scrollRecyclerController.previousElementID].rect.DOPivot(new Vector2(0.5f, 0.5f), 0.25f);
		scrollRecyclerController.elements[scrollRecyclerController.previousplusElementID].rect.DOPivot(new Vector2(0.5f, 0.5f), 0.25f);
		if (scrollRecyclerController.scrollInProgress)
			return;
		if (scrollRecyclerController.elements.IndexOf(this) != scrollRecyclerController.currentElementID)
			return;

		// The value is positive when the pointer ends left of where it started, which calls
		// SwipedRight. Example: scrollWidth 1000 and swipeThreshold 0.2 need more than 200 units
		// of movement; a move of 150 only re-arranges the cards in place.
		scrollValue = dragStartX - eventData.position.x ;

		if (Mathf.Abs(scrollValue) > (scrollRecyclerController.swipeThreshold * scrollRecyclerController.scrollWidth))
		{
			if (scrollValue > 0f)
				scrollRecyclerController.SwipedRight();
			else
				scrollRecyclerController.SwipedLeft();
			
		}
		else
			scrollRecyclerController.ArrangeElements();
	}	//IEndDragHandler

	/// <summary>
	/// Returns the current mouse position as a 0-to-1 point inside this card's rect, using no
	/// camera for the screen-to-local step.
	/// </summary>
	public Vector2 GetPivot()
	{
		Vector2 localPoint;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, Input.mousePosition, null, out localPoint);
		return Rect.PointToNormalized(rect.rect, localPoint);
	}

	 public void OnPointerClick(PointerEventData eventData)
	{
		
	}

	#endregion
	#endregion
}
