/*
 * Links the experiment data to the job manager by exposing sync-in-progress and sync-complete
 * flags and a dependency list. Constructing an instance makes it the static instance and
 * subscribes it to sync events. SyncProgress marks a sync as running, applies the built-in
 * allocations and raises a forced sync-to-server event. Completion is signalled when the reply
 * handler sets IsSynced.
 */
using System.Collections.Generic;

public partial class ExperimentWrapper : PSGameManager.IRegistry, PSGameManager.IGameData, PSJobManager.IManager
{
    /// <summary>
    /// The last constructed instance; PerformHardCodedAllocations passes it to the save request.
    /// </summary>
    public static ExperimentWrapper instance;

    public bool IsSyncComplete()
    {
        return isSynced;
    }

    private bool isSyncinProgress = false;
    public bool IsSyncinProgress
    {
        get { return isSyncinProgress; } 
        set {
            isSyncinProgress = value;
        } 
    }

    public bool IsSyncInProgress()
    {
        return IsSyncinProgress;
    }

    public void SyncProgress()
    {
        IsSyncinProgress = true;
        PerformHardCodedAllocations();
        PSEngineEvents.RaiseSyncToServer(this, true);
    }

    public void ResetSyncComplete()
    {
        IsSynced = false;
        IsSyncinProgress = false;
    }

    public void Initialize()
    {
        PSGameUtil.LoggerError("InitializeManager", "Inside Initialize of" + GetType().ToString());
    }

    private List<PSJobManager.IManager> dependencySet;
    public void SetDependency(List<PSJobManager.IManager> dependencies)
    {
        dependencySet = dependencies;
    }

    private bool isSynced = false;
    public bool IsSynced
    {
        get
        {
            return isSynced;
        }
        set
        {
            if (isSynced != value)
            {
                // we want to raise the completion event only to the transition state
                isSynced = value;
                if (isSynced)
                {
                    IsSyncinProgress = false;
                    PSJobManager.RaiseSyncComplete(this);
                }
            }
        }
    }

    public List<PSJobManager.IManager> GetDependency()
    {
        return dependencySet;
    }

    public ExperimentWrapper()
    {
        instance = this;
        PSEngineEvents.OnSyncToServer += RequestServerSync;
    }
}
