/*
 * One coin package tile in the store. Init copies the package's display text and product id and
 * keeps the references needed later. A buy tap checks connectivity and the coin cap, points the
 * shared purchase callback at this tile and starts the purchase. Coins are added only when that
 * callback fires; it also stamps the purchase time, notifies the store screen and plays a coin
 * burst toward the header counter.
 */
using WELREREN;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StoreIapPanel : MonoBehaviour
{
    [SerializeField] private WELRERENText coinCount;
    [SerializeField] private WELRERENText price;
    [SerializeField] private RectTransform coinImageRect;
    private string productId;

    private GameObject _coinPrefab;
    private StoreScreen _storeScreen;
    private CoinsCounter _coinsCounter;

    public void Init(IAPPackage package, CoinsCounter coinCounterObj, GameObject coinPrefab, StoreScreen storeScreen)
    {
        coinCount.text = package.grantValue.ToString();
        price.text = package.price;
        productId = package.productId;
        _coinPrefab = coinPrefab;
        _coinsCounter = coinCounterObj;
        _storeScreen = storeScreen;
    }

    public void BuyCoinsClicked()
    {
        SoundController.instance.PlayTapSound();

        if(!UIController.instance.CheckForInternet(false))
        {
            return;
        }

        IAPPackage iapPack = IAPManager.instance.GetCoinPackageFromId(productId);

        // Rejects a purchase that would push the balance over the cap. For example, with 9,500
        // coins, a 1,000-coin pack and a cap of 10,000, the total of 10,500 is too high and only a
        // warning toast appears.
        if(Economy.Instance.TotalCoins + iapPack.grantValue > Economy.iapScriptableObject.COIN_MAX_VALUE)
        {
            UIController.instance.ShowToaster(Constants.IAP_MAX_LIMIT_REACHED, Toaster.Type.WARNING);
            return;
        }

        // Assigning null first removes whatever handler another tile or the store screen left, so
        // only this tile's grant runs for the next completed purchase.
        IAPManager.packagePurchaseSuccessful = null;
        IAPManager.packagePurchaseSuccessful += GrantCoinsAfterPurchase;
        bool purchaseSuccessful = IAPManager.instance.BuyProductID(productId);

        Track.TrackCounter("cash", "purchase", iapPack.price, iapPack.dollarPrice, Economy.Instance.TotalCoins.ToString(), "", "", "", "");

        // The success toast depends on BuyProductID's return value; the coins themselves arrive
        // only through GrantCoinsAfterPurchase.
        if (purchaseSuccessful)
        {
            UIController.instance.ShowToaster(Constants.IAP_PURCHASE_SUCCESSFUL_MESSAGE.Replace("{}", iapPack.grantValue.ToString()), Toaster.Type.SUCCESS);
        }

        Track.TrackCounter("main", "footer", "store", "b_" + iapPack.grantValue.ToString(), "", "", "", "", "");
    }

    private void GrantCoinsAfterPurchase(string productId)
    {
        // Looks up the package by the product id the callback passes in, not by the tile's field.
        IAPPackage iapPack = IAPManager.instance.GetCoinPackageFromId(productId);

        Economy.Instance.AddCoins(iapPack.grantValue);
        Game.GameInstance.SetLastIapPurchaseTimestamp();

        StoreScreen.RaiseOnCoinPackPurchased();
        PlayCoinAnimation();
    }

    private void PlayCoinAnimation()
    {
        Vector2 startPosition = coinImageRect.position;
        Vector2 endPosition = _coinsCounter.CoinPosision;
        StartCoroutine(AnimationManager.instance.PlayBurstAnimationEnumerator(_coinPrefab, startPosition, endPosition, CoinsCounter.RaiseOnRefreshEconomy));
    }
}
