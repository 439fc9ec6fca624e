/*
 * Makes the best-match scroll visible and hands it a new profile list, which the scroll keeps as
 * the list shared by small cards and carousel.
 */
using System.Collections.Generic;
using UnityEngine;

public class BestMatchContainer : MonoBehaviour
{
	//=========================== SERIALIZED PUBLIC VARIABLES ===============================
	[Space]
	[Header("GAMEOBJECT REFERENCES")]
	[SerializeField] private BestMatchScroll bestMatchScroll = null;

	//=========================== PUBLIC METHODS  ===============================
	public void Init(List<ProfileData> profileDataList)
	{
		bestMatchScroll.gameObject.SetActive(true);
		bestMatchScroll.ShowBestMatchPanels(profileDataList);
	}
}
