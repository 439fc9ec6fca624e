using UnityEngine;
using Firebase.DynamicLinks;
using System.Collections.Generic;
using System;
using Firebase;
using static PSGameManager;
using System.Collections;

public class FirebaseDynamicLinks : MonoBehaviour,IGameData
{
    public static FirebaseDynamicLinks instance;
    public delegate void OnSuccessfullDynamicLinkReceived(params object[] args);
    private const float TIME_TO_INVOKE_INIT_METHOD = 0.5f;


    #region Constants
    private const string FIELD_DYNAMIC_LINK = "dynamicLinks";

    #endregion

    #region Dynamic Link Variables

    private Firebase.DependencyStatus dependencyStatus = Firebase.DependencyStatus.UnavailableOther;
    private bool firebaseInitUpdateExecuted = true;
    private bool deepLinksGenerated = false;
    private string dummyURL = "https://obsario.example/data=925eo:1000000000000000:Player";
    private string receivedURL = string.Empty;
    private List<string> dynamicLinkList = new List<string>();

    #endregion

    public static bool LinkReceived
    {
        get => linkReceived;
    }
    private static bool linkReceived = false;
    Queue<KeyValuePair<string, string>> generatedDLs;
    public static OnSuccessfullDynamicLinkReceived onSuccessfullDynamicLinkReceived;
    public static bool firebaseInitialized = false;
    public static void RaiseOnSuccessfullDynamicLinkReceived(params object[] args)
    {
        onSuccessfullDynamicLinkReceived?.Invoke(args);
    }
    private void Awake()
    {
        List<string> fileNames = new List<string>();
        fileNames.Add("dynamicLinks.dat");
        RegisterComponent(fileNames, PSGameUtil.LoadContentActionType.OnGameLoad,PSConstants.NetworkController.NONE);
        instance = this;
        generatedDLs = new Queue<KeyValuePair<string, string>>();
		User.onSuccessfullLoginResponse += CreateShortLink;
    }

    private void Start()
    {
        CheckAndFixFirebaseDependencies();
	}
    
    private void OnLinkReceived(string url)
    {
        receivedURL = url;
        if (dynamicLinkList.Contains(receivedURL))
        {
            GameEvents.onInGameNotifTrigger.Invoke(InGameNotifType.Error, "Link Expired",null,null);
            return;
        }
        
        Debug.Log("Link received is:" + url);
        string[] urlParts = url.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
        linkReceived = true;
        RaiseOnSuccessfullDynamicLinkReceived( urlParts[1] );

    }

    /// <summary>
    /// Returns the data part of the received URL.
    /// </summary>
    /// <returns></returns>
    public string GetDataFromReceivedURL()
    {
        string[] urlParts = receivedURL.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
        return urlParts[1];
    }

    private void ExecuteUpdateTasks()
    {
        firebaseInitUpdateExecuted = false;
    }

