/*
 * Switches one footer button between its clickable look and its inactive look; BottomNavBar passes
 * false for the button of the screen in view and true for every other button.
 */
using UnityEngine;
using UnityEngine.UI;
using WELREREN;

public class BottomPanelButton : MonoBehaviour
{
    static readonly Color enabledColor = new Color32(255, 255, 255, 255);
    static readonly Color disabledColor = new Color32(248, 207, 181, 255);

    [Space]
    [Header("GAMEOBJECT_REFERENCES")]
    [SerializeField] private GameObject enabledIcon;
    [SerializeField] private GameObject disabledIcon;  
    [SerializeField] private WELRERENText buttonText;
    [SerializeField] private Button currentButton;
    [SerializeField] private GameObject topBar;



    #region PUBLIC_FUNCTIONS
    /// <summary>
    /// True enables the Button, shows the enabled icon, hides the top bar and sets white text,
    /// while false does the reverse with the tinted text colour. Either icon may be left
    /// unassigned, but the button, top bar and text must be set.
    /// </summary>
    public void ToggleButton(bool value)
    {
        if(enabledIcon != null)
        {
            enabledIcon.SetActive(value);
        }

        if(disabledIcon != null)
        {
            disabledIcon.SetActive(!value);
        }

        currentButton.enabled = value;
        topBar.SetActive(!value);
        buttonText.color = value ? enabledColor : disabledColor;
    }

    #endregion
}
