using System;
using UnityEngine;

namespace ObsaRioEngine
{
    /// <summary>
    /// A popup over the focused screen. Each show plays IntroAnimation, and hiding plays
    /// OutroAnimation before the popup is destroyed.
    /// </summary>
    public class PopupScreen : BaseScreen
    {
        [SerializeField] private PopupScreenData screenData = new PopupScreenData();

        /// <summary>
        /// Puts the popup on the popup canvas that stops above the bottom notch.
        /// </summary>
        public bool bottomNotchUnstreched;

        /// <summary>
        /// The screen the popup was opened over; it lists the popup in its Popups.
        /// </summary>
        public TweenedScreen ParentScreen { get; set; }

        public override ScreenData ScreenData => screenData;

        public override BaseScreen Initialize(params object[] parameters)
        {
            IntroAnimation();
            return base.Initialize(parameters);
        }

        /// <summary>
        /// By default the popup simply appears.
        /// </summary>
        public virtual void IntroAnimation()
        {
        }

        /// <summary>
        /// Must call outroCallback when done; by default that is at once.
        /// </summary>
        public virtual void OutroAnimation(Action outroCallback)
        {
            outroCallback?.Invoke();
        }

        /// <summary>
        /// The popup leaves its parent's list at once, so the next one down is topmost while this one
        /// plays its outro; it is destroyed when the outro ends.
        /// </summary>
        public override bool CheckHide()
        {
            if (!base.CheckHide())
            {
                return false;
            }

            if (ParentScreen != null)
            {
                ParentScreen.Popups.Remove(this);
            }

            OutroAnimation(() => Destroy(gameObject));
            return true;
        }

        /// <summary>
        /// Back closes the popup.
        /// </summary>
        public override void HardwareBackButtonPressed()
        {
            CheckHide();
        }
    }
}
