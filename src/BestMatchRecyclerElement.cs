/*
 * Full-size carousel card for one best-match profile. The carousel controller calls one of the
 * three initialise hooks with a data index. Each hook reloads the profile at that index from the
 * shared best-match list, then refreshes the picture, tag, win and loss counts, average score and
 * win bar. Its play button starts a real game with that profile.
 */
using UnityEngine;
using UnityEngine.UI;
using WELREREN;
using TMPro;
using ObsaRioEngine;

public class BestMatchRecyclerElement : RecyclerElement
{



	//=========================== SERIALIZED PUBLIC VARIABLES ===============================
	[Space]
	[Header("GAMEOBJECT REFERENCES")]

	[SerializeField] ProfileImage playerProfileImage = null;
	[SerializeField] WELRERENText playerTag = null;
	
	[SerializeField] private WELRERENText winText = null;
	[SerializeField] private WELRERENText lossText = null;
	[SerializeField] private WELRERENText averageGameScoreText = null;
	[SerializeField] WELRERENImage winProgress = null;


	//=========================== PRIVATE VARIABLES  ===============================
	private int currentIndex = -1;

	private ProfileData _profileData = null;



	//=========================== PUBLIC VARIABLES  ===============================

	public override void PreInitialize(int index)
	{
		currentIndex = index;
		Init();
	}

	public override void Initialize(int index)
	{
		currentIndex = index;
		Init();
	}

	public override void PostInitialize(int index)
	{
		currentIndex = index;
		Init();
	}

	/// <summary>
	/// The index comes from the controller, which wraps it over the count given to Show. It stays
	/// in range only while the shared list still has that many entries.
	/// </summary>
	void Init()
	{
		_profileData = BestMatchScroll.BestMatchList[currentIndex];

		InitUI();
	}

	void InitUI()
	{
		playerProfileImage.Setup(_profileData, false);

		playerTag.text = _profileData.GetRandomTag();

		winText.text = _profileData.TotalWins.ToString();
		
		lossText.text = _profileData.TotalLosses.ToString();
		
		averageGameScoreText.text = _profileData.AvgGameScore.ToString();

		// Win share from 0 to 1. Example: 3 wins, 1 loss gives 0.75. With no games played the bar
		// shows full, as on the profile screen.
		winProgress.fillAmount = (_profileData.TotalWins + _profileData.TotalLosses) == 0 ? 1.0f : (float)_profileData.TotalWins / (_profileData.TotalWins + _profileData.TotalLosses);
	}

	public void PlayButtonClicked()
	{
		string gameLocation = "best_match";

		// Reports "main" when the home screen is on top and "create" for any other screen.
		string screenLocation = (PSScreenManager.GetTopMostTweenedScreen() is HomeScreen) ? "main" : "create";

		string friendType = FriendsDataManager.FriendsDataManagerInstance.TypeOfFriend(_profileData.RefId);

		MultiPlayerGame.CreateNewGame (_profileData, MultiPlayerGame.GameType.REAL, true, gameLocation, screenLocation, friendType);
	}
}
