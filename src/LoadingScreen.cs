/*
 * Popup that shows a loading message and ignores the back button. Initialize expects a bool show
 * flag and a message string as its first two parameters, and PostShow writes the message only when
 * the flag is true.
 */
using ObsaRioEngine;
using WELREREN;
using UnityEngine;

public class LoadingScreen : PopupScreen
{
    #region GAMEOBJECT REFERENCES
    [Space] [Header("GAMEOBJECT REFERENCES")]
    [SerializeField] private WELRERENText loadingText;
    [SerializeField] private WELRERENImage loadingBgImage;
    
    private bool showScreen = false;
    private string textToShow;
    #endregion

    public override BaseScreen Initialize(params object[] parameters)
    {
        // Direct casts, so fewer than two parameters or the wrong types throw here.
        showScreen = (bool) parameters[0];
        textToShow = (string) parameters[1];
        
        return base.Initialize(parameters);
    }

    public override void PostShow()
    {
        base.PostShow();
        // When the flag is false, the text keeps whatever it showed before.
        if (!showScreen)
        {
            return;
        }
        loadingText.text = textToShow;
    }
    
    public override void HardwareBackButtonPressed()
    {
        // ignore any back button clicked on this screen
    }
    
}
