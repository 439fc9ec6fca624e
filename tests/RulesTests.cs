using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using StateMachine;
using UnityEngine;
using Xunit;

// Rules the game rests on that run without the scene: row scores and the bingo bonus, the letter
// bag, the dictionary and the bot's move, the board's rack and score slots, turn passing.
public class RulesTests
{
    static RulesTests()
    {
        Player.UseThisThread();
        LetterBag.tileDrawScriptableObject = (TileDrawScriptableObject)WordOnAssetLoader.LoadAsset(null,
            PSAssetLoader.AssetTypes.ASSET_TYPE_SCRIPTABLEOBJECT, "TileDrawCombos", WordOnAssetLoader.CONTENT_BUNDLE);
        WordListManager.LoadWordDictionaryNew((DictionaryScriptableObject)WordOnAssetLoader.LoadAsset(null,
            PSAssetLoader.AssetTypes.ASSET_TYPE_SCRIPTABLEOBJECT, "Dictionary", WordOnAssetLoader.CONTENT_BUNDLE));
    }

    // Five rows of 3 to 7 slots, as the board has them.
    static Dictionary<int, List<ScoreMultiplier>> Grid() =>
        Enumerable.Range(0, 5).ToDictionary(r => r, r => Enumerable.Repeat(ScoreMultiplier.None, r + 3).ToList());

    static MultiPlayerGame NewGame(string id)
    {
        var game = new MultiPlayerGame();
        game.GameId = id;
        game.CurrentPlayer = new MultiPlayerGame.PlayerMetaData("p1", "Player", "");
        game.OpponentPlayer = new MultiPlayerGame.PlayerMetaData("p2", "Opponent", "");
        game.LBag = new LetterBag(1);
        return game;
    }

    [Fact]
    public void RowScoreAppliesLetterValuesRoundAndMultipliers()
    {
        var game = NewGame("g1");
        game.GridData = new Dictionary<int, List<ScoreMultiplier>>
        {
            [0] = new List<ScoreMultiplier> { ScoreMultiplier.DL, ScoreMultiplier.TL, ScoreMultiplier.DW, ScoreMultiplier.None },
        };
        // Round 1: C=3 doubled, A=1 tripled, T=1, then the DW doubles the word: (6+3+1)*2.
        game.CurrentPlayer.LastPlayedSet.PlayerRoundNo = 1;
        Assert.Equal(20, game.CalculateRowScore("cat", 0, MultiPlayerGame.PlayerType.PLAYER));
        // The preview scores the round about to be played, where letters are worth twice as much.
        Assert.Equal(40, game.CalculateRowScore("cat", 0, MultiPlayerGame.PlayerType.PLAYER, true));
    }

    [Fact]
    public void BingoBonusNeedsEveryRowFilledByAWordAsLongAsTheRow()
    {
        var game = NewGame("g2");
        game.GridData = Grid();
        string[] words = { "cat", "cats", "carts", "carpet", "carpets" };
        for (int row = 0; row < 5; row++)
            game.CurrentPlayer.UpdatePlayerMovesScores(row, words[row], 10, row + 1);
        Assert.Equal(150, game.CalculateOverallScore(game.CurrentPlayer));

        var shortRow = NewGame("g3");
        shortRow.GridData = Grid();
        for (int row = 0; row < 5; row++)
            shortRow.CurrentPlayer.UpdatePlayerMovesScores(row, row == 4 ? "carpet" : words[row], 10, row + 1);
        Assert.Equal(50, shortRow.CalculateOverallScore(shortRow.CurrentPlayer));
    }

    [Fact]
    public void OnlyDictionaryWordsPlayAndTheBotPlaysOneItsLettersMake()
    {
        Assert.True(WordListManager.CheckIfWordPlayable("Cart"));
        Assert.False(WordListManager.CheckIfWordPlayable("tarc"));

        new Game();
        Game.GameInstance.PlayerLevel = 1;
        var game = NewGame("bot-move");
        game.Bot = true;
        game.GridData = Grid();
        game.CurrentPlayer.LastPlayedSet.PlayerRoundNo = 1;
        game.OpponentPlayer.LetterBag = "RTEAOSLNDIUCMPXZQJKVWBGHY";
        game.GenerateBotMoves(null, new DoWorkEventArgs(null));
        game.CalculateMoveToPlay();

        var move = game.SelectedMove;
        Assert.True(WordListManager.CheckIfWordPlayable(move.WordSelected));
        Assert.True(move.WordSelected.Length <= move.RowSelected + 3);
        // The bot draws on the first 21 letters of its bag, each letter once.
        var letters = game.OpponentPlayer.LetterBag.Substring(0, 21).ToList();
        foreach (var c in move.WordSelected.ToUpperInvariant())
            Assert.True(letters.Remove(c), move.WordSelected + " needs a letter the bot has not got");
    }

