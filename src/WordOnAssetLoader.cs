/*
 * Loads and caches game assets from named asset bundles through one persistent loader object.
 * LoadAsset maps a bundle name to one of six static bundle fields, loads each bundle on first
 * request and reuses it afterwards, then passes it to AssetLoader.LoadAssetInternal. The lazy
 * properties use LoadAsset to load scriptable objects once and keep them. On Awake the object
 * survives scene loads, publishes itself as instance, preloads the atlas bundle and starts reading
 * the word dictionary on a background worker. While enabled, it answers Unity sprite atlas
 * requests with the AtlasHD atlas, which it shares with LoadSpriteAssetFromCurrentAtlas.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;
using UnityEngine.U2D;

public class WordOnAssetLoader : AssetLoader {
    public static WordOnAssetLoader instance;

    private DictionaryScriptableObject dictionaryScriptableObject = null;

    private StringListScriptableObject prefixScriptableObject = null;

    private IAPMangerInfo iapMangerInfoScriptableObject = null;

    private BotStats botStats = null;

    private RandomPlayersDataManager.MatchMakingData _matchMakingData = null;

    /// <summary>
    /// Bundle handles are static, so every caller of the static LoadAsset shares one loaded copy of
    /// each bundle.
    /// </summary>
    private static AssetBundle contentAssetBundle;
    private static AssetBundle screenAssetBundle;
    private static AssetBundle atlasAssetBundle;
    private static AssetBundle prefabAssetundle;
    private static AssetBundle artAssetBundle;
    private static AssetBundle ftueAssetBundle;

    public const string CONTENT_BUNDLE = "content";
    public const string SCREEN_BUNDLE = "screenbundle";
    public const string ATLAS_BUNDLE = "atlasbundle";
    public const string PREFAB_BUNDLE = "prefabbundle";
    public const string ART_BUNDLE = "artbundle";
    public const string FTUE_BUNDLE = "ftuebundle";

    /// <summary>
    /// Loads the Dictionary asset from the content bundle on first read and keeps it. Unity's null
    /// check is also true for a destroyed object, so such an object is loaded again; the other lazy
    /// properties below behave the same way.
    /// </summary>
    public DictionaryScriptableObject DictionaryScriptableObject {
        get {
            if (dictionaryScriptableObject == null) {
                dictionaryScriptableObject = (DictionaryScriptableObject) LoadAsset (
                    dictionaryScriptableObject,
                    PSAssetLoader.AssetTypes.ASSET_TYPE_SCRIPTABLEOBJECT,
                    "Dictionary",
                    CONTENT_BUNDLE);
            }

            return dictionaryScriptableObject;
        }
    }

    public IAPMangerInfo IAPManagerInfoScriptableObject {
        get {
            if (iapMangerInfoScriptableObject == null) {
                iapMangerInfoScriptableObject = (IAPMangerInfo) LoadAsset (
                    iapMangerInfoScriptableObject,
                    PSAssetLoader.AssetTypes.ASSET_TYPE_SCRIPTABLEOBJECT,
                    "IAPScriptableObject",
                    CONTENT_BUNDLE);
            }

            return iapMangerInfoScriptableObject;
        }
    }

    private TileDrawScriptableObject tileDrawScriptableObject;

    private static UnityEngine.U2D.SpriteAtlas currentAtlas;
    public static UnityEngine.U2D.SpriteAtlas CurrentAtlas => currentAtlas;

    [Space]
    [Header ("EDITOR ATLAS REFERENCES")]
    [SerializeField] private UnityEngine.U2D.SpriteAtlas mainAtlas;

    public TileDrawScriptableObject TileDrawScriptableObject {
        get {
            if (tileDrawScriptableObject == null) {
                tileDrawScriptableObject = (TileDrawScriptableObject) LoadAsset (
                    tileDrawScriptableObject,
                    PSAssetLoader.AssetTypes.ASSET_TYPE_SCRIPTABLEOBJECT,
                    "TileDrawCombos",
                    CONTENT_BUNDLE);
            }

            return tileDrawScriptableObject;
        }
    }

    public BotStats BotStatsScriptableObject {
        get {
            if (botStats == null) {
                botStats = (BotStats) LoadAsset (
                    botStats,
                    PSAssetLoader.AssetTypes.ASSET_TYPE_SCRIPTABLEOBJECT,
                    "BotStatsScriptableObject",
                    CONTENT_BUNDLE);
            }

            return botStats;
        }
    }

    public RandomPlayersDataManager.MatchMakingData MatchMakingScriptableObject {
        get {
            if (_matchMakingData == null) {
                _matchMakingData = (RandomPlayersDataManager.MatchMakingData) LoadAsset (
                    _matchMakingData,
                    PSAssetLoader.AssetTypes.ASSET_TYPE_SCRIPTABLEOBJECT,
                    "MatchMakingDataScriptableObject",
                    CONTENT_BUNDLE);
            }

            return _matchMakingData;
        }
    }

    /// <summary>
    /// Unlike the other properties, no bundle name is given, so LoadAsset passes a null bundle to
    /// LoadAssetInternal.
    /// </summary>
    public StringListScriptableObject PrefixScriptableObject {
        get {
            if (prefixScriptableObject == null) {
                prefixScriptableObject = (StringListScriptableObject) LoadAsset (
                    prefixScriptableObject,
                    PSAssetLoader.AssetTypes.ASSET_TYPE_SCRIPTABLEOBJECT,
                    "prefixes"
                );
            }

            return prefixScriptableObject;
        }
    }

    /// <summary>
    /// Setting this lets outside code supply the art bundle, which LoadAsset then reuses instead of
    /// loading its own.
    /// </summary>
    public static AssetBundle ArtAssetBundle { get => artAssetBundle; set => artAssetBundle = value; }

    /// <summary>
    /// AssetLoader.Init runs before any bundle load here. The atlas bundle is loaded up front, and
    /// the dictionary load starts last, after instance is set.
    /// </summary>
    void Awake () {
        DontDestroyOnLoad(this);
        instance = this;
        AssetLoader.Init();
        atlasAssetBundle = AssetLoader.LoadAssetBundle(ATLAS_BUNDLE);
        LoadWordDictionaryInBackground();
    }

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps the handler registered only while this
    /// object is enabled.
    /// </summary>
    private void OnEnable()
    {
        SpriteAtlasManager.atlasRequested += RequestAtlas;
    }

    /// <summary>
    /// The tag is ignored: every request is answered with AtlasHD from the atlas bundle, loaded on
    /// first need and kept in currentAtlas.
    /// </summary>
    void RequestAtlas(string tag, System.Action<SpriteAtlas> callback)
    {
        if (currentAtlas == null)
        { 
            currentAtlas = (SpriteAtlas)LoadAsset(currentAtlas, PSAssetLoader.AssetTypes.ASSET_TYPE_ATLAS, "AtlasHD", ATLAS_BUNDLE);
        }
        callback(currentAtlas);
    }

    /// <summary>
    /// The dictionary asset is read on the calling thread before the worker starts, since Unity
    /// object loading belongs on the main thread; the worker then only runs
    /// WordListManager.LoadWordDictionaryNew on that asset. Completion only logs, so nothing here
    /// waits on the result.
    /// </summary>
    void LoadWordDictionaryInBackground () {
        BackgroundWorker worker = new BackgroundWorker();
        dictionaryScriptableObject = DictionaryScriptableObject;
        worker.DoWork += LoadDictionary;
        worker.RunWorkerCompleted += LoadDictionaryComplete;
        worker.RunWorkerAsync();
    }

    void LoadDictionary (object sender, DoWorkEventArgs e) {
        WordListManager.LoadWordDictionaryNew (dictionaryScriptableObject);
    }

    void LoadDictionaryComplete (object sender, RunWorkerCompletedEventArgs e) {
        Debug.Log ("Dictionary : Dictionary Loading complete");
    }

    /// <summary>
    /// Each known bundle name is loaded at most once and then reused. A null or unknown name leaves
    /// assetBundle null, which is passed on unchanged to LoadAssetInternal along with obj.
    /// </summary>
    public static UnityEngine.Object LoadAsset (UnityEngine.Object obj, PSAssetLoader.AssetTypes assetType, string assetName, string assetBundleName = null) {
        AssetBundle assetBundle = null;
        if (assetBundleName == CONTENT_BUNDLE) {
            if (contentAssetBundle == null) {
                assetBundle = contentAssetBundle = AssetLoader.LoadAssetBundle (assetBundleName);
            } else {
                assetBundle = contentAssetBundle;
            }
        } else if (assetBundleName == SCREEN_BUNDLE) {
            if (screenAssetBundle == null) {
                assetBundle = screenAssetBundle = AssetLoader.LoadAssetBundle (assetBundleName);
            } else {
                assetBundle = screenAssetBundle;
            }
        } else if (assetBundleName == ATLAS_BUNDLE) {
            if (atlasAssetBundle == null) {
                assetBundle = atlasAssetBundle = AssetLoader.LoadAssetBundle (assetBundleName);
            } else {
                assetBundle = atlasAssetBundle;
            }
        } else if (assetBundleName == PREFAB_BUNDLE) {
            if (prefabAssetundle == null) {
                assetBundle = prefabAssetundle = AssetLoader.LoadAssetBundle (assetBundleName);
            } else {
                assetBundle = prefabAssetundle;
            }
        } else if (assetBundleName == ART_BUNDLE) {
            if (artAssetBundle == null) {
                assetBundle = artAssetBundle = AssetLoader.LoadAssetBundle (assetBundleName);
            } else {
                assetBundle = artAssetBundle;
            }
        } else if (assetBundleName == FTUE_BUNDLE) {
            if (ftueAssetBundle == null) {
                assetBundle = ftueAssetBundle = AssetLoader.LoadAssetBundle (assetBundleName);
            } else {
                assetBundle = ftueAssetBundle;
            }
        }
        return AssetLoader.LoadAssetInternal (obj, assetType, assetName, assetBundle);
    }

    /// <summary>
    /// Shares currentAtlas with RequestAtlas, so whichever runs first loads AtlasHD; GetSprite
    /// returns null for a name the atlas does not contain.
    /// </summary>
    public static Sprite LoadSpriteAssetFromCurrentAtlas(string spriteName) 
    {
        if (currentAtlas == null) {
            currentAtlas = (UnityEngine.U2D.SpriteAtlas) LoadAsset (
                currentAtlas,
                PSAssetLoader.AssetTypes.ASSET_TYPE_ATLAS,
                "AtlasHD",
                ATLAS_BUNDLE);
        }
        return currentAtlas.GetSprite(spriteName);
    }

    /// <summary>
    /// Unload(true) also destroys objects already loaded from the bundle, so sprites or prefabs
    /// taken from it stop working.
    /// </summary>
    public void UnloadFtueAssetBundle () {
        ftueAssetBundle.Unload (true);
    }

    void OnDisable()
    {
        // Unsubscribe from the SpriteAtlasManager.atlasRequested event when this object is disabled
        SpriteAtlasManager.atlasRequested -= RequestAtlas;
    }
}
