/*
 * Connects the game's coin packs to Unity IAP. Start reads pack strings from a loaded
 * ScriptableObject, builds static package dictionaries, and starts store initialization if no
 * controller exists yet. OnInitialized keeps the controller and copies localized prices into the
 * regular packs. Purchases begin in BuyProductID and finish asynchronously in ProcessPurchase or
 * OnPurchaseFailed, which grant coins or run a one-shot callback.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

public class IAPManager : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Blocks a second UnityPurchasing.Initialize call between the request and either callback.
    /// Both callbacks clear it.
    /// </summary>
    private static bool initInProgress = false;


    public static IAPManager instance;
    // Unity IAP objects
    private static IStoreController m_StoreController;
    /// <summary>
    /// Static, so store state outlives any single IAPManager instance. IsInitialized requires both
    /// this and the controller.
    /// </summary>
    private static IExtensionProvider m_StoreExtensionProvider;

    private static string[] coinPacksBundleIds;

    /// <summary>
    /// Each entry is split on ':' into productId, price, grantValue and description. For example,
    /// "pack_a:0.99:100:Small" gives a grant of 100. Text after a fourth colon is ignored.
    /// </summary>
    private static string[] coinPacks;

    private static Dictionary<string, IAPPackage> coinPackages = new Dictionary<string, IAPPackage>();

    private static string specialIapPackageBundleId;
    private static string specialIapPackage;
    private static Dictionary<string, IAPPackage> specialDiscountCoinPackages = new Dictionary<string, IAPPackage>();

    public static Dictionary<string, IAPPackage> CoinPackages { get { return coinPackages; } }
    public static string SpecialIapPackage { get => specialIapPackage; }

    public static Dictionary<string, IAPPackage> SpecialDiscountCoinPackages { get => specialDiscountCoinPackages; }

    public delegate void PackagePurchaseSuccessful(string productId);
    /// <summary>
    /// One-shot override. ProcessPurchase calls it instead of the default coin grant, then clears
    /// it.
    /// </summary>
    public static PackagePurchaseSuccessful packagePurchaseSuccessful;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        IAPMangerInfo iapManagerInfoScriptableObject = WordOnAssetLoader.instance.IAPManagerInfoScriptableObject;
        coinPacks = iapManagerInfoScriptableObject.coinPacks;
        coinPacksBundleIds = iapManagerInfoScriptableObject.bundleIds;

        specialIapPackage = iapManagerInfoScriptableObject.specialIapPackage;
        specialIapPackageBundleId = iapManagerInfoScriptableObject.specialIapPackageBundleId;
        InitializeCoinPackages();
        if (m_StoreController == null)
        {
            InitializePurchasing();
        }
    }

    // invoked when iap manager is ready to be used.
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.LogError("IAP manager initialized");
        FirebaseCrashlyticsManager.Log("IAP Manager initialised");
        initInProgress = false;
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
        // Only regular coin packs receive the localized price. UpdateCoinPackage ignores the
        // special package, which keeps its configured price.
        foreach (var product in m_StoreController.products.all)
        {
            string productId = product.definition.id;
            Debug.Log("Product : " + productId + " : " + product.metadata.localizedPriceString);
            UpdateCoinPackage(productId, product.metadata.localizedPriceString);
        }
        GameEvents.RaiseOnSuccessfulIapInitialized();
    }

    // invoked when iap initialization fails.
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        initInProgress = false;
        Debug.LogError("OnInitializeFailed InitializationFailureReason : " + error);
        FirebaseCrashlyticsManager.Log("IAP Manager initialisation failed");
    }

    // invoked when any purchase is successful. Processes successful purchase.
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        Debug.LogError("Purchase successful : " + args.purchasedProduct.definition.id);
        FirebaseCrashlyticsManager.Log("IAP Purchase successfull : "+args.purchasedProduct.definition.id);
        FireAdjustFirebaseTrackingForPurchase(args.purchasedProduct.definition.id, args.purchasedProduct.transactionID);

        // A pending callback replaces ProcessSuccessfulPurchase for this purchase only. After it
        // is cleared, the next purchase grants coins normally.
        if (packagePurchaseSuccessful != null) {
            packagePurchaseSuccessful(args.purchasedProduct.definition.id);
            packagePurchaseSuccessful = null;
        }
        else { 
            ProcessSuccessfulPurchase(args.purchasedProduct.definition.id);
        }
        Track.TrackCounter("store", "store_dialog", "grant", args.purchasedProduct.transactionID, args.purchasedProduct.definition.id, "", "", "", "");

        if(Game.GameInstance != null)
        {
            Game.GameInstance.IsPayer = true;
        }
        
        // Complete tells Unity IAP the transaction is finished, so it is not delivered again.
        return PurchaseProcessingResult.Complete;
    }

    // invoked when any purchase fails.
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {

        Debug.LogError(string.Format("OnPurchaseFailed: FAIL. Product: {0}, PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        FirebaseCrashlyticsManager.Log(string.Format("IAP PurchaseFailed: FAIL. Product: {0}, PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));

        // The error toaster is shown for every failure, including a user cancellation.
        UIController.instance.ShowToaster ("Oops!  Error occured. Please try again later", Toaster.Type.ERROR);

        // Cancellation gets an extra purchase-failed counter. Every failure also records a grant
        // error.
        if (failureReason == PurchaseFailureReason.UserCancelled)
        {
            Track.TrackCounter("store", "store_dialog", "purchase", "failed", failureReason.ToString(), "", "", "", "");
        }
        Track.TrackCounter("store", "store_dialog", "grant", product.transactionID, "error", "", "", "", "");
    }

    /// <summary>
    /// Registers every configured bundle id and the special package as consumables. The result
    /// arrives later in OnInitialized or OnInitializeFailed.
    /// </summary>
    public void InitializePurchasing()
    {
        if (IsInitialized() || initInProgress)
        {
            return;
        }

        Debug.LogError("Initializing IAP");
        initInProgress = true;
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        foreach (var bundleId in coinPacksBundleIds)
        {
            builder.AddProduct(bundleId, ProductType.Consumable);
        }
        builder.AddProduct(specialIapPackageBundleId, ProductType.Consumable);

        UnityPurchasing.Initialize(this, builder);
    }

    public bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// True means only that the purchase started. The outcome arrives through ProcessPurchase or
    /// OnPurchaseFailed.
    /// </summary>
    public bool BuyProductID(string productId)
    {
        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(productId);


            if (product != null && product.availableToPurchase)
            {
                Debug.Log("Purchasing product asychronously: " + product.definition.id);
                m_StoreController.InitiatePurchase(product);
                return true;
            }
            else
            {
                Debug.LogError("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                return false;
            }
        }
        else
        {
            Debug.LogError("BuyProductID FAIL. IAP not initialized.");
            return false;
        }
    }

    public static void InitializeCoinPackages()
    {
        foreach (string coinPackString in coinPacks)
        {
            string[] coinPackData = coinPackString.Split(':');
            IAPPackage package = new IAPPackage();
            package.productId = coinPackData[0];
            package.price = coinPackData[1];
            package.dollarPrice = coinPackData[1];
            package.grantValue = System.Convert.ToInt32(coinPackData[2]);

            package.description = coinPackData[3];
            // Packs whose id is missing from the bundle id list are parsed but not kept.
            if (coinPacksBundleIds.Contains(package.productId))
            {
                coinPackages.Add(package.productId, package);
            }
        }

        //to add custom special package
        string[] specialPackageData = specialIapPackage.Split(':');
        IAPPackage specialPackage = new IAPPackage();
        specialPackage.productId = specialPackageData[0];
        specialPackage.price = specialPackageData[1];
        specialPackage.dollarPrice = specialPackageData[1];
        specialPackage.grantValue = System.Convert.ToInt32(specialPackageData[2]);

        specialPackage.description = specialPackageData[3];
        SpecialDiscountCoinPackages.Add(specialPackage.productId, specialPackage);
    }

    /// <summary>
    /// Regular packs are checked before the special package. Unknown ids return null.
    /// </summary>
    public IAPPackage GetCoinPackageFromId(string productId)
    {
        if (CoinPackages.ContainsKey(productId))
        {
            return CoinPackages[productId];
        }
        else if (SpecialDiscountCoinPackages.ContainsKey(productId))
        {
            return SpecialDiscountCoinPackages[productId];
        }

        return null;
    }

    public void UpdateCoinPackage(string productId, string price)
    {
        if (coinPackages.ContainsKey(productId))
        {
            coinPackages[productId].price = price;
        }
    }

    /// <summary>
    /// The purchase timestamp is always set. Coins are added only when the id maps to a known
    /// package.
    /// </summary>
    public void ProcessSuccessfulPurchase(string productId)
    {
        Game.GameInstance.SetLastIapPurchaseTimestamp();
        IAPPackage iapPackage = GetCoinPackageFromId(productId);
        if (iapPackage != null)
        {
            Economy.instance.AddCoins(iapPackage.grantValue);
        }
    }

    private void FireAdjustFirebaseTrackingForPurchase(string productId, string transactionId)
    {
    }
}
