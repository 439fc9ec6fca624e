/*
 * Routes game-server traffic and file transfers through one scene-persistent component, which
 * callers reach through the static Conn property. Managers register a controller/action pair
 * through the engine event. The wrapper keeps a table from pair to manager, plus a status flag for
 * each manager. Outgoing game requests are wrapped in a JSON envelope and POSTed as form data by a
 * coroutine. The JSON reply is routed back to the registered manager by its "c" and "a" fields,
 * and that manager's status is then reset to false. Other coroutines download files by GET, into
 * memory or to disk, and post multipart uploads of text and photos.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System;
using UnityEngine.Networking;
public class ConnectionWrapper:MonoBehaviour{ 
	/// <summary>
	/// Set by each Awake, so Conn returns whichever instance woke last.
	/// </summary>
	static ConnectionWrapper conn=null;
	
	/// <summary>
	/// Both flags are instance fields shared by every running PostRequest coroutine, so with
	/// overlapping requests they hold whatever the latest writer set.
	/// </summary>
	private bool requestErrorOccurred;
	private bool requestFinished;

	private List<object> objectList = new List<object>();

	/// <summary>
	/// Key that pairs a network controller with an action. Value equality for lookups comes from
	/// ControllerMappingComparer, so two separate instances with the same pair match only inside
	/// ConnectionHandlers.
	/// </summary>
	public class ControllerMapping{
		private PSConstants.NetworkController _controller;

		private PSConstants.ActionController _actionController;
		public ControllerMapping(PSConstants.NetworkController controller, PSConstants.ActionController actionController)
		{
			this._controller=controller;
			this._actionController=actionController;
		}
		public PSConstants.NetworkController Controller {get => this._controller;set => this._controller = value;}
		public PSConstants.ActionController ActionController {get => this._actionController;set => this._actionController = value;}
	}

	private string results;

	private PSConstants.NetworkController myController;

	/// <summary>
	/// Creates both tables and subscribes RegisterConnection, so registration, the status methods
	/// and reply routing all need Awake to have run first. A second instance's Awake replaces the
	/// static table and drops earlier registrations. DontDestroyOnLoad keeps the component, and its
	/// coroutines, alive across scene loads.
	/// </summary>
	public void Awake() {
		ConnectionWrapper.conn = this;
		ConnectionHandlers = new Dictionary<ControllerMapping, PSGameManager.IGameData> (new ControllerMappingComparer());
		ConnStatus = new Dictionary<PSGameManager.IGameData, bool>();
		PSEngineEvents.registerConnection += RegisterConnection;
		DontDestroyOnLoad (conn);
	}

	public static Dictionary<ControllerMapping,PSGameManager.IGameData> ConnectionHandlers;

	/// <summary>
	/// Compares mappings by value, so a pair rebuilt from a reply finds the entry added at
	/// registration. The hash comes from the text "Controller:ActionController", so mappings that
	/// are Equal always hash alike.
	/// </summary>
	private class ControllerMappingComparer : IEqualityComparer<ControllerMapping>
	{
		public bool Equals(ControllerMapping x,ControllerMapping y)
        {
            if (x == null|| y==null)
                return false;
            return x.Controller == y.Controller && x.ActionController == y.ActionController;
        }

        public int GetHashCode(ControllerMapping obj)
		{
			string hashCodeString = $"{obj.Controller}:{obj.ActionController}";
			return hashCodeString.GetHashCode(); 
		}
	}

	public Dictionary<PSGameManager.IGameData,bool> ConnStatus;

	/// <summary>
	/// The first manager registered for a pair keeps it, and a later registration of the same pair
	/// is silently ignored. Status is only initialised to false once, so re-registering does not
	/// clear a flag that is already true.
	/// </summary>
	public void RegisterConnection(PSConstants.NetworkController controller, PSConstants.ActionController actionController, PSGameManager.IGameData manager )
	{
		ControllerMapping controllerMapping = new ControllerMapping(controller,actionController);
		if(!ConnectionHandlers.ContainsKey(controllerMapping))
		{
				ConnectionHandlers.Add(controllerMapping,manager);
		}

		if(!ConnStatus.ContainsKey(manager))
		{
				ConnStatus.Add(manager,false);
		}
	}

	public bool GetConnectionStatus(PSGameManager.IGameData connManager)
	{
		if(!ConnStatus.ContainsKey(connManager)) return false;
		return ConnStatus [connManager];
	}

	/// <summary>
	/// Adds the manager if it is missing and otherwise overwrites, so it works even before
	/// RegisterConnection.
	/// </summary>
	public void SetConnectionStatus(PSGameManager.IGameData connManager,bool status)
	{
		if(!ConnStatus.ContainsKey(connManager))
		{
				ConnStatus.Add(connManager,status);
		}
		else
		ConnStatus [connManager] = status;
	}

	/// <summary>
	/// Reverse lookup by a linear scan that compares managers by reference. When one manager owns
	/// several pairs, it returns whichever pair the dictionary enumerates first, and it returns
	/// null when none match.
	/// </summary>
	public ControllerMapping GetControllerMapping(PSGameManager.IGameData connManager)
	{
		foreach (var item in ConnectionHandlers)
		{
			if(item.Value==connManager)
			{
				return item.Key;
			}
		}
		return null;
	}

public PSConstants.NetworkController GetConnectionType(PSGameManager.IGameData connManager) {
		foreach (var item in ConnectionHandlers)
		{
			if(item.Value==connManager)
			{
					{
						return item.Key.Controller;
					}
			}
		}
		return PSConstants.NetworkController.NONE;
	}

	public static ConnectionWrapper Conn{
		get{
			return conn;
		}
	}


	public void SendGetRequest(string url,Action<string> onComplete)
	{
		Debug.Log("Sending GET request : "+url);
		StartCoroutine(GET(url,onComplete));
	}

	/// <summary>
	/// On success the UTF-8 body is stored in results and passed to onComplete. An error is only
	/// logged, and onComplete is then never called.
	/// </summary>
	public IEnumerator GET(string url,Action<string> onComplete) {

		UnityWebRequest www = UnityWebRequest.Get(url);
		yield return www.Send();
		if (www.error == null) {
			Byte[] byteString = www.downloadHandler.data;
			results =  System.Text.Encoding.UTF8.GetString(byteString);
			Debug.Log(results);
			if (onComplete != null)
			{
				onComplete(results);
			}
		} 
		else {
			Debug.Log(www.error);
		}   
	}
	
	/// <summary>
	/// Builds the envelope: the user-enriched payload under "d", the controller under "c" and the
	/// action under "a". GetControllerType reads the same "c" and "a" keys back from the reply.
	/// </summary>
	public void SendRequest(string url, string action, string controller, JSONObject data,bool canShowError = true)
	{
		JSONObject requestData = new JSONObject();
        data = User.UserInstance.GetUserInfo(data);
        requestData.AddField("d", data);
		requestData.AddField("c", controller);
		requestData.AddField("a", action);
		SendRequest(url, requestData,canShowError, null);
	}
	
	[System.Obsolete("Use @SendRequest with 5 parameters instead")]
	public void SendRequest(string url, JSONObject request, object data = null)
	{
		SendRequest(url,request,true,data);
	}
	public void SendRequest(string url, JSONObject request,bool canShowError, object data = null)
	{
		Debug.Log("Sending request "+request.Print());
		StartCoroutine(PostRequest(url,request,canShowError, objectList.Count-1));
	}
	
	/// <summary>
	/// Posts a single form field, data=&lt;URL-escaped compact JSON&gt;. A network or HTTP error is
	/// only logged. Otherwise, a status code that passes IsHTTPResponseSuccessful has its body
	/// routed through HandleResult one frame later. The request is disposed at the end.
	/// </summary>
	public IEnumerator PostRequest(string url, JSONObject jObj,bool canShowError,int objectListIndex)
	{
		requestFinished = false;
		requestErrorOccurred = false;
		UnityWebRequest request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST);
		// Escaping keeps characters such as & and = inside the JSON from splitting the form field.
		string bodyJsonString = $"data={WWW.EscapeURL(jObj.Print(false))}";
		byte[] bodyRaw = new System.Text.UTF8Encoding().GetBytes(bodyJsonString);
		request.uploadHandler = new UploadHandlerRaw(bodyRaw);
		request.downloadHandler = new DownloadHandlerBuffer();
		request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
		yield return request.SendWebRequest();
		requestFinished = true;
		string responseData = System.Text.Encoding.UTF8.GetString(request.downloadHandler.data);
		if (request.isNetworkError || request.isHttpError) {
            PSGameUtil.LoggerError("ConnectionWrapper","Network/HTTP error");
		}
		else {
			Debug.LogWarning("Response: " + request.downloadHandler.text);
			if (!IsHTTPResponseSuccessful(request.responseCode))
			{
                PSGameUtil.LoggerError("ConnectionWrapper","HTTP Error, responseCode:"+request.responseCode);
				requestErrorOccurred = true;
			}
			if(!requestErrorOccurred){
				yield return null;
				string data = System.Text.Encoding.UTF8.GetString(request.downloadHandler.data);
				HandleResult(data, objectListIndex);
			}
		}
		request.Dispose();
	}
	
	/// <summary>
	/// Parses the reply's "c" and "a" strings case-insensitively into the enums. A missing "c"
	/// gives (NONE, NONE), and a missing "a" or emptyActionType gives (controller, NONE). Because
	/// TryParse's result is ignored, unparseable text leaves the enum at its zero value.
	/// </summary>
	private ControllerMapping GetControllerType(JSONObject jObj,bool emptyActionType = false)
	{
		if (!jObj.HasField("c")){
			return new ControllerMapping(PSConstants.NetworkController.NONE,PSConstants.ActionController.NONE);
		}
		PSConstants.NetworkController controller;
		Enum.TryParse(jObj.GetField("c").str, true, out controller);

		if (emptyActionType) {
			return new ControllerMapping(controller,PSConstants.ActionController.NONE);
		}

		if (!jObj.HasField("a")){
			return new ControllerMapping(controller,PSConstants.ActionController.NONE);
		}

		PSConstants.ActionController actionController;
		Enum.TryParse(jObj.GetField("a").str, true, out actionController);
		
		return new ControllerMapping(controller,actionController);
	}

	/// <summary>
	/// Accepts 201 and every code at or below 200: for example, 200 and 201 pass while 202 and 204
	/// fail.
	/// </summary>
	public bool IsHTTPResponseSuccessful (long statusCode)
	{
		return (statusCode == 201) || (statusCode <= 200);
	}
	
	/// <summary>
	/// Tries the exact controller/action pair first, then the controller with NONE as its action,
	/// so one manager registered with NONE can receive every action of that controller. When
	/// neither key is registered, the reply is only logged.
	/// </summary>
	private void HandleResult(string data,int objectListIndex = -1)
	{
			JSONObject jObj = new JSONObject(data);
			ControllerMapping controllerType = GetControllerType(jObj);
			ControllerMapping emptyActionType = GetControllerType(jObj,true);
			if (ConnectionHandlers.ContainsKey(controllerType))
				HandleResult(controllerType,data);
			else if(ConnectionHandlers.ContainsKey(emptyActionType))
				HandleResult(emptyActionType,data);
			else
                PSGameUtil.LoggerError("ConnectionWrapper","Appropriate connection handler not present");
	}
	
	/// <summary>
	/// Hands the raw reply text to the manager, then sets that manager's status flag back to false.
	/// </summary>
	private void HandleResult(ControllerMapping controllerMapping, string data)
	{
		var manager = ConnectionHandlers [controllerMapping];

		if( manager != null )
		{
			manager.HandleServerResponse(data);
		}
		else
        {
            PSGameUtil.LoggerError("HandleResult","ConnectionManager instance not set");
        }
		
		SetConnectionStatus (ConnectionHandlers[controllerMapping], false);
	}
    
	private void SendErrorTracking(JSONObject requestData,string responseData, long responseCode ,string error)
	{
    }

	public void UploadTextFileToS3(string content, string filename, string foldername) {
		StartCoroutine (UploadTextFileToS3Internal(content, filename, foldername));
	}

	/// <summary>
	/// Sends a multipart form with the text as the "upload" part, plus "folder" and "filename"
	/// fields. ASCII encoding turns any non-ASCII character into '?'. Success is logged only when
	/// the upload reports full progress and completion.
	/// </summary>
	public IEnumerator UploadTextFileToS3Internal(string content, string filename, string foldername) {
		
		WWWForm form = new WWWForm();
		byte[] bytes = Encoding.ASCII.GetBytes(content);
        form.AddBinaryData("upload", bytes);
		form.AddField("folder", foldername);
		form.AddField("filename", filename);
		WWW w = new WWW("https://uploads.example:13020/upload", form);
		yield return w;
		if (w.error!=null) {
			Debug.LogError("Error while uploading " + filename + ":" + w.error);
		}
		else {
			if (w.uploadProgress == 1 && w.isDone == true) {
				Debug.Log(filename +" successfully uploaded to S3");
			}
		}
	
	}


	public void UploadPhotoToS3(string filename, string foldername) {
		StartCoroutine (UploadPhoto(filename, foldername));
	}

	/// <summary>
	/// Re-encodes the loaded image as JPG and sends Game's local profile picture name, not the
	/// filename argument, as the form's file name. If the image can't be loaded, both Game upload
	/// flags are cleared and no request is made. After a request, uploadPhotoInProgress is cleared
	/// whatever the result. The local path, the profile picture id and UploadPhoto change only on a
	/// complete upload.
	/// </summary>
	public IEnumerator UploadPhoto(string filename, string foldername) {

        WWWForm form = new WWWForm();
        Texture2D tex = Util.LoadImageFromFile(filename, isScreenShot: false);
        byte[] imageData = null;
        if (tex != null)
        {
            imageData = tex.EncodeToJPG();
        }
        if (imageData == null)
        {
            PSUtil.ThrowException("Profile photo to upload doesn't exist.");
            Game.uploadPhotoInProgress = false;
            Game.UploadPhoto = false;
            yield break;
        }
        form.AddBinaryData("upload", tex.EncodeToJPG());
		form.AddField("filename", Game.GameInstance.GetLocalProfilePicName());
		form.AddField("folder", foldername);
		WWW w = new WWW("https://uploads.example:13020/upload", form);
		yield return w;
        Game.uploadPhotoInProgress = false;
        if (w.error != null) {
			Debug.LogError("Error while Uploading");
		}
		else {
			if (w.uploadProgress == 1 && w.isDone == true) {
				Debug.Log("Photo upload succesfull");
				Game.LocalProfilePicPath = filename;
                Game.GameInstance.ProfilePicId = Game.GameInstance.GetLocalProfilePicId();
                Game.UploadPhoto = false;
			}
		}
	}

	public void downloadNormalFile(string url, string version,Action<string,string> downloadCompleteCallback, Action<long,string> failureCallback = null)
	{
		StartCoroutine(downloadNormalFileInternal(url,version, downloadCompleteCallback,failureCallback));
	}

	/// <summary>
	/// Only 200 and 201 count as success; the UTF-8 body and the caller's version string,
	/// unchanged, then go to successCallback. Errors and any other status go to failureCallback, if
	/// one was given, with the code and the error text, which can be null for a non-error status.
	/// </summary>
	private IEnumerator downloadNormalFileInternal(string request_url,string version, Action<string,string> successCallback,Action<long,string> failureCallback)
	{
		UnityWebRequest request = new UnityWebRequest(request_url, UnityWebRequest.kHttpVerbGET);
		request.downloadHandler = new DownloadHandlerBuffer();
		request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
		yield return request.Send();
		if (request.isNetworkError || request.isHttpError) {
			Debug.Log("Something went wrong, and returned error: " + request.error);
			if(failureCallback != null)
			{
				failureCallback(request.responseCode,request.error);
			}
		}
		else {
			Debug.Log("Response: " + request.downloadHandler.text);
			if (request.responseCode == 201 || request.responseCode == 200)
			{
				string data = System.Text.Encoding.UTF8.GetString(request.downloadHandler.data);
				successCallback(data,version);
			}
			else
			{
				if(failureCallback != null)
				{
					failureCallback(request.responseCode,request.error);
				}
			}
		}
	}

    public void DownloadSmallFile(string URL, Action<string> OnSuccessfullFileDownload = null)
    {
        StartCoroutine(DownloadFile(URL, OnSuccessfullFileDownload));
    }

    public void DownloadLargeFile(string URL, string fileName, Action OnSuccessfullFileDownload)
    {
        StartCoroutine(DownloadFile(URL, fileName, OnSuccessfullFileDownload));
    }

    private IEnumerator DownloadFile(string URL, Action<string> OnSuccessfullFileDownload = null)
    {
        using (UnityWebRequest www = new UnityWebRequest(URL))
        {
            www.downloadHandler = new DownloadHandlerBuffer();
            // Wait for download to complete
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
               Debug.Log(www.error);
            }
            else
            {
                Debug.Log(www.downloadHandler.text);
                byte[] results = www.downloadHandler.data;
                string data = System.Text.Encoding.UTF8.GetString(results);
                OnSuccessfullFileDownload?.Invoke(data);
            }
        }
    }

    /// <summary>
    /// Streams the body straight into the file at the storage path built from fileName. On success
    /// the callback gets no data, so the caller reads the file itself.
    /// </summary>
    private IEnumerator DownloadFile(string URL, string fileName, Action OnSuccessfullFileDownload = null)
    {
        using (UnityWebRequest uwr = new UnityWebRequest(URL, UnityWebRequest.kHttpVerbGET))
        {
            uwr.downloadHandler = new DownloadHandlerFile(Util.GetInternalFilePathForStorage(fileName));
            yield return uwr.SendWebRequest();

            if (uwr.isNetworkError || uwr.isHttpError)
            {
                Debug.LogError(uwr.error);
            }
            else
            {
                OnSuccessfullFileDownload?.Invoke();
                Debug.Log("File successfully downloaded and saved to " );
            }
        }
    }
}
