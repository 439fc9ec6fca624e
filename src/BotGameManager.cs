/*
 * Computes bot moves for multiplayer games off the main thread, one game at a time, through a
 * single reused BackgroundWorker. ComputeMovesForGame queues a request, TriggerBotMoveForGames
 * starts the oldest one whenever the worker is idle, and the default completion handler moves the
 * finished game into gamesToPerform and starts the next request. CheckAndPerformBotMoves later
 * plays the computed move for a given game and drops it from that list. A day change resets the
 * player level to 1.
 */
using System;
using System.ComponentModel;
using UnityEngine;

public class BotGameManager : MonoBehaviour
{
    /// <summary>
    /// Handlers attached for the last run, kept so they can be detached before the next run
    /// attaches its own.
    /// </summary>
    private MultiPlayerGame prevBwMpGame = null;
    private RunWorkerCompletedEventHandler prevBwCompEvent = null;

    public class BWRequest
    {
        public MultiPlayerGame mp;
        public RunWorkerCompletedEventHandler onCompleted;

        public BWRequest(MultiPlayerGame mp, RunWorkerCompletedEventHandler onCompleted)
        {
            this.mp = mp;
            this.onCompleted = onCompleted;
        }
    }

    public static BotGameManager instance;
    /// <summary>
    /// Pending requests, oldest first.
    /// </summary>
    public System.Collections.Generic.List<BWRequest> gamesToSchedule;
    /// <summary>
    /// Games whose background computation has finished and whose move has not yet been played.
    /// </summary>
    public System.Collections.Generic.List<MultiPlayerGame> gamesToPerform;
    private BackgroundWorker bw;

    void Awake()
    {
        instance = this;
        bw = new BackgroundWorker();
        gamesToSchedule = new System.Collections.Generic.List<BWRequest>();
        gamesToPerform = new System.Collections.Generic.List<MultiPlayerGame>();
        // Detached in OnDestroy so the event no longer calls into a destroyed manager.
        GameEvents.DayChangeEvent += ResetBotLevel;
    }

    void OnDestroy()
    {
        GameEvents.DayChangeEvent -= ResetBotLevel;
    }

    private void ResetBotLevel()
    {
        if (Game.GameInstance == null)
        {
            PSGameUtil.LoggerError("ResetBotLevel", "Unable to reset bot level");
            return;
        }

        Game.GameInstance.PlayerLevel = 1;
    }

    public void CheckAndPerformBotMoves(MultiPlayerGame curGame)
    {
        if (gamesToPerform.Count > 0)
        {
            int index = -1;
            MultiPlayerGame curGameToPlay = null;
            for (int i = 0; i < gamesToPerform.Count; i++)
            {
                // If the id appears more than once, the last matching index is used.
                if (gamesToPerform[i].GameId == curGame.GameId)
                {
                    curGameToPlay = curGame;
                    index = i;
                }
            }

            try
            {
                if (curGameToPlay != null)
                {
                    curGameToPlay.CalculateMoveToPlay();
                }
            }
            catch(Exception e)
            {
                UnityEngine.Debug.LogError(e.Message);
            }
            finally
            {
                // The finally removes the entry even when CalculateMoveToPlay throws, so a failing
                // game is not tried again from this list.
                if (index >= 0)
                {
                    gamesToPerform.RemoveAt(index);
                }
            }
        }
    }

    public void ComputeMovesForGame(MultiPlayerGame mpGame, RunWorkerCompletedEventHandler onCompleted = null)
    {
        // A game already queued, already computed, or reporting generated moves is skipped, but
        // the queue is still pumped so other waiting requests keep moving.
        if ((CheckIfGameMoveScheduled(mpGame.GameId) || CheckIfGameMoveComputed(mpGame.GameId)) || mpGame.AreMovesGenerated())
        {
            Debug.LogWarning("Scheduling ignored since already done/inprogress - 1");
            TriggerBotMoveForGames();
            return;
        }

        // Without a caller handler only RunSchedulerForBotMove runs; for a bot game it is combined
        // with the caller's, while for other games only the caller's handler runs and this path
        // never adds the game to gamesToPerform.
        if (onCompleted == null)
        {
            onCompleted = RunSchedulerForBotMove;
        }
        //we use add on just to ensure that ours wont get thrown out
        else if (mpGame.Bot)
        {
            onCompleted += RunSchedulerForBotMove;
        }

        gamesToSchedule.Add(new BWRequest(mpGame, onCompleted));
        TriggerBotMoveForGames();
    }

    void RunSchedulerForBotMove(object sender, RunWorkerCompletedEventArgs e)
    {
        gamesToPerform.Add((MultiPlayerGame)e.Result);
        Debug.LogWarning("Scheduling/Playing bot move");
        // Chaining the next request from the completion handler drains the queue one game at a
        // time.
        TriggerBotMoveForGames();
    }

    void TriggerBotMove(BWRequest bwr)
    {
        MultiPlayerGame mp = bwr.mp;
        RunWorkerCompletedEventHandler onCompleted = bwr.onCompleted;
        // The request was already removed from gamesToSchedule, so this matches only another
        // queued request for the same game or a computed one; such a request is dropped and the
        // next one is tried.
        if (CheckIfGameMoveScheduled(mp.GameId) || CheckIfGameMoveComputed(mp.GameId))
        {
            TriggerBotMoveForGames();
            Debug.LogWarning("Scheduling ignored since already done/inprogress - 2");
            return;
        }

        // Detaching the previous game's handlers keeps the reused worker from running an earlier
        // game's GenerateBotMoves or completion handler again.
        if (prevBwMpGame != null)
        {
            bw.DoWork -= prevBwMpGame.GenerateBotMoves;
            if (prevBwCompEvent != null)
            {
                bw.RunWorkerCompleted -= prevBwCompEvent;
            }
        }

        bw.DoWork += mp.GenerateBotMoves;
        bw.RunWorkerCompleted += onCompleted;
        prevBwMpGame = mp;
        prevBwCompEvent = onCompleted;
        Debug.LogWarning("background worker started for game " + bwr.mp.GameId);
        bw.RunWorkerAsync();
    }

    public void TriggerBotMoveForGames()
    {
        // The IsBusy check keeps at most one computation running, since RunWorkerAsync throws on a
        // busy worker.
        if (gamesToSchedule.Count > 0 && !bw.IsBusy)
        {
            var bwReq = gamesToSchedule[0];
            gamesToSchedule.RemoveAt(0);
            TriggerBotMove(bwReq);
        }
    }

    bool CheckIfGameMoveComputed(string gameId)
    {
        foreach (var g in gamesToPerform)
        {
            if (g.GameId == gameId)
            {
                return true;
            }
        }

        return false;
    }

    bool CheckIfGameMoveScheduled(string gameId)
    {
        foreach (var g in gamesToSchedule)
        {
            if (g.mp.GameId == gameId)
            {
                return true;
            }
        }

        return false;
    }
}
