using UnityEngine;

namespace commonInfra.Unity
{
    /// <summary>
    /// The player's data requests made in the help center (account deletion, data sharing). The
    /// help center reports them to UIController.SendDataToCCPAv3 as JSON with an "action":
    /// "delete" with "ts", the time in seconds at which the account will be deleted;
    /// "data_sharing" when the player opted out of data sharing; "jewel" when the help center has
    /// something new for the player. While a deletion is pending the game is locked behind
    /// CCPAv3DeleteOrCancelPopup, which offers to cancel it until its time has passed.
    /// </summary>
    public static class CCPAv3
    {
        private const string HELP_CENTER_JEWEL_KEY = "CCPAV3_HELP_CENTER_JEWEL";

        private const string FIELD_ACTION = "action";
        private const string FIELD_DELETION_TIMESTAMP = "ts";

        private const string ACTION_DELETE = "delete";
        private const string ACTION_DATA_SHARING = "data_sharing";
        private const string ACTION_JEWEL = "jewel";

        private const string FLUTTER_BRIDGE_CLASS = "in.obsario.common.flutter.FlutterBridge";
        private const string ROUTE_CCPA = "ccpa";
        private const string ACTION_CANCEL_DELETION = "cancel_deletion";

        /// <summary>
        /// When the pending deletion happens, in seconds; 0 while none is pending.
        /// </summary>
        private static long deletionTimestamp = 0;

        private static CCPAv3DeleteOrCancelPopup lockPopup;

        /// <summary>
        /// Whether the help center button carries a notification jewel. Kept in PlayerPrefs, so a
        /// jewel that was cleared stays off after a restart.
        /// </summary>
        public static bool ShowJewelNotifForHelpCenter
        {
            get => PlayerPrefs.GetInt(HELP_CENTER_JEWEL_KEY, 0) == 1;
            set
            {
                PlayerPrefs.SetInt(HELP_CENTER_JEWEL_KEY, value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        private static bool IsDeletionPending => deletionTimestamp > 0;

        public static void UIControllerDataCallback(string data)
        {
            JSONObject json = new JSONObject(data);
            string action = json.GetField(FIELD_ACTION).str;

            switch (action)
            {
                case ACTION_DELETE:
                    long.TryParse(json.GetField(FIELD_DELETION_TIMESTAMP).str, out deletionTimestamp);
                    HandleLockScreen();
                    break;
                case ACTION_DATA_SHARING:
                    PSScreenManager.ShowPopup<CCPAv3DataSharingPopup>();
                    break;
                case ACTION_JEWEL:
                    ShowJewelNotifForHelpCenter = true;
                    break;
                default:
                    Debug.LogError("CCPA: unknown action " + action);
                    break;
            }
        }

        /// <summary>
        /// Shows the lock popup while a deletion is pending and it is not already open: with the
        /// cancel button and the time left before the deletion time, without them after it.
        /// Nothing is shown once the deletion was cancelled.
        /// </summary>
        public static void HandleLockScreen()
        {
            if (!IsDeletionPending)
            {
                return;
            }

            if (lockPopup != null)
            {
                return;
            }

            bool canCancel = deletionTimestamp > PSUtil.GetCurrentTimestamp();
            lockPopup = PSScreenManager.ShowPopup<CCPAv3DeleteOrCancelPopup>(canCancel, deletionTimestamp);
        }

        /// <summary>
        /// Cancels the pending deletion: the help center is told, the lock is lifted and the popup
        /// closes.
        /// </summary>
        public static void TriggerCancelDeletion()
        {
            JSONObject request = new JSONObject();
            request.AddField("route", ROUTE_CCPA);
            request.AddField(FIELD_ACTION, ACTION_CANCEL_DELETION);
            request.AddField("r", User.UserInstance.SyncId);
            using (AndroidJavaClass flutterBridge = new AndroidJavaClass(FLUTTER_BRIDGE_CLASS))
            {
                // Sent like the quest data, without opening the help center.
                flutterBridge.CallStatic("sendDataToFlutterModule", request.Print(false), false, true);
            }

            deletionTimestamp = 0;

            if (lockPopup != null)
            {
                lockPopup.CheckHide();
            }
            lockPopup = null;
        }
    }
}
