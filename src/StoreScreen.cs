/*
 * Store screen that fills its coin package tiles from the IAP manager's packages and shows or
 * hides a special package. Initialize reads two optional values: a flag that makes PostShow start
 * the special purchase right away, and a label for the view event. The tiles are refilled when IAP
 * finishes initializing. The special package's visibility is rechecked at that point and after any
 * coin pack purchase, since both the package list and the last purchase time feed its rule.
 */
using System.Collections.Generic;
using ObsaRioEngine;
using UnityEngine;

public class StoreScreen : TweenedScreen
{
    [SerializeField] private StoreIapPanel[] packages;
    [SerializeField] private GameObject coinPrefab;
    [SerializeField] private GameObject specialIapPackage;
    private CoinsCounter _coinsCounter;
    private bool isIapSpecialPackage = false;
    private string track_f = "";
    public static System.Action onCoinPackPurchased;

    public static void RaiseOnCoinPackPurchased()
    {
        onCoinPackPurchased?.Invoke();
    }

    public override BaseScreen Initialize(params object[] parameters)
    {
        // Parameters are read by position. For example, Initialize(true, "home") sets the
        // auto-purchase flag and the tracking label; a value of another type at either position is
        // ignored and the default is kept.
        if(parameters.Length > 0 && parameters[0] is bool) {
            isIapSpecialPackage = (bool) parameters[0];
        }

        // Without a header instance, the counter stays null and is handed to the tiles that way.
        if(TopProfileHeader.instance != null)
        {
            _coinsCounter = TopProfileHeader.instance.CoinsCounter;
        }

        if(parameters.Length > 1 && parameters[1] is string)
        {
            track_f = (string) parameters[1];
        }
        
        return base.Initialize(parameters);
    }

    private void Awake()
    {
        GameEvents.onSuccessfullIapInitialized += ReInitCoinPanels;
        onCoinPackPurchased+= CheckAndShowSpecialIapPackage;
    }

    private void OnDisable()
    {
        GameEvents.onSuccessfullIapInitialized -= ReInitCoinPanels;
        onCoinPackPurchased-= CheckAndShowSpecialIapPackage;
    }

    private void ReInitCoinPanels()
    {
        InitCoinPurchasePanels();
        CheckAndShowSpecialIapPackage();
    }

    public override void PostShow()
    {
        base.PostShow();

        // initialize coin packages.
        if(IAPManager.instance != null)
        {
            InitCoinPurchasePanels();
        }
        else
        {
            Debug.Log("IAP instance was not found");
        }

        CheckAndShowSpecialIapPackage();

        if(isIapSpecialPackage)
        {
            PurchaseIapSpecialPackage();
            // Clearing the flag means a later PostShow on the same instance does not buy again
            // unless Initialize sets the flag anew.
            isIapSpecialPackage = false;
        }

        Track.TrackCounter("main", "footer", "store", "view", track_f, "", "", "", "");
    }

    private void CheckAndShowSpecialIapPackage()
    {
        bool canSpecialPackageBeShown = false;

        // The special package is shown only when the manager's special list is non-empty, contains
        // the bundle id from the asset loader's IAP info, and the sync check passes for the last
        // purchase timestamp with 604800L. In every other case it is hidden.
        if(IAPManager.SpecialIapPackage != null && IAPManager.SpecialIapPackage.Length > 0 && IAPManager.SpecialIapPackage.Contains(WordOnAssetLoader.instance.IAPManagerInfoScriptableObject.specialIapPackageBundleId))
        {
            if(PSUtil.passesBasicSyncChecks(Game.GameInstance.LastIapPurchaseTs, 604800L))
            {
                // show this iap special package
                canSpecialPackageBeShown = true;
            }
        }
        else
        {
            canSpecialPackageBeShown = false;
        }

        specialIapPackage.SetActive(canSpecialPackageBeShown);
    }

    public void PurchaseIapSpecialPackage()
    {
        SoundController.instance.PlayTapSound();

        if(!UIController.instance.CheckForInternet(false))
        {
            return;
        }

        IAPMangerInfo iapInfo = WordOnAssetLoader.instance.IAPManagerInfoScriptableObject;

        string special_pack_productId = iapInfo.specialIapPackageBundleId;

        IAPPackage iapPack = IAPManager.instance.GetCoinPackageFromId(special_pack_productId);

        if(Economy.Instance.TotalCoins + iapPack.grantValue > Economy.iapScriptableObject.COIN_MAX_VALUE)
        {
            UIController.instance.ShowToaster(Constants.IAP_MAX_LIMIT_REACHED, Toaster.Type.WARNING);
            return;
        }

        // Follows the same flow as a tile's buy tap, but the callback becomes this screen's grant,
        // which refreshes the counter at once with no burst animation.
        IAPManager.packagePurchaseSuccessful = null;
        IAPManager.packagePurchaseSuccessful += GrantCoinsAfterPurchase;
        bool purchaseSuccessful = IAPManager.instance.BuyProductID(special_pack_productId);

        Track.TrackCounter("cash", "purchase", iapPack.price, iapPack.dollarPrice, Economy.Instance.TotalCoins.ToString(), "", "", "", "");

        if (purchaseSuccessful)
        {
            UIController.instance.ShowToaster(Constants.IAP_PURCHASE_SUCCESSFUL_MESSAGE.Replace("{}", iapPack.grantValue.ToString()), Toaster.Type.SUCCESS);
        }

        Track.TrackCounter("main", "footer", "store", "starter_pack", "", "", "", "", "");
    }

    private void GrantCoinsAfterPurchase(string productId)
    {
        IAPPackage iapPack = IAPManager.instance.GetCoinPackageFromId(productId);

        Economy.Instance.AddCoins(iapPack.grantValue);
        CoinsCounter.RaiseOnRefreshEconomy();
        Game.GameInstance.SetLastIapPurchaseTimestamp();
        // Rechecks visibility because the new purchase timestamp feeds the special package rule.
        CheckAndShowSpecialIapPackage();
    }

    public void InitCoinPurchasePanels()
    {
        Dictionary<string, IAPPackage> CoinPacks = IAPManager.CoinPackages;
        int i = 0;

        // Packages fill the tiles in the dictionary's enumeration order, so the tile array must
        // hold at least as many entries as the dictionary.
        foreach (KeyValuePair<string, IAPPackage> package in CoinPacks)
        {
            IAPPackage IAPPackage = package.Value;

            packages[i].Init(IAPPackage, _coinsCounter, coinPrefab, this);
            i++;
        }
    }

    public override void DoBeforeHide() {
        Track.TrackCounter("main", "footer", "store", "back", "", "", "", "", "");
    }
}
