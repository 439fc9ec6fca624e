/*
 * Sets up a letter tile placed on the board. It snaps the tile to fill its parent, shows the
 * letter in upper case with its point value, and tints a multiplier badge. The point value comes
 * from the tutorial screen while that screen is on top, and otherwise from the current game's
 * letter bag.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BoardTile : MonoBehaviour
{
   [SerializeField] private TMP_Text letterText;
   
   [SerializeField] private TMP_Text scoreText;
   
   [SerializeField] private Image scoreMultiplierImage;

   public void Init(string letter, ScoreMultiplier scoreMultiplierType)
   {
      // Uppercasing here makes the shown text, the tutorial lookup and the bag key agree whatever
      // case the caller used. A null letter throws on this call.
      letter = letter.ToUpper();
      ResetPosition();
      ResetRectTransform();
      letterText.text = letter;

      // The tutorial path reads only the first character, so the letter must be non-empty there.
      if (PSScreenManager.IsTopTweenedScreenOfType(typeof(GameboardFTUEScreen)))
      {
         GameboardFTUEScreen ftueScreen = ActionSequenceManager.instance.CurrentlyActiveScreen as GameboardFTUEScreen;
         scoreText.text = ftueScreen.GetLetterScore(letter[0]).ToString();
      }
      else
      {
         // The bag's map must hold an entry for the uppercased letter.
         scoreText.text = StateMachine.StateMachineManager.Instance.MainGameBoard.AssociatedGame.LBag.LetterScoreMap[letter.ToUpper()].ToString();   
      }
      
      if (scoreMultiplierType != ScoreMultiplier.None)
      {
         scoreMultiplierImage.gameObject.SetActive(true);
         scoreMultiplierImage.color = Constants.smTileColorMap[scoreMultiplierType];
      }
      else
      {
         scoreMultiplierImage.gameObject.SetActive(false);
      }
   }

   private void ResetPosition()
   {
      transform.localPosition = Vector3.zero;
   }

   private void ResetRectTransform()
   {
      // Zero offsets with anchors spanning 0 to 1 stretch the tile over the whole rect of its
      // parent.
      GetComponent<RectTransform>().offsetMax = Constants.VECTOR3_ZERO;
      GetComponent<RectTransform>().offsetMin = Constants.VECTOR3_ZERO;
      GetComponent<RectTransform>().anchorMin = Constants.VECTOR3_ZERO;
      GetComponent<RectTransform>().anchorMax = Constants.VECTOR3_ONE;
   }
}
