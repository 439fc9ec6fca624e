using System.Collections.Generic;

/// <summary>
/// The local notifications this game has scheduled on the device, by id with the time in seconds
/// at which each fires. It is kept with the local game data, so notifications scheduled before the
/// game was closed can still be cancelled after it starts again.
/// </summary>
public class LocalNotifs
{
    private const string LOCAL_NOTIFICATIONS = "localNotifs";

    public static LocalNotifs Instance { get; } = new LocalNotifs();

    private Dictionary<string, long> scheduledNotifications = new Dictionary<string, long>();

    public Dictionary<string, long> ScheduledNotifications => scheduledNotifications;

    public void AddScheduledNotification(int id, long fireTime)
    {
        scheduledNotifications[id.ToString()] = fireTime;
    }

    public void ClearScheduledNotifications()
    {
        scheduledNotifications.Clear();
    }

    /// <summary>
    /// Adds the scheduled notifications to the local game data, as id[:]fireTime pairs joined
    /// with [*].
    /// </summary>
    public JSONObject AddLocalNotificationData(JSONObject jobj)
    {
        jobj.AddField(LOCAL_NOTIFICATIONS, PSUtil.ConvertAnyDictToString(scheduledNotifications, "[:]", "[*]"));
        return jobj;
    }

    /// <summary>
    /// Reads back what AddLocalNotificationData added; data saved before the field existed
    /// leaves the list empty.
    /// </summary>
    public void SetLocalNotificationsData(JSONObject obj)
    {
        if (obj.HasField(LOCAL_NOTIFICATIONS))
        {
            scheduledNotifications = PSUtil.ConvertStringToLongValDictionary(obj.GetField(LOCAL_NOTIFICATIONS).str, "[:]", "[*]");
        }
    }
}
