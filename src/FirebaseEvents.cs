/*
 * Offers one static method that takes an event name and currently acts on nothing.
 */
using UnityEngine;
public class FirebaseEvents
{
    public static void FireFirebaseEvent(string eventName)
    {
        
    }
}
