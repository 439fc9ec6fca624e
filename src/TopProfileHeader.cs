/*
 * Header bar with the player's picture, the coin counter, and either a settings or a back button,
 * reachable through a static instance set in Awake. Screens call Init with themselves. The header
 * shows only for the home, store, create, quest and friend screens; for those it trims the
 * screen's top edge and enables the parent's image. InitUI also runs whenever the profile-loaded
 * event is raised, refreshing the picture, coins and button choice.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class TopProfileHeader : MonoBehaviour
{
    [Space]
    [Header("GAMEOBJECT_REFERENCES")]
    [SerializeField] private ProfileImage _profileImage;
    [SerializeField] private CoinsCounter coinsCounter;
    [SerializeField] private GameObject backButton;
    [SerializeField] private GameObject settingsButton;
    public static TopProfileHeader instance;

    public CoinsCounter CoinsCounter { get => coinsCounter; }
    public static System.Action onSuccessfulProfileLoaded;
    private ObsaRioEngine.BaseScreen currentScreen;

    public static void RaiseOnSuccessfulProfileLoaded()
    {
        onSuccessfulProfileLoaded?.Invoke();
    }

    private void Awake()
    {
        instance = this;
        onSuccessfulProfileLoaded += InitUI;
    }

    public void Init(params object[] args)
    {
        // args[0] must be a BaseScreen, since the cast throws for any other type. It is stored
        // even when the header ends up hidden.
        currentScreen = (ObsaRioEngine.BaseScreen) args[0];

        bool enableHeader = args[0] is HomeScreen || args[0] is StoreScreen || args[0] is CreateScreen || args[0] is QuestCenterScreen || args[0] is FriendScreen;

        if (enableHeader)
        {
            AdjustScreenSize(currentScreen);
            gameObject.SetActive(true);
            InitUI();
            transform.parent.GetComponent<Image>().enabled = true;
        }
        else
        {
            transform.parent.GetComponent<Image>().enabled = false;
            gameObject.SetActive(false);
        }
    }

    private void AdjustScreenSize(ObsaRioEngine.BaseScreen screen)
    {
        // Pulls the screen's top edge down by 191 units and resets its bottom offset to zero.
        screen.GetComponent<RectTransform>().offsetMax = new Vector2(0, -191f);
        screen.GetComponent<RectTransform>().offsetMin = Constants.VECTOR3_ZERO;
    }

    private void InitUI()
    {
        _profileImage.Setup(ProfileManager.profileManager.GetProfile(User.UserInstance.SyncId, false), false);
        coinsCounter.Init();
        
        CheckAndShowSettingOrBackButton();
    }

    private void CheckAndShowSettingOrBackButton()
    {
        // The back button appears only on the store when the previous screen was the gameboard. If
        // the event fires before Init, currentScreen is null and the settings button is shown.
        bool showBackButton = currentScreen is StoreScreen && ScreenManager.PreviousScreenType == typeof(GameboardScreen);
        backButton.SetActive(showBackButton);
        settingsButton.SetActive(!showBackButton);
    }

    public void OpenSettingsScreen()
    {
        SoundController.instance.PlayTapSound();
        Track.TrackCounter("main", "footer", "game", "settings", "", "", "", "", "");
        PSScreenManager.ShowPopup<SettingsScreen>();
    }

    public void ViewProfileScreen()
    {
        SoundController.instance.PlayTapSound();
        Track.TrackCounter("main", "footer", "game", "profile", "", "", "", "", "");
        PSScreenManager.ShowScreen<ProfileScreen>();
    }

    public void BackButtonClicked()
    {
        SoundController.instance.PlayTapSound();
        PSScreenManager.BackActionOnFocus();
    }

    private void OnDestroy()
    {
        // Removes the handler so that raising the event after destruction does not call InitUI on
        // a destroyed header.
        onSuccessfulProfileLoaded -= InitUI;
    }
}
