/*
 * Ties one "your move" reminder to the app's lifecycle events, which it subscribes to in Awake and
 * releases in OnDestroy. A pause first cancels whatever is recorded, then schedules a reminder for
 * the games in the your-move list. A start or resume cancels every recorded reminder.
 * LocalNotifs.Instance holds the scheduled IDs with their fire times. Both paths update that
 * record, then request a save of the game's content when a Game instance exists. Native scheduling
 * and cancelling go through an Android Java class only on Android; on other platforms only the
 * record and the log change.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reminds the player of games waiting for their move while the game is in the background: a
/// local notification is scheduled when the app is paused and cancelled when it comes back.
/// </summary>
public class LocalNotificationManager : MonoBehaviour
{
    private const string NATIVE_CLASS_NAME = "unityutilities.Util";

    /// <summary>
    /// Every reminder uses this one ID, so scheduling again replaces the reminder instead of
    /// stacking another. The record keys it as a string, and CancelNotifications parses it back
    /// with int.Parse.
    /// </summary>
    private const int YOUR_MOVE_NOTIFICATION_ID = 1;
    /// <summary>
    /// The delay is in the unit of PSConstants.SECONDS_IN_HOUR. It is added to the current
    /// timestamp for the logged and recorded fire time, but the Android call receives the delay
    /// itself, not the fire time.
    /// </summary>
    private const long YOUR_MOVE_REMINDER_DELAY = 3 * PSConstants.SECONDS_IN_HOUR;

    /// <summary>
    /// %NAME% and %N% are placeholders filled with plain string Replace in ScheduleNotifications.
    /// </summary>
    private const string YOUR_MOVE_MESSAGE_ONE_GAME = "It's your move against %NAME%!";
    private const string YOUR_MOVE_MESSAGE_MANY_GAMES = "%N% games are waiting for your move!";

    private void Awake()
    {
        GameEvents.OnApplicationPaused += ScheduleNotifications;
        GameEvents.OnApplicationResumed += CancelNotifications;
        GameEvents.OnApplicationStarted += CancelNotifications;
    }

    private void OnDestroy()
    {
        GameEvents.OnApplicationPaused -= ScheduleNotifications;
        GameEvents.OnApplicationResumed -= CancelNotifications;
        GameEvents.OnApplicationStarted -= CancelNotifications;
    }

    /// <summary>
    /// Replaces any earlier reminder with one for the games now in the your-move list; with no
    /// such game nothing is scheduled.
    /// </summary>
    private void ScheduleNotifications()
    {
        // Cancelling first leaves the record holding at most this one ID. With zero games the
        // method returns right after this cancel, so nothing stays scheduled.
        CancelNotifications();

        List<MultiPlayerGame> yourMoveGames = GetYourMoveGames();
        if (yourMoveGames.Count == 0)
        {
            return;
        }

        // Example: one game gives "It's your move against " plus that opponent's name; three games
        // give "3 games are waiting for your move!".
        string message = yourMoveGames.Count == 1
            ? YOUR_MOVE_MESSAGE_ONE_GAME.Replace("%NAME%", yourMoveGames[0].GetOpponentName())
            : YOUR_MOVE_MESSAGE_MANY_GAMES.Replace("%N%", yourMoveGames.Count.ToString());

        long fireTime = PSUtil.GetCurrentTimestamp() + YOUR_MOVE_REMINDER_DELAY;
        // On other platforms nothing native is scheduled, yet the log line and the LocalNotifs
        // entry are still written, so a later cancel finds and clears that entry.
        if (PSUtil.Platform == PSConstants.CLIENT_ANDROID)
        {
            using (AndroidJavaClass clazz = new AndroidJavaClass(NATIVE_CLASS_NAME))
            {
                clazz.CallStatic("ScheduleLocalNotification", YOUR_MOVE_NOTIFICATION_ID, YOUR_MOVE_REMINDER_DELAY, message);
            }
        }
        Debug.Log("Local notification " + YOUR_MOVE_NOTIFICATION_ID + " scheduled at " + fireTime + ": " + message);

        LocalNotifs.Instance.AddScheduledNotification(YOUR_MOVE_NOTIFICATION_ID, fireTime);
        // Without a Game instance the record is still updated, but no save is requested.
        if (Game.GameInstance != null)
        {
            PSGameUtil.RequestSaveContent(Game.GameInstance);
        }
    }

    /// <summary>
    /// Cancels every notification still listed as scheduled.
    /// </summary>
    private void CancelNotifications()
    {
        Dictionary<string, long> scheduled = LocalNotifs.Instance.ScheduledNotifications;
        // With nothing recorded, no native call and no save request are made.
        if (scheduled.Count == 0)
        {
            return;
        }

        if (PSUtil.Platform == PSConstants.CLIENT_ANDROID)
        {
            using (AndroidJavaClass clazz = new AndroidJavaClass(NATIVE_CLASS_NAME))
            {
                foreach (string id in scheduled.Keys)
                {
                    // Each key is an ID written by ScheduleNotifications. int.Parse throws on a
                    // key that is not a number, and that would stop the method before the record
                    // is cleared.
                    clazz.CallStatic("CancelLocalNotification", int.Parse(id));
                }
            }
        }

        LocalNotifs.Instance.ClearScheduledNotifications();
        if (Game.GameInstance != null)
        {
            PSGameUtil.RequestSaveContent(Game.GameInstance);
        }
    }

    private List<MultiPlayerGame> GetYourMoveGames()
    {
        MultiplayerGameDataManager mpGameDataManager = MultiplayerGameDataManager.instance;
        // A missing manager, a missing YOUR_MOVE entry or a null list all give a new empty list,
        // so callers only need to test Count. Otherwise the manager's own list is returned.
        if (mpGameDataManager != null
            && mpGameDataManager.MpGameDictionary.TryGetValue(MultiplayerGameDataManager.MpListType.YOUR_MOVE, out List<MultiPlayerGame> games)
            && games != null)
        {
            return games;
        }
        return new List<MultiPlayerGame>();
    }
}
