using System;
using WELREREN;
using UnityEngine;
using TMPro;

public class ProfileImage : MonoBehaviour
{
    #region GameObject Reference Variable declarations
    [Space, Header("GAMEOBJECT REFRENCES"), SerializeField] WELRERENText nameText = null;
    [SerializeField] WELRERENText nameLetterText = null;
    [SerializeField] WELREREN.WELRERENImage playerImage = null;
    #endregion

    #region Private Variable declarations
    private ProfileData pd = null;
    #endregion

    /// <summary>
    /// Setup the storing profile data,name, and profile image.
    /// </summary>
    /// <param name="profileData">Profile data.</param>
    /// <param name="fullName">Should setup full name.</param>
    public void Setup(ProfileData profileData, bool fullName = false)
    {
        if (profileData == null)
        {
            #if DEBUG_MODE
            Util.SPH("ERROR", "Player profile not loaded");
            #endif
            return;
        }
        pd = profileData;
        ShowName(fullName);
        ShowImage();
    }

    /// <summary>
    /// Setup the storing profile data,name, and profile image.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="refId">Reference Id.</param>
    /// <param name="fbId">Facebook Id.</param>
    /// <param name="profilePidId">Profile pic identifier.</param>
    /// <param name="fullName">Should setup full name.</param>
    public void Setup(string name, string refId, string fbId, int profilePidId = -1, bool fullName = false)
    {
        pd = new ProfileData(refId, fbId, name, profilePidId);
        ShowName(fullName);
        ShowImage();
    }

    /// <summary>
    /// Show Player Name.
    /// </summary>
    /// <param name="fullName">Should setup full  name.</param>
    private void ShowName(bool fullName)
    {
        if (nameText != null)
        {
            if (!fullName)
            {
                nameText.text = Util.GetFirstName(pd.Name);
            }
            else
            {
                nameText.text = pd.Name;
            }
        }
    }

    /// <summary>
    /// Show player profile image.
    /// </summary>
    private void ShowImage()
    {
        SetPlayerProfileObj(null);
        ImageDownloader.instance.LoadLocalImage(this, pd);
    }

    /// <summary>
    /// Set the player profile sprite.If null then show name letter first capital.
    /// </summary>
    /// <param name="playerSprite">Player sprite.</param>
    public void SetPlayerProfileObj(Sprite playerSprite)
    {
        if (this.gameObject == null) return;
        if (playerSprite != null)
        {
            nameLetterText.gameObject.SetActive(false);
            playerImage.gameObject.SetActive(true);
            playerImage.sprite = playerSprite;
        }
        else
        {
            nameLetterText.gameObject.SetActive(true);
            nameLetterText.text = !string.IsNullOrEmpty(pd.Name) ? pd.Name[0].ToString().ToUpper() : "";
            playerImage.gameObject.SetActive(false);
        }
    }
}
