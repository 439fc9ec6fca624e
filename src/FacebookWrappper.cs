/*
 * Drives Facebook login for the game and copies the player's profile onto User.UserInstance. Awake
 * initialises the SDK and stores the instance in the static Wrappper, which the static login path
 * relies on. Login requests read permissions; AuthCallback stores the access token and calls
 * GetUserDetails, whose callback copies profile fields and raises OnSuccessfullFbDataFetch, while
 * any failure raises OnFbLoginError. PostFbDataFetch, subscribed in Awake, marks the login type,
 * requests a sync, then waits for onAllEntitiesSynced to grant the connect reward that Login
 * flagged. Separate paths fetch only the id or refresh the token, each saving the user.
 */
using Facebook.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;
public class FacebookWrappper : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; Login and UserDetailCallback dereference it, so this component must have woken
    /// before either runs.
    /// </summary>
    public static FacebookWrappper Wrappper;
    public Action OnSuccessfullFbDataFetch;
    public static Action OnFbLoginError;
    /// <summary>
    /// Set by Login when a particular FTUE sequence has been played; read and cleared by
    /// GrantCoinsPostSuccessfullLogin.
    /// </summary>
    bool grantCoins = false;
    public void RaiseOnSuccessfullFbDataFetch()
    {
        OnSuccessfullFbDataFetch?.Invoke();
    }
    public static void RaiseOnFbLoginError()
    {
        OnFbLoginError?.Invoke();
    }
    private void Awake()
    {
        Wrappper = this;
        if (!FB.IsInitialized)
        {
            // Init completes asynchronously: InitCallback activates the app once ready, and
            // OnHideUnity is called when the SDK hides or shows the game.
            FB.Init(this.InitCallback, this.OnHideUnity);
        }
        else
        {
            FB.ActivateApp();
        }
        // Added once per Awake and removed in OnDestroy, so each successful fetch calls
        // PostFbDataFetch once.
        OnSuccessfullFbDataFetch += PostFbDataFetch;

    }

    private void InitCallback()
    {
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
        }
        else
        {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }

    private void OnHideUnity(bool isGameShown)
    {
        if (!isGameShown)
        {
            // Timescale 0 freezes time-scaled gameplay while the game is hidden; 1 restores normal
            // speed.
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = 1;
        }
    }

    public static void Login()
    {
        if (FTUEManager.Instance != null)
        {
            // Only players who have played this FTUE step are flagged for the connect reward; with
            // no FTUEManager instance nothing is flagged, and an earlier true value is left as is.
            if (FTUEManager.Instance.isFTUEPlayed("FTUE_Action_Sequence_3"))
            {
                Wrappper.grantCoins = true;  // on successfully fb registration
            }
        }

        var permissions = new List<string>() { "public_profile", "email" };
        FB.LogInWithReadPermissions(permissions, AuthCallback);
        UIController.RaiseOnToggleLoadingScreen(true, "Loading");
    }

    /// <summary>
    /// Cancellation, error text and a not-logged-in result all raise OnFbLoginError; only a
    /// logged-in result continues to the profile fetch.
    /// </summary>
    private static void AuthCallback(ILoginResult result)
    {
        if (result.Cancelled)
        {
            Debug.Log("Fb login cancelled");
            RaiseOnFbLoginError();
        }
        else if (!string.IsNullOrEmpty(result.Error))
        {
            Debug.Log("Fb Login Failure : " + result.Error);
            RaiseOnFbLoginError();
        }
        else
        {
            if (FB.IsLoggedIn)
            {
                var aToken = AccessToken.CurrentAccessToken;
                // The token is stored before the profile request, so the user keeps it even if
                // that fetch later fails.
                User.UserInstance.FbAccessToken = aToken.TokenString;

                Debug.Log(aToken.UserId);
                foreach (string perm in aToken.Permissions)
                {
                    Debug.Log(perm);
                }
                GetUserDetails();
            }
            else
            {
                Debug.Log("User cancelled login");
                RaiseOnFbLoginError();
            }
        }
    }
    public static void GetUserDetails()
    {
        // Fields the user did not grant, such as email, can be absent from the response, which
        // UserDetailCallback allows for with HasField checks.
        FB.API("/me?fields=id,name,email,gender,token_for_business", HttpMethod.GET, UserDetailCallback);
    }
    static void UserDetailCallback(IGraphResult pResult)
    {
        if (pResult.Cancelled)
        {
            Debug.Log("User detail fetch cancelled");
            RaiseOnFbLoginError();
        }
        else if (!string.IsNullOrEmpty(pResult.Error))
        {
            Debug.Log("User detail fetch failed" + pResult.Error);
            RaiseOnFbLoginError();
        }
        else
        {
            Debug.Log("user details are  : " + pResult.RawResult);
            // A result with no error but an empty body raises the error event.
            if ((pResult.RawResult != null && pResult.RawResult != "") && pResult.Error == null)
            {
                JSONObject jsonResponse = new JSONObject(pResult.RawResult);
                string name = "";
                User userInstance = User.UserInstance;
                // Fields are copied in order; "name" has no HasField check, so if reading it
                // throws, the catch logs the message and email, gender and token_for_business are
                // not copied.
                try
                {
                    if(jsonResponse.HasField("id"))
                    {
                        userInstance.FbId = jsonResponse.GetField("id").str;
                    }
                    name = jsonResponse.GetField("name").str;
                    userInstance.Name = name;
                    if(jsonResponse.HasField("email"))
                        userInstance.Email = jsonResponse.GetField("email").str;
                    if(jsonResponse.HasField("gender"))
                        userInstance.Gender = jsonResponse.GetField("gender").str;

                    if(jsonResponse.HasField("token_for_business"))
                        userInstance.Fbbid = jsonResponse.GetField("token_for_business").str;
                }
                catch (Exception e)
                {
                    Debug.Log(e.Message);
                }
                // Raised even when the field copy threw, so listeners see success whenever the
                // body was non-empty and Error was null.
                Wrappper.RaiseOnSuccessfullFbDataFetch();
            }
            else
            {
                RaiseOnFbLoginError();
            }
        }
    }
    /// <summary>
    /// Id-only fetch outside the login flow; it raises neither the success nor the error event.
    /// </summary>
    public void FetchFbId()
    {
        if (FB.IsInitialized)
        {
            FB.API("/me?fields=id", HttpMethod.GET, FBIdAPIcallback);
        }
        else
        {
            Debug.LogError("facebook not init, cannot fetch fbid");
        }
    }
    private void FBIdAPIcallback(IGraphResult pResult)
    {
        // Only a non-empty body with a null Error is parsed; anything else just logs an error.
        if ((pResult.RawResult != null && pResult.RawResult != "") && pResult.Error == null)
        {
            JSONObject jsonResponse = new JSONObject(pResult.RawResult);
            string fbId = "";
            try
            {
                fbId = jsonResponse.GetField("id").str;
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
            // Assigned even when parsing threw, in which case fbId keeps its initial value and
            // overwrites any earlier FbId.
            User.UserInstance.FbId = fbId;
            PSGameUtil.RequestSaveContent(User.UserInstance, true);
        }
        else
        {
            Debug.LogError("error while fetching data" +pResult.Error);
        }
    }
    /// <summary>
    /// Without a callback RefreshCallback is used. When Util.IsFbLoggedIn is false no refresh is
    /// attempted, but the friends-data sync is still requested, so callers get a sync on both
    /// paths.
    /// </summary>
    public void RefreshAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback = null)
    {
        if (callback == null)
        {
            callback = RefreshCallback;
        }
        if (Util.IsFbLoggedIn())
        {

            FB.Mobile.RefreshCurrentAccessToken(callback);

        }
        else
        {
            PSGameUtil.RequestedSyncToServer(FriendsDataManager.FriendsDataManagerInstance);
        }
    }
    void RefreshCallback(IAccessTokenRefreshResult result)
    {
        try
        {
            if (result.Cancelled)
            {
                Debug.Log("token Refresh call is cancelled");
            }
            else
            {
                // A fresh token from the result wins; on error the SDK's current token is used; a
                // result with neither an error nor a token leaves FbAccessToken unchanged.
                if (string.IsNullOrEmpty(result.Error) && result.AccessToken != null) //PS 143: New token fetched from server, set it
                {
                    User.UserInstance.FbAccessToken = result.AccessToken.TokenString;  //PS 143: Treating this as updated access token as watever the app plans get the update token from result itself 
                }
                else if (!string.IsNullOrEmpty(result.Error) )     //PS 143: New token not fetched from server, use local
                {
                    User.UserInstance.FbAccessToken = AccessToken.CurrentAccessToken.TokenString;
                }

                // The user is saved only when a token ended up set.
                if (!string.IsNullOrEmpty(User.UserInstance.FbAccessToken))
                {
                    PSGameUtil.RequestSaveContent(User.UserInstance, false);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Error in refreshing access token: " + e.Message);
        }
        finally
        {
            // Runs after cancellation, success or an exception alike, matching the sync request
            // made when the user is not logged in.
            PSGameUtil.RequestedSyncToServer(FriendsDataManager.FriendsDataManagerInstance);
        }
        
    }

   
    /// <summary>
    /// Function will be called once the user data is fetched 
    /// </summary>
    void PostFbDataFetch()
    {
        User.UserInstance.LoginType = UserWrapper.LoginTypeEnum.LOGIN_TYPE_FB;
        PSEngineEvents.RaiseSyncToServer(User.UserInstance, true);
        PlayerPrefs.SetInt("FIRST_LAUNCH", 1);
        // LAUNCH_TIME is written only when the key is absent, so later logins keep the first
        // recorded timestamp.
        if (!PlayerPrefs.HasKey("LAUNCH_TIME"))
        {
            PlayerPrefs.SetString("LAUNCH_TIME", PSUtil.GetCurrentTimestamp().ToString());
        }
        PlayerPrefs.Save();

        if (FbLogin.instance != null)
        {
            FbLogin.instance.CheckHide();
        }
      

        // The handler unsubscribes itself on its first call, so the reward check runs once after
        // the next full sync for each data fetch.
        PSEngineEvents.onAllEntitiesSynced += GrantCoinsPostSuccessfullLogin;
        

    }

    void GrantCoinsPostSuccessfullLogin(params object[] args)
    {
        PSEngineEvents.onAllEntitiesSynced -= GrantCoinsPostSuccessfullLogin;
        // Both conditions must hold: Login set the flag, and the saved game state has not recorded
        // the reward. Example: first connect with the FTUE step played adds 100 coins and saves
        // FacebookConnectRewardCollected as true; a later connect then grants nothing.
        if (grantCoins && !Game.GameInstance.FacebookConnectRewardCollected)
        {
            Economy.instance.AddCoins(100);
            CoinsCounter.RaiseCoinBurstAnimation(100);
            grantCoins = false;
            Game.GameInstance.FacebookConnectRewardCollected = true;
            PSGameUtil.RequestSaveContent(Game.GameInstance, false);
        }
    }

    void OnDestroy()
    {
        OnSuccessfullFbDataFetch -= PostFbDataFetch;
    }
}
