/*
 * Top bar of the gameboard that shows both players' pictures and scores and highlights whose turn
 * it is. It listens to static events on the gameboard screen, added in Awake and removed in
 * OnDestroy: screen initialization fills the headers, each played word refreshes the scores and
 * turn colors, and the thinking toggle shows or hides the thinking indicator. The game becomes
 * known only when initialization passes a MultiPlayerGame as its first argument.
 */
using WELREREN;
using UnityEngine;
using UnityEngine.UI;

public class GameboardTopHUD : MonoBehaviour
{
    /// <summary>
    /// Both tints are black; an alpha of 76 out of 255, about 30%, marks the player whose turn it
    /// is, and 25, about 10%, marks the other.
    /// </summary>
    private readonly Color32 ACTIVE_PLAYER_COLOR = new Color32(0, 0, 0, 76);
    private readonly Color32 INACTIVE_PLAYER_COLOR = new Color32(0, 0, 0, 25);

    /// <summary>
    /// Canvas group alpha for the profile picture: full for the active player, half for the waiting
    /// one.
    /// </summary>
    private const float ACTIVE_PLAYER_PIC_ALPHA = 1f;
    private const float INACTIVE_PLAYER_PIC_ALPHA = 0.5f;

    [Space]
    [Header("USER_PANEL_REFERENCES")]
    [SerializeField] private ProfileHeaderGameboard userHeader;

    [Space]
    [Header("OPPONENT_PANEL_REFERENCES")]
    [SerializeField] private ProfileHeaderGameboard opponentHeader;

    [Space]
    [Header("GAMEOBJECT REFERENCES")]
    [SerializeField] private GameObject thinkingUI;


    MultiPlayerGame mpGame;
    private ProfileData _userProfileData;
    private ProfileData _oppProfileData;

    private void Awake()
    {
        GameboardScreen.onSuccessfullScreenInitialized += Init;
        GameboardScreen.onSuccessfullWordPlayed += UpdateScore;
        GameboardScreen.onSuccessfullWordPlayed += SetupHeaderColors;
        GameboardScreen.OnThinkinUIToggle += ToggleThinkingUI;
    }

    private void Init(params object[] args)
    {
        // Calls with no arguments, or whose first argument is not a game, are ignored and leave
        // the headers unchanged.
        if (args.Length > 0)
        {
            if (args[0] is MultiPlayerGame)
            {
                mpGame = (MultiPlayerGame)args[0];

                _userProfileData = ProfileManager.profileManager.GetProfile(User.UserInstance.SyncId);
                _oppProfileData = ProfileManager.profileManager.GetProfile(mpGame.GetOpponentRefId());

                InitUI();
            }
        }
    }
    private void InitUI()
    {
        InitUserHeader();
        InitOpponentHeader();
        SetupHeaderColors();
    }
    private void InitUserHeader()
    {
        userHeader.profileImage.Setup(_userProfileData);
        userHeader.scoreText.text = mpGame.GetUserScore().ToString();
    }
    private void InitOpponentHeader()
    {
        // When no profile is cached for the opponent, the header is built from the name and ids
        // stored on the game itself.
        if (_oppProfileData == null)
        {
            opponentHeader.profileImage.Setup(mpGame.GetOpponentName(), mpGame.GetOpponentRefId(), mpGame.GetOpponentFbId(), -1, false);
        }
        else
            opponentHeader.profileImage.Setup(_oppProfileData);

        opponentHeader.scoreText.text = mpGame.GetOpponentScore().ToString();
    }


    private void SetupHeaderColors(params object[] args)
    {
        // Exactly one header is marked active, and the opponent's header is highlighted whenever
        // it is not the user's turn.
        if (mpGame.IsMyTurn())
        {
            userHeader.headerImage.color = ACTIVE_PLAYER_COLOR;
            opponentHeader.headerImage.color = INACTIVE_PLAYER_COLOR;

            userHeader.canvasGroup.alpha = ACTIVE_PLAYER_PIC_ALPHA;
            opponentHeader.canvasGroup.alpha = INACTIVE_PLAYER_PIC_ALPHA;
        }
        else
        {
            userHeader.headerImage.color = INACTIVE_PLAYER_COLOR;
            opponentHeader.headerImage.color = ACTIVE_PLAYER_COLOR;

            userHeader.canvasGroup.alpha = INACTIVE_PLAYER_PIC_ALPHA;
            opponentHeader.canvasGroup.alpha = ACTIVE_PLAYER_PIC_ALPHA;
        }
    }
    /// <summary>
    /// Both scores are refreshed, since an instant bot answers within the same played turn.
    /// </summary>
    private void UpdateScore(params object[] args)
    {
        userHeader.scoreText.text = mpGame.GetUserScore().ToString();
        opponentHeader.scoreText.text = mpGame.GetOpponentScore().ToString();
    }

    public void BackButtonClicked()
    {
        PSScreenManager.BackActionOnFocus();
    }

    public void ChatButtonClicked()
    {
    }

    public void ToggleThinkingUI(bool showUI = false)
    {
        thinkingUI.SetActive(showUI);
        // The thinking ends as the opponent's move arrives, and its score shows with it (on a
        // board that shows a game).
        if (mpGame != null) UpdateScore();
    }

    private void OnDestroy()
    {
        GameboardScreen.onSuccessfullScreenInitialized -= Init;
        GameboardScreen.onSuccessfullWordPlayed -= UpdateScore;
        GameboardScreen.onSuccessfullWordPlayed -= SetupHeaderColors;
        GameboardScreen.OnThinkinUIToggle -= ToggleThinkingUI;
    }

    /// <summary>
    /// Serializable so that each header's four references can be set in the Inspector as one group.
    /// </summary>
    [System.Serializable]
    private struct ProfileHeaderGameboard
    {
        public ProfileImage profileImage;
        public WELRERENText scoreText;
        public WELRERENImage headerImage;
        public CanvasGroup canvasGroup;
    }
}
