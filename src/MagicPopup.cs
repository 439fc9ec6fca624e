using ObsaRioEngine;

/// <summary>
/// Debug screen that opens the debug menu (MainDebugMenu).
/// </summary>
public class MagicPopup : TweenedScreen
{
    /// <summary>
    /// parameters[0], a bool, shows the menu's list of debug panels at once; with false the list
    /// stays hidden until the corner touch toggles it.
    /// </summary>
    public override BaseScreen Initialize(params object[] parameters)
    {
        bool showListScreen = (bool) parameters[0];
        MainDebugMenu.RenderMain = showListScreen;
        MainDebugMenu.DisableAllDebug = !showListScreen;

        return base.Initialize(parameters);
    }
}
