/*
 * Runs a three-page tutorial. Initialize loads one sprite per page from the art bundle, and
 * PostShow resets to page 1. After that the page changes through the next button or through
 * horizontal swipes, which Update polls every frame. Every path ends in ShowScreen, which sets the
 * art, description and button label from screenIndex and then refreshes the page indicators. On
 * the last page the next button goes to the home screen instead of advancing, and skip does the
 * same from any page.
 */
using System.Collections.Generic;
using ObsaRioEngine;
using WELREREN;
using UnityEngine;

public class HowToPlayScreen : TweenedScreen
{
    [SerializeField] private WELRERENImage screenArt;

    [SerializeField] private WELRERENText description;
    [SerializeField] private WELRERENText buttonText;


    /// <summary>
    /// Indexed by page minus one. Both lists need at least MAX_SCREEN_COUNT entries, and
    /// inActiveIndicators must be at least as long as activeIndicators, because SetIndicators walks
    /// them in step.
    /// </summary>
    [SerializeField] private List<GameObject> activeIndicators;
    [SerializeField] private List<GameObject> inActiveIndicators;


    private Sprite screen1;
    private Sprite screen2;
    private Sprite screen3;

    private Vector2 touchPosition1; // the starting position of the swipe
    private Vector2 touchPosition2; // the ending position of the swipe
    /// <summary>
    /// 1-based page number, kept within 1..MAX_SCREEN_COUNT; ShowScreen resets any other value to
    /// 1.
    /// </summary>
    private int screenIndex;

    private const int MAX_SCREEN_COUNT = 3;
    /// <summary>
    /// Minimum horizontal finger travel, in touch-position pixels, before a release counts as a
    /// swipe.
    /// </summary>
    private const int TOUCH_THRESHOLD = 50;


    private const string SCREEN_1_SPRITE = "how_to_play_1";
    private const string SCREEN_2_SPRITE = "how_to_play_2";
    private const string SCREEN_3_SPRITE = "how_to_play_3";

    private const string DESCRIPTION_2 = "Use SWAP to replace letters and raise your score";
    private const string DESCRIPTION_1 = "Play words to get maximum points on the board";
    private const string DESCRIPTION_3 = "To win 100 extra points, leave no tile blank!";

    private const string NEXT_BUTTON_TEXT = "NEXT";
    private const string DONE_BUTTON_TEXT = "LET’S GO!";
    

    public override BaseScreen Initialize(params object[] parameters)
    {
        screen1 = (Sprite)WordOnAssetLoader.LoadAsset(screen1, PSAssetLoader.AssetTypes.ASSET_TYPE_SPRITE, SCREEN_1_SPRITE, assetBundleName:"artbundle");
        screen2 = (Sprite)WordOnAssetLoader.LoadAsset(screen2, PSAssetLoader.AssetTypes.ASSET_TYPE_SPRITE, SCREEN_2_SPRITE, assetBundleName:"artbundle");
        screen3 = (Sprite)WordOnAssetLoader.LoadAsset(screen3, PSAssetLoader.AssetTypes.ASSET_TYPE_SPRITE, SCREEN_3_SPRITE, assetBundleName:"artbundle");

        return base.Initialize(parameters);
    }

    public override void PostShow()
    {
        base.PostShow();
        // Reset on every show so the tutorial always starts on the first page.
        screenIndex = 1;
        ShowScreen();
    }


    void Update()
    {
        DetectSwipeAndPerformAction();
    }

    public void NextButtonClicked()
    {
        // The last page's button reads LET'S GO!, so pressing it there leaves the tutorial instead
        // of advancing.
        if (screenIndex == MAX_SCREEN_COUNT)
        {
            UIController.instance.ShowHomeScreen();
        }
        else
        {
            NextScreen();
        }
    }

    public void SkipButtonClicked()
    {
        UIController.instance.ShowHomeScreen();
    }

    void NextScreen()
    {
        // Clamped at the last page: the index stays at 3 and ShowScreen just redraws the same
        // page.
        if (screenIndex >= 1 && screenIndex < MAX_SCREEN_COUNT)
        {
            screenIndex++;
        }

        ShowScreen();
    }

    void PreviousScreen()
    {
        // Clamped at the first page: swiping back on page 1 keeps the index at 1 and redraws it.
        if (screenIndex <= MAX_SCREEN_COUNT && screenIndex > 1)
        {
            screenIndex--;
        }

        ShowScreen();
    }


    void ShowScreen()
    {
        switch (screenIndex)
        {
            case 1:
                screenArt.sprite = screen1;
                description.text = DESCRIPTION_1;
                buttonText.text = NEXT_BUTTON_TEXT;
                break;
            case 2:
                screenArt.sprite = screen2;
                description.text = DESCRIPTION_2;
                buttonText.text = NEXT_BUTTON_TEXT;

                break;
            case 3:
                screenArt.sprite = screen3;
                description.text = DESCRIPTION_3;
                buttonText.text = DONE_BUTTON_TEXT;
                break;
            // An unexpected index falls back to page 1 and corrects screenIndex, so SetIndicators
            // gets a valid index.
            default:
                screenArt.sprite = screen1;
                description.text = DESCRIPTION_1;
                buttonText.text = NEXT_BUTTON_TEXT;
                screenIndex = 1;
                break;
        }

        SetIndicators(screenIndex);
    }


    void SetIndicators(int index)
    {
        // Turns every page indicator off first and then lights only the current one. For example,
        // index 2 enables element 1 of activeIndicators and hides element 1 of inActiveIndicators.
        for (int i = 0; i < activeIndicators.Count; i++)
        {
            activeIndicators[i].SetActive(false);
            inActiveIndicators[i].SetActive(true);
        }

        inActiveIndicators[index - 1].SetActive(false);
        activeIndicators[index - 1].SetActive(true);
    }


    void DetectSwipeAndPerformAction()
    {
        // Only the first touch is tracked. Began sets both positions to the same point, so a tap
        // without movement gives zero distance and no page change.
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                touchPosition1 = touchPosition2 = Input.GetTouch(0).position;
            }

            if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                touchPosition2 = Input.GetTouch(0).position;
            }

            if (Input.GetTouch(0).phase == TouchPhase.Ended)
            {
                touchPosition2 = Input.GetTouch(0).position;

                // A swipe toward smaller x goes forward and one toward larger x goes back. For
                // example, start x 400 and end x 300 differ by 100, which exceeds 50, so
                // NextScreen runs. A difference of 50 or less in either direction does nothing.
                if (touchPosition1.x - touchPosition2.x > TOUCH_THRESHOLD)
                {
                    NextScreen();
                }
                else if (touchPosition2.x - touchPosition1.x > TOUCH_THRESHOLD)
                {
                    PreviousScreen();
                }
            }
        }
    }
}
