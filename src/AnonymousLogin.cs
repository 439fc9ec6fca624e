/*
 * Lets a player sign in as a guest by typing a name and, optionally, picking a profile photo.
 * Every edit of the input field re-validates the name and switches the tick or cross marker, the
 * warning text and the done button between their enabled and disabled looks. Login re-checks the
 * trimmed name and stores it on the user. It then starts a user or game sync, saves both, raises
 * the login-flow-complete event, and hides this popup and the Facebook login screen. A photo is
 * requested from the native gallery tagged with SCREEN, and the chosen file arrives in
 * NewImageLoaded, which renames and uploads it.
 */
using System;
using ObsaRioEngine;
using WELREREN;
using UnityEngine;
using UnityEngine.UI;

public class AnonymousLogin : PopupScreen
{
    #region Singleton

    /// <summary>
    /// Set in Awake, so it points at the most recently awakened popup; the rest of the code reaches
    /// the popup through it.
    /// </summary>
    public static AnonymousLogin instance;

    #endregion
    
    #region Gameobject References

    [Space] [Header("Gameobject References")]
    
    [SerializeField] private GameObject invalidMessageText;
    [SerializeField] private WELRERENImage correctIncorrectImage;
    [SerializeField] private WELRERENInputField inputField;
    [SerializeField] private Image playerImage;
    [SerializeField] private GameObject addIcon;
    [SerializeField] private PSButton psButton;
    [SerializeField] private WELRERENText doneButtonText;

    #endregion
    
    #region Screen CONSTANTS
    
    private const string TICK_SPRITE_NAME = "tick";
    private const string CROSS_SPRITE_NAME = "cross";

    /// <summary>
    /// These colours are serialized and set in the inspector, even though their names look like
    /// constants.
    /// </summary>
    [SerializeField]private Color32 TICK_COLOR;
    [SerializeField]private Color32 CROSS_COLOR;
    [SerializeField]private Color32 DISABLED_BUTTON_TEXT_COLOR;
    [SerializeField]private Color32 ENABLED_BUTTON_TEXT_COLOR;

    #endregion

    #region CONSTANT
    /// <summary>
    /// Passed to the native gallery picker to tag which screen asked for the photo.
    /// </summary>
    private string SCREEN = "Login";
    #endregion

    public void Awake()
    {
        instance = this;
    }
    
    #region PopupScreen Overrides

    /// <summary>
    /// Each show starts in the disabled state: marker hidden, warning hidden, button disabled and
    /// greyed. It stays that way until the first input change validates a name.
    /// </summary>
    public override BaseScreen Initialize(params object[] parameters)
    {
        correctIncorrectImage.gameObject.SetActive(false);
        invalidMessageText.SetActive(false);
        psButton.DisableButton(false);
        doneButtonText.color = DISABLED_BUTTON_TEXT_COLOR;

        return base.Initialize(parameters);
    }

    public override void PostShow()
    {
        Track.TrackCounter("home", "login_screen", "view", "", "", "", "", "", "");
    }
    
    #endregion

    #region Public Functions
    public void InputValueChanged()
    {
        correctIncorrectImage.gameObject.SetActive(true);
        string name = inputField.text;
        // Both name checks run before the emptiness test, and an empty field always ends in the
        // cross branch because of that last test.
        if (!Util.hasSpecialCharacters(name) && (Util.isNameValid(name)) && !string.IsNullOrEmpty(inputField.text))
        {
            invalidMessageText.SetActive(false);
            correctIncorrectImage.sprite = WordOnAssetLoader.LoadSpriteAssetFromCurrentAtlas(TICK_SPRITE_NAME);
            correctIncorrectImage.color = TICK_COLOR;
            doneButtonText.color = ENABLED_BUTTON_TEXT_COLOR;
            psButton.EnableButton();
        }
        else
        {
            invalidMessageText.SetActive(true);
            correctIncorrectImage.sprite = WordOnAssetLoader.LoadSpriteAssetFromCurrentAtlas(CROSS_SPRITE_NAME);
            correctIncorrectImage.color = CROSS_COLOR;
            doneButtonText.color = DISABLED_BUTTON_TEXT_COLOR;
            psButton.DisableButton(false);
        }
    }
    
