/*
 * Shows the current user's profile stats and animates a header as the page scrolls. Initialize
 * looks up the profile by the user's SyncId, and PostShow fills the picture, win/loss, averages
 * and join date only when it was found, while the best word and bingo count come from
 * Game.GameInstance. Scroll events only raise request flags in OnScrolled; Update consumes each
 * flag once, flips the matching state and plays the top-panel tween or swaps the header sprite.
 */
using ObsaRioEngine;
using WELREREN;
using UnityEngine;
using DG.Tweening;
using TMPro;

public class ProfileScreen : TweenedScreen
{
    [SerializeField] LetterTileLayout highestScoringWord;
    [SerializeField] WELRERENText numberOfBingos;
    [SerializeField] WELRERENText averageWordScore;
    [SerializeField] WELRERENText averageGameScore;
    [SerializeField] WELRERENText winGameCount;
    [SerializeField] WELRERENText lostGameCount;
    [SerializeField] WELREREN.WELRERENImage winnLossProgressBar;
    [SerializeField] ProfileImage profileImageFixed;
    [SerializeField] ProfileImage profileImageAnimating;
    [SerializeField] UnityEngine.UI.ScrollRect scrollRect;
    [SerializeField] RectTransform animationObjectRectTransform;
    [SerializeField] CanvasGroup animationObjectCanvasGroup;
    [SerializeField] WELREREN.WELRERENImage header;
    [SerializeField] WELRERENText joinedOn;
    [SerializeField] WELRERENText aboutPlayer;
    [SerializeField] GameObject scoringWordSubHeading;

    /// <summary>
    /// Thresholds on the ScrollRect's normalized vertical position, where 1 is the top: below 0.866
    /// the top panel animates in, and at or below 0.653 the header gets its sprite.
    /// </summary>
    private const float topPanelScrollPosition = 0.866f;
    private const float headerSpriteScrollPosition = 0.653f;
    private const string HEADER_SPRITE_NAME = "BottomRoundedWithShadow";

    private bool doScrollAnimation = false;
    private bool doSpriteChange = false;
    private bool isTopPanelClamped = false;
    private bool isHeaderSpriteChanged = false;
    private ProfileData _profileData;

    public override BaseScreen Initialize(params object[] parameters)
    {
        // With no ProfileManager, _profileData stays null or keeps an earlier value, and PostShow
        // skips the profile sections when it is null.
        if (ProfileManager.profileManager != null)
            _profileData = ProfileManager.profileManager.GetProfile(User.UserInstance.SyncId, false);

        return base.Initialize(parameters);
        
    }

    public override void PostShow()
    {
        base.PostShow();
        if (_profileData != null)
        {
            SetupProfilePicSection();
            SetupWinLossSection();
            SetupAverageScoreSection();
            SetupPlayerInfo();
        }
        SetupHighestScoringWord();
        SetupBingoCount();
        Track.TrackCounter("dialog", "", "", "profile", "view", "", "", "", "");
    }

    void Awake()
    {
        // Registered once in Awake; OnScrolled only sets flags and leaves the tweening to Update.
        scrollRect.onValueChanged.AddListener(OnScrolled);
    }

    void Update()
    {
        if (doScrollAnimation)
        {
            // isTopPanelClamped true means the panel is shown, so a request hides it; otherwise it
            // shows it. The else-if condition is always true here.
            if (isTopPanelClamped)
            {
                PlayScrollUpAnimation();
                isTopPanelClamped = false;
            }
            else if (!isTopPanelClamped)
            {
                PlayScrollDownAnimation();
                isTopPanelClamped = true;
            }
            // Cleared after one toggle, so many scroll events in one frame trigger a single
            // animation.
            doScrollAnimation = false;
        }

        if (doSpriteChange)
        {
            if (isHeaderSpriteChanged)
            {
                ChangeHeaderSprite(false);
                isHeaderSpriteChanged = false;
            }
            else
            {
                ChangeHeaderSprite(true);
                isHeaderSpriteChanged = true;
            }
            doSpriteChange = false;
        }
    }

