/*
 * Shows the pre-match popup with both players' profile images and, for match-of-the-day games, a
 * ribbon. Initialize stores the game and PostShow fills the view. An Animator event then closes
 * the popup through ShowGameBoard.
 */
using ObsaRioEngine;
using WELREREN;
using UnityEngine;

public class GameStartScreen : PopupScreen
{
   [SerializeField] private ProfileImage playerProfileImage;
   [SerializeField] private ProfileImage opponentProfileImage;
   [SerializeField] private GameObject motdRibbon;
   
   private MultiPlayerGame _multiPlayerGame;

   /// <summary>
   /// parameters[0] must be the MultiPlayerGame, because SetupProfile reads it without a null
   /// check.
   /// </summary>
   public override BaseScreen Initialize(params object[] parameters)
   {
      _multiPlayerGame = (MultiPlayerGame) parameters[0];
      return base.Initialize(parameters);
   }

   public override void PostShow()
   {
      base.PostShow();

      SetupProfile();
      
      CheckAndShowMotdRibbon();
   }

   /// <summary>
   /// Called from Start Animations Animator events.
   /// </summary>
   private void ShowGameBoard()
   {
      // Animation events bind by method name, so renaming this method breaks the close.
      CheckHide();
   }

   private void SetupProfile()
   {
      // Each image is set up only when its profile lookup returns data.
      ProfileData playerData = ProfileManager.profileManager.GetProfile(User.UserInstance.SyncId);
      ProfileData opponentData = ProfileManager.profileManager.GetProfile(_multiPlayerGame.GetOpponentRefId());

      if (playerData != null)
      {
         playerProfileImage.Setup(playerData);  
      }

      if (opponentData != null)
      {
         opponentProfileImage.Setup(opponentData);  
      }
   }

   private void CheckAndShowMotdRibbon()
   {
      if(_multiPlayerGame!=null && _multiPlayerGame.GetGameType==MultiPlayerGame.GameType.MATCH_OF_THE_DAY)
      {
         // The ribbon is only ever switched on here and is never hidden.
         motdRibbon.SetActive(true);
      }
   }
}