    [Fact]
    public void LetterBagDrawsTheWholeBagWithAPlayableFirstRack()
    {
        var bag = new LetterBag(3);
        Assert.Equal(33, bag.LetterScoreMap["Q"]);
        Assert.Equal(3, bag.LetterScoreMap["E"]);

        string queue = bag.MakeLetterQueue();
        var expected = new LetterBag(1).LetterOccurenceMap;
        Assert.Equal(expected.Values.Sum(), queue.Length);
        foreach (var letter in expected.Keys)
            Assert.Equal(expected[letter], queue.Count(c => c.ToString() == letter));
        Assert.True(queue.Substring(0, 7).Count(c => "AEIOU".Contains(c)) >= 2);
    }

    [Fact]
    public void FirstRackHoldsNoLetterThriceAndARackPassDrawsABucketsLastTile()
    {
        for (int draw = 0; draw < 200; draw++)
        {
            string rack = new LetterBag(1).MakeLetterQueue().Substring(0, 7);
            Assert.All(rack, c => Assert.True(rack.Count(x => x == c) <= 2, rack));
        }
        // With one G left of the rare letters' bucket, the first rack pass after the first rack
        // (three vowels, two common letters, two rare ones) takes it; later passes find the bucket
        // spent.
        for (int draw = 0; draw < 20; draw++)
        {
            var bag = new LetterBag(1);
            foreach (var c in "HBCFMPVWYJKQXZ")
                bag.LetterOccurenceMap[c.ToString()] = 0;
            bag.LetterOccurenceMap["G"] = 1;
            Assert.InRange(bag.MakeLetterQueue().IndexOf('G'), 0, 13);
        }
    }

    [Fact]
    public void ARackSlotShownAtSetUpIsRecalledAndALockedScoreSlotEnabledAgainCanBeTapped()
    {
        var host = new GameObject("TileRack");
        var rack = host.AddComponent<TileRack>();
        new GameObject("Slot").AddComponent<TileRackSlot>().Init(0, true);
        rack.Recall();
        Assert.Empty(rack.ActiveTileRackSlots);
        Object.DestroyImmediate(host);

        var board = (GameObject)WordOnAssetLoader.LoadAsset(null, PSAssetLoader.AssetTypes.ASSET_TYPE_GAMEOBJECT,
            "GameboardScreen", WordOnAssetLoader.SCREEN_BUNDLE);
        var slot = board.GetComponentsInChildren<ScoreSlot>(true)[0];
        slot.DisableScoreSlot("5");
        slot.EnableScoreSlot(7, 0);
        Assert.True(slot.GetComponentInChildren<UnityEngine.UI.Button>(true).interactable);
    }

    [Fact]
    public void StateMachinePassesTheTurnToTheBotAndBackThenEndsTheGame()
    {
        var host = new GameObject("Managers");
        // As PSGameManager does on waking, the registry is set up before any manager registers,
        // and the job manager initializes the game list before any game is played.
        PSGameUtil.Initialize();
        host.AddComponent<MultiplayerGameDataManager>().Initialize();
        var manager = host.AddComponent<StateMachineManager>();
        var game = NewGame("nogid-test");
        game.Bot = true;

        // A new game starts with the player's turn; the stored status follows every switch.
        manager.CurrentlyPlayedGame = game;
        Assert.Equal(StateMachineManager.GameStates.PlayerTurnState, game.CurrentPlayer.GameStatus);

        manager.ApplyTurn(game, StateMachineManager.Events.PassToBot);
        Assert.Equal(StateMachineManager.GameStates.BotTurnState, game.CurrentPlayer.GameStatus);
        // The bot state has no move to the opponent: the event is ignored.
        manager.ApplyTurn(game, StateMachineManager.Events.PassToOpponent);
        Assert.Equal(StateMachineManager.GameStates.BotTurnState, game.CurrentPlayer.GameStatus);

        manager.ApplyTurn(game, StateMachineManager.Events.PassToPlayer);
        Assert.Equal(StateMachineManager.GameStates.PlayerTurnState, game.CurrentPlayer.GameStatus);
        // No wait sequence was started, so no state is left listening for one to complete.
        Assert.DoesNotContain(GameEvents.OnSequenceComplete?.GetInvocationList() ?? new System.Delegate[0],
            d => d.Target is StateMachine.GameStates.GenericGameState);

        manager.ApplyTurn(game, StateMachineManager.Events.Won);
        Assert.Equal(StateMachineManager.GameStates.GameWonState, game.CurrentPlayer.GameStatus);
        manager.ApplyTurn(game, StateMachineManager.Events.Complete);
        Assert.Equal(StateMachineManager.GameStates.CompletedState, game.CurrentPlayer.GameStatus);
        Object.DestroyImmediate(host);
    }
}
