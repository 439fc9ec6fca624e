// Stand-in for Firebase.Crashlytics: there is no crash-report service here, so what the game
// records for a report is written to the console through the engine's log.
using System;
using UnityEngine;

namespace Firebase.Crashlytics
{
    public static class Crashlytics
    {
        public static void Log(string message) => Debug.Log("Crashlytics: " + message);

        public static void LogException(Exception exception) => Debug.Log("Crashlytics exception: " + exception);
    }
}
