/*
 * Shows the end-of-match popup for a multiplayer game: scores, a win or loss banner, a resign
 * notice, head-to-head win counts and both profile pictures. Initialize stores the completion type
 * and the game. PostShow then fills every section from them in one pass and logs a view counter.
 * Most button handlers play a tap sound and log a counter before closing, going home, requesting a
 * rematch or sharing.
 */
using DG.Tweening;
using ObsaRioEngine;
using WELREREN;
using StateMachine;
using UnityEngine;

public class GameOverScreen : PopupScreen
{

   [SerializeField] private WELRERENText playerScore;

   [SerializeField] private WELRERENText opponentScore;

   [SerializeField] private WELRERENImage winLooseImage;

   [SerializeField] private GameObject profileSection;

   [SerializeField] private GameObject rays;

   [SerializeField] private GameObject resignPanel;

   [SerializeField] private WELRERENText resignText;

   [SerializeField] private WELRERENText playerWinGameCount;

   [SerializeField] private WELRERENText opponentWinGameCount;

   [SerializeField] private GameObject versusStatsSection;

   [SerializeField] private ProfileImage playerProfileImage;

   [SerializeField] private ProfileImage opponentProfileImage;

   private MultiPlayerGame _multiPlayerGame;
   private MultiPlayerGame.GameCompletionType _completionType;

   private const string RESIGN_TEXT = " Resigned";

   private const string PLAYER_TEXT = "You";

   private const string YOU_WIN_SPRITE_NAME = "you_win";

   private const string BAD_LUCK_SPRITE_NAME = "bad_luck";

   /// <summary>
   /// Callers must pass the completion type first and the game second. A missing entry or the wrong
   /// type throws on these casts or the index.
   /// </summary>
   public override BaseScreen Initialize(params object[] parameters)
   {
      _completionType = (MultiPlayerGame.GameCompletionType) parameters[0];
      _multiPlayerGame = (MultiPlayerGame) parameters[1];
      return base.Initialize(parameters);
   }

   public override void PostShow()
   {
      base.PostShow();

      SetupScore();

      SetupWinLooseImage();

      SetupProfileSection();
      
      SetupResignPanel();
      
      SetupVersusStatsSection();
      
      SetupProfileImage();
      
      // This reads the game id directly, so PostShow needs a non-null game even though SetupScore
      // checks for null.
      Track.TrackCounter("dialog",
         _multiPlayerGame.GameId,
         "",
         "game_over",
         "view", 
         "","",
         "", "");
   }

   private void SetupResignPanel()
   {
     // WON_BY_RESIGN names the opponent by PlayerId, so an id of "p42" gives "p42 Resigned".
     // LOSS_BY_RESIGN shows "You Resigned", and every other type hides the panel.
     if(_completionType==MultiPlayerGame.GameCompletionType.WON_BY_RESIGN)
     {
        resignPanel.SetActive(true);
        resignText.text = _multiPlayerGame.OpponentPlayer.PlayerId + RESIGN_TEXT; 
     }
     else if (_completionType==MultiPlayerGame.GameCompletionType.LOSS_BY_RESIGN)
     {
        resignPanel.SetActive(true);
        resignText.text = PLAYER_TEXT + RESIGN_TEXT;
     }
     else
     {
        resignPanel.SetActive(false);
     }
   }

   private void SetupScore()
   {
      if (_multiPlayerGame != null)
      {
         // Both totals come from CalculateOverallScore on the game, one call per player.
         playerScore.text = _multiPlayerGame.CalculateOverallScore(_multiPlayerGame.CurrentPlayer).ToString();
         opponentScore.text = _multiPlayerGame.CalculateOverallScore(_multiPlayerGame.OpponentPlayer).ToString();
      }
   }

