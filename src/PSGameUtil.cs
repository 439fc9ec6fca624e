/*
 * Keeps the static registry that ties each data manager to its save files and load trigger, plus
 * the queues of pending local saves and server syncs. Registration keys a manager by its runtime
 * type name; save and sync requests enqueue that name, and PSGameManager later dequeues names and
 * looks them up in RegisteredManagers to save or upload. Initialize must run before any
 * registration or request, since every collection starts null. The remaining helpers build file
 * names, split dictionaries and prune profile maps.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// This helpler class is designed to do any helper functions
public class PSGameUtil
{
    public enum ProfileType
    {
	    LoadOnStart, LoadOnClick
    }

    /* 
        LoadContentActionType 
            - Specifies when the content will be loaded to the game engine
            - for e.g: for content like JackHunt coins is needs to be synced whenever user is visiting the jackhunt page       
            OnClick - Content will be loaded on a button click, Defaults to OnGameLoad
    */
    public enum LoadContentActionType
    {
        /// <summary>
        /// LoadPlayerContent reads a manager only when its ActionType equals the type it was called
        /// with, so OnGameLoad managers are read at start and the others wait for RaiseLoadContent
        /// with their type.
        /// </summary>
        OnGameLoad, OnClick, OnAnimationComplete
    };

    // ComponentTypeRegistry: Saves the Managers, Actions and the fileName to be saved.
    public class ComponentTypeRegistry
    {
        private PSGameManager.IGameData _gameData;
        private LoadContentActionType _actionType;
        private List<string> _fileNames;
        /// <summary>
        /// Stays false until LoadPlayerContent finishes reading all of this manager's files; while
        /// it is false, SavePlayerContent skips the manager so an unread state cannot overwrite its
        /// saved file.
        /// </summary>
        private bool _firstReadComplete;

        public LoadContentActionType ActionType
        {
            get
            {
                return _actionType;
            }

            set
            {
                _actionType = value;
            }
        }

        public PSGameManager.IGameData GameData
        {
            get
            {
                return _gameData;
            }

            set
            {
                _gameData = value;
            }
        }

        public List<string> FileNames
        {
            get
            {
                return _fileNames;
            }

            set
            {
                _fileNames = value;
            }
        }

        public bool FirstReadComplete
        {
            get
            {
                return _firstReadComplete;
            }

            set
            {
                _firstReadComplete = value;
            }
        }

        public ComponentTypeRegistry(PSGameManager.IGameData _manager, List<string> fileNames, LoadContentActionType actionType = LoadContentActionType.OnGameLoad)
        {
            _fileNames = fileNames;
            _gameData = _manager;
            _actionType = actionType;
            _firstReadComplete = false;
        }
    }

    // All the registered managers will be available in the static dict
    public static Dictionary<string, ComponentTypeRegistry> RegisteredManagers;
    public static List<string> registeredFilesToRead;

    /// <summary>
    /// Both queues hold manager type names, not data; a name can be queued many times, and each
    /// copy triggers its own save or sync when dequeued.
    /// </summary>
    public static Queue<string> RequestedSaves;
    public static Queue<string> RequestedSyncs;

    public static void LoggerUtil(string LogType, string LogMessage)
    {
    }
    
    public static void LoggerError(string LogType, string LogMessage)
    {
        Debug.LogError(LogType + ":" + LogMessage);
    }

    /// <summary>
    /// Replaces every collection, so anything registered or queued earlier is dropped.
    /// </summary>
    public static void Initialize()
    {
        RegisteredManagers = new Dictionary<string, ComponentTypeRegistry>();
        registeredFilesToRead = new List<string>();
        RequestedSaves = new Queue<string>();
        RequestedSyncs = new Queue<string>();
        forceSaveAll = false;
    }

    // Add Components to the registry
    public static void MapComponentToContent(PSGameManager.IGameData manager, List<string> fileNames, LoadContentActionType actionType = LoadContentActionType.OnGameLoad, PSConstants.NetworkController _controller = PSConstants.NetworkController.NONE, PSConstants.ActionController actionController = PSConstants.ActionController.NONE)
    {
        // The registry key is the type name, so a second instance of the same type is not stored,
        // yet its files still join registeredFilesToRead and its connection is registered before
        // the duplicate check.
        var managerName = manager.GetType().Name;

        if (ConnectionWrapper.Conn != null)
        {
            ConnectionWrapper.Conn.RegisterConnection(_controller, actionController, manager);
        }

        foreach (var fileName in fileNames)
        {
            if (!registeredFilesToRead.Contains(fileName))
                registeredFilesToRead.Add(fileName);
        }       

        var registry = new ComponentTypeRegistry(manager, fileNames, actionType);
        if (!RegisteredManagers.ContainsKey(managerName))
        {
            RegisteredManagers.Add(managerName, registry);
        }else
        {
            LoggerUtil("MapComponentToContent","Trying to add managers again?");
        }
    }

    //Get Engine managers
    public static ComponentTypeRegistry GetRegisteredManager(PSGameManager.IGameData manager)
    {
        // Linear scan comparing references; returns null for a manager that was never registered,
        // and the callers in this document then skip it.
        foreach (KeyValuePair<string, ComponentTypeRegistry> registeredManager in RegisteredManagers)
        {
            if (registeredManager.Value.GameData == manager)
            {                
                return registeredManager.Value;
            }
        }
        return null;
    }

    //Place a json data to engineAPI sync queue
    public static void RequestedSyncToServer(PSGameManager.IGameData gameData)
    {
        var specificManager = GetRegisteredManager(gameData);
        if(specificManager != null)
            RequestedSyncs.Enqueue(specificManager.GameData.GetType().Name);
    }
    public static string CompleteSyncContent()
    {
        // Dequeue throws on an empty queue; PSGameManager checks Count before each call.
        return RequestedSyncs.Dequeue();
    }

    //Place a json data to local save queue
    public static void RequestSaveContent(PSGameManager.IGameData gameData,bool forceSave = false)
    {
        // A forced save bypasses the queue and raises the ForceSave event with this manager, which
        // PSGameManager saves immediately once all reads are done; otherwise the type name waits
        // for the periodic DoLocalSync.
        if (forceSave)
        {
            PSEngineEvents.RaiseForceSave(gameData, true);
        }
        else
        {
            var specificManager = GetRegisteredManager(gameData);
            if (specificManager != null)
                RequestedSaves.Enqueue(specificManager.GameData.GetType().Name);
        }
    }

    public static void RequestForceSaveAll()
    {
        forceSaveAll = true;
        PSEngineEvents.RaiseForceSave(null, true);
    }

    public static string CompleteSaveContent()
    {
        return RequestedSaves.Dequeue();
    }

    public static List<string> BuildFileListPerScript(int maxNoOfFiles, string filePrefixName)
    {
        var filesList = new List<string>();
        for (int i = 0; i < maxNoOfFiles; i++)
        {
            // For example, 3 and "quest" give quest0.dat, quest1.dat and quest2.dat; zero or a
            // negative count gives an empty list.
            filesList.Add(filePrefixName + i + ".dat");
        }
        return filesList;
    }

    public static List<Dictionary<string,string>> GetImageDictionarySplit(Dictionary<string,string> imageDictionary, int maxGrouping)
    {
        var count = 0;
        return imageDictionary.GroupBy(x => {

                // The counter advances once per entry in enumeration order, so with maxGrouping 2,
                // five entries get keys 0, 0, 1, 1, 2 and yield dictionaries of sizes 2, 2 and 1;
                // a maxGrouping of 0 throws DivideByZeroException.
                return count++ / maxGrouping;

            }).Select(g => g.ToDictionary(h => h.Key, h => h.Value )).ToList();
    }

    public static bool forceSaveAll = false;

    public static Dictionary<string, string> RemoveOldRefIds(Dictionary<string, string> currentMap)
    {
        // Keys are gathered first and removed afterwards, because removing from a Dictionary while
        // enumerating it throws; the map passed in is itself changed and then returned.
        var removeKeys = new HashSet<string>();

        foreach (KeyValuePair<string, string> keyPair in currentMap)
        {
            if (ProfileManager.profileManager.CheckIfProfileExists(keyPair.Key))
            {
		continue;
            }

            removeKeys.Add(keyPair.Key);
        }

        foreach (var key in removeKeys)
        {
            currentMap.Remove(key);
        }

        return currentMap;
    }
}
