using UnityEngine;

namespace ObsaRioEngine
{
    /// <summary>
    /// Base of every screen and popup the screen manager shows. The manager calls Initialize on
    /// each show, and Initialize ends by showing it, after which PostShow runs. CheckHide hides the screen once, calling
    /// DoBeforeHide first; how it hides is up to TweenedScreen and PopupScreen.
    /// Unity messages (Awake, OnEnable, Update, OnDestroy) are left to the screens themselves.
    /// </summary>
    public abstract class BaseScreen : MonoBehaviour
    {
        private bool isHiding = false;

        public abstract ScreenData ScreenData { get; }

        /// <summary>
        /// Screens read their arguments in their override and then call this, which shows the
        /// screen. A screen reused from memory can be hidden again after this.
        /// </summary>
        public virtual BaseScreen Initialize(params object[] parameters)
        {
            isHiding = false;
            Shown();
            return this;
        }

        /// <summary>
        /// Runs once the screen is shown; PostShow follows.
        /// </summary>
        protected virtual void Shown()
        {
            PostShow();
        }

        /// <summary>
        /// Runs after every show, once the screen is active and initialized.
        /// </summary>
        public virtual void PostShow()
        {
        }

        /// <summary>
        /// Starts hiding the screen and tells whether it did; a screen already hiding is left as it
        /// is and gives false.
        /// </summary>
        public virtual bool CheckHide()
        {
            if (isHiding)
            {
                return false;
            }

            isHiding = true;
            DoBeforeHide();
            return true;
        }

        /// <summary>
        /// Runs as hiding begins, while the screen is still in place.
        /// </summary>
        public virtual void DoBeforeHide()
        {
        }

        /// <summary>
        /// What the device back button does while this screen has focus.
        /// </summary>
        public abstract void HardwareBackButtonPressed();
    }
}
