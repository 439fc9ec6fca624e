/*
 * Offers one static hook that screen code raises after a screen change succeeds; with no
 * subscriber, raising it does nothing.
 */
namespace ObsaRioEngine
{
    public class ObsaRioGameEvents
    {
        public delegate void OnSuccessfullyScreenChanged(BaseScreen baseScreen);
        public static OnSuccessfullyScreenChanged onSuccessfullyScreenChanged;

        public static void RaiseOnSuccessfullyScreenChanged(BaseScreen baseScreen)
        {
            onSuccessfullyScreenChanged?.Invoke(baseScreen);
        }
    }
}
