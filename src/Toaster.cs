/*
 * Shows a short message with one of four icons, fades it in over 0.5 s, and two seconds after the
 * call fades it out and destroys the whole object. It needs a CanvasGroup on the same object. The
 * static instance and panel fields point at the toaster shown most recently.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class Toaster : MonoBehaviour {
    public static Toaster instance;
    public static GameObject panel;
    public TMP_Text toasterText;
    public GameObject success,error,warning,info;
    private Type currentType;
    public enum Type {
        SUCCESS,
        ERROR,
        WARNING,
        INFO
    }
    public void ShowToaster(string message, Type type = Type.SUCCESS)
    {
        currentType = type;
        instance = this;
        panel = this.gameObject;
        toasterText.text = message;
        if (type == Type.WARNING)
        {
            warning.SetActive(true);
        }
        else if(type == Type.ERROR)
        {
            error.SetActive(true);
        }
        else if (type == Type.INFO)
        {
            info.SetActive(true);
        }
        else
        {
            success.SetActive(true);
        }
       
        panel.GetComponent<CanvasGroup>().alpha = 0;
        panel.GetComponent<CanvasGroup>().DOFade(1, 0.5f);
        // Invoke looks HideToaster up by name. Its 2 s count from the start of the 0.5 s fade-in,
        // so the text stays at full opacity for 1.5 s.
        Invoke("HideToaster", 2);
    }

    private void HideToaster()
    {
        // After the fade-out this toaster is destroyed, so each toaster object shows one message
        // at most, and a newer toaster shown meanwhile stays.
        GetComponent<CanvasGroup>().DOFade(0, 0.5f).OnComplete(()=> {
            gameObject.SetActive(false);
            DestroyPanel();
        });
    }

    public void DestroyPanel()
    {
        Destroy(gameObject);
        panel = null;
    }

}
