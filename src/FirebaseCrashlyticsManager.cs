/*
 * Sends log messages and exceptions to Crashlytics only once
 * FirebaseDynamicLinks.firebaseInitialized is true; messages are always written to the Unity
 * console as well, exceptions are not.
 */
using System;
using UnityEngine;
using Firebase.Crashlytics;

public class FirebaseCrashlyticsManager
{
    public const string KEY_CURRENT_SCREEN_INDEX = "CURRENT_SCREEN_INDEX";

    public static void Log(string message)
    {
        if(FirebaseDynamicLinks.firebaseInitialized)
            Crashlytics.Log(message);
        Debug.Log(message);
    }

    public static void LogException(Exception e)
    {
        if(FirebaseDynamicLinks.firebaseInitialized)
            Crashlytics.LogException(e);
    }

    public static void SetCustomKey(object key, string value)
    {
       
    }

   
}
