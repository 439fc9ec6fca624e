/*
 * Builds the more-games popup list once it is shown: one card per your-move game, then a
 * match-of-the-day card if there is one, then the instant-game panel moved to the end. Card
 * prefabs load from the asset bundle on first use and stay cached in fields. A static click event,
 * subscribed in Awake and removed in OnDestroy, lets any card close the popup through the
 * back-button path before it opens a game. The bottom HUD's more-games control is hidden while the
 * popup is enabled and shown again when the close animation starts.
 */
using DG.Tweening;
using ObsaRioEngine;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameboardMoreGamesPopup : PopupScreen
{
    // #########################################################################

    [Space]
    [Header("FOR ANIMATION ")]
    [SerializeField] Image backgroundImage;
    [SerializeField] GameObject panel;

    [Space]
    [Header("GAMEOBJECT REFERENCES")]
    [SerializeField] Transform scrollContent;
    [SerializeField] GameObject instantGamePanel;


    [Space]
    [Header("PREFAB REFERENCES")]
    GameObject moreGamesYourPanelPrefab;
    GameObject moreGamesAcceptDeclinePrefab;
    GameObject moreGamesMotdPanelPrefab;

    private readonly string YOUR_MOVE_PREFAB = "MoreGameYourMovePanel";
    private readonly string ACCEPT_DECLINE_MOVE_PREFAB = "MoreGameAcceptDeclineMovePanel";
    private readonly string MOTD_PRFAB = "MoreGamesMotdPanel";

    MultiplayerGameDataManager mpGameDataManager;

    /// <summary>
    /// The prefab loads only while the cached field is null, so later reads reuse the same asset;
    /// the other two getters work the same way with their own prefab names.
    /// </summary>
    public GameObject MoreGamesYourPanelPrefabGetter
    {
        get
        {
            if (moreGamesYourPanelPrefab == null)
            {
                moreGamesYourPanelPrefab = (GameObject)WordOnAssetLoader.LoadAsset(moreGamesYourPanelPrefab,
                                                                            PSAssetLoader.AssetTypes.ASSET_TYPE_GAMEOBJECT,
                                                                            YOUR_MOVE_PREFAB,
                                                                            "prefabbundle");
            }

            return moreGamesYourPanelPrefab;
        }
    }

    public GameObject MoreGamesAcceptDeclinePrefabGetter
    {
        get
        {
            if (moreGamesAcceptDeclinePrefab == null)
            {
                moreGamesAcceptDeclinePrefab = (GameObject)WordOnAssetLoader.LoadAsset(moreGamesAcceptDeclinePrefab,
                                                                            PSAssetLoader.AssetTypes.ASSET_TYPE_GAMEOBJECT,
                                                                            ACCEPT_DECLINE_MOVE_PREFAB,
                                                                            "prefabbundle");

            }

            return moreGamesAcceptDeclinePrefab;
        }
    }

    public GameObject MoreGamesMotdPrefabGetter
    {
        get
        {
            if (moreGamesMotdPanelPrefab == null)
            {
                moreGamesMotdPanelPrefab = (GameObject)WordOnAssetLoader.LoadAsset(moreGamesMotdPanelPrefab,
                                                                            PSAssetLoader.AssetTypes.ASSET_TYPE_GAMEOBJECT,
                                                                            MOTD_PRFAB,
                                                                            "prefabbundle");

            }

            return moreGamesMotdPanelPrefab;
        }
    }

    /// <summary>
    /// Static, so cards can raise it without a reference to the popup; each instance adds its
    /// handler in Awake and removes it in OnDestroy, so the delegate never keeps calling a
    /// destroyed popup.
    /// </summary>
    public static Action OnMoreGamesMovePanelClicked;

    public static void RaiseOnMoreGamesMovePanelClicked()
    {
        OnMoreGamesMovePanelClicked?.Invoke();
    }

    #region WELREREN_METHODS

    private void Awake()
    {
        mpGameDataManager = MultiplayerGameDataManager.instance;
        // A card click closes the popup through HardwareBackButtonPressed, so it logs the same
        // close event as the back button.
        OnMoreGamesMovePanelClicked += HardwareBackButtonPressed;
    }

    private void OnEnable()
    {
        GameboardBottomHud.RaiseOnMoreGamesPanelShow(false);
    }

    public override void IntroAnimation()
    {
        base.IntroAnimation();
        AnimationManager.instance.AnimateSlideupPopupNew(panel, backgroundImage);
    }

    public override void OutroAnimation(Action outroCallback)
    {
        var tween = AnimationManager.instance.CloseSlideupPopupNew(panel, backgroundImage);
        GameboardBottomHud.RaiseOnMoreGamesPanelShow(true);
        // DOTween's OnKill runs when the tween finishes or is killed early, so the caller's
        // callback fires even if the close animation is cut short.
        tween.OnKill(() =>
        {
            outroCallback?.Invoke();
        });
    }

    public override void PostShow()
    {
        base.PostShow();
        MakePanels();
    }

    #endregion

    // #########################################################################

    private void MakePanels()
    {
        if (MultiplayerGameDataManager.instance.MpGameIdDictionary.ContainsKey(MultiplayerGameDataManager.MpListType.YOUR_MOVE))
        {
            // The loop walks a copy of the your-move list with its count fixed beforehand, so it
            // works on a snapshot of the dictionary's list.
            List<MultiPlayerGame> listMpGames = new List<MultiPlayerGame>(mpGameDataManager.MpGameDictionary[MultiplayerGameDataManager.MpListType.YOUR_MOVE]);
            int count = listMpGames.Count;
            for (int i = 0; i < count; i++)
            {
                CreateMpGamePanel(listMpGames[i]);
            }
        }

        // Cards are appended to the scroll content in creation order, so the match-of-the-day card
        // follows the game cards.
        MatchOfTheDay motd = MatchOfTheDay.Instance.GetMatchOfTheDay();
        if(motd != null)
        {
            CreateMpGamePanel(motd);
        }
        // Passing false keeps the panel's local position, rotation and scale instead of its world
        // ones, and making it the last sibling puts it after every card created above.
        instantGamePanel.transform.SetParent(scrollContent, false);
        instantGamePanel.transform.SetAsLastSibling();
    }

    // #########################################################################

    private void CreateMpGamePanel(params object[] args)
    {
        // The prefab depends on the runtime type of the first argument; for a game, only the
        // accept/decline panel type gets the accept/decline prefab and every other type gets the
        // your-move prefab.
        MovePanelType movePanelType = MultiPlayerGame.GetMovePanelTypeFromMpGame(args);
        GameObject prefabToUse = null;

        if (args[0] is MatchOfTheDay)
        {
            prefabToUse = MoreGamesMotdPrefabGetter;
        }
        else if (args[0] is MultiPlayerGame)
        {
            prefabToUse = movePanelType == MovePanelType.AcceptDeclinePanel
                ? MoreGamesAcceptDeclinePrefabGetter: MoreGamesYourPanelPrefabGetter;
        }
        // The clone is placed directly under the scroll content in local coordinates, and the
        // whole argument array is passed on to the card's Init.
        GameObject clone = Instantiate(prefabToUse, scrollContent, false);
        MovePanel movePanel = clone.GetComponent<MovePanel>();
        movePanel.Init(args);
    }

    // #########################################################################

    public void InstantGamePanelClicked()
    {
        Track.TrackCounter("dialog", "", "", "next_game", "instant_game", "", "", "", "");
        MultiplayerGameDataManager.instance.CreateNewInstantGame();
    }

    public override void HardwareBackButtonPressed()
    {
        // This close counter is logged both for the hardware back button and for card clicks that
        // arrive here through the static event.
        Track.TrackCounter("dialog", "", "", "next_game", "close", "", "", "", "");
        base.HardwareBackButtonPressed();
    }

    // #########################################################################

    private void OnDestroy()
    {
        OnMoreGamesMovePanelClicked -= HardwareBackButtonPressed;
    }
}
