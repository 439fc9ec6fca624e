/*
 * Opens the stored link through Application.OpenURL when the TextMeshPro text is clicked; until
 * Setup gives a non-empty link, clicks do nothing.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TMP_HyperLink : MonoBehaviour, IPointerClickHandler
{
    private string linkToOpen;

    public void Setup(string link)
    {
        linkToOpen = link;
    }

    public void OnPointerClick(PointerEventData pointerEventData)
    {
        if(!string.IsNullOrEmpty(linkToOpen))
        {
            Application.OpenURL(linkToOpen);
        }
    }


}
