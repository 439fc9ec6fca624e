/*
 * Settings side panel that shows the player's profile picture, a sound switch, and links to the
 * tutorial, the profile and the help center. Initialize fills in the profile and sets the switch
 * and icon from the stored sound state. Toggling flips that state and then reads it back, so the
 * switch and icon follow whatever the sound controller holds. Intro and outro slide the panel
 * sideways while fading an overlay in or out, and the outro reports back through its callback when
 * the panel move ends.
 */
using commonInfra.Unity;
using DG.Tweening;
using ObsaRioEngine;
using WELREREN;
using UnityEngine;
using UnityEngine.UI;

public class SettingsScreen : PopupScreen
{
    [SerializeField] private RectTransform panel;
    [SerializeField] private WELRERENImage backgroundOverlay;
    [SerializeField] private ProfileImage playerProfileImage;
    [SerializeField] private WELRERENToggleSwitch soundToggle;
    [SerializeField] private WELRERENImage soundIcon;

    /// <summary>
    /// SCREEN_OFFSET is the horizontal margin passed to both panel helpers; the other constants set
    /// the tween length, the overlay's target alpha and the ease parameter.
    /// </summary>
    private const float SCREEN_OFFSET = 150f;
    private const float INTRO_OUTRO_DURATION = 0.25f;
    private const float PANEL_FADE_PERCENTAGE = 0.75f;
    private const float EASE_OVERSHOOT = 0.5f;

    private const string SOUND_ON_SPRITE_NAME = "icon_sound_on";
    private const string SOUND_OFF_SPRITE_NAME = "icon_sound_off";

    public override BaseScreen Initialize(params object[] parameters)
    {
        SetupProfileSection();

        if (SoundController.instance.GetSoundsState())
        {
            soundIcon.sprite = WordOnAssetLoader.LoadSpriteAssetFromCurrentAtlas(SOUND_ON_SPRITE_NAME);
            soundToggle.ToggleState(true);
        }
        else
        {
            soundIcon.sprite = WordOnAssetLoader.LoadSpriteAssetFromCurrentAtlas(SOUND_OFF_SPRITE_NAME);
            soundToggle.ToggleState(false);
        }

        return base.Initialize(parameters);
    }

    public override void IntroAnimation()
    {
        OpenRightPanel(panel, backgroundOverlay, SCREEN_OFFSET);
    }

    private void SetupProfileSection()
    {
        // Looks up the signed-in user's profile by sync id; if no profile is stored, the image is
        // left as it was.
        ProfileData storedProfile = ProfileManager.profileManager.GetProfile(User.UserInstance.SyncId, false);

        if (storedProfile != null)
        {
            playerProfileImage.Setup(storedProfile, true);
        }
    }

    public void SoundToggleClicked()
    {
        SoundController.instance.PlayTapSound();

        if (SoundController.instance.GetSoundsState())
        {
            SoundController.instance.ChangeSoundState(SoundController.SOUND_OFF);
        }
        else
        {
            SoundController.instance.ChangeSoundState(SoundController.SOUND_ON);
        }

        // The state is read back after the change rather than inverted locally, so the switch
        // matches the controller even if the change did not take effect.
        soundToggle.ToggleState(SoundController.instance.GetSoundsState());

        if (SoundController.instance.GetSoundsState())
        {
            soundIcon.sprite = WordOnAssetLoader.LoadSpriteAssetFromCurrentAtlas(SOUND_ON_SPRITE_NAME);
        }
        else
        {
            soundIcon.sprite = WordOnAssetLoader.LoadSpriteAssetFromCurrentAtlas(SOUND_OFF_SPRITE_NAME);
        }
    }

    public void HowToPlayClicked()
    {
        SoundController.instance.PlayTapSound();
        PSScreenManager.ShowScreen<HowToPlayScreen>();
    }

    public void SupportButtonClicked()
    {
        SoundController.instance.PlayTapSound();

        // When offline, a tap only raises an in-game notice and the settings stay open. When
        // online, it clears the CCPAv3 help-center flag, opens the help center, logs the tap and
        // hides this popup.
        if (!UIController.instance.CheckForInternet(false))
        {
            GameEvents.RaiseOnInGameNotifTrigger(InGameNotifType.Internet, "You are offline. Please check your internet.", null, null);
        }
        else
        {
            CCPAv3.ShowJewelNotifForHelpCenter = false;
            Util.ShowHelpCenter();
            Track.TrackCounter("dialog", "", "", "settings", "faq", "", "", "", "");
            CheckHide();
        }
    }

    public void ViewProfileClicked()
    {
        SoundController.instance.PlayTapSound();
        PSScreenManager.ShowScreen<ProfileScreen>();
    }

    public override void OutroAnimation(System.Action outroCallback)
    {
        Sequence outroSequence = CloseRightPanel(panel, backgroundOverlay, SCREEN_OFFSET);
        // Only the panel tween sits in the sequence, so the callback fires when the panel stops,
        // separately from the overlay fade.
        outroSequence.OnComplete(() => outroCallback());
    }

    private Sequence OpenRightPanel(RectTransform panel, WELRERENImage backgroundOverlay = null, float offset = 0)
    {
        // Places the panel a screen width to the left before the move. With offset 150 and a
        // 1080-wide screen, offsetMin.x is -930 and offsetMax.x is -1080, and the panel's local x
        // then tweens to -75.
        panel.offsetMin = new Vector2(offset - Screen.width, 0);
        panel.offsetMax = new Vector2(-Screen.width, 0);
        Sequence seq = DOTween.Sequence();

        seq.Join(panel.DOLocalMoveX(-offset / 2, INTRO_OUTRO_DURATION).SetEase(Ease.InOutCubic, EASE_OVERSHOOT));

        if (backgroundOverlay != null)
        {
            // Alpha is set to zero at once, before activation, so the overlay fades in from
            // transparent instead of appearing at its previous alpha.
            backgroundOverlay.DOFade(0, 0);
            backgroundOverlay.gameObject.SetActive(true);
            backgroundOverlay.DOFade(PANEL_FADE_PERCENTAGE, INTRO_OUTRO_DURATION);
        }

        return seq;
    }

    private Sequence CloseRightPanel(RectTransform panel, WELRERENImage backgroundOverlay = null, float offset = 0)
    {
        float panelWidth = panel.GetComponent<RectTransform>().rect.width;
        Sequence seq = DOTween.Sequence();
        seq.Join(panel.DOLocalMoveX(-panelWidth + offset / 2, INTRO_OUTRO_DURATION)
                        .OnComplete(() =>
                        {
                            // Example: with panel width 900, offset 150 and screen width 1080, the
                            // panel slides to local x -825, and its offsets are then set to 1230
                            // and 1080.
                            panel.offsetMin = new Vector2(offset + Screen.width, 0);
                            panel.offsetMax = new Vector2(Screen.width, 0);
                        })
                        .SetEase(Ease.Linear));

        if (backgroundOverlay != null)
        {
            backgroundOverlay.gameObject.SetActive(true);
            // Starts the overlay at the target alpha so the fade-out always runs from 0.75 down to
            // zero.
            backgroundOverlay.DOFade(PANEL_FADE_PERCENTAGE, 0);
            backgroundOverlay.DOFade(0, INTRO_OUTRO_DURATION);
        }

        return seq;
    }
}
