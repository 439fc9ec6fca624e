using System;

namespace ObsaRioEngine
{
    /// <summary>
    /// Settings of a screen, saved with its prefab.
    /// </summary>
    [Serializable]
    public class ScreenData
    {
        /// <summary>
        /// Number of the screen, written to crash reports when it opens.
        /// </summary>
        public int screenId;

        /// <summary>
        /// Keeps the screen out of the history that the back button walks.
        /// </summary>
        public bool excludeFromHistoryStack;
    }

    /// <summary>
    /// Settings of a popup, saved with its prefab.
    /// </summary>
    [Serializable]
    public class PopupScreenData : ScreenData
    {
        /// <summary>
        /// Opens the popup inside the topmost screen or popup instead of on the popup canvas, so it
        /// moves with it.
        /// </summary>
        public bool openInsideParentTransform;
    }
}
