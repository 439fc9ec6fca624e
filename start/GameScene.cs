// The host's part of the game's scene: the root objects with the components that the scripts
// expect awake and never create themselves (the managers' host, the asset loader, the screen
// manager and its canvases, the UI controller, sound, in-game banners, the debug menu, the
// camera). Unset references are wired to blank objects, as the editor would have.
using System.Reflection;
using ObsaRioEngine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds the game's root objects inactive, adds their components and writes private fields by name
/// through reflection, then activates the roots so each component wakes with its references already
/// in place. Root makes each top-level object inactive and kept across scene loads; Child hangs
/// objects under it, so they stay dormant with their root. Set writes one field on the type that
/// declares it. References are filled and fields set before any root is activated; activation then
/// follows the array's order.
/// </summary>
public static class GameScene
{
    public static void Build()
    {
        Player.UseThisThread();

        var camera = Root("Main Camera");
        camera.AddComponent<Camera>();

        var assets = Root("AssetLoader");
        assets.AddComponent<WordOnAssetLoader>();
        assets.AddComponent<IntentReceiver>();

        var ui = Root("Canvas");
        ui.AddComponent<Canvas>();
        ui.AddComponent<CanvasScaler>();
        // These children are active themselves but inactive in hierarchy until the Canvas root is
        // switched on.
        var tweened = Child(ui, "TweenedCanvas");
        var unstretchedTweened = Child(ui, "UnstretchedTweenedCanvas");
        var popups = Child(ui, "PopupCanvas");
        var unstretchedPopups = Child(ui, "UnstretchedPopupCanvas");
        var header = Child(ui, "TopProfileHeaderParent");
        header.AddComponent<Image>();
        var navBar = Child(ui, "BottomNavBarParent");
        var toasts = Child(ui, "ToasterCanvas");
        // The EventSystem component, not its object, is what UIController's eventSystem field
        // receives.
        var events = Child(ui, "EventSystem").AddComponent<EventSystem>();
        foreach (var canvas in new[] { tweened, unstretchedTweened, popups, unstretchedPopups, toasts })
            canvas.AddComponent<Canvas>();

        var screens = ui.AddComponent<ScreenManager>();
        // The type that declares the field is passed because reflection on the derived type does
        // not return a base class's private fields. The names, spelling included, must match the
        // fields exactly.
        Set(screens, typeof(PSScreenManager), "tweenedCanvas", tweened.transform);
        Set(screens, typeof(PSScreenManager), "unstrechedtweenedCanvas", unstretchedTweened.transform);
        Set(screens, typeof(PSScreenManager), "popupCanvas", popups.transform);
        Set(screens, typeof(PSScreenManager), "unstrechedPopupCanvas", unstretchedPopups.transform);

        var controller = ui.AddComponent<UIController>();
        Set(controller, typeof(UIController), "topProfileHeaderParent", header.transform);
        Set(controller, typeof(UIController), "bottomNavBarParent", navBar.transform);
        Set(controller, typeof(UIController), "toasterCanvas", toasts.transform);
        Set(controller, typeof(UIController), "eventSystem", events);

        // The banners wait hidden until a notification shows one.
        var notifs = Child(ui, "InGameNotifs").AddComponent<InGameNotifController>();
        var common = Child(notifs.gameObject, "CommonNotifPanel");
        var error = Child(notifs.gameObject, "ErrorNotifPanel");
        // The panels stay inactive even after the Canvas root wakes, so their components are not
        // woken until a panel is shown.
        common.SetActive(false);
        error.SetActive(false);
        Set(notifs, typeof(InGameNotifController), "commonNotifPanel", common.AddComponent<CommonInGameNotif>());
        Set(notifs, typeof(InGameNotifController), "errorAndInternetNotifPanel", error.AddComponent<ErrorInGameNotif>());
        Child(notifs.gameObject, "InGameNotifSlider").AddComponent<Button>();
        // The slider object was created one line above; transform.Find fetches it again by name
        // because Child's result was not kept.
        Set(notifs, typeof(InGameNotifController), "inGameNotifSliderController", notifs.transform.Find("InGameNotifSlider").gameObject.AddComponent<InGameNotifSliderController>());

        var sound = Root("SoundController");
        Set(sound.AddComponent<SoundController>(), typeof(SoundController), "soundSource", sound.AddComponent<AudioSource>());

        var debug = Root("DebugMenu");
        debug.AddComponent<MainDebugMenu>();

        var game = Root("GameManager");
        game.AddComponent<PSGameManager>();

        // This runs while every root is still inactive, so no component has woken before its unset
        // references are filled.
        foreach (var root in new[] { camera, assets, ui, sound })
            Player.FillUnsetReferences(root);
        // The asset loader wakes first: the managers and screens load their content through it.
        foreach (var root in new[] { camera, assets, ui, sound, debug, game })
            root.SetActive(true);
    }

    static GameObject Root(string name)
    {
        // Starting inactive defers the wake-up of every component added later until Build
        // activates the root.
        var go = new GameObject(name);
        go.SetActive(false);
        Object.DontDestroyOnLoad(go);
        return go;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        // Passing false keeps the child's local position rather than its world position.
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static void Set(object target, System.Type declaringType, string field, object value)
    {
        // GetField returns null for an unknown name, so a misspelt field makes SetValue throw
        // instead of leaving the field unset.
        declaringType.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }
}