    private void PlayScrollDownAnimation()
    {
        animationObjectRectTransform.DOAnchorPosY(0f, 0.25f);
        animationObjectCanvasGroup.DOFade(1f, 0.25f);
    }

    private void PlayScrollUpAnimation()
    {
        // Hiding slides the object 150 units down and fades it out in 0.1 s, faster than the 0.25
        // s slide.
        animationObjectRectTransform.DOAnchorPosY(-150, 0.25f);
        animationObjectCanvasGroup.DOFade(0f, 0.1f);
    }

    private void ChangeHeaderSprite(bool addSprite)
    {
        if (addSprite)
        {
            header.sprite = WordOnAssetLoader.LoadSpriteAssetFromCurrentAtlas(HEADER_SPRITE_NAME);
        }
        else
        {
            // A null sprite is used once scrolled back above the header threshold.
            header.sprite = null;
        }
    }

    private void OnScrolled(Vector2 normalizedPosition)
    {
        // Flags are raised only when position and current state disagree, e.g. y = 0.5 with the
        // panel not yet clamped; since state changes only in Update, repeated events before then
        // set the same flag.
        if (normalizedPosition.y < topPanelScrollPosition)
        {

            if (!isTopPanelClamped)
            {
                doScrollAnimation = true;
            }
        }
        else
        {
            if (isTopPanelClamped)
            {
                doScrollAnimation = true;
            }
        }

        if (normalizedPosition.y <= headerSpriteScrollPosition)
        {
            if (!isHeaderSpriteChanged)
            {
                doSpriteChange = true;
            }
        }
        else
        {
            if (isHeaderSpriteChanged)
            {
                doSpriteChange = true;
            }
        }
    }

    private void SetupPlayerInfo()
    {
        joinedOn.text = "JOINED ON : %date%".Replace("%date%", PSUtil.ConvertTimestampToDateString(_profileData.Created));
        aboutPlayer.text = "Hey there! Let's get the battle started!";
    }

    private void SetupProfilePicSection()
    {
        profileImageFixed.Setup(_profileData, true);
        profileImageAnimating.Setup(_profileData);
    }

    private void SetupWinLossSection()
    {
        winGameCount.text = _profileData.TotalWins.ToString();
        lostGameCount.text = _profileData.TotalLosses.ToString();
        // With no games played the bar is shown full instead of dividing by zero.
        if (_profileData.TotalWins == 0 && _profileData.TotalLosses == 0)
        {
            winnLossProgressBar.fillAmount = 1.0f;
        }
        else
        {
            // Cast to float so the ratio isn't integer-divided to 0; e.g. 3 wins and 1 loss fill
            // 0.75.
            winnLossProgressBar.fillAmount = (float)_profileData.TotalWins / (_profileData.TotalWins + _profileData.TotalLosses);
        }
    }

    private void SetupAverageScoreSection()
    {
        averageWordScore.text = _profileData.AvgWordScore.ToString();
        averageGameScore.text = _profileData.AvgGameScore.ToString();
    }

    private void SetupHighestScoringWord()
    {
        if (Game.GameInstance != null)
        {
            // A best score of 0 means no best word yet, so the subheading is shown instead of the
            // tiles.
            if (Game.GameInstance.BestWordScore != 0)
            {
                string bestWord = WordListManager.GetWordForIndex(Game.GameInstance.BestWordId);
                string bestWordScore = Game.GameInstance.BestWordScore.ToString();
                highestScoringWord.Init(bestWord, bestWordScore);
                scoringWordSubHeading.SetActive(false);
            }
            else
            {
                scoringWordSubHeading.SetActive(true);
            }
        }
    }

    private void SetupBingoCount()
    {
        if (Game.GameInstance != null)
        {
            numberOfBingos.text = Game.GameInstance.BingoGames.ToString();
        }
    }

    public void BackButtonClicked()
    {
        SoundController.instance.PlayTapSound();
        PSScreenManager.BackActionOnFocus();
    }

    public override void DoBeforeHide()
    {
        Track.TrackCounter("dialog", "", "", "profile", "close", "", "", "", "");
    }
}
