/*
 * Shows the sender's profile picture on the notification, or does nothing when no profile image is
 * assigned.
 */
using UnityEngine;

public class CommonInGameNotif : InGameNotifPanel
{
    [Space]
    [Header("COMMON NOTIF REFERENCES")]
    [SerializeField]private ProfileImage profileImage;

    public override void InitUI()
    {
        if (profileImage== null)
            return;
        profileImage.Setup(_profileData, false);
        
    }
}
