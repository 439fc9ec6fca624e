/*
 * Shows one letter on a tile, upper-cased with the current culture's rules.
 */
using System;
using WELREREN;
using UnityEngine;

public class LetterTile : MonoBehaviour
{
	#region GAMEOBJECT REFERENCES
	[Space]
	[Header("GAMEOBJECT REFERENCES")]
	[SerializeField] private WELRERENText letterText;
	#endregion
	
	public void Init(string letter)
	{
		letter = letter.ToUpper();
		letterText.text = letter; 
	}
}
