/*
 * Opens full screens and popups by type through a single live manager held in the static
 * _instance. On first access it loads a dictionary asset and copies its pairs into
 * screenTypesDictionary, which maps a screen's assembly-qualified type name to its prefab path in
 * the bundle. Opening a screen hides the focused one, then reuses a registered live object or
 * instantiates the bundle prefab. The new screen becomes Focus, is initialized and recorded in the
 * static history, and OnScreenManagerScreenOpened is raised; popups are instantiated on a canvas
 * and listed under the focused TweenedScreen. GoBackOnStack replays history entries, and DoOnStart
 * queues actions that run every 200 ms once Start has begun.
 */
#region Namespace

using System.Collections;
using System.Collections.Generic;
using ObsaRioEngine;
using System;
using System.Linq;
using Coffee.UIExtensions;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class PSScreenManager : MonoBehaviour
{
    /// <summary>
    /// Dictionary that maps Canavs' script files with ASSET BUNDLE 
    ///  i.e. <name of gameobject> And <path in asset bundle>
    /// Value is equal to relative path and does not include the gameobject assetbundle path (Constants.BUNDLE_PATH_SCREENS)
    /// Example: "Screens/MenuScreen" instead of "Bundles/Screens/MenuScreen"
    /// </summary>
    protected Dictionary<string, string> screenTypesDictionary = new Dictionary<string, string>();
    /// <summary>
    /// Screen objects kept in memory, keyed by screen type.
    /// </summary>
    private Dictionary<Type, GameObject> prefabsInMemory = new Dictionary<Type, GameObject>();
    /// <summary>
    /// Name of ScriptableObject data asset that contains Dictionary
    /// </summary>
    public const string SCREEN_MANAGER_DICTIONARY_FILENAME = "screenManagerDictionary";

    /// <summary>
    /// The full screen opened last; popups never become Focus and are tracked in the focused
    /// TweenedScreen's Popups list instead.
    /// </summary>
    private ObsaRioEngine.BaseScreen _focus = null;
    private ObsaRioEngine.ScreenManagerDictionaryScriptableObject _dictionaryScriptableObjectInternal = null;
    
    /// <summary>
    /// Pending actions run every 200 ms; InvokeRepeating takes seconds, so Start divides by 1000.
    /// </summary>
    private const float REPEAT_COMPUTATION_DURATION_MS = 200f;

    /// <summary>
    /// Opening this type resets the history to a single entry, and GoBackOnStack checks it to
    /// choose between the quit popup and the home screen.
    /// </summary>
    protected Type HomeScreenType;
    /// <summary>
    /// Static, so history outlives a destroyed manager and is shared with any later one; created on
    /// first read through ScreenHistory.
    /// </summary>
    private static List<ScreenManagerHistoryEntry> _screenHistory = null;

    #region Callback

    public delegate void ScreenManagerScreenOpened(ObsaRioEngine.BaseScreen baseScreen, params object[] args);

    public static ScreenManagerScreenOpened OnScreenManagerScreenOpened;

    protected delegate void FillNotchFillerInternal(Image sample);

    protected delegate void FillNotchFillerInternalGradient(UIGradient sample);

    /// <summary>
    /// Static hooks with no subscribers added in this class; the Raise methods invoke them only
    /// when set.
    /// </summary>
    protected static FillNotchFillerInternal fillNotchFillerInternal;
    protected static FillNotchFillerInternalGradient fillNotchFillerInternalGradient;
    protected static System.Action clearNotchFillerInternal;

    #endregion
    
    /// <summary>
    /// Whatever is serialized here, Awake overwrites it with "screenbundle", which every screen and
    /// popup load then uses.
    /// </summary>
    [SerializeField]
    protected string ASSET_BUNDLE_NAME;

    #region public vars
    public ObsaRioEngine.BaseScreen Focus
    {
        get
        {
            return _focus;
        }

        set
        {
            _focus = value;
        }
    }
    #endregion

    #region Screen container vars

    /// <summary>
    /// New screens start under unstrechedtweenedCanvas, and TweenedScreens with bottomNotchStrech
    /// move to tweenedCanvas. Popups go to the canvas from GetParenForPopup, and
    /// bottomNotchUnstreched moves them to unstrechedPopupCanvas.
    /// </summary>
    [SerializeField] protected Transform popupCanvas;
    [SerializeField] protected Transform tweenedCanvas;
    [SerializeField] protected Transform unstrechedtweenedCanvas;
    [SerializeField] protected Transform unstrechedPopupCanvas;
    public static void RaiseScreenManagerScreenOpened(ObsaRioEngine.BaseScreen baseScreen, params object[] args)
    {
        OnScreenManagerScreenOpened?.Invoke(baseScreen, Array.Empty<object>());
    }

    #endregion

    public static List<ScreenManagerHistoryEntry> ScreenHistory
    {
        get
        {
            if (_screenHistory == null)
            {
                _screenHistory = new List<ScreenManagerHistoryEntry>();
            }
            return _screenHistory;
        }
        set => _screenHistory = value;
    }

    /// <summary>
    /// Set in Awake and cleared in OnDestroy; most static entry points return early while it is
    /// null.
    /// </summary>
    public static PSScreenManager _instance = null;
    /// <summary>
    /// Null whenever the queue is empty; DoOnStart recreates it.
    /// </summary>
    protected static List<Action> pendingActions = null;
    /// <summary>
    /// screenId of the last full screen opened, also passed to FirebaseCrashlyticsManager; popups
    /// don't change it.
    /// </summary>
    public static int ScreenManagerCurrentScreen = 0;

    /// <summary>
    /// _instance must be set first, because SetupInternalDictionary reads the dictionary through it
    /// and returns early while it is null.
    /// </summary>
    public virtual void Awake()
    {
        _instance = this;

        SetupInternalDictionary();

        ASSET_BUNDLE_NAME = "screenbundle";
    }

    /// <summary>
    /// Stops coroutines run on this manager, including those from StartSmCoroutine; the static
    /// history and pending actions are kept.
    /// </summary>
    public virtual void OnDestroy()
    {
        StopAllCoroutines();

        _instance = null;
    }

    public static void SetupInternalDictionary()
    {
        if (_instance == null)
        {
            Debug.LogError("Couldn't setup internal dictionary for screen manager, instace is null");
            return;
        }

        // The discard forces the lazy getter to run now, filling screenTypesDictionary before any
        // screen is requested.
        _ = _instance.DictionaryScriptableObjectInternal;
    }

    public ObsaRioEngine.ScreenManagerDictionaryScriptableObject DictionaryScriptableObjectInternal
    {
        get
        {
            if (_dictionaryScriptableObjectInternal == null)
            {
                // Loaded from the "content" bundle. If the load returns null the field stays null,
                // and the next read tries again.
                _dictionaryScriptableObjectInternal = (ScreenManagerDictionaryScriptableObject) 
                    WordOnAssetLoader.LoadAsset(_dictionaryScriptableObjectInternal, 
                        PSAssetLoader.AssetTypes.ASSET_TYPE_SCRIPTABLEOBJECT, 
                        SCREEN_MANAGER_DICTIONARY_FILENAME, "content");

                if (_dictionaryScriptableObjectInternal != null)
                {
                    // keys and values are parallel lists read at the same index, so values needs
                    // at least as many entries as keys. A duplicated key keeps its first path and
                    // only logs both paths.
                    for (int i = 0; i < _dictionaryScriptableObjectInternal.keys.Count; i++)
                    {
                        if (!screenTypesDictionary.ContainsKey(_dictionaryScriptableObjectInternal.keys[i]))
                        {
                            screenTypesDictionary.Add(_dictionaryScriptableObjectInternal.keys[i], _dictionaryScriptableObjectInternal.values[i]);
                        }
                        else
                        {
                            Debug.LogError("Issue with ScreenManager ScriptableObject Dictionary:\nTwo or more files using the type " + _dictionaryScriptableObjectInternal.keys[i] + "\n\n" + _dictionaryScriptableObjectInternal.values[i] + "\n" + screenTypesDictionary[_dictionaryScriptableObjectInternal.keys[i]]);
                        }
                    }
                }
            }
            return _dictionaryScriptableObjectInternal;
        }
    }
    public virtual void Start()
    {
        // InvokeRepeating finds the method by name, so renaming InvokeRepeatingOnStart stops the
        // queue without an error. 200 / 1000 gives 0.2 s between checks, with the first check
        // right away.
        InvokeRepeating("InvokeRepeatingOnStart", 0.0f, REPEAT_COMPUTATION_DURATION_MS / 1000f);
    }

    public void InvokeRepeatingOnStart()
    {
        if (pendingActions != null && pendingActions.Count > 0)
        {
            // Walking backwards lets RemoveAt drop each item without shifting the ones still to
            // run, and a batch runs newest first: A then B queued runs B, then A. An action queued
            // during the loop lands above i and waits for the next tick.
            for (int i = (pendingActions.Count - 1); i >= 0; i--)
            {
                pendingActions[i]?.Invoke();
                pendingActions.RemoveAt(i);
            }

            if (pendingActions.Count < 1)
            {
                pendingActions = null;
            }
        }
    }

    public static void RaiseFillNotchFillerInternal(Image sample)
    {
        fillNotchFillerInternal?.Invoke(sample);
    }

    public static void RaiseFillNotchFillerInternalGradient(UIGradient sample)
    {
        fillNotchFillerInternalGradient?.Invoke(sample);
    }

    public static void RaiseClearNotchFillerInternal()
    {
        clearNotchFillerInternal?.Invoke();
    }

    /// <summary>
    /// The home type resets history to that one entry and drops its parameters. Any other type
    /// first loses its earliest matching entry (same type, equal parameters) and is then appended,
    /// so [Home, A, B] followed by A with the same parameters gives [Home, B, A]. An entry with
    /// other parameters is kept, so one type can appear twice. The home entry never reaches
    /// ObjectComparer's parameter check because its type differs.
    /// </summary>
    protected void AddToScreenHistoryStack(Type type, params object[] parameters)
    {
        if (type == HomeScreenType)
        {
            ScreenHistory.Clear();
            ScreenHistory.Add(new ScreenManagerHistoryEntry(HomeScreenType));
        }
        else
        {
            ScreenManagerHistoryEntry newHistoryEntry = new ScreenManagerHistoryEntry(type, parameters);

            //Lets remove a previous occurence of Screen history
            for (int i = 0; i < ScreenHistory.Count; i++)
            {
                if (ScreenManagerHistoryEntry.ObjectComparer(newHistoryEntry, ScreenHistory[i]))
                {
                    ScreenHistory.RemoveAt(i);
                    break;
                }
            }

            ScreenHistory.Add(newHistoryEntry);
        }        
    }

    /// <summary>
    /// Display a screen based on the class type T
    /// The class T needs to derive BaseScreen
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="parameters"> any parameters you wish to send to the new Screen getting opened</param>
    /// <returns></returns>
    public static T ShowScreen<T>(params object[] parameters) where T : ObsaRioEngine.BaseScreen
    {
        //Might have to remove this later, but it's confusing to ShowScreen with no instance
        if (_instance == null)
        {
            Debug.LogError("ScreenManager might not be initialized. Instance is null");
            return null;
        }
        
        // With nothing focused, as for the very first screen, CloseActionOnFocus only logs an
        // error and the new screen still opens.
        CloseActionOnFocus();

        return _instance.ShowInternalScreen<T>(parameters);
    }

    public static void CloseActionOnFocus()
    {
        if (_instance.Focus == null)
        {
            Debug.LogError("Focus is null. Closed action called on focus!");
            return;
        }

        // The old screen is hidden before the new one shows, and ShowInternalScreen sets Focus
        // again.
        _instance.Focus.CheckHide();
        _instance.Focus = null;

    }

    private T ShowInternalScreen<T>(params object[] parameters) where T : ObsaRioEngine.BaseScreen
    {
        return ShowInternalScreen(typeof(T), parameters) as T;
    }

    /// <summary>
    /// Returns null and logs an error when the type has no dictionary entry, the bundle load fails
    /// or the prefab has no BaseScreen component.
    /// </summary>
    public virtual ObsaRioEngine.BaseScreen ShowInternalScreen(System.Type baseScreenType, params object[] parameters)
    {
        GameObject screenPrefab = null;
        ObsaRioEngine.BaseScreen screen = null;
        bool inMemory = false;


        // A type registered through LoadPrefabToMeomry reuses that live object, reactivated rather
        // than copied, and skips the bundle entirely.
        if (prefabsInMemory.ContainsKey(baseScreenType))
        {
            screenPrefab = prefabsInMemory[baseScreenType];
            inMemory = true;
        }
        else
        {
            //find gameobject name in dictionary
            if(baseScreenType.AssemblyQualifiedName != null)
            {
                if (screenTypesDictionary != null && screenTypesDictionary.Count > 0 && screenTypesDictionary.ContainsKey(baseScreenType.AssemblyQualifiedName))
                {
                    screenPrefab = (GameObject) WordOnAssetLoader.LoadAsset(screenPrefab, 
                        PSAssetLoader.AssetTypes.ASSET_TYPE_GAMEOBJECT, 
                        screenTypesDictionary[baseScreenType.AssemblyQualifiedName], ASSET_BUNDLE_NAME);

                    if (screenPrefab == null)
                    {
                        Debug.LogError("Screen is not in bundle: " + ASSET_BUNDLE_NAME);
                    }
                }
                else
                {
                    Debug.LogError("Rebuild asset bundles");
                }

            }
            else
            {
                Debug.LogError("Could not find " + baseScreenType + " in ScreenManager dictionary.");
            }

            
        }


        if (screenPrefab != null)
        {
            GameObject screenGO = null;
            if (inMemory == true)
            {
                screenGO = screenPrefab;
                screenGO.SetActive(true);
            }
            else
            {
                // Only new instances go under unstrechedtweenedCanvas; a cached object keeps its
                // current parent.
                screenGO = Instantiate(screenPrefab, unstrechedtweenedCanvas);
            }

            if (!screenGO.activeSelf) screenGO.SetActive(true);

            screen = screenGO.GetComponent<ObsaRioEngine.BaseScreen>();
            
            if (screen != null)
            {
                // SetParent keeps world values by default, so scale and position are reset after
                // the move. Zeroing both offsets puts the rect's edges on its anchors.
                if (screen is TweenedScreen tweenedScreen && tweenedScreen.bottomNotchStrech)
                {
                    if(tweenedCanvas != null)
                    {
                        screenGO.transform.SetParent(tweenedCanvas);
                        screenGO.transform.localScale = Vector3.one;
                        screenGO.transform.localPosition = Vector3.zero;
                        RectTransform screenRect = screenGO.transform.GetComponent<RectTransform>();
                        screenRect.offsetMax = Vector2.zero;
                        screenRect.offsetMin = Vector2.zero;
                    }
                }

                ScreenManagerCurrentScreen = screen.ScreenData.screenId;
                FirebaseCrashlyticsManager.SetCustomKey("CURRENT_SCREEN_INDEX", ScreenManagerCurrentScreen.ToString());
                FirebaseCrashlyticsManager.Log("Screen Changed to : " + ScreenManagerCurrentScreen);
                // Focus is set before Initialize, so code run by Initialize already sees the new
                // screen as focused.
                Focus = screen;

                screen.Initialize(parameters);

                if (screen != null)
                {
                    if (!screen.ScreenData.excludeFromHistoryStack)
                    {
                        // History records the component's runtime type, which can be a subclass of
                        // the requested type.
                        AddToScreenHistoryStack(screen.GetType(), parameters);
                    }
                }

                RaiseScreenManagerScreenOpened(screen);
                


            }
            else
            {
                Debug.LogError("Exception! Component extending BaseScreen (" + baseScreenType.AssemblyQualifiedName + ") could not be found on prefab.");
            }


        }
        
        return screen;
    }

    /// <summary>
    /// Unlike ShowScreen, this refuses to run with nothing focused and leaves the focused screen
    /// open.
    /// </summary>
    public static T ShowPopup<T>(params object[] parameters) where T : ObsaRioEngine.PopupScreen
    {
        //Might have to remove this later, but it's confusing to ShowScreen with no instance
        if (_instance == null)
        {
            Debug.LogError("ScreenManager might not be initialized. Instance is null");
            return null;
        }

        if (_instance.Focus == null)
        {
            Debug.LogError("Cannot show popup. Screen in focus is null");
            return null;
        }

        return _instance.ShowInternalPopup<T>(parameters);
    }

    public static ObsaRioEngine.TweenedScreen GetTopMostTweenedScreen()
    {
        if(_instance != null)
        {
            if(_instance.Focus != null)
            {
                if(_instance.Focus is ObsaRioEngine.TweenedScreen ts)
                {
                    return ts;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Exact type match: a subclass of type gives false, and so does having no screen, unless type
    /// is null.
    /// </summary>
    public static bool IsTopBaseScreenOfType(Type type)
    {
        return type == GetTopMostBaseScreen()?.GetType();
    }

    /// <summary>
    /// The last entry of the focused TweenedScreen's Popups list counts as topmost. Otherwise,
    /// including when Focus isn't a TweenedScreen, Focus itself is returned.
    /// </summary>
    public static ObsaRioEngine.BaseScreen GetTopMostBaseScreen()
    {
        if (_instance != null)
        {
            if (_instance.Focus != null)
            {
                if (_instance.Focus is ObsaRioEngine.TweenedScreen ts)
                {
                    if (ts.Popups.Count > 0)
                    {
                        return ts.Popups.Last();
                    }
                }
                return _instance.Focus;
            }
        }
        return null;
    } 

    public static bool IsTopTweenedScreenOfType(Type type)
    {
        return type == GetTopMostTweenedScreen()?.GetType();
    }

    public static void ClosePopupsAndBackOnFocus()
    {
        if (_instance != null && _instance.Focus != null)
        {
            _instance.GoBackOnStack(_instance.Focus);
        }
    }

    /// <summary>
    /// Registers the live screen object for its runtime type, and the first registration per type
    /// wins. ShowInternalScreen then reactivates this object instead of loading a copy.
    /// </summary>
    public static void LoadPrefabToMeomry(ObsaRioEngine.BaseScreen screen)
    {
        Type screenType = screen.GetType();

        if (_instance != null)
        {
            if (!_instance.prefabsInMemory.ContainsKey(screenType))
            {
                _instance.prefabsInMemory.Add(screenType, screen.gameObject);
            }
        }
        else
        {
            Debug.LogError("Couldn't load prefab to memory, screen manager is null");
        }
    }

    public void GoBackOnStack(ObsaRioEngine.BaseScreen caller)
    {
        if (_instance != null)
        {
            // Pops the current entry and reopens the one below it. ShowInternalScreen appends that
            // entry again, so it leaves the list and is added back at the top. A screen kept out
            // of the history has no entry to pop, so the top entry is the one reopened.
            if (ScreenHistory.Count > 1)
            {
                // Hiding comes first; ShowInternalScreen then makes the reopened screen Focus.
                caller.CheckHide();

                if (!caller.ScreenData.excludeFromHistoryStack)
                {
                    ScreenHistory.RemoveAt(ScreenHistory.Count - 1);
                }

                ScreenManagerHistoryEntry historyEntry = ScreenHistory[ScreenHistory.Count - 1];

                _instance.ShowInternalScreen(historyEntry.ScreenType, historyEntry.Parameters);
            }
            else
            {
                // With one entry or none the caller is not hidden. On the home screen the quit
                // popup is requested and elsewhere the home screen, and the error is logged in
                // both cases.
                if (IsTopTweenedScreenOfType(HomeScreenType))
                {
                    ShowQuitGamePopup();
                }
                else
                {
                    ShowHomeScreen();
                }
                Debug.LogError("Trying to go back from Home screen, aborting.");
            }
        }
    }

    /// <summary>
    /// Does nothing in this class; GoBackOnStack calls it when back reaches the bottom of history
    /// on the home screen.
    /// </summary>
    protected virtual void ShowQuitGamePopup()
    {
        
    }

    /// <summary>
    /// Does nothing in this class; GoBackOnStack calls it when back reaches the bottom of history
    /// away from the home screen.
    /// </summary>
    public virtual void ShowHomeScreen()
    {
        
    }

    protected T ShowInternalPopup<T>(params object[] parameters) where T : ObsaRioEngine.PopupScreen
    {
        return ShowInternalPopup(typeof(T), parameters) as T;
    }

    /// <summary>
    /// Popups are loaded from the bundle on every call and never reused from prefabsInMemory. When
    /// Focus is null the loaded prefab goes unused, and the same error as for a missing prefab is
    /// logged.
    /// </summary>
    public virtual ObsaRioEngine.BaseScreen ShowInternalPopup(System.Type baseScreenType, params object[] parameters)
    {
        GameObject prefab = null;
        ObsaRioEngine.PopupScreen screen = null;

        if(baseScreenType.AssemblyQualifiedName != null)
        {
            if (screenTypesDictionary != null && screenTypesDictionary.Count > 0 && screenTypesDictionary.ContainsKey(baseScreenType.AssemblyQualifiedName))
            {
                prefab = (GameObject) WordOnAssetLoader.LoadAsset(prefab, PSAssetLoader.AssetTypes.ASSET_TYPE_GAMEOBJECT, screenTypesDictionary[baseScreenType.AssemblyQualifiedName], ASSET_BUNDLE_NAME);

                if (prefab == null) Debug.LogError("Prefab not in .." + ASSET_BUNDLE_NAME);
            }
            else
            {
                Debug.LogError("Rebuild asset bundles");
            }
        }
        else
        {
            Debug.LogError("Could not find " + baseScreenType + " in ScreenManager dictionary.");
        }

        if (prefab != null && Focus != null)
        {
            Transform selectedCanvas = GetParenForPopup(baseScreenType);

            GameObject newGo = Instantiate(prefab, selectedCanvas);

            if (!newGo.activeSelf) newGo.SetActive(true);

            screen = newGo.GetComponent<ObsaRioEngine.PopupScreen>();

            if (screen != null)
            {
                if (screen.ScreenData != null && screen.ScreenData is ObsaRioEngine.PopupScreenData popupData)
                {
                    // GetTopMostBaseScreen runs before this popup is listed, so the popup is
                    // parented to the previous top popup or, when there is none, to the focused
                    // screen.
                    if (popupData.openInsideParentTransform)
                    {
                        GameObject screenGO = screen.gameObject;
                        screenGO.transform.SetParent(GetTopMostBaseScreen().transform);
                        screenGO.transform.localScale = Constants.VECTOR3_ONE;
                        screenGO.GetComponent<RectTransform>().anchoredPosition = Constants.VECTOR3_ZERO;
                    }
                    else
                    {
                       if(screen.bottomNotchUnstreched && unstrechedPopupCanvas != null)
                        {
                            GameObject screenGO = screen.gameObject;
                            screenGO.transform.SetParent(unstrechedPopupCanvas);
                            screenGO.transform.localScale = Vector3.one;
                            screenGO.transform.localPosition = Vector3.zero;
                            RectTransform screenRect = screenGO.transform.GetComponent<RectTransform>();
                            screenRect.offsetMax = Vector2.zero;
                            screenRect.offsetMin = Vector2.zero;
                        }
                    }
                }

                (Focus as TweenedScreen)?.Popups.Add(screen);

                screen.Initialize(parameters);
                // ParentScreen is set only after Initialize, so code run by Initialize can't rely
                // on it yet.
                screen.ParentScreen = Focus as TweenedScreen;
            }
            else
            {
                Debug.LogError("Exception! Component extending BaseScreen (" + baseScreenType.AssemblyQualifiedName + ") could not be found on prefab.");
            }
        }
        else
        {
            Debug.LogError("Cannot open popup, Screen in focus is null!");
        }
        return screen;
    }

    /// <summary>
    /// Virtual so subclasses can choose a canvas per popup type; here every popup goes to
    /// popupCanvas.
    /// </summary>
    protected virtual Transform GetParenForPopup(Type popupScreenType)
    {
        return popupCanvas;
    }

    /// <summary>
    /// Queue the Action method to be run by the repeating pending-actions check started in Start
    /// </summary>
    /// <param name="method"></param>
    public static void DoOnStart(System.Action method)
    {
        if (pendingActions == null)
        {
            pendingActions = new List<System.Action>();
        }
        pendingActions.Add(method);
    }

    public static void BackActionOnFocus()
    {
        if (_instance != null && _instance.Focus != null)
        {
            _instance.Focus.HardwareBackButtonPressed();
        }
    }
    /// <summary>
    /// Only the focused TweenedScreen and its listed popups are checked, by exact type. An open
    /// screen that isn't focused, or a focused screen that isn't a TweenedScreen, gives false.
    /// </summary>
    public static bool IsScreenAlive(System.Type type)
    {
        bool isAlive = false;

        TweenedScreen ts = GetTopMostTweenedScreen();
        if (ts != null)
        {
            if (ts.GetType() == type)
            {
                isAlive = true;
            }
            else
            {
                if(ts.Popups != null && ts.Popups.Count > 0)
                {
                    foreach (var popup in ts.Popups)
                    {
                        if(popup != null && popup.GetType() == type)
                        {
                            isAlive = true;
                            break;
                        }
                    }
                }
            }
        }

        return isAlive;
    }

    /// <summary>
    /// Runs the coroutine on the manager, so it ends when the manager is destroyed; it needs a live
    /// _instance.
    /// </summary>
    public static void StartSmCoroutine(IEnumerator enumerator)
    {
        _instance.StartCoroutine(enumerator);
    }
}

/// <summary>
/// One history record: the screen type and the parameters it was opened with, which GoBackOnStack
/// passes back to ShowInternalScreen.
/// </summary>
public class ScreenManagerHistoryEntry
{
    public System.Type ScreenType;
    public object[] Parameters;

    public ScreenManagerHistoryEntry(Type sType, object[] parameters)
    {
        ScreenType = sType;
        Parameters = parameters;
    }

    /// <summary>
    /// Used for the home entry; Parameters stays null, so replaying it passes null as the
    /// parameters array.
    /// </summary>
    public ScreenManagerHistoryEntry(Type sType)
    {
        ScreenType = sType;
    }

    /// <summary>
    /// Parameters are compared by value with Equals, so boxed values or strings built separately
    /// count as the same. Entries made with the one-argument constructor have null Parameters and
    /// would throw here.
    /// </summary>
    public static bool ObjectComparer(ScreenManagerHistoryEntry a, ScreenManagerHistoryEntry b)
    {
        bool isSame = true;

        if(a.ScreenType == b.ScreenType)
        {
            // Lengths are compared first so the loop never reads past the shorter array.
            if(a.Parameters.Length == b.Parameters.Length)
            {
                for (int i = 0; i < a.Parameters.Length; i++)
                {
                    if(!Equals(a.Parameters[i], b.Parameters[i]))
                    {
                        isSame = false;
                        break;
                    }
                }

            }
            else
            {
                isSame = false;
            }
        }
        else
        {
            isSame = false;
        }

        return isSame;
    }
}
