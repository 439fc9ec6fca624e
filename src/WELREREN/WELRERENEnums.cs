namespace WELREREN
{
	/// <summary>
	/// Selects a palette of the current theme. The value is the palette's position in the theme's
	/// palette list, so these values must follow the order in which WELRERENTheme builds them.
	/// </summary>
	public enum WELRERENColorType
	{
		PrimAndSecd = 0,
		Gradients1 = 3,
		Gradients2 = 4,
	}

	/// <summary>
	/// Selects a colour inside a palette. The names count from one and the values from zero, so _1
	/// is the first entry of a palette and _26 the twenty-sixth.
	/// </summary>
	public enum WELRERENIndexInPalette
	{
		_1 = 0,
		_4 = 3,
		_5 = 4,
		_6 = 5,
		_7 = 6,
		_8 = 7,
		_9 = 8,
		_10 = 9,
		_16 = 15,
		_23 = 22,
		_24 = 23,
		_25 = 24,
		_26 = 25,
	}

	public enum WELRERENTextType
	{
		H1,
		H2,
		H3,
		H4,
		H5,
		H6,
		Body1,
		Body2,
		Subtitle1,
		Subtitle2,
		Caption,
		Button,
		Overline,
	}

	public enum WELRERENThemes
	{
		ThemeWOCurrent,
		ThemeWWCurrent,
		ThemeOne,
	}

	public enum WELRERENBlackTextColorOpacityLevels
	{
		OpacityMax,
		OpacityMed,
		OpacityMin,
	}

	public enum WELRERENWhiteTextColorOpacityLevels
	{
		OpacityMax,
		OpacityMed,
		OpacityMin,
	}
}
