using UnityEngine.UI;

namespace WELREREN
{
	/// <summary>
	/// The text input of the game's UI; callers read what the player typed from text.
	/// </summary>
	public class WELRERENInputField : InputField
	{
	}
}