   private void SetupWinLooseImage()
   {
      // Setup Image.
      if (_completionType == MultiPlayerGame.GameCompletionType.WON ||
          _completionType == MultiPlayerGame.GameCompletionType.WON_BY_RESIGN || _completionType==MultiPlayerGame.GameCompletionType.WON_BY_TIMEOUT)
      {
         winLooseImage.sprite = (Sprite) WordOnAssetLoader.LoadAsset(winLooseImage.sprite, PSAssetLoader.AssetTypes.ASSET_TYPE_SPRITE, YOU_WIN_SPRITE_NAME, "artbundle");
         rays.SetActive(true);
      }
      else if (_completionType == MultiPlayerGame.GameCompletionType.LOST ||
               _completionType == MultiPlayerGame.GameCompletionType.LOSS_BY_RESIGN || _completionType==MultiPlayerGame.GameCompletionType.LOSS_BY_TIMEOUT)
      {
         winLooseImage.sprite = (Sprite) WordOnAssetLoader.LoadAsset(winLooseImage.sprite, PSAssetLoader.AssetTypes.ASSET_TYPE_SPRITE, BAD_LUCK_SPRITE_NAME, "artbundle");
         rays.SetActive(false);
      }

      // Resign results place the image 200 units lower (-450 instead of -250). In both layouts the
      // rays sit 136 units below the image.
      if(_completionType == MultiPlayerGame.GameCompletionType.WON_BY_RESIGN || _completionType == MultiPlayerGame.GameCompletionType.LOSS_BY_RESIGN)
      {
         winLooseImage.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -450);
         rays.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -586);
      }
      else
      {
         winLooseImage.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -250);
         rays.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -386);
      }
   }

   private void SetupProfileSection()
   {
      // Resign results hide the profile section. Every other type shows it, including types that
      // get no banner.
      if(_completionType==MultiPlayerGame.GameCompletionType.WON_BY_RESIGN || 
         _completionType==MultiPlayerGame.GameCompletionType.LOSS_BY_RESIGN)
      {
         profileSection.SetActive(false);
      }
      else
      {
         profileSection.SetActive(true); 
      }
   }

   private void SetupVersusStatsSection()
   {
      // Returns early when there is no stats manager, no record for this opponent, or a resign
      // result. The section is only ever switched on here, so in those cases it keeps its earlier
      // active state.
      if (VersusStatsDataManager.instance == null)
      {
         return;
      }
         
      VersusStats versusStat
         = VersusStatsDataManager.instance.GetVersusStatForOpponentRefId(_multiPlayerGame.GetOpponentRefId());

      if (versusStat == null)
      {
         return;
      }

      if (_completionType == MultiPlayerGame.GameCompletionType.WON_BY_RESIGN || 
          _completionType == MultiPlayerGame.GameCompletionType.LOSS_BY_RESIGN)
      {
         return;
      }
         
      versusStatsSection.SetActive(true);
      playerWinGameCount.text = versusStat.PlayerWins.ToString();
      opponentWinGameCount.text = versusStat.OpponentWins.ToString();
   }

   private void SetupProfileImage()
   {
      // Each image is set up only when a profile was found, so a missing profile leaves that image
      // unchanged.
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


   public void CloseButtonClicked()
   {
      SoundController.instance.PlayTapSound();
      
      Track.TrackCounter("dialog", 
         _multiPlayerGame.GameId, 
         "", 
         "game_over", 
         "close", 
         "","",
         "", "");
      
      // Leaves through the screen manager's back handling, while Continue goes straight to the
      // home screen.
      PSScreenManager.BackActionOnFocus();
   }

   public void ContinueButtonClicked()
   {
      SoundController.instance.PlayTapSound();
      
      Track.TrackCounter("dialog", 
         _multiPlayerGame.GameId, 
         "", 
         "game_over", 
         "continue", 
         "","",
         "", "");
      
      UIController.instance.ShowHomeScreen();
   }

   public void RematchButtonClicked()
   {
      SoundController.instance.PlayTapSound();

      // When offline, a tap shows a notification and stops before any tracking or request.
      if (!UIController.instance.CheckForInternet(false))
      {
         GameEvents.RaiseOnInGameNotifTrigger(InGameNotifType.Internet, "You are offline. Please check your internet.");
         return;
      }
      
      // The profile is looked up by the opponent's PlayerId, while the tracking and friend type
      // use GetOpponentRefId. Without a profile the rematch stops silently and nothing is logged.
      ProfileData profileData = ProfileManager.profileManager.GetProfile(_multiPlayerGame.OpponentPlayer.PlayerId);
      if (profileData == null)
      {
         return;
      }
      
      Track.TrackCounter("game", 
         _multiPlayerGame.GameId, 
         "rematch", 
         "game_over", 
         "", "",
         _multiPlayerGame.GetOpponentRefId(), "", "");
      
      Track.TrackCounter("dialog", 
         _multiPlayerGame.GameId, 
         "", 
         "game_over", 
         "rematch", 
         "","",
         "", "");

      string trackingLabel = "rematch";
      string source = "game_over";
      string opponentType = FriendsDataManager.FriendsDataManagerInstance
         .TypeOfFriend(_multiPlayerGame.GetOpponentRefId());

      //Send Rematch request to Server
      MultiPlayerGame.CreateNewGame(profileData, 
                                    MultiPlayerGame.GameType.REMATCH, 
                                    true, trackingLabel, 
                                    source, opponentType);
      // Hides this popup as soon as CreateNewGame returns.
      CheckHide();
   }

   public void ShareButtonClicked()
   {
      SoundController.instance.PlayTapSound();
      
      Track.TrackCounter("dialog", 
         _multiPlayerGame.GameId, 
         "", 
         "game_over", 
         "share", 
         "","",
         "", "");
      
      // The share link is read from PlayerPrefs under CHALLENGE_DYNAMIC_LINK and sent with a fixed
      // invitation message.
      Util.ShareTo(PlayerPrefs.GetString("CHALLENGE_DYNAMIC_LINK"),
         "Can you beat me in a game of Word Bingo?\nDownload now for free! ",
         "", "");
   }

   public void AddFriendClicked()
   {
      
   }
}
