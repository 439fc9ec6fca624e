/*
 * One row of the word grid, made of a fixed set of letter slots plus a score slot. Init stores the
 * row's data and shows only as many slots as the data asks for, each set up with its score
 * multiplier. Letters then appear either as text through ShowWord or as spawned tile prefabs
 * through PlayWord, and Reset clears the slots and the score slot.
 */
using StateMachine;
using UnityEngine;

public class GridRow : MonoBehaviour
{
    // #########################################################################

    [Space]
    [Header("GAMEOBJECT REFERENCES")]
    [SerializeField] private BoardSlot[] _boardSlots;
    [SerializeField] private ScoreSlot _scoreSlot;

    // #########################################################################

    #region PRIVATE_VARIABLES

    private GridRowData _gridRowData;

    #endregion

    #region PUBLIC_PROPERTIES

    public GridRowData GridRowData
    {
        get
        {
            return _gridRowData;
        }
    }

    public BoardSlot[] BoardSlots
    {
        get
        {
            return _boardSlots;
        }
    }

    public ScoreSlot ScoreSlot
    {
        get
        {
            return _scoreSlot;
        }
    }

    #endregion

    // #########################################################################

    public void Init(GridRowData rowData)
    {
        this._gridRowData = rowData;
        InitUI();
    }

    private void InitUI()
    {
        for (int i = 0; i < _boardSlots.Length; i++)
        {
            // Slots past noOfBoardSlotsToBeShown are hidden; with 5 to show and 7 slots, indices 5
            // and 6 are switched off. scoreMultiplierPosData needs an entry for each shown index.
            if (i < _gridRowData.noOfBoardSlotsToBeShown)
            {
                _boardSlots[i].gameObject.SetActive(true);
                _boardSlots[i].Init(_gridRowData.scoreMultiplierPosData[i]);
            }
            else
            {
                _boardSlots[i].gameObject.SetActive(false);
            }
        }
        // Only opponent rows show their score at init; the user's row leaves its score slot as it
        // is.
        if (_gridRowData.isOpponentRow)
        {
            _scoreSlot.InitOpponent(_gridRowData.score);
        }
    }


    private void CheckAndShowWord()
    {
        if (!string.IsNullOrEmpty(_gridRowData.word))
        {
            if (!(_gridRowData.word.Length > _gridRowData.noOfBoardSlotsToBeShown))
            {
                for (int i = 0;i < _gridRowData.word.Length; i++)
                {
                    _boardSlots[i].ShowLetter(_gridRowData.word[i].ToString());
                }
                _scoreSlot.DisableScoreSlot(_gridRowData.score);
            }
        }
    }

    public void ShowWord(string word, int score)
    {
        // A word longer than the shown slots is ignored completely, letters and score alike; with
        // 5 slots shown, a 6-letter word displays nothing.
        if (word.Length <= _gridRowData.noOfBoardSlotsToBeShown)
        {
            for (int i = 0; i < word.Length; i++)
            {
                _boardSlots[i].ShowLetter(word[i].ToString());
            }
            
            ShowScoreSlot(score);
        }
    }

    private void ShowScoreSlot(int score)
    {
        _scoreSlot.EnableScoreSlot(score, _gridRowData.rowIndex);
    }

    public void Reset(bool withAnimation = false)
    {
        for (int i = 0; i < _boardSlots.Length; i++)
        {
            _boardSlots[i].Reset();
        }
        _scoreSlot.Reset(withAnimation);
    }

    public void PlayWord(string wordPlayed, string score, GameObject prefabToSpawn, int roundNo = -1)
    {
        _scoreSlot.DisableScoreSlot(score);

        StateMachineManager stateMachineManager = StateMachineManager.Instance;
        // The score map is rebuilt only when a round is given and every link from the state
        // machine to the letter bag exists; the default of -1 skips it.
        if (roundNo > -1
            && stateMachineManager != null
            && stateMachineManager.MainGameBoard != null
            && stateMachineManager.MainGameBoard.AssociatedGame != null
            && stateMachineManager.MainGameBoard.AssociatedGame.LBag != null
            )
        {
            StateMachineManager.Instance.MainGameBoard.AssociatedGame.LBag.MakeLetterScoreMap(roundNo);
        }

        // One tile per letter is spawned under the matching slot's tile parent with that slot's
        // multiplier, so the word fills slots starting at index 0.
        for (int i = 0; i < wordPlayed.Length; i++)
        {
            Transform parent = _boardSlots[i].ParentForUITile;
            ScoreMultiplier multiplier = _boardSlots[i].ScoreMultiplier;
            GameObject tile = Instantiate(prefabToSpawn, parent);

            tile.GetComponent<BoardTile>().Init(wordPlayed[i].ToString(), multiplier);
        }
    }
}
