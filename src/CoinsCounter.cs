using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WELREREN;
using UnityEngine.UI;
using System;
using DG.Tweening;

public class CoinsCounter : MonoBehaviour
{
    public delegate void DoCoinBurstAnimation(int count);

    [Space]
    [Header("GAMEOBJECT REFERENCES")]
    [SerializeField] private WELRERENText coinsCounterText;
    [SerializeField] private GameObject plusButton;
    /// <summary>
    /// coins counter button click will take user to store screen
    /// </summary>
    [SerializeField] private Button coinsCounterButton;
    /// <summary>
    /// Coin icon image will be used in coin burst animation as end point
    /// </summary>
    [SerializeField] private RectTransform coinImage;

    [Space]
    [Header("PREFAB REFERENCES")]
    /// <summary>
    /// coin prefab for burst animation
    /// </summary>
    [SerializeField] private GameObject coinPrefab;

    public static DoCoinBurstAnimation OnDoCoinBurstAnimation;
    public static Action onRefreshEconomy;

    private int _currCoinsValue = 0;
    public Vector2 CoinPosision
    {
        get => coinImage.position;
    }

    public static void RaiseCoinBurstAnimation(int count)
    {
        OnDoCoinBurstAnimation?.Invoke(count);
    }

    /// <summary>
    /// Raise event that the coins in economy has been refreshed and we can show latest coins count
    /// from economy
    /// </summary>
    public static void RaiseOnRefreshEconomy()
    {
        onRefreshEconomy?.Invoke();
    }

    private void Awake()
    {
        // Both handlers are static events; the matching removal in OnDestroy stops destroyed
        // counters from being called.
        onRefreshEconomy += RefreshCoinsWithAnimation;
        OnDoCoinBurstAnimation += CoinsBurstAnimation;
    }

    public void Init()
    {
        //Handle plus button visibility
        CheckAndShowPlusButton();
        //Handle coin counter button status
        CheckAndSetButtonState();
        // Show total coins counter on UI
        ShowTotalCoins();
    }

    private void ShowTotalCoins()
    {
        // The local value is the starting point of the next count-up animation, so it must track
        // what is on screen.
        _currCoinsValue = Economy.Instance.TotalCoins;
        coinsCounterText.text = Economy.Instance.TotalCoins.ToString();
    }

    private void CheckAndSetButtonState()
    {
        coinsCounterButton.interactable = !IsStoreScreenInView();
    }

    private void CheckAndShowPlusButton()
    {
        plusButton.SetActive(!IsStoreScreenInView());
    }

    private bool IsStoreScreenInView()
    {
        return PSScreenManager.IsTopBaseScreenOfType(typeof(StoreScreen));
    }

    public void CoinsCounterButtonClicked()
    {
        // The button does nothing while the store is already the top screen, matching the disabled
        // state set in Init.
        if (IsStoreScreenInView())
            return;

        SoundController.instance.PlayTapSound();

        string screenName = "";

        if (PSScreenManager.IsTopTweenedScreenOfType(typeof(HomeScreen)))
        {
            screenName = "game";
        }
        else if (PSScreenManager.IsTopTweenedScreenOfType(typeof(GameboardScreen)))
        {
            screenName = "gameboard";
        }

        PSScreenManager.ShowScreen<StoreScreen>(false, screenName);
    }

    /// <summary>
    /// Refresh the coins counter with count up animation
    /// Coins counter maintain local coins which need to refresh to latest economy coins count
    /// if changed
    /// </summary>
    private void RefreshCoinsWithAnimation()
    {
        StartCoroutine(PlayCoinsCounterAnim(_currCoinsValue, Economy.Instance.TotalCoins));
    }

    private IEnumerator PlayCoinsCounterAnim(int startValue, int finalValue)
    {
        // The count runs for 0.5 seconds. For example, from 100 to 200 it shows 150 at 0.25
        // seconds. The last frame may stop short, so ShowTotalCoins sets the exact total
        // afterwards.
        for (float duration = 0.5f, timer = 0; timer < duration; timer += Time.deltaTime)
        {
            float progress = timer / duration;
            coinsCounterText.text = ((int)Mathf.Lerp(startValue, finalValue, progress)).ToString();
            yield return null;
        }

        ShowTotalCoins();
    }

    /// <summary>
    /// Perform coin burst animation after certain duration and  sync coins counter 
    /// with latest coins count defined in economy
    /// </summary>
    /// <param name="count"></param>
    private void CoinsBurstAnimation(int count)
    {
        StartCoroutine(CoinBurstAnimationCoroutine(count));
    }

    private IEnumerator CoinBurstAnimationCoroutine(int count)
    {
        // A 1 second delay comes before the burst. The economy refresh, and with it the count-up,
        // runs as the burst's completion callback.
        yield return new WaitForSeconds(1.0f);

        //start the burst animation
        StartCoroutine(AnimationManager.instance.PlayBurstAnimationEnumerator(coinPrefab, new Vector2(0.5f, 0.5f), CoinPosision, RaiseOnRefreshEconomy, transform.parent, 10, 1f, true));
    }

    private void OnDestroy()
    {
        onRefreshEconomy -= RefreshCoinsWithAnimation;
        OnDoCoinBurstAnimation -= CoinsBurstAnimation;
    }

}
