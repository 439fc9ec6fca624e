/*
 * Displays one board cell, which shows either its score-multiplier label or a placed letter. Init
 * turns an int into the ScoreMultiplier it keeps and resets the visuals, ShowLetter swaps the
 * label for the letter, and Reset swaps back.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class BoardSlot : MonoBehaviour
{
   [SerializeField] private TMP_Text scoreMultiplierText;

   [SerializeField] private TMP_Text letterText;

   [SerializeField] private Image boardSlotImage;

   [SerializeField] private Image scoreMultiplierIconImage;
   
   [SerializeField] private Transform parentForUITile;

   private ScoreMultiplier scoreMultiplier;
   public ScoreMultiplier ScoreMultiplier => scoreMultiplier;
   public Transform ParentForUITile => parentForUITile;
   
   /// <summary>
   /// Must run before ShowLetter, because the multiplier stored here picks the icon color there.
   /// The int is cast straight to the enum with no range check.
   /// </summary>
   public void Init(int scoreMultiplierValue)
   {
      InitData(scoreMultiplierValue);
      InitUI();
   }

   private void InitData(int scoreMultiplierValue)
   {
      scoreMultiplier = (ScoreMultiplier)scoreMultiplierValue;
   }

   private void InitUI()
   {
      scoreMultiplierText.gameObject.SetActive(true);
      // None leaves the label blank, and any other value shows the enum member name.
      scoreMultiplierText.text = scoreMultiplier==ScoreMultiplier.None ? string.Empty : scoreMultiplier.ToString(); 
      letterText.gameObject.SetActive(false);
      letterText.text = string.Empty;
      boardSlotImage.color = Constants.smTileColorMap[scoreMultiplier];
      scoreMultiplierIconImage.gameObject.SetActive(false);
   }

   public void ShowLetter(string letter)
   {
      letterText.gameObject.SetActive(true);
      letterText.text = letter;
      scoreMultiplierText.gameObject.SetActive(false);

      // Plain cells get no icon. Other cells keep their multiplier visible as a tinted icon once
      // the label is hidden.
      if (scoreMultiplier != ScoreMultiplier.None)
      {
         scoreMultiplierIconImage.color = Constants.smIconColorMap[scoreMultiplier];
         scoreMultiplierIconImage.gameObject.SetActive(true);
      }
   }

   /// <summary>
   /// Restores visibility only: the letter text and cell color stay as they were set, so only Init
   /// clears them.
   /// </summary>
   public void Reset()
   {
      scoreMultiplierText.gameObject.SetActive(true);
      letterText.gameObject.SetActive(false);
      scoreMultiplierIconImage.gameObject.SetActive(false);
   }
}
