/*
 * Small best-match card that shows one profile's picture and average score, and reacts to its play
 * button according to the screen on top. The scroll adapter calls Init with the profile and its
 * position in the shared best-match list. On the create or home screen a tap logs a counter and
 * opens the carousel popup at that position. On the friends screen it starts a real game with that
 * profile.
 */
using UnityEngine;
using WELREREN;
using ObsaRioEngine;
public class BestMatchCardSmall : MonoBehaviour
{
	//=========================== SERIALIZED PUBLIC VARIABLES ===============================
	[Space]
	[Header("GAMEOBJECT REFERENCES")]

	[SerializeField] private ProfileImage playerProfeImage = null;
	[SerializeField] private WELRERENText avgGameScoreText = null;

	//=========================== SERIALIZED PRIVATE VARIABLES ===============================
	[SerializeField] private int cardIndex = -1;

	//=========================== PRIVATE VARIABLES  ===============================
	private ProfileData _profileData = null;

	//=========================== PUBLIC METHODS  ===============================
	public void Init(ProfileData profileData, int itemIndex)
	{
		_profileData = profileData;
		cardIndex = itemIndex;
		InitUI();
	}

	//=========================== PRIVATE METHODS  ===============================
	void InitUI()
	{
		playerProfeImage.Setup(_profileData, false);
		avgGameScoreText.text = _profileData.AvgGameScore.ToString();
	}

	/// <summary>
	/// Init must have run first, since the friends branch reads the stored profile. Any other top
	/// screen does nothing.
	/// </summary>
	public void PlayButtonClicked()
	{
		BaseScreen baseScreen = PSScreenManager.GetTopMostTweenedScreen();

		if (baseScreen is CreateScreen)
		{
			Track.TrackCounter("main", "footer", "create", "best_match", "", "", "", "", "");
			PSScreenManager.ShowPopup<BestMatchCarouselPopup>(cardIndex);
			
		}
		else if (baseScreen is HomeScreen)
		{
			Track.TrackCounter("main", "footer", "game", "best_match", "", "", "", "", "");

			PSScreenManager.ShowPopup<BestMatchCarouselPopup>(cardIndex);
		}

		else if (baseScreen is FriendScreen)
		{
			string gameLocation = "best_match";
			string screenLocation = "friends";
			string friendType = FriendsDataManager.FriendsDataManagerInstance.TypeOfFriend(_profileData.RefId);

			MultiPlayerGame.CreateNewGame (_profileData, MultiPlayerGame.GameType.REAL,true, gameLocation, screenLocation, friendType);
		}
	}
}
