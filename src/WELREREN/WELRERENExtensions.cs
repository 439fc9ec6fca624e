using UnityEngine;

namespace WELREREN
{
	public static class WELRERENExtensions
	{
		/// <summary>
		/// Turns an opacity from 0 to 1 into a colour alpha byte, rounded to the nearest step: 0.6
		/// gives 153 and 0.66 gives 168.
		/// </summary>
		public static byte OpacityToAlpha(this float opacity)
		{
			return (byte) Mathf.RoundToInt(opacity * 255f);
		}
	}
}
