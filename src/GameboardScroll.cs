/*
 * Reports each finished drag to the gameboard screen as a direction flag by comparing the
 * world-space x at the start and end of the drag.
 */
using UnityEngine;
using UnityEngine.EventSystems; // Required when using Event data.

public class GameboardScroll : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    bool positiveDirection = false;
    float dragStartX = 0;

    public void OnBeginDrag(PointerEventData eventData)
    {
        Vector3 worldPosition = Camera.main.ScreenToWorldPoint(eventData.position);
        dragStartX = worldPosition.x;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        Vector3 endPosition = Camera.main.ScreenToWorldPoint(eventData.position);
        float diff = endPosition.x - dragStartX;
        // Only a move toward greater world x counts as positive; a drag with zero movement reports
        // false.
        if (diff > 0)
            positiveDirection = true;
        else
            positiveDirection = false;
        GameboardScreen.RaiseOnGameboardScrolled(positiveDirection);
    }
}
