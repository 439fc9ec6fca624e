/*
 * Runs named action sequences one at a time on a single executor object and records when each
 * finishes. ExecuteSequence looks up a sequence asset by name on the executor's
 * GameActionExecutor, attaches a fresh GameActionSequence component to run it, and subscribes to
 * its completion. While one run is active, further names wait in seqQueue. When a run ends, its
 * status becomes COMPLETE, the component is destroyed, a game event is raised and the head of the
 * queue starts. The serializable classes at the top describe sequences and their actions as JSON
 * data.
 */
using System.Collections.Generic;
using ObsaRioEngine;
using UnityEngine;

[System.Serializable]
public class GameActionSequencesData
{
    /// <summary>
    /// Keyed by sequence name; each value holds the ordered actions and an optional flag.
    /// </summary>
    public Dictionary<string, GameActionSequenceData> sequences;
}

[System.Serializable]
public class GameActionSequenceData
{
    public List<GameActionData> sequence;

    /// <summary>
    /// Empty by default, meaning no flag is given.
    /// </summary>
    public string conditionFlag = "";
}

// This holds all the variables in individual game Action
// These classes should not have functions as they're loaded and written from JSON

[System.Serializable]
public class GameActionData
{
    /// <summary>
    /// Name of the action to perform; the four string parameters carry its arguments and start as
    /// empty strings.
    /// </summary>
    public string action = "";

    public string param1 = "";

    public string param2 = "";

    public string param3 = "";

    public string param4 = "";

    public bool blocking;
}

