/*
 * Shows a help popup with a bingo illustration, loaded from the art bundle each time it is shown,
 * and closes on the hardware back button.
 */
using ObsaRioEngine;
using UnityEngine;
using UnityEngine.UI;

public class GameboardBingoInfoPopup : PopupScreen
{
   private const string BINGO_ART_SPRITE = "how_to_play_3";
   

   [Space][Header("GAMEOBJECT REFERENCES")]
   [SerializeField] private Image artImage;

   #region Cached variables
   private Sprite bingoArtSprite;
   #endregion

   public override void PostShow()
   {
      base.PostShow();

      InitUI();
   }

   private void InitUI()
   {
      // The cached sprite is passed back to the loader on every show, and the result replaces both
      // the cache and the image.
      bingoArtSprite = (Sprite) WordOnAssetLoader.LoadAsset(bingoArtSprite,PSAssetLoader.AssetTypes.ASSET_TYPE_SPRITE,BINGO_ART_SPRITE, "artbundle");
      artImage.sprite = bingoArtSprite;
      
   }

   public override void HardwareBackButtonPressed()
   {
      CheckHide();
   }

   private void OnDestroy()
   {
      if (bingoArtSprite != null)
      {
         bingoArtSprite = null;
      }
   }
   
   
}
