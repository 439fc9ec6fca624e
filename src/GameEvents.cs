/*
 * Static event hub. Each Raise method invokes its delegate with a null-conditional call, so
 * raising with no subscribers does nothing. It also detects a change of calendar day using a
 * day-of-year value stored in PlayerPrefs. It exposes a flag and a day count until ResetDayChange
 * clears them.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class GameEvents
{
    public delegate void OnSuccessfullyScreenChanged(params object[] args);
    public static OnSuccessfullyScreenChanged onSuccessfullyScreenChanged;

    public delegate void OnRoundChanged(params object[] args);
    public static OnRoundChanged onRoundChanged;

    public delegate void OnSuccessfullMpgameUpdate(params object[] args);
    public static OnSuccessfullMpgameUpdate onSuccessfullMpgameUpdate;

    
    public delegate void OnGamePanelDestroyed(string gameId);
    public static OnGamePanelDestroyed onGamePanelDestroyed;

    public static Action<string> OnSequenceComplete;
    public static Action OnMovePlayed;
    public static Action OnExperimentsLoaded;
    public static Action OnQuestsLoaded;
    public static Action OnApplicationResumed;
    public static Action OnApplicationPaused;
    public static Action OnApplicationStarted;

    public static Action OnBestMatchListRefresh;

    /// <summary>
    /// The click action is a UnityAction, so it can be wired straight to UI callbacks. The other
    /// parameters default to empty or null.
    /// </summary>
    public delegate void OnInGameNotifTrigger(InGameNotifType inGameNotifType, string notifText = "", UnityAction onIngameNotifClicked = null, ProfileData pd = null);
    public static OnInGameNotifTrigger onInGameNotifTrigger;

    public static Action<string> OnNetworkChangeDetected;

    public static Action onSuccessfullIapInitialized;

    public static Action<MultiPlayerGame> OnMultiplayerGameClicked;

    public static Action<bool> OnToggleEventSystem;

    public static void RaiseOnSequenceComplete(string action)
    {
        OnSequenceComplete?.Invoke(action);
    }

    public static void RaiseOnMovePlayed()
    {
         OnMovePlayed?.Invoke();
    }

    public static void RaiseOnExperimentsLoaded()
    {
        OnExperimentsLoaded?.Invoke();
    }

    public static void RaiseOnQuestsLoaded()
    {
        OnQuestsLoaded?.Invoke();
    }

    public static void RaiseOnApplicationResumed()
    {
        OnApplicationResumed?.Invoke();
    }

    public static void RaiseOnApplicationPaused()
    {
        OnApplicationPaused?.Invoke();
    }

    public static void RaiseOnApplicationStarted()
    {
        OnApplicationStarted?.Invoke();
    }

    public static void RaiseOnSuccessfullyScreenChanged(params object[] args)
    {
        onSuccessfullyScreenChanged?.Invoke(args);
    }

    public static void RaiseOnRoundChanged(params object[] args)
    {
        onRoundChanged?.Invoke(args);
    }

    public static void RaiseOnSuccessfullMpGameUpdate(params object[] args)
    {
        onSuccessfullMpgameUpdate?.Invoke(args);
    }

    public static void RaiseOnGamePanelDestroyed(string gameId)
    {
        onGamePanelDestroyed?.Invoke(gameId);
    }

    public static void RaiseOnBestMatchListRefresh()
    {
    }

    public static void RaiseOnInGameNotifTrigger(InGameNotifType inGameNotifType, string notifText = "", UnityAction onIngameNotifClicked = null, ProfileData pd = null)
    {
        onInGameNotifTrigger?.Invoke(inGameNotifType, notifText, onIngameNotifClicked, pd);
    }

    public static void RaiseOnNetworkChangeDetected(string param)
    {
        OnNetworkChangeDetected?.Invoke(param);
    }

    public static void RaiseOnSuccessfulIapInitialized()
    {
        onSuccessfullIapInitialized?.Invoke();
    }

    public static void RaiseOnMultiplayerGameClicked(MultiPlayerGame mpGame)
    {
        OnMultiplayerGameClicked?.Invoke(mpGame);
    }

    public static void RaiseOnToggleEventSystem(bool enableEventSystem)
    {
        OnToggleEventSystem?.Invoke(enableEventSystem);
    }

    /// <summary>
    /// Both values persist until ResetDayChange. Repeated checks on the same day leave them
    /// unchanged.
    /// </summary>
    private static bool dayChangeFlag = false;
    private static int daysLapsed = 0;
    public static Action DayChangeEvent;
    public static bool DayChangeFlag { get => dayChangeFlag; }
    public static int DaysLapsed { get => daysLapsed; }
    /// <summary>
    /// On first run the stored day defaults to 0, so a current day of 45 gives daysLapsed 45.
    /// </summary>
    public static void CheckForDayChange()
    {
        int lastSyncedDay = PlayerPrefs.GetInt("LAST_SYNC_DAY", 0);
        int currentDay = DateTime.Now.DayOfYear;

        if (lastSyncedDay != currentDay)
        {
            dayChangeFlag = true;
            // The same year counts forward. A smaller current day is treated as a year wrap.
            if (lastSyncedDay < currentDay)
            {
                daysLapsed = currentDay - lastSyncedDay;
            }
            else
            {
                // Adds the length of the previous year. Example: stored 364, today day 3, previous
                // year not divisible by 4, so 3 - 364 + 365 = 4.
                int lastYear = DateTime.Now.Year - 1;
                if (lastYear % 4 == 0)
                {
                    daysLapsed = (currentDay - lastSyncedDay) + 366;
                }
                else
                {
                    daysLapsed = (currentDay - lastSyncedDay) + 365;
                }
            }
            // Saved before the event fires, so subscribers that check again on the same day see no
            // further change.
            PlayerPrefs.SetInt("LAST_SYNC_DAY", currentDay);
            PlayerPrefs.Save();
            DayChangeEvent?.Invoke();

        }
    }

    /// <summary>
    /// Clears only the in-memory flag and count. The stored day stays.
    /// </summary>
    public static void ResetDayChange()
    {
        dayChangeFlag = false;
        daysLapsed = 0;
    }
}