    public void Login()
    {
        // Returns before tracking when there is no connection, so the next-click counter only
        // counts attempts made while online.
        if (!UIController.instance.CheckForInternet(false)) return;
        
        // On success the user name and launch timestamp are already stored before any sync starts
        // below.
        bool nameValidated = AuthenticateAnonymous(inputField.text);
        if (nameValidated)
        {
            UIController.RaiseOnToggleLoadingScreen(true, "Loading");

            // With no stored initial data and no user sync running, a user sync fetches the
            // initial data; otherwise a game sync runs if the user already has a non-empty sync
            // id.
            if (!PlayerPrefs.HasKey("INITIAL_DATA") && User.UserInstance != null
                && !User.UserInstance.IsSyncInProgress())
            {
                // we don’t have user initial data, it will hit server and get response and assemble info
                User.UserInstance.SyncToServer(false);
            }
            else if (User.UserInstance.SyncId != "" && Game.GameInstance != null)
            {
       
                // else is triggering game sync
                Game.GameInstance.SyncToServer(false);
            }
            // Both saves run whichever branch was taken, including when neither sync ran.
            PSGameUtil.RequestSaveContent(User.UserInstance, false);
            PSGameUtil.RequestSaveContent(Game.GameInstance, false);
            PlayerPrefs.SetInt("FIRST_LAUNCH", 1);
            PSEngineEvents.RaiseOnLoginFlowComplete();
            
            // Hides this popup first and then asks the Facebook login screen to hide, which closes
            // the whole login flow.
            BackButtonClicked();
            FbLogin.instance.CheckHide();
        }
        // track the click of next button with current login condition
        Track.TrackCounter("home", "login_screen", "next", "", "", "", "", "", "");
    }

    public void BackButtonClicked()
    {
        CheckHide();
    }
    
    /// <summary>
    /// Returns true only when the trimmed name passes both checks, and the side effects (user name,
    /// saved launch timestamp, FbLogin.loginDone) happen only in that case. The name is trimmed, so
    /// it must not be null.
    /// </summary>
    public bool AuthenticateAnonymous(string name)
    {
        name = name.Trim();
        bool hasSpecialCharacters = Util.hasSpecialCharacters(name);
        if (Util.isNameValid(name) && !hasSpecialCharacters  )
        {
            User.UserInstance.Name = name;
            PlayerPrefs.SetString("LAUNCH_TIME", PSUtil.GetCurrentTimestamp().ToString());
            PlayerPrefs.Save();
            FbLogin.loginDone = true;
            return true;
        }
        return false;
    }
    
    #endregion

    #region Private Functions
    /// <summary>
    /// Takes a file name relative to persistentDataPath, shows the image, then renames the file to
    /// mypic.jpeg, replacing any existing one, so the upload always reads the same name. For
    /// example, abc.png moves from persistentDataPath/abc.png to persistentDataPath/mypic.jpeg; a
    /// file already named mypic.jpeg is not moved.
    /// </summary>
    public void NewImageLoaded(string filename)
    {
        Debug.LogError("Loading image = " + filename);
        playerImage.GetComponent<RectTransform>().sizeDelta = new Vector2(256, 256);
        playerImage.transform.localScale = Constants.VECTOR3_ONE;
        LoadLocalImage(playerImage, filename);
        string src = Application.persistentDataPath + "/" + filename;
        string dest = Application.persistentDataPath + "/" + "mypic.jpeg";
        if(src != dest)
        {
            if (System.IO.File.Exists(dest))
            {
                System.IO.File.Delete(dest);
            }

            System.IO.File.Move(src, dest);
        }

        // With a sync id the picture path is recorded on the game; without one only a pref flag is
        // saved.
        if(!string.IsNullOrEmpty(User.UserInstance.SyncId))
        {
            Game.LocalProfilePicPath = "mypic.jpeg";
        }
        else
        {
            PlayerPrefs.SetString("anonymousImageUpload", "true");
            PlayerPrefs.Save();
        }

        if (filename != null)
        {
            addIcon.SetActive(false);
        }
        else
        {
            addIcon.SetActive(true);
        }

        S3Uploader.UploadPhotoToServer("mypic.jpeg", "WordOn/profilepicture_st");
    }
    
    public void ChooseProfilePic()
    {
        BridgeNative.ChoosePhotoFromGallery(SCREEN);
    }
    
    /// <summary>
    /// Does nothing for an empty name or when no texture loads, so the previous sprite stays. The
    /// sprite covers the whole texture with a centred pivot.
    /// </summary>
    private void LoadLocalImage(Image image, string filename)
    {
        if (!string.IsNullOrEmpty(filename))
        {
            Texture2D tex2D = Util.LoadImageFromFile(filename, false);
            if (tex2D == null)
            {
                return;
            }
            Sprite spriteToUse = Sprite.Create(tex2D, new Rect(0, 0, tex2D.width, tex2D.height), new Vector2(0.5f, 0.5f));
            image.sprite = spriteToUse;
            image.gameObject.SetActive(true);
        }
    }

    #endregion
}
