/*
 * Keeps one object alive across scene loads and picks a storage path at start: the saved
 * INTERNAL_PATH preference if present, otherwise Unity's persistent data path.
 */
using UnityEngine;

public class IntentReceiver : MonoBehaviour
{
    public static IntentReceiver instance;

    bool dictionaryLoaded = false;
    public static string internalPath = string.Empty;
    private void Awake()
    {
        DontDestroyOnLoad(this);
        instance = this;
    }

    void Start()
    {
        if (PlayerPrefs.HasKey("INTERNAL_PATH"))
        {
            internalPath = PlayerPrefs.GetString("INTERNAL_PATH");
        }
        else
        {
            internalPath = Application.persistentDataPath;
        }
    }
}
