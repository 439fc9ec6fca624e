/*
 * Runs the word-game board screen. Initialize receives the game and the state machine, PostShow
 * builds both players' grids and the tile rack, and handlers attached in Awake answer static
 * events raised by other UI parts: tile placement, swap, recall, shuffle, resign, skip, scroll and
 * word played. While tiles are placed, GetWordFromRack reads the word from the active rack slots
 * and previews its score on the player's free rows. Playing a word runs a DOTween sequence and
 * then OnPlayWord, which resets the grid, hides the rack and calls PlayTurn; PlayOutLastWord and
 * CheckAndAssignRack then score the move, draw it and return leftover letters to the bag. The
 * static wordSelected and rowSelected carry the chosen word and row between these steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DG.Tweening;
using ObsaRioEngine;
using WELREREN;
using StateMachine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;



/// <summary>
/// Handlers go onto static delegates in Awake and come off in OnDestroy, so every instance alive at
/// the same moment receives each raised event.
/// </summary>
public class GameboardScreen : TweenedScreen {

    [Space()]
    [Header("GAMEOBJECT REFERENCES")]
    [SerializeField] private RectTransform canvas;
    [SerializeField] private RectTransform screen;
    /// <summary>
    /// Paired by index with _uiSlots and _uiTilesParents. InitUISlots gives slot i tile i, and
    /// InitUITiles gives tile i the letter currentRack[i], so the rack string must hold at least as
    /// many letters as this array has tiles.
    /// </summary>
    [SerializeField] private UITile[] _uiTiles;
    [SerializeField] private UISlot[] _uiSlots;
    /// <summary>
    /// Slots where the player lays tiles to build a word. Any occupied one blocks Shuffle.
    /// </summary>
    [SerializeField] private TileRackSlot[] _tileRackSlots;
    /// <summary>
    /// Its world y position, read in AdjustScreenSize once layout has settled, is published as
    /// maxUiTileDragThreshold.
    /// </summary>
    [SerializeField] private Transform dragThresholdPointA;
    /// <summary>
    /// In DoScroll, a horizontal normalized position of 0 is the player's side and 1 is the
    /// opponent's side.
    /// </summary>
    [SerializeField] private ScrollRect scrollRect;
    /// <summary>
    /// Indexed directly by row number; the row numbers in rowIndices and in the playerMoves keys
    /// address this array.
    /// </summary>
    [SerializeField] private GridRow[] userGridRows;
    /// <summary>
    /// Filled by InitOppGrid and by PlayOpponentWordFormedAnimation at the opponent's
    /// LastRowPlayed.
    /// </summary>
    [SerializeField] private GridRow[] oppGridRows;
    [SerializeField] private Transform[] _uiTilesParents;
    [SerializeField] private WELRERENText roundInfoHeaderText;
    [SerializeField] private CoinsCounter coinsCounterObj;
    [SerializeField] private GameObject[] tileDragAreaParticles;
    /// <summary>
    /// Template cloned once per letter of the opponent's word. The clones are tracked in
    /// animationUiTiles and destroyed when that animation's sequence is killed.
    /// </summary>
    [SerializeField] private GameObject animationUiTile;
    /// <summary>
    /// World position where each opponent clone starts before it flies to the board.
    /// </summary>
    [SerializeField] private Transform opponentProfileImage;



    /// <summary>
    /// Rows a word can go into. GetWordFromRack removes the rows already in playerMoves to find
    /// where previews are shown.
    /// </summary>
    private static readonly int[] rowIndices = new int[] { 0, 1, 2, 3, 4 };
    /// <summary>
    /// Times in seconds inside the player's word sequence. Per-tile starts are staggered by i *
    /// (timer / count), so the stagger for a word of any length spans one timer. With 4 tiles the
    /// sideways moves start at 1.2, 1.2875, 1.375 and 1.4625 s.
    /// </summary>
    private const float WORD_FORMED_TILE_FADE_DELAY = 1f;
    private const float WORD_FORMED_MOVE_Y_TIMER = 0.3f;
    private const float WORD_FORMED_MOVE_TIMER = 0.35f;
    private const float WORD_FORMED_MOVE_DELAY = 0.2f;
    private const float WORD_FORMED_MOVE_Y_OFFSET = 250f;
    private const float WORD_FORMED_SCALE_TIMER = 0.5f;
    /// <summary>
    /// Final scale of a tile that lands on a board slot; both players' animations use it.
    /// </summary>
    private static readonly Vector3 WORD_FORMED_SCALE = new Vector3(0.6640625f, 0.6640625f, 1f);
    /// <summary>
    /// Size the CircularFocus ring grows to before it fades and is snapped back to zero scale.
    /// </summary>
    private static readonly Vector3 WORD_FORMED_CIRCULAR_SCALE = new Vector3(1.5f, 1.5f, 1f);

    private const float WORD_FORMED_SCALE_OPPONENT_TIMER = 0.5f;
    private const float WORD_FORMED_FADE_SHINE_DELAY_1 = 0.2f;
    private const float WORD_FORMED_FADE_SHINE_DELAY_2 = 0.5f;

    /// <summary>
    /// DELAY_2 and DELAY_3 are multiplied by the word length, so the ring starts later for longer
    /// words. For 4 tiles, on the player's sequence, the ring grows from 2.0 s and fades from 2.6
    /// s, plus the per-tile stagger.
    /// </summary>
    private const float WORD_FORMED_CIRCULAR_FOCUS_DELAY_1 = 0.35f;
    private const float WORD_FORMED_CIRCULAR_FOCUS_DELAY_2 = 0.25f;
    private const float WORD_FORMED_CIRCULAR_FOCUS_DELAY_3 = 0.4f;
    private const float WORD_FORMED_CIRCULAR_FOCUS_TIMER = 0.3f;

    [Space()]
    [Header("PREFAB REFERENCES")]
    [SerializeField] private GameObject _boardTilePrefab;





    #region Getters/ Setters

    /// <summary>
    /// Set only by Initialize from parameters[0]. Several methods read it without a null check, so
    /// Initialize has to run before PostShow and before the event handlers fire.
    /// </summary>
    private MultiPlayerGame associatedGame;
    private MultiPlayerGame.LastPlayedSet playedSet;

    /// <summary>
    /// Set by Initialize, which also registers this screen as the manager's MainGameBoard.
    /// OnDestroy clears it.
    /// </summary>
    private StateMachineManager stateMachineManagerInstance;

    /// <summary>
    /// World y of dragThresholdPointA, kept static so other scripts can read it. It keeps its
    /// previous value, zero at first, until the second end-of-frame wait in AdjustScreenSize has
    /// passed.
    /// </summary>
    public static float maxUiTileDragThreshold;
    /// <summary>
    /// Set to the last word read from the rack by GetWordFromRack, or set through SetLastPlayedSet.
    /// OnPlayWord does not play when it is null or empty, and PlayOutLastWord scores and saves it
    /// for the player.
    /// </summary>
    public static string wordSelected;
    /// <summary>
    /// Row for wordSelected. OnPlayWord overwrites it with the row from its event arguments before
    /// calling PlayTurn.
    /// </summary>
    public static int rowSelected;

    public MultiPlayerGame AssociatedGame { get => associatedGame; }
    public MultiPlayerGame.LastPlayedSet PlayedSet { get => playedSet; }
    public StateMachineManager StateMachineManagerInstance { get => stateMachineManagerInstance; }


    #endregion

    #region Delegates

    /// <summary>
    /// Raised on each tile placement. This screen answers with GetWordFromRack, which rebuilds and
    /// previews the word.
    /// </summary>
    public static System.Action OnSuccessfullTilePlacement;
    public static void RaiseOnSuccessfullyTilePlacement()
    {
        OnSuccessfullTilePlacement?.Invoke();
    }


    /// <summary>
    /// Arguments are passed through as given. OnPlayWord reads args[0] as the row index when it is
    /// an int.
    /// </summary>
    public delegate void OnSuccessfullWordPlayed(params object[] args);
    public static OnSuccessfullWordPlayed onSuccessfullWordPlayed;
    public static void RaiseOnSuccessfullWordPlayed(params object[] args)
    {
        onSuccessfullWordPlayed?.Invoke(args);
    }


    /// <summary>
    /// Raised from PostShow with the game as args[0], before the grid is generated.
    /// </summary>
    public delegate void OnSuccessfullScreenInitialized(params object[] args);
    public static OnSuccessfullScreenInitialized onSuccessfullScreenInitialized;
    public static void RaiseOnSuccessfullScreenInitialized(params object[] args)
    {
        onSuccessfullScreenInitialized?.Invoke(args);
    }


    #region Gameboard Bottom Menu Actions

    /// <summary>
    /// Awake wires each of these to the matching handler here: Swap, Recall, Shuffle, ResignGame
    /// and SkipTurn.
    /// </summary>
    public static System.Action OnSwapClicked;
    public static void RaiseOnSwapClicked()
    {
        OnSwapClicked?.Invoke();
    }
    public static System.Action OnRecallClicked;
    public static void RaiseOnRecallClicked()
    {
        OnRecallClicked?.Invoke();
    }
    public static System.Action OnShuffleClicked;
    public static void RaiseOnShuffleClicked()
    {
        OnShuffleClicked?.Invoke();
    }
    public static System.Action OnResignClicked;
    public static void RaiseOnResignClicked()
    {
        OnResignClicked?.Invoke();
    }
    public static System.Action OnSkipTurnClicked;
    public static void RaiseOnSkipTurnClicked()
    {
        OnSkipTurnClicked?.Invoke();
    }

    #endregion

    /// <summary>
    /// Vallue is false for scrolling Right and true for scrolling left
    /// </summary>
    public static Action<bool> OnGameboardScrolled;
    /// <summary>
    /// Vallue is false for scrolling Right and true for scrolling left
    /// </summary>
    public static void RaiseOnGameboardScrolled(bool isPositiveDirection = false)
    {
        OnGameboardScrolled?.Invoke(isPositiveDirection);
    }

    /// <summary>
    /// Raised by ShowThinkingUI. This class only raises it and does not subscribe.
    /// </summary>
    public static Action<bool> OnThinkinUIToggle;
    public static void RaiseOnThinkinUIToggle(bool showUI)
    {
        OnThinkinUIToggle?.Invoke(showUI);
    }

    #region Word Formed Animations

    /// <summary>
    /// Handled by PlayWordWithAnimation. It animates first and only then raises
    /// onSuccessfullWordPlayed with the same arguments, so args[0] must be the target row.
    /// </summary>
    public delegate void OnPlayWordWithAnimation(params object[] args);
    public static OnPlayWordWithAnimation onPlayWordWithAnimation;
    public static void RaiseOnPlayWordWithAnimation(params object[] args)
    {
        onPlayWordWithAnimation?.Invoke(args);
    }

    #endregion
    #endregion



    /// <summary>
    /// Clones made for the opponent's word. The list is cleared at the start of each opponent
    /// animation, and the clones are destroyed when that sequence is killed.
    /// </summary>
    List<GameObject> animationUiTiles = new List<GameObject>();
    /// <summary>
    /// True while InitUISlotsAndRack runs. GetWordFromRack ignores any OnSuccessfullTilePlacement
    /// raised during that setup.
    /// </summary>
    bool initInProgress = false;
    /// <summary>
    /// Holds the pending word-played action while the player's animation runs. DoBeforeHide invokes
    /// it if the screen hides first, and OnPlayWord clears it.
    /// </summary>
    UnityEvent wordFormedAnimationCallback;

    #region WordPicked 

    /// <summary>
    /// Sets the pending word and row directly, without reading the rack.
    /// </summary>
    public static void SetLastPlayedSet(string word, int row)
    {
        wordSelected = word;
        rowSelected = row;
    }
    #endregion


    /// <summary>
    /// These subscriptions must match the removals in OnDestroy. A handler that is not removed
    /// stays on its static delegate after this object is destroyed.
    /// </summary>
    void Awake()
    {
        OnSuccessfullTilePlacement += GetWordFromRack;
        onSuccessfullWordPlayed += OnPlayWord;
        GameEvents.onRoundChanged += OnRoundChanged;
        OnSwapClicked += Swap;
        OnRecallClicked += Recall;
        OnShuffleClicked += Shuffle;
        OnResignClicked += ResignGame;
        OnSkipTurnClicked += SkipTurn;
        OnGameboardScrolled += DoScroll;
        onPlayWordWithAnimation += PlayWordWithAnimation;
    }

    /// <summary>
    /// Expects parameters[0] to be the MultiPlayerGame and parameters[1] the StateMachineManager; a
    /// wrong type throws InvalidCastException. Board sizing runs as a coroutine, so its result
    /// arrives frames later.
    /// </summary>
    public override BaseScreen Initialize(params object[] parameters)
    {
        associatedGame = (MultiPlayerGame)parameters[0];
        stateMachineManagerInstance = (StateMachineManager)parameters[1];
        stateMachineManagerInstance.MainGameBoard = this;
        SetBoardSizes();
        return base.Initialize(parameters);
    }

    /// <summary>
    /// The rack is set up only when the current player's status is PlayerTurnState. Tracking sends
    /// the one-based round, so RoundNo 2 is reported as "3".
    /// </summary>
    public override void PostShow()
    {
        base.PostShow();
        RaiseOnSuccessfullScreenInitialized(associatedGame);
        GenerateGrid();
        InitRoundInfoHeaderText();
        InitCoinsCounterObj();
        if (associatedGame.CurrentPlayer.GameStatus == StateMachineManager.GameStates.PlayerTurnState)
        {
            InitUISlotsAndRack();
        }
        Track.TrackCounter("game", associatedGame.GameId, "view", (associatedGame.RoundNo + 1).ToString(), "", "", associatedGame.GetOpponentRefId());
    }

    /// <summary>
    /// Builds text such as "ROUND 1 OF N" from the zero-based RoundNo. RoundNo equal to
    /// MAX_NO_OF_ROUNDS is shown as that maximum rather than one past it.
    /// </summary>
    private void InitRoundInfoHeaderText()
    {
        if (associatedGame != null)
        {
            int roundNo = associatedGame.RoundNo + 1;
            if (associatedGame.RoundNo == MultiPlayerGame.MAX_NO_OF_ROUNDS)
            {
                roundNo = MultiPlayerGame.MAX_NO_OF_ROUNDS;
            }

            StringBuilder roundInfo = new StringBuilder();
            roundInfo.Append("ROUND");
            roundInfo.Append(" ");
            roundInfo.Append(roundNo);
            roundInfo.Append(" ");
            roundInfo.Append("OF");
            roundInfo.Append(" ");
            roundInfo.Append(MultiPlayerGame.MAX_NO_OF_ROUNDS.ToString());
            roundInfoHeaderText.text = roundInfo.ToString();
        }
    }

    private void InitCoinsCounterObj()
    {
        coinsCounterObj.Init();
    }


    /// <summary>
    /// Slots are bound to tiles first, then tiles get their slots and letters, then rack slots are
    /// reset. initInProgress wraps all three steps. ChangeUI also calls this at the start of a
    /// player turn.
    /// </summary>
    public void InitUISlotsAndRack()
    {
        initInProgress = true;
        InitUISlots();
        InitUITiles();
        InitTileRackSlots();
        initInProgress = false;
    }

    private void InitTileRackSlots()
    {
        for (int i = 0; i < _tileRackSlots.Length; i++)
        {
            _tileRackSlots[i].Init(i, false);
        }
    }

    /// <summary>
    /// Does nothing when there is no game or the game is over. Slot i is bound to tile i, so
    /// _uiSlots must not be longer than _uiTiles.
    /// </summary>
    void InitUISlots()
    {
        if (associatedGame == null || associatedGame.GameOver)
            return;
        for (int i = 0; i < _uiSlots.Length; i++)
        {
            _uiSlots[i].Init(_uiTiles[i]);
        }
    }

    void InitUITiles()
    {
        if (associatedGame != null && associatedGame.CurrentPlayer != null && !associatedGame.GameOver)
        {
            string currentRack = associatedGame.CurrentPlayer.Rack;
            // Letter values depend on the round. The score map is built for the one-based round,
            // capped at MAX_NO_OF_ROUNDS, the same rule Swap uses.
            int roundNo = associatedGame.RoundNo < MultiPlayerGame.MAX_NO_OF_ROUNDS ? associatedGame.RoundNo + 1 : associatedGame.RoundNo;
            associatedGame.LBag.MakeLetterScoreMap(roundNo);

            // The loop runs only when tiles and slots match in count; otherwise no tile is set up.
            // Each tile's score is looked up by its letter in LetterScoreMap.
            for (int i = 0; i < _uiTiles.Length && _uiTiles.Length == _uiSlots.Length; i++)
            {
                _uiTiles[i].Init(_uiSlots[i], currentRack[i].ToString(), _uiTilesParents[i], associatedGame.LBag.LetterScoreMap[currentRack[i].ToString()]);
            }
        }
    }

    /// <summary>
    /// Shuffles only when every rack slot is empty. It gathers the occupied UISlots, reorders them
    /// with PSUtil.Shuffle and sends tile i to the i-th slot of that list, which assumes every tile
    /// occupies one of those slots.
    /// </summary>
    public void Shuffle()
    {
        if (!CanShuffleTiles())
            return;

        List<UISlot> usedUISlots = new List<UISlot>();
        for (int i = 0; i < _uiSlots.Length; i++)
        {
            if (!_uiSlots[i].IsEmpty)
            {
                usedUISlots.Add(_uiSlots[i]);
            }
        }

        PSUtil.Shuffle(usedUISlots);

        for (int i = 0; i < _uiTiles.Length; i++)
        {
            _uiTiles[i].GoToUISlot(usedUISlots[i], true);
        }

        Track.TrackCounter("game", associatedGame.GameId, "shuffle", "", "", associatedGame.GetOpponentRefId());
    }

    /// <summary>
    /// Returns false as soon as any rack slot holds a tile. With no rack slots it returns true.
    /// </summary>
    private bool CanShuffleTiles()
    {
        for (int i = 0; i < _tileRackSlots.Length; i++)
        {
            if (!_tileRackSlots[i].IsEmpty)
            {
                return false;
            }
        }
        return true;
    }

    #region Play Word Functions
    /// <summary>
    /// Runs on every tile placement. It tells the bottom HUD, joins the letters of the occupied
    /// active rack slots in their order, and stops if there are none. A playable word is previewed
    /// with its score on each row not in playerMoves; an unplayable one only clears those rows.
    /// With rows 1 and 3 used, the preview appears on rows 0, 2 and 4.
    /// </summary>
    public void GetWordFromRack()
    {
        if (initInProgress)
            return;

        GameboardBottomHud.RaiseOnTilePlaced(_tileRackSlots);
        StringBuilder wordCreated = new StringBuilder();

        // Copied into a new list, so the loop works on a snapshot of the active slots.
        List<TileRackSlot> tileRackSlots = new List<TileRackSlot>(TileRack.instance.GetActiveTileRackSlots());
        int count = tileRackSlots.Count;
        for (int i = 0; i < count; i++)
        {
            if (tileRackSlots[i].UiTile != null && !tileRackSlots[i].IsEmpty)
            {
                wordCreated.Append(tileRackSlots[i].UiTile.Ch);
            }
        }

        if (string.IsNullOrEmpty(wordCreated.ToString()))
            return;

        string word = wordCreated.ToString();
        // Stored before the playability check, so wordSelected can hold an unplayable word after
        // this returns.
        wordSelected = word;

        List<int> usedRowIndices = new List<int>(associatedGame.CurrentPlayer.playerMoves.Keys.ToList());
        List<int> unusedRowIndices = new List<int>();

        if (WordListManager.CheckIfWordPlayable(word))
        {
            for (int i = 0; i < rowIndices.Length; i++)
            {
                if (!usedRowIndices.Contains(rowIndices[i]))
                {
                    unusedRowIndices.Add(rowIndices[i]);
                }
            }
            // Used rows are left out of the reset, so words already played stay. Only free rows
            // are cleared and redrawn.
            ResetGrid(usedRowIndices);
            ShowWordOnGrid(unusedRowIndices, word);
        }
        else
        {
            ResetGrid(usedRowIndices);
        }
    }

    /// <summary>
    /// Resets every user row whose index is not in usedRows. A null list resets all rows.
    /// </summary>
    private void ResetGrid(List<int> usedRows, bool withAnimation = false)
    {
        for (int i = 0; i < userGridRows.Length; i++)
        {
            if (usedRows == null || !usedRows.Contains(i))
                userGridRows[i].Reset(withAnimation);
        }
    }

    /// <summary>
    /// Scores the word separately for each row, since each row has its own multiplier map. The
    /// final true passed to CalculateRowScore is used only for these previews; PlayOutLastWord
    /// passes false.
    /// </summary>
    private void ShowWordOnGrid(List<int> unUsedRows, string word)
    {
        foreach (int i in unUsedRows)
        {
            int score = associatedGame.CalculateRowScore(word, i, MultiPlayerGame.PlayerType.PLAYER, true);
            userGridRows[i].ShowWord(word, score);
        }
    }

    #endregion
    #region Recall and Shuffle Functions

    /// <summary>
    /// Acts only when some tile sits in a rack slot. After TileRack pulls the tiles back, previews
    /// on the free rows are cleared.
    /// </summary>
    private void Recall()
    {
        if (!CanRecallTiles())
            return;

        TileRack.instance.Recall();
        ResetGrid(new List<int>(associatedGame.CurrentPlayer.playerMoves.Keys.ToList()));
    }

    /// <summary>
    /// True if any tile reports a TileRackSlot, false if none does.
    /// </summary>
    private bool CanRecallTiles()
    {
        for (int i = 0; i < _uiTiles.Length; i++)
        {
            if (_uiTiles[i].TileRackSlot != null)
            {
                return true;
            }
        }
        return false;
    }

    #endregion

    #region Bingo Popup

    public void ShowRoundInfoPopup()
    {
        PSScreenManager.ShowPopup<RoundInfoPopup>(stateMachineManagerInstance.CurrentlyPlayedGame);
    }

    #endregion
    #region Scroll/ Word Animation

    public enum GAME_BOARD_SECTION
    {
        PLAYER_SIDE,
        OPPONENT_SIDE

    }

    /// <summary>
    /// Side the board shows. It is updated when a scroll starts, not when it ends.
    /// </summary>
    GAME_BOARD_SECTION _currentPosition = GAME_BOARD_SECTION.PLAYER_SIDE;
    bool gameboardScrollInProgress = false;

    bool wordFormedAnimationInProgress = false;

    #region Adjust Screen Size Fuctions
    /// <summary>
    /// Takes the root canvas from ScreenManager, replacing the serialized reference.
    /// </summary>
    void SetBoardSizes()
    {
        canvas = ScreenManager.Instance.GetScreenRootCanvasRectTransform();
        StartCoroutine(AdjustScreenSize());
    }

    /// <summary>
    /// Waits a frame so the canvas has its size, stretches the screen to the canvas height, then
    /// waits again so dragThresholdPointA has moved before its y is read.
    /// </summary>
    IEnumerator AdjustScreenSize()
    {
        yield return new WaitForEndOfFrame();
        screen.sizeDelta = new Vector2(screen.sizeDelta.x, canvas.sizeDelta.y);
        yield return new WaitForEndOfFrame();
        maxUiTileDragThreshold = dragThresholdPointA.transform.position.y;
    }
    #endregion
    /// <summary>
    /// Ignored while a scroll or word animation runs. true asks for the player side and false for
    /// the opponent side; asking for the side already shown does nothing. The target comes from the
    /// rounded current position: 0 goes to 1 (opponent), anything else goes to 0 (player). The
    /// tween lasts WORD_FORMED_CIRCULAR_FOCUS_DELAY_2 seconds. Its OnKill, which DOTween also runs
    /// on normal completion under auto-kill, snaps the final position and clears the busy flag.
    /// </summary>
    public void DoScroll(bool isPositiveScroll = false)
    {
        if (gameboardScrollInProgress || wordFormedAnimationInProgress)
            return;

        GAME_BOARD_SECTION section = GAME_BOARD_SECTION.PLAYER_SIDE;
        if (isPositiveScroll)
        {
            section = GAME_BOARD_SECTION.PLAYER_SIDE;
        }
        else
        {
            section = GAME_BOARD_SECTION.OPPONENT_SIDE;
        }

        if (_currentPosition == section)
            return;

        gameboardScrollInProgress = true;

        int pos = Mathf.RoundToInt(scrollRect.horizontalNormalizedPosition);
        if (pos == 0)
        {
            pos = 1;
            _currentPosition = GAME_BOARD_SECTION.OPPONENT_SIDE;
        }
        else
        {
            pos = 0;
            _currentPosition = GAME_BOARD_SECTION.PLAYER_SIDE;
        }

        scrollRect.DOHorizontalNormalizedPos(pos, WORD_FORMED_CIRCULAR_FOCUS_DELAY_2)
        .OnKill(() =>
        {
            Debug.LogError("ON KILLED CALLED AFTER SCROLL");
            scrollRect.horizontalNormalizedPosition = pos;
            gameboardScrollInProgress = false;
        });
    }

    /// <summary>
    /// Runs when the word-played event fires, normally from the animation callback. It drops the
    /// stored callback first, so DoBeforeHide cannot raise the event again. args[0] gives the row,
    /// or -1 if it is not an int. The row joins the used rows so the reset keeps it, then the rack
    /// is hidden, rowSelected is set, and PlayTurn hands control to the game.
    /// </summary>
    public void OnPlayWord(params object[] args)
    {
        wordFormedAnimationCallback.RemoveAllListeners();
        wordFormedAnimationCallback = null;
        int rowIndex = -1;
        if (args[0] is int)
        {
            rowIndex = (int)args[0];
        }

        if (associatedGame != null && !string.IsNullOrEmpty(wordSelected))
        {
            #region Update Grid   

            List<int> usedRowIndices = new List<int>(associatedGame.CurrentPlayer.playerMoves.Keys.ToList());
            usedRowIndices.Add(rowIndex);
            ResetGrid(usedRowIndices);
            #endregion
            HideTilesAndSlots(); // Just a precautionary call
            rowSelected = rowIndex;
            associatedGame.PlayTurn();
        }
        else
        {
            PSGameUtil.LoggerUtil("OnPlayWord", "Valid word not played/ Associated State not set");
        }
    }

    /// <summary>
    /// Wraps the word-played event in a UnityEvent that PlayWordFormedAnimation invokes when its
    /// sequence ends. Keeping it in the field lets DoBeforeHide fire it if the screen hides
    /// mid-animation.
    /// </summary>
    private void PlayWordWithAnimation(params object[] args)
    {
        int rowIndex = -1;
        if (args[0] is int)
        {
            rowIndex = (int)args[0];
        }

        wordFormedAnimationCallback = new UnityEvent();
        wordFormedAnimationCallback.AddListener(() => RaiseOnSuccessfullWordPlayed(args));
        PlayWordFormedAnimation(wordFormedAnimationCallback, rowIndex);
    }
    /// <summary>
    /// Builds one DOTween sequence. Tiles left in the lower slots fade at once. Each word tile then
    /// rises above its board slot, slides across, drops in and scales down, with a shine and a ring
    /// pulse, and the row's score button rotates. rowIndex must be a valid user row, because it
    /// indexes userGridRows directly.
    /// </summary>
    public void PlayWordFormedAnimation(UnityEvent onWordFormedComplete, int rowIndex = -1)
    {
        wordFormedAnimationInProgress = true;

        #region Init Required Array
        List<TileRackSlot> tileRackSlots = new List<TileRackSlot>(TileRack.instance.GetActiveTileRackSlots());
        List<UITile> inactiveUiTiles = GetTilesInDragArea();
        #endregion


        #region Init Sequence

        Sequence wordFormedSequence = DOTween.Sequence();
        // The target row joins the used rows, so the animated reset clears the other previews but
        // not the row the tiles land on.
        List<int> usedRowIndices = new List<int>(associatedGame.CurrentPlayer.playerMoves.Keys.ToList());
        if (!usedRowIndices.Contains(rowIndex))
        {
            usedRowIndices.Add(rowIndex);
        }
        ResetGrid(usedRowIndices, true);
        #endregion

        #region Fade Tiles

        for (int i = 0; i < inactiveUiTiles.Count; i++)
        {
            inactiveUiTiles[i].HideWithFade();
        }

        #endregion

        #region Move Tiles/ Shine On Tiles

        int count = tileRackSlots.Count;

        for (int i = 0; i < tileRackSlots.Count; i++)
        {
            UITile tile = tileRackSlots[i].UiTile;

            // Tile i lands on board slot i of the row, so the row needs at least as many board
            // slots as the word has letters.
            Transform boardTransform = userGridRows[rowIndex].BoardSlots[i].transform;

            #region Move Up

            // The rises are staggered by i * (WORD_FORMED_MOVE_Y_TIMER / count). For 3 tiles they
            // start at 1.0, 1.1 and 1.2 s.
            wordFormedSequence.Insert(WORD_FORMED_TILE_FADE_DELAY + i * (WORD_FORMED_MOVE_Y_TIMER / count),
                    tile.transform.DOMoveY(
                        boardTransform.position.y + WORD_FORMED_MOVE_Y_OFFSET,
                        WORD_FORMED_MOVE_Y_TIMER));
            #endregion
            #region Move X

            // The sideways move and the drop share a start time, so the OutQuad X curve and the
            // InQuad Y curve trace an arc. The tile's particle turns on when the X move ends.
            wordFormedSequence.Insert(WORD_FORMED_TILE_FADE_DELAY + WORD_FORMED_MOVE_DELAY + i * WORD_FORMED_MOVE_TIMER / count,
            tile.transform.DOMoveX(
                boardTransform.position.x,
                WORD_FORMED_MOVE_TIMER)
            .SetEase(Ease.OutQuad)
            .OnComplete(() => tile.TilePartile.SetActive(true)));
            #endregion

            #region Move  Down

            wordFormedSequence.Insert(WORD_FORMED_TILE_FADE_DELAY + WORD_FORMED_MOVE_DELAY + i * WORD_FORMED_MOVE_TIMER / count,
            tile.transform.DOMoveY(boardTransform.position.y, WORD_FORMED_MOVE_TIMER)
            .SetEase(Ease.InQuad));
            #endregion

            #region Scale
            // Join gives the scale the same start time as the tween inserted just before it, the
            // drop.
            wordFormedSequence.Join(tile.transform.DOScale(WORD_FORMED_SCALE, WORD_FORMED_SCALE_TIMER)
            .SetEase(Ease.OutBounce));
            #endregion

            #region Fade Tiles Shine

            // The shine time grows with word length. For 4 tiles, tile 0 shines at 1 + 0.8 + 0.125
            // = 1.925 s.
            tile.ShowAndFadeShine(wordFormedSequence,
                WORD_FORMED_TILE_FADE_DELAY + (WORD_FORMED_FADE_SHINE_DELAY_1 * count)
                 + ((i + 1) * (WORD_FORMED_FADE_SHINE_DELAY_2 / count)));

            #endregion

            #region Circular Focus

            wordFormedSequence.Insert(
                WORD_FORMED_TILE_FADE_DELAY + WORD_FORMED_CIRCULAR_FOCUS_DELAY_2 * count + i * (WORD_FORMED_MOVE_TIMER / count),
            tile.CircularFocus.transform.DOScale(
                WORD_FORMED_CIRCULAR_SCALE, WORD_FORMED_CIRCULAR_FOCUS_TIMER));

            // Fades the ring, then instantly sets it to alpha 0.6 and zero scale and turns the
            // tile's particle off.
            wordFormedSequence.Insert(
                WORD_FORMED_TILE_FADE_DELAY + WORD_FORMED_CIRCULAR_FOCUS_DELAY_3 * count + i * (WORD_FORMED_MOVE_TIMER / count),
                tile.CircularFocus.DOFade(0f, WORD_FORMED_CIRCULAR_FOCUS_TIMER)
                .OnComplete(() =>
                {
                    tile.CircularFocus.DOFade(0.6f, 0);
                    tile.CircularFocus.transform.DOScale(Vector3.zero, 0);
                    tile.TilePartile.SetActive(false);
                }));
            #endregion

        }

        #endregion

        #region Rotate Score Button

        // The score button rotation is added to the same sequence, so it counts toward the
        // sequence's duration.
        userGridRows[rowIndex].ScoreSlot.RotateScoreButtonAnimation(wordFormedSequence);
        #endregion

        #region On Word Animation complete

        // OnKill runs both when the sequence completes under auto-kill and when it is killed
        // early. In either case the busy flag clears, the faded tiles' particles turn off and the
        // callback fires.
        wordFormedSequence.OnKill(
            () =>
            {
                wordFormedAnimationInProgress = false;
                for (int i = 0; i < inactiveUiTiles.Count; i++)
                {
                    inactiveUiTiles[i].TileDragAreaParticle.SetActive(false);

                }
                onWordFormedComplete?.Invoke();
            });

        #endregion

    }

    /// <summary>
    /// Replays the opponent's last move. One clone per letter starts at the opponent's profile
    /// image and flies to board slot i of LastRowPlayed on the opponent side. The effects match the
    /// player's animation, but there is no initial fade delay. callback runs from OnKill after the
    /// clones are destroyed.
    /// </summary>
    public void PlayOpponentWordFormedAnimation(UnityAction callback)
    {
        wordFormedAnimationInProgress = true;
        int rowIndex = associatedGame.OpponentPlayer.LastPlayedSet.LastRowPlayed;

        string wordPlayed = associatedGame.OpponentPlayer.LastPlayedSet.LastWordPlayed;
        Sequence wordFormedSequence = DOTween.Sequence();

        animationUiTiles.Clear();
        for (int i = 0; i < wordPlayed.Length; i++)
        {
            GameObject animTile = GameObject.Instantiate(animationUiTile, transform);
            animationUiTiles.Add(animTile);

            UITile uiTile = animTile.GetComponent<UITile>();
            // Letter values come from the current LetterScoreMap, as last built by
            // MakeLetterScoreMap.
            uiTile.Init(null, wordPlayed[i].ToString(), null, associatedGame.LBag.LetterScoreMap[wordPlayed[i].ToString()]);
            uiTile.transform.position = opponentProfileImage.position;

            // For an empty word this loop body never runs, so a move without a row (-1) reaches
            // only the guarded score rotation below.
            Transform boardTransform = oppGridRows[rowIndex].BoardSlots[i].transform;

            wordFormedSequence.Insert(i * (WORD_FORMED_MOVE_TIMER / wordPlayed.Length),
                    animTile.transform.DOMove(
                        boardTransform.position,
                        WORD_FORMED_MOVE_TIMER)
            .OnComplete(() => uiTile.TilePartile.SetActive(true)));

            wordFormedSequence.Join(animTile.transform.DOScale(WORD_FORMED_SCALE, WORD_FORMED_SCALE_OPPONENT_TIMER).SetEase(Ease.OutBounce));

            #region Fade Tiles Shine

            // This offset uses i rather than i + 1, so the first tile shines exactly at
            // WORD_FORMED_FADE_SHINE_DELAY_1 * length, which is 0.6 s for three letters.
            uiTile.ShowAndFadeShine(wordFormedSequence,
                (WORD_FORMED_FADE_SHINE_DELAY_1 * wordPlayed.Length)
                 + (i * (WORD_FORMED_FADE_SHINE_DELAY_2 / wordPlayed.Length)));

            #endregion

            #region Circular Focus

            wordFormedSequence.Insert(
                WORD_FORMED_CIRCULAR_FOCUS_DELAY_2 * wordPlayed.Length + i * (WORD_FORMED_MOVE_TIMER / wordPlayed.Length),
            uiTile.CircularFocus.transform.DOScale(
                WORD_FORMED_CIRCULAR_SCALE, WORD_FORMED_CIRCULAR_FOCUS_TIMER));

            wordFormedSequence.Insert(
                WORD_FORMED_CIRCULAR_FOCUS_DELAY_3 * wordPlayed.Length + i * (WORD_FORMED_MOVE_TIMER / wordPlayed.Length),
                uiTile.CircularFocus.DOFade(0f, WORD_FORMED_CIRCULAR_FOCUS_TIMER)
                .OnComplete(() =>
                {
                    uiTile.CircularFocus.DOFade(0.6f, 0);
                    uiTile.CircularFocus.transform.DOScale(Vector3.zero, 0);
                    uiTile.TilePartile.SetActive(false);
                }

                ));
            #endregion
        }

        #region Rotate Score Button

        // A skip or a timeout has no row: nothing is animated.
        if (rowIndex != -1)
        oppGridRows[rowIndex].ScoreSlot.RotateScoreButtonAnimation(
            wordFormedSequence,
            associatedGame.OpponentPlayer.playerScores[associatedGame.OpponentPlayer.LastPlayedSet.LastRowPlayed]);
        #endregion
        #region On Word Animation complete

        // Runs on completion or early kill. It clears the busy flag and destroys the clones before
        // handing control back.
        wordFormedSequence.OnKill(
            () =>
            {
                wordFormedAnimationInProgress = false;
                DestroyAnimationUiTiles();

                callback?.Invoke();

            });

        #endregion




    }

    /// <summary>
    /// Destroys the clones but leaves the list as it is; it is emptied when the next opponent
    /// animation starts.
    /// </summary>
    private void DestroyAnimationUiTiles()
    {
        for (int i = 0; i < animationUiTiles.Count; i++)
        {
            Destroy(animationUiTiles[i]);
        }
    }

    /// <summary>
    /// Takes the first child UITile of every UISlot that has children. These are the tiles the
    /// player's animation fades out.
    /// </summary>
    List<UITile> GetTilesInDragArea()
    {
        List<UITile> tiles = new List<UITile>();
        foreach (UISlot slot in _uiSlots)
        {
            if (slot.transform.childCount > 0)
            {
                UITile tile = slot.transform.GetChild(0).GetComponent<UITile>();
                tiles.Add(tile);
            }
        }
        return tiles;
    }
    #endregion

    #region Hide Tiles
    /// <summary>
    /// Hides the tiles, the lower slots and the rack slots, in that order.
    /// </summary>
    void HideTilesAndSlots()
    {
        HideUITiles();
        HideUISlots();
        HideTileRackSlots();
    }

    void HideUITiles()
    {
        for (int i = 0; i < _uiTiles.Length; i++)
        {
            _uiTiles[i].Hide();
        }
    }

    void HideUISlots()
    {
        for (int i = 0; i < _uiSlots.Length; i++)
        {
            _uiSlots[i].Hide();
        }
    }
    void HideTileRackSlots()
    {
        for (int i = 0; i < _tileRackSlots.Length; i++)
        {
            _tileRackSlots[i].Hide();
        }
    }
    #endregion

    /// <summary>
    /// Maps PLAYER_SIDE to true and OPPONENT_SIDE to false for DoScroll, so DoScroll's guards still
    /// apply.
    /// </summary>
    public void ScrollTo(GAME_BOARD_SECTION section)
    {
        bool positiveScroll = section == GAME_BOARD_SECTION.PLAYER_SIDE;
        DoScroll(positiveScroll);
    }

    /// <param name="playSet">Play set details</param>
    /// <param name="type">type of the player playing word/ Needs to be set for PASS TURN/ RESIGN</param>
    /// <returns>Score</returns>
    public int PlayOutLastWord(MultiPlayerGame.LastPlayedSet playSet, MultiPlayerGame.PlayerType type = MultiPlayerGame.PlayerType.OPPONENT)
    {
        // Returns 0 and changes nothing for a resign, a skip or an opponent move without a row.
        // For the player it syncs the last played set, scores the word with CalculateRowScore
        // passing false, records the move and returns leftover letters to the bag. For a bot
        // opponent only the rack is returned. The stored row score is then read back; only the
        // player's word is drawn and tracked here.
        int score = 0;

        // A resign or skip places no word and scores 0. The rack and bag are not touched. An
        // opponent's skip or timeout arrives as a move without a row.
        if (playSet.ResignGame || playSet.SkipTurn || (type == MultiPlayerGame.PlayerType.OPPONENT && playSet.LastRowPlayed == -1))
        {
            return score;
        }

        if (type == MultiPlayerGame.PlayerType.PLAYER)
        {
            // Syncs from the static wordSelected and rowSelected, not from playSet, so both must
            // still hold the word just played.
            associatedGame.SyncLastPlayedSet(wordSelected, rowSelected, MultiPlayerGame.PlayerType.PLAYER);
            int roundNo = playSet.PlayerRoundNo;
            score = associatedGame.CalculateRowScore(wordSelected, rowSelected, type, false);
            associatedGame.CurrentPlayer.UpdatePlayerMovesScores(rowSelected, wordSelected, score, roundNo);
            CheckAndAssignRack(MultiPlayerGame.PlayerType.PLAYER);
        }
        else if (associatedGame != null && associatedGame.Bot && type == MultiPlayerGame.PlayerType.OPPONENT)
        {
            CheckAndAssignRack(MultiPlayerGame.PlayerType.OPPONENT);
        }

        if (playSet != null)
        {
            string rowScore = string.Empty;
            if (type == MultiPlayerGame.PlayerType.OPPONENT)
            {
                rowScore = associatedGame.OpponentPlayer.playerScores[playSet.LastRowPlayed];
            }
            else
            {
                rowScore = associatedGame.CurrentPlayer.playerScores[playSet.LastRowPlayed];
            }

            if (type == MultiPlayerGame.PlayerType.PLAYER)
            {
                // associatedGame.RoundNo is zero-based here. PlayWordOnGrid raises it by one for
                // the player.
                PlayWordOnGrid(playSet.LastWordPlayed.ToUpper(), playSet.LastRowPlayed, rowScore, associatedGame.RoundNo, type == MultiPlayerGame.PlayerType.OPPONENT);
            }
            if (type != MultiPlayerGame.PlayerType.OPPONENT)
            {
                SendMoveTracking(playSet, rowScore);
            }
            PSGameUtil.LoggerError("PlayOutLastWord", playSet.LastWordPlayed + " row No" + playSet.LastRowPlayed);
        }

        return score;
    }

    /// <summary>
    /// Sends three counters: the move with its score; the score with the user's total and the word
    /// length; and the rack and word, each passed to Util.SegregateStringBasedOnDelimiter with a
    /// comma, plus the row.
    /// </summary>
    private void SendMoveTracking(MultiPlayerGame.LastPlayedSet playSet, string score)
    {
        Track.TrackCounter("game", associatedGame.GameId, "play", (associatedGame.RoundNo + 1).ToString(), playSet.LastWordPlayed, score, associatedGame.GetOpponentRefId());
        Track.TrackCounter("score", associatedGame.GameId, "", score, associatedGame.GetUserScore().ToString(), playSet.LastWordPlayed.Length.ToString(), associatedGame.GetOpponentRefId());
        Track.TrackCounter("move", associatedGame.GameId, "", Util.SegregateStringBasedOnDelimiter(associatedGame.CurrentPlayer.Rack, ","), Util.SegregateStringBasedOnDelimiter(playSet.LastWordPlayed, ","), playSet.LastRowPlayed.ToString(), associatedGame.GetOpponentRefId());
    }

    /// <summary>
    /// Picks the opponent rows or the user rows. For the player, a round below MAX_NO_OF_ROUNDS is
    /// raised by one; opponent rounds pass as given. InitUserGrid passes stored round 3 as 2, which
    /// is drawn as 3 while 2 is below the maximum.
    /// </summary>
    public void PlayWordOnGrid(string wordPlayed, int rowIndex, string score, int roundNo, bool isOpponent = false)
    {
        GridRow[] gridRows = isOpponent == true ? oppGridRows : userGridRows;
        roundNo = !isOpponent && roundNo < MultiPlayerGame.MAX_NO_OF_ROUNDS ? roundNo + 1 : roundNo;
        gridRows[rowIndex].PlayWord(wordPlayed, score, _boardTilePrefab, roundNo);
    }

    /// <summary>
    /// Check and assign new randomly picked letters to rack 
    /// </summary>
    private void CheckAndAssignRack(MultiPlayerGame.PlayerType type = MultiPlayerGame.PlayerType.PLAYER)
    {
        // Stops once the opponent's last played round is past MAX_NO_OF_ROUNDS. For the player,
        // letters of tiles still in occupied UISlots form the leftover; for a bot opponent, the
        // leftover comes from GetRemainingCharacters and goes to the opponent's bag. The leftover
        // is appended, the bag is saved and the rack is emptied, so bag "XYZ" with leftover "AB"
        // becomes "XYZAB" and rack "".
        int currentRoundNo = associatedGame.GetLastPlayedSet(MultiPlayerGame.PlayerType.OPPONENT).PlayerRoundNo;
        if (currentRoundNo > MultiPlayerGame.MAX_NO_OF_ROUNDS)
        {
            return;
        }

        string newRack = string.Empty;
        if (type != MultiPlayerGame.PlayerType.OPPONENT)
        {
            for (int i = 0; i < _uiTiles.Length; i++)
            {
                if (_uiTiles[i].UiSlot != null && !_uiTiles[i].UiSlot.IsEmpty)
                {
                    newRack += _uiTiles[i].Ch;
                }
            }
        }

        string newLetterBag = associatedGame.CurrentPlayer.LetterBag;

        if (associatedGame.Bot && type == MultiPlayerGame.PlayerType.OPPONENT)
        {
            newRack = associatedGame.GetRemainingCharacters();
            newLetterBag = associatedGame.OpponentPlayer.LetterBag;
        }
        newLetterBag += newRack;
        associatedGame.SaveLetterBag(newLetterBag, type);
        associatedGame.SaveRack(string.Empty, type);
    }

    public void EnableNextGamePanel()
    {
        PSScreenManager.ShowPopup<GameboardMoreGamesPopup>();
    }

    /// <summary>
    /// NONE and OPPONENT leave the UI as it is. PLAYER rebuilds slots, tiles and rack for a new
    /// turn.
    /// </summary>
    public void ChangeUI(MultiPlayerGame.PlayerType type)
    {
        if (type == MultiPlayerGame.PlayerType.NONE)
            return;

        // Change UI for player click ability 
        if (type == MultiPlayerGame.PlayerType.PLAYER)
        {
            InitUISlotsAndRack();
        }
    }

    /// <summary>
    /// Builds the user rows first, then the opponent rows.
    /// </summary>
    public void GenerateGrid()
    {
        InitUserGrid();
        InitOppGrid();
    }

    /// <summary>
    /// Gives each user row its slot count and multiplier map from GridData[j], plus any stored word
    /// and score, then redraws played words. The redraw walks the playerMoves keys in enumeration
    /// order, at most PlayerRoundNo of them, and takes each word's round from rowToRoundMapping.
    /// Any exception is caught and logged, which can leave the grid partly built.
    /// </summary>
    void InitUserGrid()
    {
        try
        {
            for (int j = 0; j < userGridRows.Length; j++)
            {
                GridRowData gridRowData = new GridRowData();
                gridRowData.rowIndex = j;
                gridRowData.noOfBoardSlotsToBeShown = associatedGame.GridData[j].Count;
                gridRowData.isOpponentRow = false;

                if (associatedGame.CurrentPlayer.playerMoves.ContainsKey(gridRowData.rowIndex))
                {
                    gridRowData.word = associatedGame.CurrentPlayer.playerMoves[gridRowData.rowIndex];
                    gridRowData.score = associatedGame.CurrentPlayer.playerScores[gridRowData.rowIndex];
                }
                else
                {
                    gridRowData.word = string.Empty;
                    gridRowData.score = string.Empty;
                }

                //Init Grid
                Dictionary<int, int> gridPositionData = new Dictionary<int, int>();
                for (int k = 0; k < associatedGame.GridData[j].Count; k++)
                {
                    // Each GridData entry is cast to int and keyed by its position in the row.
                    gridPositionData[k] = (int)associatedGame.GridData[j][k];
                }
                gridRowData.scoreMultiplierPosData = gridPositionData;
                userGridRows[j].Init(gridRowData);
            }

            // Show played word on grid
            List<int> playerRowIndices = new List<int>(associatedGame.CurrentPlayer.playerMoves.Keys.ToList());
            int roundNo = associatedGame.CurrentPlayer.LastPlayedSet.PlayerRoundNo;
            Dictionary<int, int> playerRowIndexToRoundMapping = associatedGame.CurrentPlayer.rowToRoundMapping;

            for (int j = 0; j < roundNo && playerRowIndices.Count > j; j++)
            {
                int row = playerRowIndices[j];
                int round = playerRowIndexToRoundMapping[row];
                GridRowData gridRowData = userGridRows[row].GridRowData;

                PlayWordOnGrid(gridRowData.word, gridRowData.rowIndex, gridRowData.score, round - 1);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Fix issue with grid data");
        }
    }

    /// <summary>
    /// Builds the opponent rows the same way as InitUserGrid, then draws only the opponent words
    /// whose round is within the computed limit. Exceptions are caught and logged.
    /// </summary>
    void InitOppGrid()
    {
        try
        {
            for (int j = 0; j < oppGridRows.Length; j++)
            {
                GridRowData gridRowData = new GridRowData();
                gridRowData.rowIndex = j;
                gridRowData.noOfBoardSlotsToBeShown = associatedGame.GridData[j].Count;
                gridRowData.isOpponentRow = true;
                if (associatedGame.OpponentPlayer.playerMoves.ContainsKey(gridRowData.rowIndex))
                {
                    gridRowData.word = associatedGame.OpponentPlayer.playerMoves[gridRowData.rowIndex];
                    gridRowData.score = associatedGame.OpponentPlayer.playerScores[gridRowData.rowIndex];
                }
                else
                {
                    gridRowData.word = string.Empty;
                    gridRowData.score = string.Empty;
                }

                //Init Grid
                Dictionary<int, int> gridPositionData = new Dictionary<int, int>();
                for (int k = 0; k < associatedGame.GridData[j].Count; k++)
                {
                    gridPositionData[k] = (int)associatedGame.GridData[j][k];
                }
                gridRowData.scoreMultiplierPosData = gridPositionData;

                oppGridRows[j].Init(gridRowData);
            }

            // Show played word on grid
            List<int> oppRowIndices = new List<int>(associatedGame.OpponentPlayer.playerMoves.Keys.ToList());
            // The opponent grid shows the rounds before the player's count. This keeps the
            // opponent's word for the current round hidden until its animation plays. The player
            // who accepted the game moves second, so until the last round it sees the opponent's
            // rounds up to its own count; a completed game plays no animation.
            int roundNo = associatedGame.CurrentPlayer.LastPlayedSet.PlayerRoundNo
                - (associatedGame.CurrentPlayer.GameStatus == StateMachineManager.GameStates.CompletedState
                   || (associatedGame.IsPlayingAsOpponent && !MultiPlayerGame.IsGameCompleted(associatedGame.CurrentPlayer, associatedGame.OpponentPlayer)) ? 0 : 1);
            Dictionary<int, int> oppRowIndexToRoundMapping = associatedGame.OpponentPlayer.rowToRoundMapping;

            for (int j = 0; j < oppRowIndices.Count; j++)
            {
                int row = oppRowIndices[j];
                int round = oppRowIndexToRoundMapping[row];
                // Rounds are read from each row, as a skip or a timeout leaves a round without one.
                if (round > roundNo) continue;
                GridRowData gridRowData = oppGridRows[row].GridRowData;

                PlayWordOnGrid(gridRowData.word, gridRowData.rowIndex, gridRowData.score, round, true);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Fix issue with grid data" + e);
        }
    }

    /// <summary>
    /// Refreshes the header whenever GameEvents reports a round change, provided a game is set.
    /// </summary>
    private void OnRoundChanged(params object[] args)
    {
        if (associatedGame != null)
        {
            InitRoundInfoHeaderText();
        }
    }

    #region Game Menu Buttons Setup
    /// <summary>
    /// Swaps every tile in the lower slots for letters from the front of the bag. Past
    /// MaxFreeSwapsAllowed a swap costs 35 coins; with fewer coins the store opens and nothing is
    /// swapped. Swapped-out letters go to the end of the bag and the new ones come off the front,
    /// so bag "QRST" with tiles "AB" gives tiles "QR" and bag "STAB".
    /// </summary>
    public void Swap()
    {
        string swapType = "free_swap";
        if (associatedGame.CurrentPlayer.NoofSwapsUsed >= MultiPlayerGame.MaxFreeSwapsAllowed)
        {
            if (Economy.Instance.TotalCoins < 35)
            {
                PSScreenManager.ShowScreen<StoreScreen>(false, "ooc");
                return;
            }
            else
            {
                Economy.instance.SubtractCoins(35);
                CoinsCounter.RaiseOnRefreshEconomy();
                Track.TrackCounter("cash", "spend", "swap", "", Economy.Instance.TotalCoins.ToString());
                swapType = "paid_swap";
            }
        }

        List<UITile> uiTilesWithAChar = new List<UITile>();
        for (int i = 0; i < _uiSlots.Length; i++)
        {
            if (!_uiSlots[i].IsEmpty)
            {
                uiTilesWithAChar.Add(_uiSlots[i].UiTile);
            }
        }

        int listCount = uiTilesWithAChar.Count;
        if (listCount == 0)
            return;

        #region Reset Rack Tiles
        string swappedOutLetters = string.Empty;
        for (int i = 0; i < listCount; i++)
        {
            swappedOutLetters += uiTilesWithAChar[i].Ch;
        }

        string oldLetterBag = associatedGame.CurrentPlayer.LetterBag;
        // The bag must hold at least as many letters as are swapped, or Substring throws
        // ArgumentOutOfRangeException.
        string newLetters = oldLetterBag.Substring(0, listCount);
        oldLetterBag += swappedOutLetters;

        // The swapped-in tiles show their letter values for this round, as InitUITiles does.
        associatedGame.LBag.MakeLetterScoreMap(associatedGame.RoundNo < MultiPlayerGame.MAX_NO_OF_ROUNDS ? associatedGame.RoundNo + 1 : associatedGame.RoundNo);
        for (int i = 0; i < listCount; i++)
        {
            uiTilesWithAChar[i].ReInitTileChar(newLetters[i].ToString(), associatedGame.LBag.LetterScoreMap[newLetters[i].ToString()]);
        }
        #endregion
        #region Save Tile Rack /New Letterbox Combination

        // The saved rack is read from every UISlot, so each slot must hold a tile at this point.
        StringBuilder saveNewRack = new StringBuilder();
        for (int i = 0; i < _uiSlots.Length; i++)
        {
            saveNewRack.Append(_uiSlots[i].UiTile.Ch);
        }

        oldLetterBag = oldLetterBag.Remove(0, listCount);
        associatedGame.SaveLetterBag(oldLetterBag);
        associatedGame.SaveRack(saveNewRack.ToString());

        // Counted after saving. SwapButton then refreshes from the updated game.
        associatedGame.CurrentPlayer.NoofSwapsUsed++;
        SwapButton.RaiseOnSwapButtonShown(associatedGame);
        #endregion

        Track.TrackCounter("game", associatedGame.GameId, "swap", swappedOutLetters + "," + newLetters, swapType, (associatedGame.RoundNo + 1).ToString(), associatedGame.GetOpponentRefId());
    }

    /// <summary>
    /// Destroys the manager's MainGameBoard object and clears the manager's current game and board
    /// before opening the debug menu.
    /// </summary>
    public void OpenDebugMenu()
    {
        Destroy(StateMachineManager.Instance.MainGameBoard.gameObject);
        StateMachineManager.Instance.CurrentlyPlayedGame = null;
        StateMachineManager.Instance.MainGameBoard = null;
        UIController.instance.ShowDebugMenu(true);
        return;
    }

    void ResignGame()
    {
        associatedGame.Resign();
    }

    void SkipTurn()
    {
        associatedGame.SkipCurrentTurn();
    }

    #endregion
    #region Bingo Popup

    public void BingoInfoButtonClicked()
    {
        PSScreenManager.ShowPopup<GameboardBingoInfoPopup>();
    }
    #endregion

    #region Life Cycle Functions of gameboard


    /// <summary>
    /// With any popup open the base back handling runs; otherwise back goes to the home screen.
    /// </summary>
    public override void HardwareBackButtonPressed()
    {
        if (Popups.Count > 0)
        {
            base.HardwareBackButtonPressed();
        }
        else
        {
            UIController.instance.ShowHomeScreen();
        }
    }

    public void ShowThinkingUI(bool showUI = false)
    {
        RaiseOnThinkinUIToggle(showUI);
    }

    /// <summary>
    /// If the screen hides while a player's word animation is pending, the stored callback raises
    /// the word-played event now, so the turn is still played.
    /// </summary>
    public override void DoBeforeHide()
    {
        if (wordFormedAnimationCallback != null)
        {
            wordFormedAnimationCallback?.Invoke();
        }
    }

    /// <summary>
    /// Removes every handler added in Awake so the static delegates drop this screen, then releases
    /// the state machine reference.
    /// </summary>
    void OnDestroy()
    {
        OnSuccessfullTilePlacement -= GetWordFromRack;
        onSuccessfullWordPlayed -= OnPlayWord;
        OnSwapClicked -= Swap;
        OnRecallClicked -= Recall;
        OnShuffleClicked -= Shuffle;
        OnResignClicked -= ResignGame;
        OnSkipTurnClicked -= SkipTurn;
        onPlayWordWithAnimation -= PlayWordWithAnimation;
        OnGameboardScrolled -= DoScroll;
        GameEvents.onRoundChanged -= OnRoundChanged;
        stateMachineManagerInstance = null;
    }




    #endregion

}
