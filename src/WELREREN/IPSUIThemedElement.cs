namespace WELREREN
{
	/// <summary>
	/// A UI element that takes its look from the current theme. OnThemedSetup applies the theme to
	/// the element; the element registers it with WELRERENThemeEngine so it runs again when the
	/// theme changes.
	/// </summary>
	public interface IPSUIThemedElement
	{
		void OnThemedSetup();
	}
}
