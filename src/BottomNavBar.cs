using WELREREN;
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class is mainly used for abstracting UI.
/// </summary>
public class BottomNavBar : MonoBehaviour
{
    private readonly Vector3 ROTATED_VECTOR = new Vector3(0, 0, PLUS_ICON_ROTATED_VALUE);
    const float PLUS_ICON_NORMAL_VALUE = 0F;
    const float PLUS_ICON_ROTATED_VALUE = 45F;
    const float TIME_TO_ROTATE_CREATE_ICON = 0.5F;

    [Space]
    [Header("GAMEOBJECT REFERENCES")]
    [SerializeField] private GameObject createButtonIcon;
    [SerializeField] private WELRERENGradient createButtonWELRERENGradient;
    [SerializeField] private BottomPanelButton gamesButton;
    [SerializeField] private BottomPanelButton questsButton;
    [SerializeField] private BottomPanelButton friendsButton;
    [SerializeField] private BottomPanelButton storeButton;

    private ObsaRioEngine.BaseScreen currentScreen;
    private bool createButtonRotationInProgress = false;
    private float createButtonEulerAngle = 0.0F;
    private bool createButtonClicked = false;
    private bool bottomNavBarInitialised = false;

    /// <summary>
    /// Public function which is used to initialize the bottom navbar based on the current screen.
    /// </summary>
    /// <param name="args"></param>
    public void Init(params object[] args)
    {
        currentScreen = (ObsaRioEngine.BaseScreen)args[0];

        bool showNavBar = currentScreen is HomeScreen 
            || currentScreen is StoreScreen 
            || currentScreen is FriendScreen 
            || currentScreen is CreateScreen 
            || currentScreen is QuestCenterScreen;

        // The nav bar is hidden on the store when it was opened from the gameboard, even though
        // the store is otherwise one of the nav screens.
        if (currentScreen is StoreScreen && ScreenManager.PreviousScreenType == typeof(GameboardScreen))
        {
            showNavBar = false;
        }

        if (showNavBar)
        {
            // The flag is never set true in the shown code, so this reset runs on every Init that
            // shows the bar.
            if (!bottomNavBarInitialised)
            {
                SetAllButtonsToEnableState();
            }

            gameObject.SetActive(true);

            // Called after SetActive so the button and tween changes apply to an active object.
            ToggleButtonBasedOnScreen(args[0]);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Function which enables all the buttons in the navbar
    /// </summary>
    private void SetAllButtonsToEnableState()
    {
        SetFriendsButtonState(true);
        SetGamesButtonState(true);
        SetStoreButtonState(true);
        SetQuestsButtonState(true);
    }

    /// <summary>
    /// Function which will toggle the button state based on the screen.
    /// </summary>
    /// <param name="args">screen which we are at</param>
    private void ToggleButtonBasedOnScreen(params object[] args)
    {
        // Every tab is re-enabled first so only the current screen's tab ends up disabled; without
        // this the tab from the previous screen would stay disabled.
        SetFriendsButtonState(true);
        SetGamesButtonState(true);
        SetStoreButtonState(true);
        SetQuestsButtonState(true);

        if (args[0] is FriendScreen)
        {
            SetFriendsButtonState(false);
        }
        else if (args[0] is HomeScreen)
        {
            SetGamesButtonState(false);
        }
        else if (args[0] is StoreScreen)
        {
            SetStoreButtonState(false);
        }
        else if (args[0] is QuestCenterScreen)
        {
            SetQuestsButtonState(false);
        }

        // Checked separately from the tab chain because the create screen has no tab of its own
        // and only drives the rotating plus icon.
        if (args[0] is CreateScreen)
        {
            SetCreateGameButtonState(true);
        }
        else
        {
            SetCreateGameButtonState(false);
        }
    }

    /// <summary>
    /// Function which is used to toggle the state of the Friends button.
    /// </summary>
    /// <param name="value">value by which we want to update the button</param>
    private void SetFriendsButtonState(bool value)
    {
        friendsButton.ToggleButton(value);
    }

    /// <summary>
    /// Function which is used to toggle the state of the Quests button.
    /// </summary>
    /// <param name="value">value by which we want to update the button</param>
    private void SetQuestsButtonState(bool value)
    {
        questsButton.ToggleButton(value);
    }

    /// <summary>
    /// Function which is used to toggle the state of the Games button.
    /// </summary>
    /// <param name="value">value by which we want to update the button</param>
    private void SetGamesButtonState(bool value)
    {
        gamesButton.ToggleButton(value);
    }

    /// <summary>
    /// Function which is used to toggle the state of the store button.
    /// </summary>
    /// <param name="value">value by which we want to update the button</param>
    private void SetStoreButtonState(bool value)
    {
        storeButton.ToggleButton(value);
    }

    /// <summary>
    /// Updates the state of the Create Button
    /// </summary>
    /// <param name="value">Value which is used to set the state</param>
    private void SetCreateGameButtonState(bool value)
    {
        // The current z angle is read from the transform instead of being tracked, so a tween that
        // has been interrupted is judged by where the icon actually is.
        createButtonEulerAngle = createButtonIcon.transform.localRotation.eulerAngles.z;

        if (value)
        {
            // The icon only rotates from the plus position (0) to 45 degrees, and never while
            // another rotation is running; repeat calls during the 0.5 second tween do nothing.
            if (Mathf.Approximately(createButtonEulerAngle, PLUS_ICON_NORMAL_VALUE) && !createButtonRotationInProgress)
            {
                createButtonRotationInProgress = true;
                createButtonWELRERENGradient.m_Color1_In_Palette = new WELRERENColorInPalette(WELRERENColorType.Gradients1, WELRERENIndexInPalette._23);
                createButtonWELRERENGradient.m_Color2_In_Palette = new WELRERENColorInPalette(WELRERENColorType.Gradients1, WELRERENIndexInPalette._24);
                createButtonWELRERENGradient.OnThemedSetup();

                createButtonIcon.transform.DORotate(ROTATED_VECTOR, TIME_TO_ROTATE_CREATE_ICON).OnComplete(() =>
                {
                    // The click lock taken in CreateButtonClicked is held until the rotation it
                    // started finishes.
                    createButtonClicked = false;
                    createButtonRotationInProgress = false;
                });
            }
        }
        else
        {
            // Any angle other than 0 counts as rotated, so a partly turned icon is still sent back
            // to 0.
            if (!Mathf.Approximately(createButtonEulerAngle, PLUS_ICON_NORMAL_VALUE) && !createButtonRotationInProgress)
            {
                createButtonRotationInProgress = true;
                createButtonWELRERENGradient.m_Color1_In_Palette = new WELRERENColorInPalette(WELRERENColorType.Gradients1, WELRERENIndexInPalette._25);
                createButtonWELRERENGradient.m_Color2_In_Palette = new WELRERENColorInPalette(WELRERENColorType.Gradients1, WELRERENIndexInPalette._26);
                createButtonWELRERENGradient.OnThemedSetup();

                createButtonIcon.transform.DORotate(Constants.VECTOR3_ZERO, TIME_TO_ROTATE_CREATE_ICON).OnComplete(() =>
                {
                    createButtonClicked = false;
                    createButtonRotationInProgress = false;
                });
            }
        }
    }
    #region CLICK_HANDLERS

    public void GamesButtonClicked()
    {
        PSScreenManager.ShowScreen<HomeScreen>();
    }

    public void QuestsButtonClicked()
    {
        UIController.instance.ShowToaster("Quests will be available soon", Toaster.Type.INFO);
    }

    public void FriendsButtonClicked()
    {
        PSScreenManager.ShowScreen<FriendScreen>();
    }

    public void StoreButtonClicked()
    {
        PSScreenManager.ShowScreen<StoreScreen>(false, "footer");
    }

    /// <summary>
    /// Function which is triggered when the Create button is clicked. 
    /// </summary>
    public void CreateButtonClicked()
    {
        // A click is ignored while the previous one's rotation is still pending.
        if (createButtonClicked)
        {
            return;
        }

        createButtonClicked = true;

        // A second press while the create screen is on top acts as back, closing it instead of
        // opening another one.
        if (PSScreenManager.IsTopTweenedScreenOfType(typeof(CreateScreen)))
        {
            PSScreenManager.BackActionOnFocus();
        }
        else
        {
            PSScreenManager.ShowScreen<CreateScreen>();
        }

        // A click that started no rotation has nothing pending, so the next click is taken.
        if (!createButtonRotationInProgress)
        {
            createButtonClicked = false;
        }
    }
    #endregion
}
