using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ObsaRioEngine
{
    /// <summary>
    /// A full screen. The popups opened while it has focus belong to it: back goes to the topmost
    /// of them first, and hiding the screen closes them all.
    /// </summary>
    public class TweenedScreen : BaseScreen
    {
        [SerializeField] private ScreenData screenData = new ScreenData();

        /// <summary>
        /// Puts the screen on the canvas that reaches under the bottom notch, filling it.
        /// </summary>
        public bool bottomNotchStrech;

        /// <summary>
        /// Hiding leaves the screen inactive in the screen manager's memory instead of destroying
        /// it, and the next show of its type reactivates this same object.
        /// </summary>
        public bool keepInMemory;

        /// <summary>
        /// Popups opened over this screen, the most recent last.
        /// </summary>
        public List<PopupScreen> Popups { get; } = new List<PopupScreen>();

        public override ScreenData ScreenData => screenData;

        /// <summary>
        /// One-time setup of a screen object, for screens to extend; the base has none.
        /// </summary>
        protected virtual void Start()
        {
        }

        /// <summary>
        /// PostShow waits for the frame the screen starts in, so the screen's Start and what it
        /// schedules there come first.
        /// </summary>
        protected override void Shown()
        {
            StartCoroutine(PostShowAfterStart());
        }

        private IEnumerator PostShowAfterStart()
        {
            yield return null;
            PostShow();
        }

        /// <summary>
        /// Closes the popups, then deactivates the screen and destroys it, or keeps it in memory.
        /// </summary>
        public override bool CheckHide()
        {
            if (!base.CheckHide())
            {
                return false;
            }

            // Each popup takes itself off the list as it closes, so a copy is walked.
            foreach (PopupScreen popup in new List<PopupScreen>(Popups))
            {
                if (popup != null)
                {
                    popup.CheckHide();
                }
            }
            Popups.Clear();

            gameObject.SetActive(false);
            if (keepInMemory)
            {
                PSScreenManager.LoadPrefabToMeomry(this);
            }
            else
            {
                Destroy(gameObject);
            }
            return true;
        }

        /// <summary>
        /// Back is passed to the topmost popup, which decides whether it closes. With no popup open
        /// the screen manager goes back in its history.
        /// </summary>
        public override void HardwareBackButtonPressed()
        {
            if (Popups.Count > 0)
            {
                Popups[Popups.Count - 1].HardwareBackButtonPressed();
            }
            else
            {
                PSScreenManager._instance.GoBackOnStack(this);
            }
        }
    }
}
