/*
 * Animates an on/off switch knob: each toggle slides it to the right or left edge, shifts its
 * pivot, tweens its color and punches its scale, then fires OnTrue or OnFalse when the pivot tween
 * ends. Clicks on an attached Button and SetState both route into ToggleState, and
 * animationInProgress drops requests until the punch tween completes.
 */
using DG.Tweening;
using WELREREN;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class WELRERENToggleSwitch : MonoBehaviour
{   
    /// <summary>
    /// Updated as soon as a toggle starts, before its tweens and events finish.
    /// </summary>
    public bool state;
    private static readonly Vector3 FINAL_LOCAL_SCALE = new Vector3(1.4f, 1.4f, 1.4f);
    private static readonly Vector2 ANCHORS_LEFT = new Vector2(0f, 0.5f);
    private static readonly Vector2 ANCHORS_RIGHT = new Vector2(1f, 0.5f);
    /// <summary>
    /// With pivot x 0.75 at the right anchor, three quarters of the knob lies inside the edge and
    /// one quarter beyond it; 0.25 mirrors this on the left.
    /// </summary>
    private static readonly Vector2 PIVOT_ON = new Vector2(0.75f, 0.5f);
    private static readonly Vector2 PIVOT_OFF = new Vector2(0.25f, 0.5f);

    public float transitionTime;
    private bool animationInProgress = false;
    public Color enabledColor;
    public Color disabledColor;

    public UnityEvent OnTrue;
    public UnityEvent OnFalse;

    private Button button;
    public RectTransform knob;
    private const float DURATION = 0.5f;

    void Awake()
    {
        // Without a Button on the same object, only SetState or ToggleState change the switch.
        if (GetComponent<Button>() != null)
        {
            button = GetComponent<Button>();
            button.onClick.AddListener(() =>
            {
                if (animationInProgress == false)
                {
                    ToggleState(!state);
                }
            });
        }
    }

    public void SetState(bool state)
    {
        if (animationInProgress == false)
        {
            ToggleState(state);
        }
    }

    public void ToggleState(bool state)
    {
        // Runs before the guard, so even a call dropped during an animation snaps the knob to this
        // scale.
        knob.localScale = FINAL_LOCAL_SCALE;
        if (animationInProgress == false)
        {
            // The flag is cleared by the punch tween, which lasts DURATION (0.5s) or the slide's
            // transitionTime if longer, so a new toggle never starts before the slide ends.
            animationInProgress = true;
            if (state == true)
            {
                // Setting anchorMin and anchorMax to the same point pins the knob to one spot on
                // that edge.
                knob.DOAnchorMin(ANCHORS_RIGHT, transitionTime);
                knob.DOAnchorMax(ANCHORS_RIGHT, transitionTime);
                knob.DOPunchScale(Vector3.one * 0.2f, Mathf.Max(DURATION, transitionTime)).OnComplete(() => { knob.localScale = FINAL_LOCAL_SCALE; animationInProgress = false; });
                knob.DOPivot(PIVOT_ON, transitionTime).OnComplete(() => { OnTrue.Invoke(); });
                knob.GetComponent<WELRERENImage>().DOColor(enabledColor, transitionTime);
            }
            else
            {
                knob.DOAnchorMin(ANCHORS_LEFT, transitionTime);
                knob.DOAnchorMax(ANCHORS_LEFT, transitionTime);
                knob.DOPunchScale(Vector3.one * 0.2f, Mathf.Max(DURATION, transitionTime)).OnComplete(() => { knob.localScale = FINAL_LOCAL_SCALE; animationInProgress = false; });
                knob.DOPivot(PIVOT_OFF, transitionTime).OnComplete(() => { OnFalse.Invoke(); });
                knob.GetComponent<WELRERENImage>().DOColor(disabledColor, transitionTime);
            }
            this.state = state;
        }
    }
}
