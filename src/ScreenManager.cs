/*
 * Game-specific screen manager built on PSScreenManager. At Awake it registers itself as the
 * static instance, makes HomeScreen the home screen, and fits the root canvas scaler to the
 * device's aspect ratio. Screen and popup requests choose the asset bundle from the static
 * isFtueRunning flag before handing off to the base manager, and each screen change that returns a
 * screen is announced through ObsaRioGameEvents.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using ObsaRioEngine;

public class ScreenManager : PSScreenManager
{
    /// <summary>
    /// Read on every screen or popup request to choose between the FTUE bundle and the regular one.
    /// </summary>
    public static bool isFtueRunning = false;

    private static ScreenManager instance;
    public static ScreenManager Instance => instance;

    private RectTransform canvasRectTransform;

    public override void Awake()
    {
        base.Awake();
        instance = this;

        HomeScreenType = typeof(HomeScreen);

        SetRootCanvasSize();
    }

    private void SetRootCanvasSize()
    {
        canvasRectTransform = GetScreenRootCanvasRectTransform();
        float aspectRatio = (float) Screen.width / Screen.height;
        // 0.5625 is 9/16. Screens taller than 9:16, such as 1125x2436 (about 0.46), match width,
        // while wider ones, such as 1536x2048 (0.75), match height.
        if (aspectRatio <= 0.5625f)
        {
            //fit to width
            //For iPhone X screen
            canvasRectTransform.GetComponent<CanvasScaler>().matchWidthOrHeight = 0;
        }
        else
        {
            //fit to height
            //For iPad screen
            canvasRectTransform.GetComponent<CanvasScaler>().matchWidthOrHeight = 1;
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
    }

    protected override Transform GetParenForPopup(Type popupScreenType)
    {
        return base.GetParenForPopup(popupScreenType);
    }

    public override void ShowHomeScreen()
    {
        ShowScreen<HomeScreen>();
    }

    public override BaseScreen ShowInternalScreen(Type baseScreenType, params object[] parameters)
    {
        // Set on the shared field before handing off, so the base call sees the bundle name for
        // the current flow.
        ASSET_BUNDLE_NAME = isFtueRunning ? "ftuebundle" : "screenbundle";
        var baseScreen = base.ShowInternalScreen(baseScreenType, parameters);
        // Only a non-null result raises the screen-changed event.
        if (baseScreen != null)
        {
            ObsaRioGameEvents.RaiseOnSuccessfullyScreenChanged(baseScreen);
        }

        return baseScreen;
    }

    public override BaseScreen ShowInternalPopup(Type baseScreenType, params object[] parameters)
    {
        ASSET_BUNDLE_NAME = isFtueRunning ? "ftuebundle" : "screenbundle";
        return base.ShowInternalPopup(baseScreenType, parameters);
    }

    private void CheckAndShowBannerAd(string unUsedAdIdVariable = "")
    {
        // intentionally left blank
    }

    public static void RefreshBannerAds(int alternateCurrentScreen = -1)
    {
        // intentionally left blank
    }

    public RectTransform GetScreenRootCanvasRectTransform()
    {
        // Returns tweenedCanvas's own RectTransform when it is the root canvas, and otherwise the
        // RectTransform of its root canvas, so callers get the top-level canvas either way.
        var canvas = tweenedCanvas.GetComponent<Canvas>();
        if (canvas.isRootCanvas)
            return tweenedCanvas.GetComponent<RectTransform>();
        return canvas.rootCanvas.GetComponent<RectTransform>();
    }

    protected override void ShowQuitGamePopup()
    {
        Debug.LogError("Will show the quit game popup");
        base.ShowQuitGamePopup();
        ShowPopup<QuitGamePopup>();
    }

    /// <summary>
    /// The second-to-last history entry, which is the screen shown before the current one, or null
    /// when the history has fewer than two entries.
    /// </summary>
    public static Type PreviousScreenType =>
        ScreenHistory.Count > 1 ? ScreenHistory[ScreenHistory.Count - 2].ScreenType : null;

    public override void Start()
    {
        base.Start();
    }
}
