using System;
using System.Collections.Generic;

namespace WELREREN
{
	/// <summary>
	/// Holds the theme that every palette colour is resolved against, and the setup callbacks of
	/// the themed elements that are alive. A callback runs as soon as it is registered, so a new
	/// element takes the current theme at once, and all registered callbacks run again whenever
	/// the theme is replaced.
	/// </summary>
	public static class WELRERENThemeEngine
	{
		private static readonly List<Action> themedElements = new List<Action>();

		private static WELRERENTheme _currentTheme = WELRERENTheme.ThemeWOCurrent;

		public static WELRERENTheme currentTheme
		{
			get => _currentTheme;
			set
			{
				_currentTheme = value;
				// A callback may register or remove elements, so a copy is walked.
				foreach (Action onThemedSetup in themedElements.ToArray())
				{
					onThemedSetup();
				}
			}
		}

		public static void AddElementToThemeEngine(Action onThemedSetup)
		{
			// Delegates made from the same method of the same object are equal, so an element
			// that registers twice is still called once per theme change.
			if (!themedElements.Contains(onThemedSetup))
			{
				themedElements.Add(onThemedSetup);
			}

			onThemedSetup();
		}

		public static void RemoveElementFromThemeEngine(Action onThemedSetup)
		{
			themedElements.Remove(onThemedSetup);
		}
	}
}
