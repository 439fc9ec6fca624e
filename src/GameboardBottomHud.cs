/*
 * Drives the bottom bar of the game board: the shuffle, recall, swap, more-games and options
 * buttons. It listens to board screen events to store the current game and reset the buttons. A
 * static tile-placed event switches it between shuffle and recall, and another static event hides
 * or shows the whole bar. Button clicks mostly forward to GameboardScreen raise methods or open
 * popups.
 */
using ObsaRioEngine;
using StateMachine;
using UnityEngine;

public class GameboardBottomHud : MonoBehaviour
{
   //public delegates and events
   public delegate void OnTilePlaced(params object[] args);
   /// <summary>
   /// Static, so every live instance receives placements. RaiseOnTilePlaced passes its argument
   /// array straight through.
   /// </summary>
   public static OnTilePlaced onTilePlaced;

   [Space][Header("GAMEOBJECT_REFERENCES")]
   [SerializeField]
   private GameObject shuffleButton;

   [SerializeField] private GameObject recallButton;

   [SerializeField] private GameObject swapButton;

   [SerializeField] private GameObject moreGamesButton;

   #region CachedVariable

   private MultiPlayerGame mpGame;

   /// <summary>
   /// Private and static, so other code reaches it only through RaiseOnMoreGamesPanelShow.
   /// </summary>
   private static System.Action<bool> OnMoreGamesPanelShow;
   #endregion

   public static void RaiseOnTilePlaced(params object[] args)
   {
      onTilePlaced?.Invoke(args);
   }

   public static void RaiseOnMoreGamesPanelShow(bool showBottomHud)
   {
      OnMoreGamesPanelShow?.Invoke(showBottomHud);
   }

   /// <summary>
   /// These subscriptions do not depend on the enabled state, so the handlers still run while the
   /// bar is inactive. That lets ToggleBottomHUD switch the bar back on after hiding it.
   /// </summary>
   private void Awake()
   {
      GameboardScreen.onSuccessfullScreenInitialized += Init;

      onTilePlaced += CheckForShuffleRecallStatus;

      OnMoreGamesPanelShow += ToggleBottomHUD;
      
      GameboardScreen.onSuccessfullWordPlayed += Init;
   }

   private void Init(params object[] args)
   {
      // A call without a game keeps the previously stored one. InitUI dereferences mpGame, so the
      // first call must carry a MultiPlayerGame.
      if(args.Length>0 && args[0] is MultiPlayerGame)
      {
         mpGame = (MultiPlayerGame)args[0];
      }
      
      InitUI();
   }

   private void CheckForShuffleRecallStatus(params object[] args)
   {
      // The match succeeds only when a TileRackSlot[] is passed as the params array itself, which
      // array covariance allows. Slots passed one by one arrive in a plain object[] and are
      // ignored. For example, slots empty, filled, empty find a filled slot, so shuffle hides and
      // recall shows. All empty does the reverse.
      if (args is TileRackSlot[] tileRackSlots)
      {
         bool recallStatus = false;
         for (int i = 0; i < tileRackSlots.Length; i++)
         {
            if (!tileRackSlots[i].IsEmpty)
            {
               recallStatus = true;
               break;
            }
         }
         
         ToggleShuffleButton(!recallStatus);
         
         ToggleRecallButton(recallStatus);
      }
   }

   private void ToggleShuffleButton(bool showButton)
   {
      shuffleButton.SetActive(showButton);
   }

   private void ToggleRecallButton(bool showButton)
   {
      recallButton.SetActive(showButton);
   }

   private void InitUI()
   {
      // Starts from the empty-rack state, the same result CheckForShuffleRecallStatus gives when
      // no slot is filled.
      ToggleRecallButton(false);
      ToggleShuffleButton(true);
      
      CheckAndShowSwapButton();
      
      CheckAndShowMoreGamesButton();
   }

   private void CheckAndShowSwapButton()
   {
      // Swap shows only in PlayerTurnState. SwapButton is notified with the game whether or not
      // the button is shown.
      swapButton.SetActive(mpGame.CurrentPlayer.GameStatus==StateMachineManager.GameStates.PlayerTurnState);
      SwapButton.RaiseOnSwapButtonShown(mpGame);
   }

   private void CheckAndShowMoreGamesButton()
   {
      // More games shows in WaitForTurnState or BotTurnState and is hidden in every other state.
      moreGamesButton.SetActive(mpGame.CurrentPlayer.GameStatus==StateMachineManager.GameStates.WaitForTurnState ||
                                mpGame.CurrentPlayer.GameStatus== StateMachineManager.GameStates.BotTurnState);
   }

   public void OptionsButtonClicked()
   {
      Track.TrackCounter("game", 
                         mpGame.GameId, 
                         "more", "", "","",
                         mpGame.GetOpponentRefId(), "", "");
      
      // The popup gets the state machine's currently played game, not the stored mpGame.
      PSScreenManager.ShowPopup<GameboardOptionsPopup>(StateMachineManager.Instance.CurrentlyPlayedGame);
   }

   public void SwapButtonClicked()
   {
      GameboardScreen.RaiseOnSwapClicked();
   }

   public void ShuffleButtonClicked()
   {
      GameboardScreen.RaiseOnShuffleClicked();
   }

   public void RecallButtonClicked()
   {
      GameboardScreen.RaiseOnRecallClicked();
   }

   public void MoreGamesButtonClicked()
   {
      Track.TrackCounter("game", 
         mpGame.GameId, 
         "next_game", "", "","","","", "");
      
      PSScreenManager.ShowPopup<GameboardMoreGamesPopup>();
   }

   private void ToggleBottomHUD(bool showBottomHUD)
   {
      gameObject.SetActive(showBottomHUD);
   }

   /// <summary>
   /// The events are static and outlive this object, so each subscription made in Awake is removed
   /// here to stop calls into a destroyed component.
   /// </summary>
   private void OnDestroy()
   {
      onTilePlaced -= CheckForShuffleRecallStatus;
      GameboardScreen.onSuccessfullScreenInitialized -= Init;
      OnMoreGamesPanelShow -= ToggleBottomHUD;
      GameboardScreen.onSuccessfullWordPlayed -= Init;
   }
}
