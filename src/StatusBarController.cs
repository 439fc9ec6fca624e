/*
 * Shows or hides the native status bar through StatusBarManager, based on a height delta. Turning
 * it on also sets the slide animation and light-content style before showing it.
 */
using UnityEngine;

internal class StatusBarController : UnityEngine.EventSystems.UIBehaviour
{
    private bool _isStatusBarEnabled;
    private RectTransform _rectTransform;

    public bool IsStatusBarEnabled
    {
        get { return _isStatusBarEnabled; }
        set
        {
            _isStatusBarEnabled = value;
            if (value)
            {
                StatusBarManager.BarAnim(StatusBarManager.UIStatusBarAnimation.UIStatusBarAnimationSlide);
                StatusBarManager.BarStyle(StatusBarManager.UIStatusBarStyle.UIStatusBarStyleLightContent);
            }

            StatusBarManager.Show(value);
        }
    }

    protected override void Awake()
    {
        _rectTransform = (RectTransform)transform;
        OnRectTransformDimensionsChange();
    }

    protected override void OnRectTransformDimensionsChange()
    {
    }


    /// <summary>
    /// A zero delta hides the bar and any other value shows it; the property is set only on a
    /// change, so StatusBarManager is called only when the state flips.
    /// </summary>
    protected virtual void CheckAndToggleStatusBar(int ySizeDelta)
    {
        if (ySizeDelta == 0)
        {
            if (IsStatusBarEnabled)
            {
                IsStatusBarEnabled = false;
            }
        }
        else
        {
            if (!IsStatusBarEnabled)
            {
                IsStatusBarEnabled = true;
            }
        }
    }
}
