/*
 * Popup that opens the swipe carousel over the shared best-match list, starting at the index
 * passed as its first parameter, which must be a boxed int.
 */
using ObsaRioEngine;
using UnityEngine;

public class BestMatchCarouselPopup : PopupScreen
{
	//=========================== SERIALIZED PUBLIC VARIABLES ===============================
	[Space]
	[Header("GAMEOBJECT REFERENCES")]

	[SerializeField] ScrollRecyclerController scrollRecyclerController = null;

	public override BaseScreen Initialize (params object[] parameters)
	{
		scrollRecyclerController.Show(BestMatchScroll.BestMatchList.Count, (int)parameters[0]);
		return base.Initialize (parameters);
	}
}
