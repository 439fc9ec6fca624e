/*
 * Confirms whether the player wants to leave the game, shown as a slide-up popup. When shown, it
 * loads its artwork and logs a view. Its intro and outro slide the panel and fade the background
 * through the shared animation manager. Going back to the game logs the choice and hides the
 * popup. Confirming logs the exit, waits briefly, hides the popup and asks the Android activity to
 * move its task to the back.
 */
using System;
using DG.Tweening;
using ObsaRioEngine;
using UnityEngine;
using UnityEngine.UI;

public class QuitGamePopup : PopupScreen
{
    private readonly float TIME_DURATION_TO_QUIT_APPLICATION = 0.5f;
    private readonly string METHOD_NAME = "moveTaskToBack";
    private readonly string ART_IMAGE_NAME = "owl_3";

    [Space]
    [Header("FOR ANIMATION")]
    [SerializeField]
    private RectTransform panel;

    [SerializeField]
    private Image backgroundImage;
    [Space]
    [Header("GAMEOBJECT REFERENCES")]
    [SerializeField]
    private Image artImage;
    private Sprite artSprite;

    public override void PostShow()
    {
        base.PostShow();
        LoadArtImage();

        Track.TrackCounter("dialog", "", "", "exit_confirm", "view", "", "", "", "");
    }

    private void LoadArtImage()
    {
        // The loaded asset is cast to Sprite and kept in artSprite, so OnDestroy can drop this
        // reference along with the image's.
        artSprite = (Sprite) WordOnAssetLoader.LoadAsset(artSprite, PSAssetLoader.AssetTypes.ASSET_TYPE_SPRITE, ART_IMAGE_NAME, "artbundle");
        artImage.sprite = artSprite;
    }

    public override void IntroAnimation()
    {
        base.IntroAnimation();
        AnimationManager.instance.AnimateSlideupPopupNew(panel, backgroundImage);
    }

    public override void OutroAnimation(Action outroCallback)
    {
        Sequence outroSequence = AnimationManager.instance.CloseSlideupPopupNew(panel, backgroundImage);
        // OnKill runs whenever the sequence is killed, which under DOTween's default auto-kill
        // also follows normal completion, so the callback still runs if the tween is cut short.
        outroSequence.OnKill(() =>
        {
            outroCallback?.Invoke();
        });
    }

    /// <summary>
    /// The empty override keeps the base back-button handling from running, so the device back key
    /// leaves this popup open.
    /// </summary>
    public override void HardwareBackButtonPressed()
    {
        //nothing should happen
    }

    public void BackToGameButtonClicked()
    {
        Track.TrackCounter("dialog", "", "", "exit_confirm", "close", "", "", "", "");
        CheckHide();
    }

    public void CloseAnyWayButtonClicked()
    {
        QuitGame();
    }

    private void QuitGame()
    {
        Track.TrackCounter("dialog", "", "", "exit_confirm", "end", "", "", "", "");
        // Invoke finds the method by name and counts the delay in scaled time, so with a time
        // scale of zero the quit would not fire.
        Invoke(nameof(CustomApplicationQuit), TIME_DURATION_TO_QUIT_APPLICATION);
    }

    private void CustomApplicationQuit()
    {
        CheckHide();

        using (var unityJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            AndroidJavaObject activity = unityJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
            // moveTaskToBack(true) sends the whole activity task to the background instead of
            // finishing it, so the process keeps running.
            activity.Call<bool>(METHOD_NAME, true);
        }
    }

    private void OnDestroy()
    {
        artImage.sprite = null;
        artSprite = null;
    }
}
