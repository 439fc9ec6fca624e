/*
 * Builds one tile per character by cloning a template under this transform. If a score is given,
 * the score bubble moves onto the last tile's bottom-right corner; otherwise it is hidden.
 */
using WELREREN;
using UnityEngine;

public class LetterTileLayout : MonoBehaviour
{
	#region Gameobject References
	[Space]
	[Header("Gameobject References")]
	[SerializeField] public GameObject tileImage;
	[SerializeField] private GameObject bubbleScore;
	[SerializeField] private WELRERENText bubbleScoreText;
	#endregion
  
	
	#region Public Methods
	/// <summary>
	/// An empty word creates no tiles and leaves the bubble as it was. Each call adds tiles without
	/// removing earlier ones.
	/// </summary>
	public void Init(string word, string wordScore = "")
	{
		for (var i = 0; i < word.Length; i++)
		{
			GameObject tile = Instantiate(tileImage, transform);
			tile.SetActive(true);
			tile.GetComponent<LetterTile>().Init(word[i].ToString());
			if (i == word.Length - 1)
			{
				if (!string.IsNullOrEmpty(wordScore))
				{
					bubbleScore.SetActive(true);
					bubbleScore.transform.SetParent(tile.transform);
					RectTransform rectTransform = bubbleScore.GetComponent<RectTransform>();
					// Anchors at (1,0) with a zero position put the bubble's pivot on the tile's
					// bottom-right corner.
					rectTransform.anchorMax = new Vector2(1,0);
					rectTransform.anchorMin = new Vector2(1,0);
					rectTransform.anchoredPosition = Vector2.zero;
					bubbleScoreText.text = wordScore;
				}
				else
				{
					bubbleScore.SetActive(false);
				}
			}
		}
	}
	#endregion
}
