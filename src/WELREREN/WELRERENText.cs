using TMPro;

namespace WELREREN
{
	/// <summary>
	/// The text component of the game's UI. The theme's font assets are TextMeshPro SDF fonts, so
	/// it is a TextMeshPro UI text; callers set text, color and fontSize on it.
	/// </summary>
	public class WELRERENText : TextMeshProUGUI
	{
	}
}
