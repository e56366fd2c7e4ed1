// Stand-in for the AndroidLocalNotification plug-in (not available here): records the scheduled notifications by id
// (delay in seconds and message) so tests can read the texts the game computes; cancelling removes them.
using System.Collections.Generic;
using UnityEngine;

public static class AndroidLocalNotification
{
    public static readonly Dictionary<int, KeyValuePair<long, string>> Scheduled = new Dictionary<int, KeyValuePair<long, string>>();

    public static void SendNotification(int id, long delay, string title, string message, Color32 bgColor, bool sound, bool vibrate, bool lights, string bigIcon)
    {
        // The title and display options are not kept.
        Scheduled[id] = new KeyValuePair<long, string>(delay, message);
    }

    public static void CancelNotification(int id)
    {
        Scheduled.Remove(id);
    }
}
