/*
 * Guides the player through a privacy consent flow made of three footers: country selection, age
 * selection and policy acceptance. Init stores the country and variant and picks the first footer;
 * SelectCountry and SelectAge report choices through Library.PrivacyPolicy and move on, and
 * AcceptPrivacyPolicy records consent and closes the popup. UpdatePopup hides every footer first,
 * so exactly one is visible.
 */
using UnityEngine;
using ObsaRioEngine;
using TMPro;

public class PrivacyPolicyPopup : PopupScreen
{
    private const string GDPR_PRIVACY_POLICY_URL = "https://studio.example/privacy";

    private enum SCREENS
    {
        COUNTRY_SELECT, AGE_SELECT, PRIVACY_ACCEPT
    }

    [SerializeField]
    private TMP_Text privacyAcceptDescriptionText;
    [SerializeField]
    private GameObject countrySelectionFooter;
    [SerializeField]
    private GameObject ageSelectionFooter;
    [SerializeField]
    private GameObject privacyAcceptFooter;

    private string country;
    private int variant;

    public void Init(string country, int variant)
    {
        this.country = country;
        this.variant = variant;
        ShowPrivacyPolicy();
    }

    private void ShowPrivacyPolicy()
    {
        // Only variant 1 asks for country and age; any other variant goes straight to acceptance.
        // country must be non-null here when variant is 1.
        if (variant == 1)
        {
            if (country.Equals("us"))
            {
                UpdatePopup(SCREENS.AGE_SELECT);
            }
            else if (country.Equals("others"))
            {
                UpdatePopup(SCREENS.PRIVACY_ACCEPT);
            }
            else
            {
                UpdatePopup(SCREENS.COUNTRY_SELECT);
            }
        }
        else
        {
             UpdatePopup(SCREENS.PRIVACY_ACCEPT);
        }
    }

    private void UpdatePopup(SCREENS screen)
    {
        HideAllViews();
        switch (screen)
        {
            case SCREENS.COUNTRY_SELECT:
                countrySelectionFooter.SetActive(true);
                break;
            case SCREENS.AGE_SELECT:
                ageSelectionFooter.SetActive(true);
                break;
            case SCREENS.PRIVACY_ACCEPT:
                // A US player whose chosen minimum age is "0" gets text asking a parent or
                // guardian to accept.
                if (variant == 1 && country == "us" && User.UserInstance.ChosenMinAge == "0")
                {
                    privacyAcceptDescriptionText.text =
                        "To continue playing, we need your parent/guardian to accept our <color=#09b261>Privacy policy</color>";
                }
                else
                {
                    privacyAcceptDescriptionText.text =
                        "By clicking ACCEPT, you\n"
                        + " agree to our updated \n"
                        + " <color=#09b261>Privacy policy</color>";
                }
                privacyAcceptFooter.SetActive(true);
                // The link is set up again on every visit to this footer.
                var hyperLink = privacyAcceptFooter.GetComponentInChildren<TMP_HyperLink>();
                hyperLink.Setup(GDPR_PRIVACY_POLICY_URL);
                break;
        }
    }

    private void HideAllViews()
    {
        countrySelectionFooter.SetActive(false);
        ageSelectionFooter.SetActive(false);
        privacyAcceptFooter.SetActive(false);
    }

    public void SelectCountry(string country)
    {
        JSONObject data = new JSONObject();
        data.AddField("cc", country);
        Library.PrivacyPolicy.UpdateCountry(data);
        // Stored so the acceptance text check in UpdatePopup sees the chosen country.
        this.country = country;

        if (country.Equals("us"))
        {
            UpdatePopup(SCREENS.AGE_SELECT);
        }
        else
        {
            UpdatePopup(SCREENS.PRIVACY_ACCEPT);
        }
    }

    public void SelectAge(string ageRange)
    {
        // ageRange must contain a '-' with text after it, such as "13-15"; reading ages[1] throws
        // otherwise.
        string[] ages = ageRange.Split('-');

        JSONObject data = new JSONObject();
        data.AddField("cmin", ages[0]);
        data.AddField("cmax", ages[1]);
        Library.PrivacyPolicy.UpdateAgeRange(data);

        // A range starting at "16" closes the popup without the acceptance footer; any other
        // minimum goes on to it.
        if (ages[0] != "16")
        {
            UpdatePopup(SCREENS.PRIVACY_ACCEPT);
        }
        else
        {
            CheckHide();
        }
    }

    public void AcceptPrivacyPolicy()
    {
        Library.PrivacyPolicy.AcceptPrivacyPolicy();
        CheckHide();
    }

    /// <summary>
    /// Empty override, so the hardware back button cannot dismiss this popup.
    /// </summary>
    public override void HardwareBackButtonPressed()
    {

    }
}