    private void CheckAndFixFirebaseDependencies() 
    {
        
        Debug.LogError("calling check and fix dependencies");
        FirebaseCrashlyticsManager.Log("Firebase init start");
#if !UNITY_EDITOR
        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task => {
            dependencyStatus = task.Result;
            
            Debug.Log("Checking dependencies");
            if (dependencyStatus == DependencyStatus.Available)
            {
                Debug.Log("Avialable dependencies");
                ExecuteUpdateTasks();
            }
            else
            {
                Debug.LogError(
                  "Could not resolve all Firebase dependencies: " + dependencyStatus);
            }
        });
#endif
    }

    private void InitializeFirebase()
    {

        firebaseInitialized = true;
        DynamicLinks.DynamicLinkReceived += OnDynamicLink;
        if (FirebaseDB.initializationNeeded)
        {
            FirebaseDB.InitializeDBRefs();
        }
        if (FirebaseNotificationInitializer.instance != null)
        {
            FirebaseNotificationInitializer.instance.Initialize();
        }
    }

    /// <summary>
    /// Triggered when the firebase links are received, sets the link received flag to true
    /// </summary>
    /// <param name="sender">object who call this method</param>
    /// <param name="e">Arguments</param>
    private void OnDynamicLink(object sender, ReceivedDynamicLinkEventArgs e)
    {
        Debug.Log("Dynamic Link Received");
        string URL = e.ReceivedDynamicLink.Url.OriginalString;
        Debug.Log("Received url : " + URL);
        OnLinkReceived(URL);
    }
    /// <summary>
    /// Creates a short dynamic link from the login response data
    /// </summary>
    void CreateShortLink(params object[] args)
    {
        if(args[0] is string)
        {
            bool saveDL = false;
            if(args[1]!=null && args[1] is bool)
            {
                saveDL = (bool)args[1];
            }
            string toSend = (string)args[0];
            CreateShortDynamicLink(toSend, saveDL);
        }
    }

    /// <summary>
    /// Create Firebase Dynamic Link
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    private DynamicLinkComponents CreateDynamicLinkComponents(string data)
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder("https://obsario.example/data=");
        sb.Append(data);
        DynamicLinkComponents components = new DynamicLinkComponents(new Uri(sb.ToString()), "https://obsario.page.link")
        {
            IOSParameters = new IOSParameters(Application.identifier),
            AndroidParameters = new AndroidParameters(Application.identifier),
        };
        Debug.Log("Components created");
        return components;
    }

    /// <summary>
    /// Creates short link of firebase using provided data
    /// </summary>
    /// <param name="data">Data for the dynamic link</param>
    private void CreateShortDynamicLink(string data,bool saveDL = false)
    {
        Debug.LogError("Will be creating a short link");
        var shortOptions = new DynamicLinkOptions
        {
            PathLength = DynamicLinkPathLength.Short
        };
        DynamicLinkComponents components = CreateDynamicLinkComponents(data);

        DynamicLinks.GetShortLinkAsync(components, shortOptions).ContinueWith(task => {
            Debug.Log("INsied task");
            if (task.IsCanceled)
            {
                Debug.LogError("GetShortLinkAsync was canceled.");
                return;
            }
            if (task.IsFaulted)
            {
                Debug.LogError("GetShortLinkAsync encountered an error: " + task.Exception);
                return;
            }

            // Short Link has been created.
            ShortDynamicLink link = task.Result;
            Debug.LogFormat("Generated short link {0}", link.Url);
            if (saveDL)
            {
                Debug.Log("Short link is: " + link.Url.OriginalString);
                lock (generatedDLs)
                {
                    generatedDLs.Enqueue(new KeyValuePair<string, string>("CHALLENGE_DYNAMIC_LINK", link.Url.OriginalString));
                    deepLinksGenerated = true;
                }
            }
           
            var warnings = new List<string>(link.Warnings);
            if (warnings.Count > 0)
            {
                foreach (var warning in warnings)
                {
                    Debug.LogWarning(warning);
                }
            }
        });
    }

    private void Update()
    {
        if (!firebaseInitUpdateExecuted)
        {
            firebaseInitUpdateExecuted = true;
            Invoke("InitializeFirebase", TIME_TO_INVOKE_INIT_METHOD);
        }

        if (deepLinksGenerated)
        {
            lock (generatedDLs)
            {
                KeyValuePair<string, string> keyValuePair = generatedDLs.Dequeue();
                if (!keyValuePair.Equals(default(KeyValuePair<string, string>)))
                {
                    PlayerPrefs.SetString(keyValuePair.Key, keyValuePair.Value);
                    PlayerPrefs.Save();
                }
                else
                {
                    deepLinksGenerated = false;
                }
                if (generatedDLs.Count == 0)
                {
                    deepLinksGenerated = false;
                }
            }
           
        }
    }
    /// <summary>
    /// Clears the link received flag
    /// </summary>
    public void SetLinkReceived(bool status)
    {
        if (linkReceived)
            linkReceived = false;
    }
    public JSONObject SaveContent(int index)
    {
        JSONObject jsonObject = new JSONObject();
        jsonObject.AddField(FIELD_DYNAMIC_LINK, PSUtil.ConvertStringListToString(dynamicLinkList, "[*]"));
        return jsonObject;
    }

    public void RestoreContent(JSONObject obj, int index)
    {
        try
        {
            dynamicLinkList = PSUtil.ConvertStringToStringList(
            obj.GetField(FIELD_DYNAMIC_LINK).str, "[*]");
        }
        catch (Exception e)
        {
            Debug.LogError("Exception while restoring the dynamic links: " + e.Message);
        }
    }

    public JSONObject ResetContent()
    {
        return new JSONObject();
    }

    public void SyncToServer(bool forceSync = false)
    {
        
    }

  

    public void HandleServerResponse(string data)
    {
        
    }

    public void PreSave()
    {
    }

    public void PostLoad()
    {
    }

    public void RegisterComponent(List<string> fileNames, PSGameUtil.LoadContentActionType type, PSConstants.NetworkController controller, PSConstants.ActionController actionController = PSConstants.ActionController.NONE)
    {
        PSGameUtil.MapComponentToContent(this, fileNames, PSGameUtil.LoadContentActionType.OnGameLoad, controller, actionController);
    }

    public void AddReceivedLinkToList()
    {
        if (!dynamicLinkList.Contains(receivedURL))
        {
            dynamicLinkList.Add(receivedURL);
        }
        PSGameUtil.RequestSaveContent(instance);
    }

    void OnDestroy()
    {
        DynamicLinks.DynamicLinkReceived -= OnDynamicLink;
        User.onSuccessfullLoginResponse -= CreateShortLink;
    }
}