public class ActionSequenceManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last manager to wake replaces any earlier one.
    /// </summary>
    public static ActionSequenceManager instance;

    public delegate void Action();

    public GameObject gameActionsExecutor;

    /// <summary>
    /// The sequence currently running; null means none, and ExecuteSequence uses that to choose
    /// between starting now and queueing.
    /// </summary>
    private GameActionSequence seqComp;

    /// <summary>
    /// Raised only through RaiseSequenceCompleted; the manager's own completion path calls
    /// GameEvents.RaiseOnSequenceComplete instead.
    /// </summary>
    public event System.Action<string> SequenceCompleted;

    public void RaiseSequenceCompleted(string seqName)
    {
        SequenceCompleted?.Invoke(seqName);
    }

    private PopupScreen currentlyShownPopupScreen;
    private TweenedScreen currentlyActiveScreen;
    private GameAction currentlyActiveGameAction;

    private const string GAME_ACTIONS_EXECUTOR = "GameActionsExecutor";

    public PopupScreen CurrentlyShownPopupScreen
    {
        get { return currentlyShownPopupScreen; }
        set { currentlyShownPopupScreen = value; }
    }

    public TweenedScreen CurrentlyActiveScreen
    {
        get { return currentlyActiveScreen; }
        set { currentlyActiveScreen = value; }
    }

    public GameAction CurrentlyActiveGameAction
    {
        get => currentlyActiveGameAction;
        set => currentlyActiveGameAction = value;
    }

    public enum ActionExecutionStatus
    {
        NONE,
        COMPLETE,
        IN_PLAY,
        NOT_STARTED
    }

    /// <summary>
    /// Status per sequence name; names never recorded are absent and read as NONE.
    /// </summary>
    private Dictionary<string, ActionExecutionStatus> _actionExecutionStatuses;

    /// <summary>
    /// When the field is null, loads the executor prefab from the "prefabbundle" bundle into that
    /// same field, so this returns the loaded asset rather than a scene instance.
    /// </summary>
    private GameObject GameActionsExecutorObject
    {
        get
        {
            if (gameActionsExecutor == null)
            {
                gameActionsExecutor = (GameObject)WordOnAssetLoader.LoadAsset(gameActionsExecutor,
                    PSAssetLoader.AssetTypes.ASSET_TYPE_GAMEOBJECT, GAME_ACTIONS_EXECUTOR, "prefabbundle");
            }

            return gameActionsExecutor;
        }
    }

    // The executor is made as the manager wakes: a returning player's first screen can start a
    // sequence before this manager's Start would run.
    private void Awake()
    {
        instance = this;
        if (gameActionsExecutor == null)
        {
            // The property first stores the loaded prefab in gameActionsExecutor, then the
            // Instantiate result overwrites it, leaving the field holding the child instance under
            // this manager.
            gameActionsExecutor =
                Instantiate(GameActionsExecutorObject, transform);
        }

        // Every status query reads this dictionary, so queries made before Awake would fail.
        _actionExecutionStatuses = new Dictionary<string, ActionExecutionStatus>();
    }

    public ActionExecutionStatus GetSequenceStatus(string sequenceName)
    {
        if (_actionExecutionStatuses.ContainsKey(sequenceName))
        {
            return _actionExecutionStatuses[sequenceName];
        }
        else return ActionExecutionStatus.NONE;
    }

    public bool IsSequenceCompleted(string sequence)
    {
        if (_actionExecutionStatuses.ContainsKey(sequence))
        {
            if (_actionExecutionStatuses[sequence] == ActionExecutionStatus.COMPLETE)
                return true;
        }

        return false;
    }

    public bool IsSequenceInPlay(string sequence)
    {
        if (_actionExecutionStatuses.ContainsKey(sequence))
        {
            if (_actionExecutionStatuses[sequence] == ActionExecutionStatus.IN_PLAY)
                return true;
        }

        return false;
    }

    private GameActionSequenceScriptableObject getGameActionScriptableObject(string inSeqName)
    {
        GameActionSequenceScriptableObject resultSequence = null;
        if (gameActionsExecutor != null)
        {
            GameActionExecutor executor = gameActionsExecutor.GetComponent<GameActionExecutor>();
            if (executor != null && executor.seqList != null && executor.seqList.Count > 0)
            {
                // There is no break, so if several assets share a name the last one in seqList
                // wins; with no match the result is null.
                foreach (GameActionSequenceScriptableObject sequence in executor.seqList)
                {
                    if (sequence.sequenceName == inSeqName)
                    {
                        resultSequence = sequence;
                    }
                }
            }
        }

        return resultSequence;
    }

    /// <summary>
    /// Names waiting while another sequence runs, in arrival order; duplicates are kept.
    /// </summary>
    public List<string> seqQueue = new List<string>();

    private void ExecuteNextSequenceInQueue()
    {
        ExecuteSequence(seqQueue[0]);
    }

    private void OnSequenceCompletedInQueue(string seqName)
    {
        if (_actionExecutionStatuses.ContainsKey(seqName))
        {
            _actionExecutionStatuses[seqName] = ActionExecutionStatus.COMPLETE;
        }
        else
        {
            _actionExecutionStatuses.Add(seqName, ActionExecutionStatus.COMPLETE);
        }

        // Unsubscribing before Destroy drops the handler from the dead component, and clearing
        // seqComp lets the next ExecuteSequence start at once instead of queueing.
        seqComp.SequenceCompleted -= OnSequenceCompletedInQueue;
        Destroy(seqComp);
        seqComp = null;
        GameEvents.RaiseOnSequenceComplete(seqName);

        // Example: with queue [B, C], B starts now because seqComp is null, then B is removed,
        // leaving [C] to start when B completes.
        if (seqQueue != null && seqQueue.Count > 0)
        {
            ExecuteNextSequenceInQueue();
            if (seqQueue.Count > 0 && !string.IsNullOrEmpty(seqQueue[0]))
            {
                seqQueue.RemoveAt(0); //Remove the sequence at the end..
            }
        }
    }

    public void ExecuteSequence(string seqName)
    {
        // Example: calling with A and then B while A runs starts A and appends B to seqQueue,
        // where it waits for A's completion handler.
        if (seqComp == null)
        {
            GameActionSequenceScriptableObject seq = getGameActionScriptableObject(seqName);

            // A name already recorded as IN_PLAY is only logged and not started.
            if (IsSequenceInPlay(seqName))
            {
                PSGameUtil.LoggerError(nameof(ExecuteSequence), "Sequence already in play");
            }
            else
            {
                seqComp = gameActionsExecutor.AddComponent<GameActionSequence>();
                seqComp.Setup(seq, seqName);
                // Subscribing before ExecuteSequence matters: a sequence that completed during
                // that call would otherwise finish before the handler was attached.
                seqComp.SequenceCompleted += OnSequenceCompletedInQueue;
                seqComp.ExecuteSequence();
            }
        }
        else
        {
            seqQueue.Add(seqName);
        }
    }
}
