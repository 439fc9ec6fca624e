using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Starts registered managers with dependencies before dependents, and raises the engine's
/// all-synced event once every one of them reports sync complete.
/// </summary>
public class PSJobManager : MonoBehaviour
{
    public interface IManager
    {
        bool IsSyncComplete();
        bool IsSyncInProgress();
        void SyncProgress();
        void ResetSyncComplete();
        void Initialize();
        List<IManager> GetDependency();
        void SetDependency(List<IManager> dependencies);
    }

    public delegate void SyncComplete(IManager manager);
    public static SyncComplete OnSyncComplete;

    public static bool AllEntitiesSynced = false;
    
    // Singleton reference to the JobManager
    public static PSJobManager JobManager;

    /// <summary>
    /// Created on the first AddDependency, so InitializeManagers must run after at least one
    /// registration; otherwise Sort iterates null.
    /// </summary>
    private static List<IManager> unsortedListOfNodes;
    private static List<IManager> sortedList = new List<IManager>();

    /// <summary>
    /// This method is called when a specific manager completes its sync. 
    /// </summary>
    /// <param name="manager">The manager that finished its process.</param>
    public static void RaiseSyncComplete(IManager manager)
    {
        if (manager != null)
        {
            OnSyncComplete?.Invoke(manager);
        }
    }

    /// <summary>
    /// Initializes the JobManager as a singleton when it is first loaded.
    /// </summary>
    private void Awake()
    {
        JobManager = this;
    }

    /// <summary>
    /// Registers a manager together with its dependencies.
    /// The dependencies must be initialized before the given manager.
    /// </summary>
    /// <param name="manager">The manager that requires a dependency.</param>
    /// <param name="dependencies">The dependencies that need to be initialized before the given manager.</param>
    public static void AddDependency(IManager manager, params IManager[] dependencies)
    {
        if (unsortedListOfNodes == null)
        {
            unsortedListOfNodes = new List<IManager>();
        }
        // Dependencies are stored on the manager itself, and Sort reads them back through
        // GetDependency.
        manager.SetDependency(dependencies.ToList());
        // A manager added twice still appears once in the sorted list, because Visit skips items
        // it has already finished.
        unsortedListOfNodes.Add(manager);
    }

    /// <summary>
    /// Initializes all managers in topological order.
    /// </summary>
    public static void InitializeManagers()
    {
        // Dependencies come first in the result. Example: if A depends on B and A is registered
        // first, the order is still B, A, so B.Initialize runs before A.Initialize.
        sortedList = Sort(unsortedListOfNodes, x => x.GetDependency()).ToList();
        
        // Each call adds the handler again, so after two calls OnManagersSynced runs twice for
        // each completion.
        OnSyncComplete += OnManagersSynced;
        
        foreach (IManager m in sortedList)
        {
            m.Initialize();
        }
    }

    /// <summary>
    /// Called when a specific manager completes its initialization.
    /// </summary>
    /// <param name="curManager">The manager that finished its initialization.</param>
    public static void OnManagersSynced(IManager curManager)
    {
        string unsyncedManager = string.Empty;
        // Once everything has synced, later completions do nothing until ResetSync clears the
        // flag.
        if (AllEntitiesSynced == true)
        {

        }
        else
        {
            // Check if all initializable entities are complete
            bool allSynced = true;
            // Stops at the first unsynced manager in sort order, so only that manager's name is
            // logged.
            foreach (IManager m in sortedList)
            {
                if (!m.IsSyncComplete())
                {
                    allSynced = false;
                    unsyncedManager = m.GetType().Name;
                    break;
                }
            }

            AllEntitiesSynced = allSynced;
            if (allSynced)
            {
                Debug.LogError("All Entities are synced");
                PSEngineEvents.RaiseOnAllEntitiesSynced();
            }
            else
            {
                PSGameUtil.LoggerUtil("OnManagerSynced", "Failed To Sync" + unsyncedManager);
            }
        }
    }

    /// <summary>
    /// Resets the sync status for all managers.
    /// </summary>
    public void ResetSync()
    {
        // Clearing both the flag and every manager lets the next full round of completions raise
        // the all-synced event again.
        AllEntitiesSynced = false;
        if (sortedList.Count > 0)
        {
            foreach (IManager manager in sortedList)
            {
                manager.ResetSyncComplete();
            }
        }
    }
    
    /// <summary>
    /// Starts the coroutine to restore player progress.
    /// </summary>
    public void RestoreProgress()
    {
        StartCoroutine(RestorePlayerProgress());
    }

    /// <summary>
    /// Coroutine to restore player progress. Synchronizes all managers with the server if they are not already synced or currently in progress.
    /// </summary>
    public IEnumerator RestorePlayerProgress()
    {
        // This only waits one frame and does not end the coroutine; the loop below still runs, but
        // it starts nothing for managers that are complete.
        if (AllEntitiesSynced)
        {
            yield return null;
        }
        if (sortedList.Count > 0)
        {
            foreach (IManager manager in sortedList)
            {
                // A manager already syncing is skipped so its sync is not started twice.
                if (manager.IsSyncInProgress())
                {
                    continue;
                }
                if (!manager.IsSyncComplete())
                {
                    manager.SyncProgress();
                }
            }
        }
    }

    /// <summary>
    /// Topologically sorts a collection of items with their dependencies.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    /// <param name="source">The collection of items to sort.</param>
    /// <param name="getDependencies">A function to get the dependencies of an item.</param>
    /// <returns>A sorted list of items.</returns>
    public static IList<T> Sort<T>(IEnumerable<T> source, Func<T, IEnumerable<T>> getDependencies)
    {
        var sorted = new List<T>();
        // The value is true while an item's dependencies are being visited, and false once the
        // item is in sorted.
        var visited = new Dictionary<T, bool>();

        foreach (var item in source)
        {
            Visit(item, getDependencies, sorted, visited);
        }

        return sorted;
    }

    /// <summary>
    /// Visits each item and its dependencies, ensuring they are sorted in topological order.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    /// <param name="item">The current item to visit.</param>
    /// <param name="getDependencies">A function to get the dependencies of an item.</param>
    /// <param name="sorted">The list to store sorted items.</param>
    /// <param name="visited">A dictionary to keep track of visited items and their states (visiting or visited).</param>
    public static void Visit<T>(T item, Func<T, IEnumerable<T>> getDependencies, List<T> sorted, Dictionary<T, bool> visited)
    {
        bool inProcess;
        var alreadyVisited = visited.TryGetValue(item, out inProcess);

        // Meeting an item still marked true means it is on the current path, so the graph has a
        // cycle. Meeting one marked false means it is done and is skipped.
        if (alreadyVisited)
        {
            if (inProcess)
            {
                throw new ArgumentException("Cyclic dependency found.");
            }
        }
        else
        {
            visited[item] = true;

            var dependencies = getDependencies(item);
            // A null dependency list counts as having no dependencies.
            if (dependencies != null)
            {
                foreach (var dependency in dependencies)
                {
                    // Recursion depth grows with the longest dependency chain.
                    Visit(dependency, getDependencies, sorted, visited);
                }
            }

            visited[item] = false;
            // An item is appended only after all its dependencies, and that is what gives the
            // topological order.
            sorted.Add(item);
        }
    }
}
