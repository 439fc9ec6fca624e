/*
 * Runs a swipe-driven carousel of instruction screens, each paired by index with an intro text
 * block and a bullet point. OnEnable resets it so only the first screen and text sit at the
 * current points and the first bullet is highlighted. Update reads the first touch and, on a
 * horizontal swipe longer than 50 pixels, calls ShowNextScreen, which tweens the leaving and
 * entering screen, text and bullet colors. The swipeInProgress flag, set there and cleared when
 * the entering text tween ends, keeps swipes from overlapping.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class InstructionsPanel : MonoBehaviour
{
    [Header("Scroll References")]
    public int currentScreen = 0;
    public List<RectTransform> screens = new List<RectTransform>();
    /// <summary>
    /// Screens still ahead wait at nextPoint, the shown one sits at currentPoint, and screens
    /// already passed move to prevPoint.
    /// </summary>
    public RectTransform nextPoint, prevPoint, currentPoint;
    public List<WELREREN.WELRERENImage> bulletPoints = new List<WELREREN.WELRERENImage>();
    public List<RectTransform> introText = new List<RectTransform>();
    public RectTransform nextTextPoint, prevTextPoint, currentTextPoint;
    Vector2 firstTouch;
    Vector2 secondTouch;
    /// <summary>
    /// True from the start of a swipe animation until the entering intro text stops moving, about
    /// 0.35 s (0.1 s delay plus 0.25 s).
    /// </summary>
    bool swipeInProgress;
    public Color highlitedPoint, defaultPoint;

    void Awake()
    {

    }

    void OnEnable()
    {
        InitializeScreen();
    }

    private void InitializeScreen()
    {
        currentScreen = 1;

        // introText and bulletPoints are read with the same index i, so each must have at least as
        // many entries as screens.
        for (int i = 0; i < screens.Count; i++)
        {
            if (i == 0)
            {
                screens[i].gameObject.SetActive(true);
                introText[i].gameObject.SetActive(true);
                screens[i].localPosition = currentPoint.localPosition;
                bulletPoints[i].DOColor(highlitedPoint, 0);
                introText[i].localPosition = currentTextPoint.localPosition;

            }
            else
            {
                screens[i].gameObject.SetActive(false);
                introText[i].gameObject.SetActive(false);
                bulletPoints[i].DOColor(defaultPoint, 0);
                screens[i].localPosition = nextPoint.localPosition;
                introText[i].localPosition = nextTextPoint.localPosition;
            }
        }
    }

    void Update()
    {
        if (Input.touchCount > 0)
        {

            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {

                // Setting both points on Began means a tap with no Moved phase gives zero distance
                // and no swipe.
                firstTouch = secondTouch = Input.GetTouch(0).position;
            }

            if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {

                secondTouch = Input.GetTouch(0).position;
            }

            if (Input.GetTouch(0).phase == TouchPhase.Ended)
            {

                secondTouch = Input.GetTouch(0).position;

                // A finger moving left by more than 50 pixels advances and moving right goes back;
                // e.g. start x 400 and end x 300 gives 100 > 50, so screen 1 becomes 2.
                if (firstTouch.x - secondTouch.x > 50)
                {
                    if (currentScreen < 4 && currentScreen >= 1)
                        ShowNextScreen(true);
                }
                else if (secondTouch.x - firstTouch.x > 50)
                {
                    if (currentScreen > 1 && currentScreen <= 4)
                        ShowNextScreen(false);
                }
            }
        }
    }

    void ShowNextScreen(bool forward)
    {
        if (swipeInProgress == false)
        {
            // Update checks the bounds before calling, so one of the animated branches runs and
            // its text tween clears this flag.
            swipeInProgress = true;
            int ScreenID = currentScreen;
            if (forward){
                if (currentScreen < 4)
                {
                    currentScreen++;
                    if (currentScreen > 1)
                    {
                        // Example: from screen 1, currentScreen becomes 2, so the leaving list
                        // index is 0 and the entering one is 1.
                        ScreenID = currentScreen - 2;
                        int NextScreen = currentScreen - 1;
                        int PreviousScreen = ScreenID;

                        if(screens[NextScreen].GetComponent<WELREREN.WELRERENImage>().sprite == null){
                        }
                        
                        screens[NextScreen].gameObject.SetActive(true);
                        introText[NextScreen].gameObject.SetActive(true);
                        screens[PreviousScreen].DOLocalMove(prevPoint.localPosition, .25f).SetEase(Ease.OutCubic).OnComplete(() => screens[PreviousScreen].gameObject.SetActive(false));
                        screens[NextScreen].DOLocalMove(currentPoint.localPosition, .25f).SetEase(Ease.InCubic);

                        // Text starts moving 0.1 s after the screens, and the leaving text is
                        // hidden once it reaches prevTextPoint.
                        introText[ScreenID].DOLocalMove(prevTextPoint.localPosition, .25f).SetEase(Ease.OutCubic).SetDelay(0.1f).OnComplete(() => introText[ScreenID].gameObject.SetActive(false));
                        introText[NextScreen].DOLocalMove(currentTextPoint.localPosition, .25f).SetEase(Ease.InCubic).SetDelay(0.1f).OnComplete(() => { swipeInProgress = false; });

                        bulletPoints[NextScreen].DOColor(highlitedPoint, .25f);
                        bulletPoints[ScreenID].DOColor(defaultPoint, .25f);
                    }
                }
            }else
            {
                if (currentScreen > 1)
                {
                    // Example: from screen 3, the entering index is 1 and the leaving index is 2;
                    // currentScreen drops to 2 only after the tweens are queued.
                    ScreenID = currentScreen - 2;
                    int PreviousScreen = ScreenID;

                    int NextScreen = currentScreen - 1;

                    screens[PreviousScreen].gameObject.SetActive(true);
                    introText[PreviousScreen].gameObject.SetActive(true);
                    screens[PreviousScreen].DOLocalMove(currentPoint.localPosition, .25f).SetEase(Ease.InCubic);
                    screens[NextScreen].DOLocalMove(nextPoint.localPosition, .25f).SetEase(Ease.OutCubic).OnComplete(() => { screens[NextScreen].gameObject.SetActive(false); });

                    introText[NextScreen].DOLocalMove(nextTextPoint.localPosition, .25f).SetEase(Ease.InCubic).SetDelay(0.1f).OnComplete(() => introText[NextScreen].gameObject.SetActive(false));
                    introText[PreviousScreen].DOLocalMove(currentTextPoint.localPosition, .25f).SetEase(Ease.OutCubic).SetDelay(0.1f).OnComplete(() => { swipeInProgress = false; });

                    bulletPoints[NextScreen].DOColor(defaultPoint, .25f);
                    bulletPoints[PreviousScreen].DOColor(highlitedPoint, .25f);
                    currentScreen--;
                }
            }

        }

        // Runs on every call, including ones ignored because a swipe was already animating.
        Track.TrackCounter("home", "swipe", Util.getCountry(), "", "", "", "", "", "");
    }
}
