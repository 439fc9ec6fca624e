/// <summary>
/// Bridge to the phone's status bar. The native side is not here, so each call only records what
/// was asked for.
/// </summary>
public static class StatusBarManager
{
    public enum UIStatusBarAnimation
    {
        UIStatusBarAnimationSlide
    }

    public enum UIStatusBarStyle
    {
        UIStatusBarStyleLightContent
    }

    public static UIStatusBarAnimation Animation { get; private set; }
    public static UIStatusBarStyle Style { get; private set; }
    public static bool IsShown { get; private set; }

    public static void BarAnim(UIStatusBarAnimation animation)
    {
        Animation = animation;
    }

    public static void BarStyle(UIStatusBarStyle style)
    {
        Style = style;
    }

    public static void Show(bool show)
    {
        IsShown = show;
    }
}
