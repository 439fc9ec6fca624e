namespace Library
{
    /// <summary>
    /// The player's privacy consent. The server tells which policy version is current and which
    /// privacy law applies to the player (the user controller's "privacy" action, answered with
    /// "v" and "p"); the player accepts a version through PrivacyPolicyPopup. All three values are
    /// saved and sent with the user data.
    /// </summary>
    public static class PrivacyPolicy
    {
        private const string LOGIN_SERVER = "https://login.example:9007/login";

        /// <summary>
        /// The version that needs accepting while the server has not named one.
        /// </summary>
        private const int DEFAULT_PRIVACY_POLICY_VERSION = 1;

        /// <summary>
        /// Under this law the player only has to accept the policy. For any other law, or while no
        /// law is known, the popup first asks for the country and, in the US, the age range.
        /// </summary>
        private const string LAW_GDPR = "gdpr";

        private const int VARIANT_ACCEPT_ONLY = 0;
        private const int VARIANT_COUNTRY_AND_AGE = 1;

        private const string COUNTRY_US = "us";

        /// <summary>
        /// The lowest age range the popup offers for adults; choosing it ends the popup without the
        /// acceptance step.
        /// </summary>
        private const string MIN_AGE_ADULT = "16";

        private static PrivacyPolicyPopup shownPopup;

        /// <summary>
        /// The policy version the server last reported as current ("v").
        /// </summary>
        public static string PrivacyVersionChecked { get; set; } = "";

        /// <summary>
        /// The privacy law the server last reported for the player ("p").
        /// </summary>
        public static string ApplicablePrivacyLaw { get; set; } = "";

        /// <summary>
        /// The policy version the player accepted; 0 while none was.
        /// </summary>
        public static int PrivacyPolicyAcceptedVersion { get; set; }

        public static int CurrentPrivacyPolicyVersion
        {
            get
            {
                if (int.TryParse(PrivacyVersionChecked, out int version) && version > 0)
                {
                    return version;
                }
                return DEFAULT_PRIVACY_POLICY_VERSION;
            }
        }

        /// <summary>
        /// Asks the server for the current policy version and applicable law, then shows the
        /// consent popup if the player still has to give consent. The answer is stored by the user
        /// data's response handler and used from the next check on.
        /// </summary>
        public static void CheckAndRequestForPrivacyStatus()
        {
            RequestPrivacyStatus();
            RecheckAndTriggerPrivacyPolicy();
        }

        /// <summary>
        /// Shows the consent popup over the focused screen when consent is still needed and the
        /// popup is not already open. Without a focused screen nothing is shown, and a later check
        /// shows it.
        /// </summary>
        public static void RecheckAndTriggerPrivacyPolicy()
        {
            if (!IsConsentNeeded())
            {
                return;
            }

            if (shownPopup != null)
            {
                return;
            }

            shownPopup = PSScreenManager.ShowPopup<PrivacyPolicyPopup>();
            if (shownPopup != null)
            {
                shownPopup.Init(User.UserInstance.ChosenCountry, GetPopupVariant());
            }
        }

        /// <summary>
        /// Stores the country the player chose ("cc").
        /// </summary>
        public static void UpdateCountry(JSONObject data)
        {
            User.UserInstance.UpdateCountry(data.GetField("cc").str);
            PSGameUtil.RequestSaveContent(User.UserInstance);
        }

        /// <summary>
        /// Stores the age range the player chose ("cmin" and "cmax").
        /// </summary>
        public static void UpdateAgeRange(JSONObject data)
        {
            User.UserInstance.UpdateAgeRange(data.GetField("cmin").str, data.GetField("cmax").str);
            PSGameUtil.RequestSaveContent(User.UserInstance);
        }

        /// <summary>
        /// Records that the player accepted the current version, saves it and tells the server.
        /// </summary>
        public static void AcceptPrivacyPolicy()
        {
            PrivacyPolicyAcceptedVersion = CurrentPrivacyPolicyVersion;
            PSGameUtil.RequestSaveContent(User.UserInstance);
            RequestPrivacyStatus();
        }

        /// <summary>
        /// Consent is needed until the current version is accepted, except for a player in the US
        /// who answered the age question with an adult range, whom the popup lets go without the
        /// acceptance step.
        /// </summary>
        private static bool IsConsentNeeded()
        {
            if (PrivacyPolicyAcceptedVersion >= CurrentPrivacyPolicyVersion)
            {
                return false;
            }

            if (GetPopupVariant() == VARIANT_COUNTRY_AND_AGE
                && User.UserInstance.ChosenCountry == COUNTRY_US
                && User.UserInstance.ChosenMinAge == MIN_AGE_ADULT)
            {
                return false;
            }

            return true;
        }

        private static int GetPopupVariant()
        {
            return ApplicablePrivacyLaw == LAW_GDPR ? VARIANT_ACCEPT_ONLY : VARIANT_COUNTRY_AND_AGE;
        }

        /// <summary>
        /// Sends the user data, which carries the chosen country and age and the three privacy
        /// values, with the "privacy" action of the user controller.
        /// </summary>
        private static void RequestPrivacyStatus()
        {
            JSONObject json = new JSONObject();
            json.AddField("d", User.UserInstance.GetUserObject());
            json.AddField("c", PSConstants.NetworkController.user.ToString());
            json.AddField("a", PSConstants.ActionController.privacy.ToString());
            ConnectionWrapper conn = ConnectionWrapper.Conn;
            conn.SendRequest(LOGIN_SERVER, json);
        }
    }
}
