/*
 * Switches a button between an enabled and a disabled look by swapping its atlas sprite, its
 * clickability and its two gradient colors, then reapplying the gradient theme.
 */
using DG.Tweening;
using WELREREN;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PSButton : MonoBehaviour
{
    #region Private Const Variable declarations
    private const string ENABLE_SPRITE = "OvalButtonWithShadow";
    private const string DISABLE_SPRITE = "OvalButtonDisabled";
    #endregion

    #region GameObject Reference Variable declarations
    [Header("GAMEOBJECT REFERENCES"), Space]
    [SerializeField] private Image buttonImage = null;
    [SerializeField] private WELRERENGradient welreRenGradient = null;
    #endregion

    #region Private Variable to store  values
    /// <summary>
    /// Palette indices for the gradient's top and bottom colors while enabled; the disabled look
    /// uses fixed indices instead.
    /// </summary>
    [SerializeField] WELREREN.WELRERENIndexInPalette enableColorTopIndex;
    [SerializeField] WELREREN.WELRERENIndexInPalette enableColorBottonIndex;
    [SerializeField] Button button = null;
    private bool buttonEnabled = true;
    #endregion

    #region Public Variables
    /// <summary>
    /// Reports the last EnableButton or DisableButton call, not button.interactable, which can stay
    /// true while disabled.
    /// </summary>
    public bool ButtonEnabled { get => buttonEnabled; }
    #endregion

    /// <summary>
    /// Enable the button.
    /// </summary>
    public void EnableButton()
    {
        buttonImage.sprite = WordOnAssetLoader.LoadSpriteAssetFromCurrentAtlas(ENABLE_SPRITE);
        buttonEnabled = true;
        button.interactable = true;
        welreRenGradient.m_Color1_In_Palette = new WELRERENColorInPalette(WELRERENColorType.Gradients1, enableColorTopIndex);
        welreRenGradient.m_Color2_In_Palette = new WELRERENColorInPalette(WELRERENColorType.Gradients1, enableColorBottonIndex);
        // Called after both palette colors are set, so the gradient is reapplied once with the new
        // pair.
        welreRenGradient.OnThemedSetup();
    }

    /// <summary>
    /// Disable the button.
    /// </summary>
    /// <param name="keepInteractableOn"></param>
    public void DisableButton(bool keepInteractableOn = false)
    {
        buttonImage.sprite = WordOnAssetLoader.LoadSpriteAssetFromCurrentAtlas(DISABLE_SPRITE);
        buttonEnabled = false;
        // keepInteractableOn lets the button show the disabled look yet still receive clicks.
        button.interactable = keepInteractableOn;
        welreRenGradient.m_Color1_In_Palette = new WELRERENColorInPalette(WELRERENColorType.Gradients1, WELRERENIndexInPalette._7);
        welreRenGradient.m_Color2_In_Palette = new WELRERENColorInPalette(WELRERENColorType.Gradients1, WELRERENIndexInPalette._8);
        welreRenGradient.OnThemedSetup();
    }
}
