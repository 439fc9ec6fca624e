/*
 * Runs a scripted tutorial game board. The player drags rack tiles into active slots, and on each
 * onTilePlaced event GetWordFromRack reads the word from those slots. If it matches
 * wordToBePlayedInThisTurn, the word and its row scores are previewed on every row not in
 * usedRows, and the swap button is unlocked. Swap relabels the rack tiles at most twice, moving
 * the expected word from BEAR to BRAVE and then to BRAVELY. Player steps end in
 * ExitFromWaitForNextAction, which completes the current WaitForNextGameAction so the action
 * sequence can continue. The static events let other code re-seed the board or start the
 * word-formed animation.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using ObsaRioEngine;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Text;
using System;
using WELREREN;

public class GameboardFTUEScreen : TweenedScreen
{

    [Space, Header("PREFAB REFERENCES")]
    [SerializeField] private TileRackSlot[] _tileRackSlots;
    /// <summary>
    /// Index i pairs _uiTiles[i] with _uiTileRackSlots[i] and _uiTilesParent[i], both in
    /// InitUISlots and in SetupTileDragSection.
    /// </summary>
    [SerializeField] private UITile[]       _uiTiles;
    [SerializeField] private UISlot[]       _uiTileRackSlots;
    [SerializeField] private Transform[]    _uiTilesParent;
    [SerializeField] private GameObject     _boardTilePrefab;
    /// <summary>
    /// One row per index 0 to 4, and GridData, wordScoresRow and usedRows all use the same index.
    /// </summary>
    [SerializeField] private GridRow[]      userGridRows;

    [Space, Header("SWAP BUTTON REFERENCES")]

    [SerializeField] GameObject freeSwap1;
    /// <summary>
    /// After the first swap this button's gradient takes the disabled colours; after the second
    /// swap both free-swap objects are hidden and the coin is shown.
    /// </summary>
    [SerializeField] GameObject freeSwap2;
    [SerializeField] WELRERENText   freeSwap2Text;
    [SerializeField] GameObject coin;
    [SerializeField] WELRERENText   valueText;
    [SerializeField] Button     swapButton;
    [SerializeField] UIGradientColor disabledColor;

    [Space, Header("User Info")]
    [SerializeField] private WELRERENText         userName;
    private RectTransform canvas;
    [SerializeField] private RectTransform screen;



    #region fieldsTilesAndPoints
    private string wordSelected;
    /// <summary>
    /// Counts completed swaps; once it passes 1, Swap returns early and GetWordFromRack keeps the
    /// swap button disabled.
    /// </summary>
    private int swapUsed = 0;

    #endregion fieldsTilesAndPoints

    #region fieldsGrid

    /// <summary>
    /// The only word the current step accepts. It comes from Initialize or ReInitGameBoard and is
    /// advanced by Swap.
    /// </summary>
    private string wordToBePlayedInThisTurn;
    /// <summary>
    /// Letters written onto the rack tiles by the first and second swap; Swap does nothing unless
    /// both are non-empty.
    /// </summary>
    private string firstSwapLetters   = null;
    private string secondSwapLetters  = null;
    /// <summary>
    /// While true, GetWordFromRack ignores tile placements entirely.
    /// </summary>
    private bool bingoShown           = false;
    /// <summary>
    /// Set only when the rack spells the expected word, and cleared after each swap.
    /// </summary>
    private bool canUseSwap           = false;

    #endregion fieldsGrid


    /// <summary>
    /// Expected words of the script; each keys both wordScoresRow and FormedWords.
    /// </summary>
    private const string ROW_2_WORD = "EASY";
    private const string WORD_BEAR = "BEAR";
    private const string WORD_AFTER_FIRST_SWAP = "BRAVE";
    private const string WORD_AFTER_SECOND_SWAP = "BRAVELY";

    #region constantsTilesAndPoints
    /// <summary>
    /// Text shown on the swap button after the second swap (COIN_VALUE) and after the first (FREE).
    /// </summary>
    private const string COIN_VALUE = "20";
    private const string FREE = "FREE";


    #endregion constantsTilesAndPoints

    #region constantsWordFormedAnimation

    /// <summary>
    /// Durations and offsets in seconds for the DOTween sequence in PlayWordFormedAnimation. Insert
    /// positions are measured from the start of the sequence.
    /// </summary>
    private const float WORD_FORMED_TILE_FADE_DELAY            = 1f;
    private const float WORD_FORMED_MOVE_Y_TIMER               = 0.3f;
    private const float WORD_FORMED_MOVE_TIMER                 = 0.35f;
    private const float WORD_FORMED_MOVE_DELAY                 = 0.2f;
    private const float WORD_FORMED_MOVE_Y_OFFSET              = 250f;

    private const float WORD_FORMED_SCALE_TIMER                = 0.5f;
    private const float WORD_FORMED_SCALE_OPPONENT_TIMER       = 0.5f;
    /// <summary>
    /// Scale the rack tiles shrink to as they land on the board slots.
    /// </summary>
    private static readonly Vector3 WORD_FORMED_SCALE          = new Vector3(0.6640625f, 0.6640625f, 1f);

    private const float WORD_FORMED_FADE_SHINE_DELAY_1         = 0.2f;
    private const float WORD_FORMED_FADE_SHINE_DELAY_2         = 0.5f;

    private const float WORD_FORMED_CIRCULAR_FOCUS_DELAY_1     = 0.35f;
    private const float WORD_FORMED_CIRCULAR_FOCUS_DELAY_2     = 0.25f;
    private const float WORD_FORMED_CIRCULAR_FOCUS_DELAY_3     = 0.4f;
    private const float WORD_FORMED_CIRCULAR_FOCUS_TIMER       = 0.3f;
    private static readonly Vector3 WORD_FORMED_CIRCULAR_SCALE = new Vector3(1.5f, 1.5f, 1f);

    #endregion constantsWordFormedAnimation

    #region constantsGrid

    /// <summary>
    /// Key is the row index, and the list holds one multiplier per board slot, so the rows show 3,
    /// 4, 5, 6 and 7 slots. InitUserGrid casts each multiplier to int.
    /// </summary>
    private readonly Dictionary<int, List<ScoreMultiplier>> GridData = new Dictionary<int, List<ScoreMultiplier>>
    {
        { 0, new List<ScoreMultiplier> {
            ScoreMultiplier.NONE,
            ScoreMultiplier.DL,
            ScoreMultiplier.NONE }
        },

        {1, new List<ScoreMultiplier> {
            ScoreMultiplier.NONE,
            ScoreMultiplier.NONE,
            ScoreMultiplier.NONE,
            ScoreMultiplier.TL }
         },

        {2, new List<ScoreMultiplier> {
            ScoreMultiplier.NONE,
            ScoreMultiplier.NONE,
            ScoreMultiplier.NONE,
            ScoreMultiplier.NONE,
            ScoreMultiplier.DW }
         },

        { 3, new List<ScoreMultiplier> {
            ScoreMultiplier.NONE,
            ScoreMultiplier.DL,
            ScoreMultiplier.NONE,
            ScoreMultiplier.NONE,
            ScoreMultiplier.NONE,
            ScoreMultiplier.DW }
        },
        { 4, new List<ScoreMultiplier> {
            ScoreMultiplier.NONE,
            ScoreMultiplier.NONE,
            ScoreMultiplier.TL,
            ScoreMultiplier.NONE,
            ScoreMultiplier.NONE,
            ScoreMultiplier.NONE,
            ScoreMultiplier.TW }
        }
    };

    /// <summary>
    /// Score shown for a word on each row index. An entry is 0 where the row's slot count in
    /// GridData is less than the word length, e.g. BRAVE (5 letters) gets 0 on rows 0 and 1 and 28
    /// on row 2.
    /// </summary>
    private readonly Dictionary<string, List<int>> wordScoresRow = new Dictionary<string, List<int>>
    {
        {
            ROW_2_WORD, new List<int>
            {
                0,
                15,
                7,
                8,
                9
            }
        },
        {
            WORD_AFTER_FIRST_SWAP, new List<int>
            {
                0,
                0,
                28,
                15,
                16
            }
        },
        {
            WORD_BEAR, new List<int>
            {
                0,
                8,
                6,
                7,
                8
            }
        },
        {
            WORD_AFTER_SECOND_SWAP, new List<int>
            {
                0,
                0,
                0,
                0,
                34
            }
        }
    };

    /// <summary>
    /// Word mapped to a pair of row index and score. ReInitGameBoard uses the EASY entry to fill
    /// row 1 with 15, and FormBingoWords places every entry.
    /// </summary>
    private readonly Dictionary<string, List<int>> bingoWordsAndScores = new Dictionary<string, List<int>>
    {
        { "FUN", new List<int>
        { 0, 12} },

        { ROW_2_WORD, new List<int>
        { 1 ,15} },

        { "WORDS", new List<int>
        { 2 , 18} },

        { "FRIEND", new List<int>
        { 3 , 24} },

        { WORD_AFTER_SECOND_SWAP , new List<int>
        { 4, 34} },
    };

    /// <summary>
    /// Indexed by ch - 'A' in GetLetterScore.
    /// </summary>
    private readonly int[] letterScore = new int[]
    {
        1, 3 ,3 ,2 ,1 ,4 ,3 ,4 ,1 ,10 ,5 ,1 ,3 ,2 ,1 ,3 ,11 ,1 ,1 ,1 ,3 ,4 ,4 ,8 ,4 ,11
    };

    /// <summary>
    /// Records whether each expected word has already completed its wait action, so forming the
    /// same word again does not complete a later one.
    /// </summary>
    private Dictionary<string, bool> FormedWords = new Dictionary<string, bool>
    {
        {ROW_2_WORD, false},
        {WORD_BEAR, false},
        {WORD_AFTER_FIRST_SWAP, false},
        {WORD_AFTER_SECOND_SWAP, false}
    };

    /// <summary>
    /// Rows holding a played word; ResetGrid skips them and GetWordFromRack previews only the other
    /// rows.
    /// </summary>
    private List<int> usedRows = new List<int>();

    private static readonly int[] rowIndices = { 0, 1, 2, 3, 4 };

    #endregion constantsGrid

    #region initMethods
    /// <summary>
    /// parameters[0] is cast to string and becomes the expected word. The board height adjustment
    /// starts before the base initialisation runs.
    /// </summary>
    public override BaseScreen Initialize(params object[] parameters)
    {
        wordToBePlayedInThisTurn = (string)parameters[0];
        SetBoardSizes();
        return base.Initialize(parameters);
    }

    public override void PostShow()
    {
        // Grid rows are built before the rack slots and tiles are bound.
        InitUserGrid();
        InitUISlotsAndRack();
        if (User.UserInstance != null)
        {
            userName.text = User.UserInstance.Name;
        }
        // Swap stays locked until GetWordFromRack sees the expected word.
        swapButton.interactable = false;
    }

    private void SetBoardSizes()
    {
        canvas = ScreenManager.Instance.GetScreenRootCanvasRectTransform();
        StartCoroutine(AdjustScreenSize());
    }

    /// <summary>
    /// Waits for the end of the current frame, then copies the root canvas height onto the screen
    /// and keeps the screen's width.
    /// </summary>
    private IEnumerator AdjustScreenSize()
    {
        yield return new WaitForEndOfFrame();
        screen.sizeDelta = new Vector2(screen.sizeDelta.x, canvas.sizeDelta.y);
    }

    #endregion initMethods

    #region tiles and points logics

    /// <summary>
    /// Static, so RaiseOnTilePlaced reaches every subscribed instance without a reference to the
    /// screen.
    /// </summary>
    public static Action onTilePlaced;

    public static void RaiseOnTilePlaced()
    {
        onTilePlaced?.Invoke();
    }

    public delegate void OnReintGameBoard(params object[] args);
    public static OnReintGameBoard onReintGameBoardEvent;

    /// <summary>
    /// args[0] == "showAnimation" with args[1] a row index string, or else rack, expected word,
    /// first swap letters, second swap letters, in that order.
    /// </summary>
    public static void RaiseOnReintGameBoard(params object[] args)
    {
        onReintGameBoardEvent?.Invoke(args);
    }

    private void Awake()
    {
        // Subscribed here and removed in OnDestroy, so the static delegates don't keep calling a
        // destroyed screen.
        onReintGameBoardEvent += ReInitGameBoard;
        onTilePlaced += GetWordFromRack;
    }

    private void OnDestroy()
    {
        onReintGameBoardEvent -= ReInitGameBoard;
        onTilePlaced -= GetWordFromRack;
    }

    public void ReInitGameBoard(params object[] args)
    {
        if ((string)args[0] == "showAnimation")
        {
            int rowIndex;
            // If the parse fails, rowIndex is left at 0 and row 0 is animated.
            int.TryParse((string)args[1], out rowIndex);
            PlayWordFormedAnimation(rowIndex);
        }
        else
        {
            // EASY is fixed on row 1 with score 15, and row 1 is marked used so later resets and
            // previews leave it alone. A repeat call adds 1 again, which Contains treats the same.
            PlayWordOnGrid(ROW_2_WORD, bingoWordsAndScores[ROW_2_WORD][0], bingoWordsAndScores[ROW_2_WORD][1].ToString());
            usedRows.Add(bingoWordsAndScores[ROW_2_WORD][0]);

            string rack        = (string)args[0];
            wordToBePlayedInThisTurn = (string)args[1];
            firstSwapLetters  = (string)args[2];
            secondSwapLetters = (string)args[3];
            // Tiles are recalled first, then the unused rows are cleared, and only then are the
            // rack tiles relabelled with the new letters.
            Recall();
            ResetGrid(usedRows);
            SetupTileDragSection(rack);
        }
    }

    private void HideTileDragArea()
    {
        for (int i = 0; i < _uiTiles.Length; i++)
        {
            _uiTiles[i].gameObject.SetActive(false);
            _uiTileRackSlots[i].gameObject.SetActive(false);
        }
    }

    public void InitUISlotsAndRack()
    {
        InitUISlots();
        InitTileRackSlots();
    }

    private void InitUISlots()
    {
        for (int i = 0; i < _uiTileRackSlots.Length; i++)
        {
            // Binds UI slot i to tile i; the tiles are given letters later by
            // SetupTileDragSection.
            _uiTileRackSlots[i].Init(_uiTiles[i]);
        }
    }

    private void InitTileRackSlots()
    {
        for (int i = 0; i < _tileRackSlots.Length; i++)
        {
            _tileRackSlots[i].Init(i);
        }
    }

    public void SetupTileDragSection(string rack)
    {
        // Upper-casing keeps each ch - 'A' inside letterScore, so lower-case letters don't score
        // 0.
        rack = rack.ToUpper();
        for (int i = 0; i < rack.Length; i++)
        {
            _uiTiles[i].Init(_uiTileRackSlots[i],
                rack[i].ToString(),
                _uiTilesParent[i],
                GetLetterScore(rack[i]));
        }
    }

    /// <summary>
    /// Builds the word from the characters of the active, non-empty rack slots, in slot order, and
    /// returns early if none hold a tile.
    /// </summary>
    public void GetWordFromRack()
    {
        if(bingoShown)
        {
            return;
        }

        StringBuilder word = new StringBuilder();
        List<TileRackSlot> activeSlots = new List<TileRackSlot>(TileRack.instance.GetActiveTileRackSlots());

        int activeSlotCount = activeSlots.Count;

        for (int i = 0; i < activeSlotCount; i++)
        {
            if (activeSlots[i].UiTile != null && !activeSlots[i].IsEmpty)
            {
                word.Append(activeSlots[i].UiTile.Ch);
            }
        }
        if (string.IsNullOrEmpty(word.ToString()))
        {
            return;
        }

        string givenWord = word.ToString();

        wordSelected = givenWord;
        List<int> unUsedRows = new List<int>();
        // Example: with usedRows = [1] and the rack spelling BEAR, rows 0, 2, 3 and 4 preview BEAR
        // with scores 0, 6, 7 and 8.
        if(givenWord == wordToBePlayedInThisTurn)
        {
            for (int i = 0; i < rowIndices.Length; i++)
            {
                if (!usedRows.Contains(rowIndices[i]))
                {
                    unUsedRows.Add(rowIndices[i]);
                }
            }
            // Clears any earlier preview before drawing the new one; a non-matching word just
            // clears it.
            ResetGrid(usedRows);
            ShowWordOnGrid(unUsedRows, givenWord);
            canUseSwap = true;
        }
        else
        {
            canUseSwap = false;
            ResetGrid(usedRows);
        }

        // EASY never unlocks swap, and after two swaps nothing does.
        if(wordSelected.Equals(ROW_2_WORD))
        {
            canUseSwap = false;
        }

        if(swapUsed > 1)
        {
            canUseSwap = false;
        }
        swapButton.interactable = canUseSwap;

        // Completes the waiting action only the first time each expected word is formed.
        if(wordSelected.Equals(wordToBePlayedInThisTurn) && !FormedWords[wordSelected])
        {
            ExitFromWaitForNextAction();
            FormedWords[wordSelected] = true;
        }
    }

    #endregion tiles and points logics

    #region gridLogics

    /// <summary>
    /// Builds row data for each row: its slot count and a map from slot index to multiplier value.
    /// Any exception stops the remaining rows and is logged.
    /// </summary>
    private void InitUserGrid()
    {
        try
        {
            for (int i = 0; i < userGridRows.Length; i++)
            {
                GridRowData rowData = default(GridRowData);
                rowData.rowIndex = i;
                rowData.noOfBoardSlotsToBeShown = GridData[i].Count;
                rowData.isOpponentRow = false;
                Dictionary<int, int> multiplierPositions = new Dictionary<int, int>();
                for (int j = 0; j < GridData[i].Count; j++)
                {
                    multiplierPositions[j] = (int)GridData[i][j];
                }
                rowData.scoreMultiplierPosData = multiplierPositions;
                userGridRows[i].Init(rowData);
            }
        }
        catch (Exception)
        {
            Debug.LogError("Fix issue with grid data");
        }
    }

    /// <summary>
    /// A null list resets every row. withAnimation is passed straight to each row's Reset.
    /// </summary>
    private void ResetGrid(List<int> usedRows, bool withAnimation = false)
    { 
        for (int i = 0; i < userGridRows.Length; i++)
        {
            if (usedRows == null || !usedRows.Contains(i))
            {
                userGridRows[i].Reset(withAnimation);
            }
        }
    }

    private void ShowWordOnGrid(List<int> unUsedRows, string word)
    {
        foreach (int index in unUsedRows)
        {
            // Looks up the score for this word on this row; the word has to be a key of
            // wordScoresRow.
            int rowScore = wordScoresRow[word][index];
            userGridRows[index].ShowWord(word, rowScore);
        }
    }

    #endregion GridLogics

    #region clickedEvents

    public void PlayWordTapped()
    {
        // Play only advances the script when the expected word is EASY or BRAVELY; the other steps
        // advance from GetWordFromRack or Swap.
        if (wordToBePlayedInThisTurn == ROW_2_WORD ||
           wordToBePlayedInThisTurn == WORD_AFTER_SECOND_SWAP)
        {
            SoundController.instance.PlayTapSound();
            ExitFromWaitForNextAction();
        }
    }

    private void ExitFromWaitForNextAction()
    {
        ActionSequenceManager actionSequenceManager = ActionSequenceManager.instance;
        // Does nothing unless the current action is a WaitForNextGameAction.
        if (actionSequenceManager.CurrentlyActiveGameAction is WaitForNextGameAction)
        {
            WaitForNextGameAction action = actionSequenceManager.CurrentlyActiveGameAction as WaitForNextGameAction;
            action.CompleteAction();
        }
    }

    private void Recall()
    {
        if (!CanRecallTiles())
        {
            return;
        }

        TileRack.instance.Recall();
    }

    /// <summary>
    /// Returns true as soon as any UI tile is attached to a rack slot, so TileRack.Recall runs only
    /// when there is something to recall.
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

    public void Swap()
    {
        // Needs both swap letter sets, and at most one earlier swap.
        if (string.IsNullOrEmpty(firstSwapLetters) ||
            string.IsNullOrEmpty(secondSwapLetters) ||
            swapUsed > 1)
        {
            return;
        }

        SoundController.instance.PlayTapSound();

        // Gathers the tiles of the non-empty UI slots in slot order; tile i later takes
        // newWord[i].
        List<UITile> activeUiTile = new List<UITile>();
        for (int i = 0; i < _uiTileRackSlots.Length; i++)
        {
            if (!_uiTileRackSlots[i].IsEmpty)
            {
                activeUiTile.Add(_uiTileRackSlots[i].UiTile);
            }
        }
        int rackCount = activeUiTile.Count;
        string newWord = string.Empty;

        // The first swap is taken only from BEAR and the second only from BRAVE, and both need the
        // word to be formed on the rack right now.
        if (swapUsed == 0 && wordToBePlayedInThisTurn == WORD_BEAR && canUseSwap)
        {
            newWord = firstSwapLetters;
            wordToBePlayedInThisTurn = WORD_AFTER_FIRST_SWAP;
        }
        else if (swapUsed == 1 && wordToBePlayedInThisTurn == WORD_AFTER_FIRST_SWAP && canUseSwap)
        {
            newWord = secondSwapLetters;
            wordToBePlayedInThisTurn = WORD_AFTER_SECOND_SWAP;
        }
        else
        {
            return;
        }

        for (int i = 0; i < rackCount; i++)
        {
            activeUiTile[i].ReInitTileChar(newWord[i].ToString());
        }

        var newRack = new StringBuilder();
        for (int i = 0; i < _uiTileRackSlots.Length; i++)
        {
            newRack.Append(_uiTileRackSlots[i].UiTile.Ch);
        }
        ExitFromWaitForNextAction();

        // swapUsed still holds the value from before this swap: 0 shows the first-swap button
        // state, 1 shows the coin price.
        if (swapUsed == 0)
        {
            freeSwap2Text.gameObject.SetActive(false);
            var gradient       = freeSwap2.GetComponent<WELRERENGradient>();
            gradient.color1    = disabledColor.colorTop;
            gradient.color2    = disabledColor.colorBottom;
            freeSwap1.SetActive(true);
            coin.SetActive(false);
            valueText.text     = FREE;
        }
        else if (swapUsed == 1)
        {
            freeSwap1.SetActive(false);
            freeSwap2.SetActive(false);
            coin.SetActive(true);
            valueText.text = COIN_VALUE;
        }

        canUseSwap = false;
        swapButton.interactable = canUseSwap;

        // Incremented last, so the UI branch above reads the value from before the swap.
        swapUsed++;
    }

    #endregion clickedEvents

    #region WordFormed

    /// <summary>
    /// Places each bingo word on its row with its score, in dictionary enumeration order.
    /// </summary>
    private void FormBingoWords()
    {
        foreach (KeyValuePair<string, List<int>> wordScoreKeyValuePair in bingoWordsAndScores)
        {
            PlayWordOnGrid(wordScoreKeyValuePair.Key, wordScoreKeyValuePair.Value[0], wordScoreKeyValuePair.Value[1].ToString());
        }
    }

    /// <summary>
    /// rowIndex must be a valid row; the default -1 throws when indexing userGridRows.
    /// </summary>
    public void PlayWordFormedAnimation(int rowIndex = -1)
    { 
        List<TileRackSlot> activeSlots = new List<TileRackSlot>(TileRack.instance.GetActiveTileRackSlots());
        // Tiles still sitting in the drag area fade out, and their particles are switched off when
        // the sequence is killed.
        List<UITile> inactiveUiTiles = GetTilesInDragArea();

        Sequence wordFormedSequence = DOTween.Sequence();

        // Unused rows are reset with animation, and rows in usedRows keep their words.
        ResetGrid(usedRows, true);

        for (int index = 0; index < inactiveUiTiles.Count; index++)
        {
            inactiveUiTiles[index].HideWithFade();
        }

        int count = activeSlots.Count;

        for (int i = 0; i < activeSlots.Count; i++)
        {
            var uiTile = activeSlots[i].UiTile;
            // Tile i starts lifting at 1 + i*(0.3/count) to 250 units above its slot. Example:
            // with count = 4 and i = 2 that is 1.15 s, and its X move and drop start at 1 + 0.2 +
            // 2*(0.35/4) = 1.375 s.
            wordFormedSequence.Insert(WORD_FORMED_TILE_FADE_DELAY + (i * (WORD_FORMED_MOVE_Y_TIMER / count)),
                        uiTile.transform.DOMoveY((userGridRows[rowIndex].BoardSlots[i].transform.position.y
                            + WORD_FORMED_MOVE_Y_OFFSET), WORD_FORMED_MOVE_Y_TIMER));

            wordFormedSequence.Insert(WORD_FORMED_TILE_FADE_DELAY + WORD_FORMED_MOVE_DELAY + (i * (WORD_FORMED_MOVE_TIMER / count)),
                   uiTile.transform.DOMoveX(userGridRows[rowIndex].BoardSlots[i].transform.position.x, WORD_FORMED_MOVE_TIMER)
                   .SetEase(Ease.OutQuad)
                   .OnComplete(() => uiTile.TilePartile.SetActive(true)));

            wordFormedSequence.Insert(WORD_FORMED_TILE_FADE_DELAY + WORD_FORMED_MOVE_DELAY + (i * (WORD_FORMED_MOVE_TIMER / count)),
                    uiTile.transform.DOMoveY(userGridRows[rowIndex].BoardSlots[i].transform.position.y, WORD_FORMED_MOVE_TIMER)
                    .SetEase(Ease.InQuad));

            // Join starts the shrink at the start time of the drop tween inserted just before it.
            wordFormedSequence.Join(uiTile.transform.DOScale(WORD_FORMED_SCALE, WORD_FORMED_SCALE_TIMER).SetEase(Ease.OutBounce));

            // Shine time is 1 + 0.2*count + (i+1)*(0.5/count); with count = 4 and i = 0 that is
            // 1.925 s.
            uiTile.ShowAndFadeShine(wordFormedSequence, WORD_FORMED_TILE_FADE_DELAY + (WORD_FORMED_FADE_SHINE_DELAY_1 * count + (i + 1) * (WORD_FORMED_FADE_SHINE_DELAY_2 / count)));

            // The focus ring grows at 1 + 0.25*count + i*(0.35/count) and fades from 1 + 0.4*count
            // + i*(0.35/count).
            wordFormedSequence.Insert(WORD_FORMED_TILE_FADE_DELAY + (WORD_FORMED_CIRCULAR_FOCUS_DELAY_2 * count + i * (WORD_FORMED_CIRCULAR_FOCUS_DELAY_1 / count)),
                uiTile.CircularFocus.transform.DOScale(WORD_FORMED_CIRCULAR_SCALE, WORD_FORMED_CIRCULAR_FOCUS_TIMER));

            wordFormedSequence.Insert(WORD_FORMED_TILE_FADE_DELAY + (WORD_FORMED_CIRCULAR_FOCUS_DELAY_3 * count + i * (WORD_FORMED_CIRCULAR_FOCUS_DELAY_1 / count)),
                uiTile.CircularFocus.DOFade(0f, WORD_FORMED_CIRCULAR_FOCUS_TIMER)
                .OnComplete(() =>
                {
                    // Restores alpha 0.6 and zero scale so the ring is ready for its next use.
                    uiTile.CircularFocus.DOFade(0.6f, 0f);
                    uiTile.CircularFocus.transform.DOScale(Vector3.zero, 0f);
                    uiTile.TilePartile.SetActive(false);
                }));
        }

        // The score slot turns to show the expected word's score for this row.
        userGridRows[rowIndex].ScoreSlot.RotateScoreButtonAnimation(wordFormedSequence, wordScoresRow[wordToBePlayedInThisTurn][rowIndex].ToString());

        // OnKill also fires when the sequence is auto-killed at completion, so the script advances
        // once the animation has finished.
        wordFormedSequence.OnKill(() =>
        {
            for (int index = 0; index < inactiveUiTiles.Count; index++)
            {
                inactiveUiTiles[index].TileDragAreaParticle.SetActive(false);
            }
            ExitFromWaitForNextAction();
        });
    }

    /// <summary>
    /// Takes the UITile from the first child of each UI rack slot that has any children.
    /// </summary>
    List<UITile> GetTilesInDragArea()
    { 
        List < UITile> tilesInDragArea = new List<UITile>();

        foreach (var uiTileRackSlot in _uiTileRackSlots)
        {
            if (uiTileRackSlot.transform.childCount > 0)
            {
                UITile uiTile = uiTileRackSlot.transform.GetChild(0).GetComponent<UITile>();
                tilesInDragArea.Add(uiTile);
            }
        }
        return tilesInDragArea;
    }

    private void PlayWordOnGrid(string wordPlayed, int rowIndex, string score)
    {
        userGridRows[rowIndex].PlayWord(wordPlayed, score, _boardTilePrefab, -1);
    }

    #endregion WordFormed

    #region HardwareBackButton

    /// <summary>
    /// Left empty, so the hardware back button does nothing on this screen.
    /// </summary>
    public override void HardwareBackButtonPressed()
    {
        
    }

    #endregion HardwareBackButton


    #region UIFunctions

    /// <summary>
    /// Characters outside 'A' to 'Z' score 0, e.g. 'a' - 'A' = 32 is past the end of the array. 'C'
    /// reads index 2, which holds 3.
    /// </summary>
    public int GetLetterScore(char ch)
    {
        if(ch - 'A' < 0 || ch - 'A' >= letterScore.Length)
        {
            return 0;
        }
        else
        {
            return letterScore[ch - 'A'];
        }
    }
    #endregion UIFunctions
}
