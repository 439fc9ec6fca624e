/*
 * Plays one-shot UI and game sound effects through a single AudioSource and keeps an on/off
 * setting in PlayerPrefs under the key "SOUND". At Awake it registers itself as the static
 * instance and applies the stored setting, first writing SOUND_ON if no value exists yet. The off
 * state works by muting the AudioSource, so the play methods need no check of their own.
 */
using UnityEngine;

public class SoundController : MonoBehaviour
{
    public const int SOUND_ON = 1;
    public const int SOUND_OFF = 0;
    private const string PLAYERPREF_KEY_SOUND_VALUE = "SOUND";

    public static SoundController instance;

    [Space]
    [Header("GAMEOBJECT REFERENCES")]
    [SerializeField] private AudioSource soundSource;

    [Space]
    [Header("AUDIO CLIP REFERENCES")]
    [SerializeField] private AudioClip loss;
    [SerializeField] private AudioClip win;
    [SerializeField] private AudioClip shuffle;
    [SerializeField] private AudioClip tap;
    [SerializeField] private AudioClip tilePick;
    [SerializeField] private AudioClip gameboardSwipe;

    private void Awake()
    {
        // The most recently awakened instance replaces any earlier one.
        instance = this;
        CheckForDefaultSoundState();
    }

    public void PlayTapSound()
    {
        soundSource.PlayOneShot(tap);
    }

    public void PlayShuffleSound()
    {
        soundSource.PlayOneShot(shuffle);
    }

    public void PlayLossSound()
    {
        soundSource.PlayOneShot(loss);
    }

    public void PlayWinSound()
    {
        soundSource.PlayOneShot(win);
    }

    public void PlaySwipeSound()
    {
        soundSource.PlayOneShot(gameboardSwipe);
    }

    public void PlayTilePickSound()
    {
        soundSource.PlayOneShot(tilePick);
    }

    private void CheckForDefaultSoundState()
    {
        if (!PlayerPrefs.HasKey(PLAYERPREF_KEY_SOUND_VALUE))
        {
            PlayerPrefs.SetInt(PLAYERPREF_KEY_SOUND_VALUE, SOUND_ON);
            PlayerPrefs.Save();
        }

        int value = PlayerPrefs.GetInt(PLAYERPREF_KEY_SOUND_VALUE);
        ChangeSoundState(value);
    }

    public void ChangeSoundState(int value = -1)
    {
        // Only 1 and 0 change anything. Any other value, including the default -1, leaves both
        // mute and the stored setting as they were, although PlayerPrefs.Save still runs.
        if (value == SOUND_ON)
        {
            soundSource.mute = false;
            PlayerPrefs.SetInt(PLAYERPREF_KEY_SOUND_VALUE, SOUND_ON);
        }
        else if (value == SOUND_OFF)
        {
            soundSource.mute = true;
            PlayerPrefs.SetInt(PLAYERPREF_KEY_SOUND_VALUE, SOUND_OFF);
        }

        PlayerPrefs.Save();
    }

    public bool GetSoundsState()
    {
        // Reports the AudioSource's mute flag, not the value stored in PlayerPrefs.
        return !soundSource.mute;
    }
}
