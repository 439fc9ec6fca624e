/*
 * Static helpers shared by the game. They read and write files under an optional INTERNAL_PATH
 * preference, falling back to Unity's persistent data path, and query the native Android layer for
 * country, version code and sharing. They also check Facebook login state, validate and escape
 * names and strings, and make random picks and letter-frequency comparisons for words. One helper
 * builds the help center payload sent to a Flutter module. The persistent data path is cached in a
 * static field on first file access, and the version code is cached after its first non-zero
 * result.
 */
using System;
using System.Text;
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using static FacebookWrappper;
using System.Text.RegularExpressions;
using commonInfra.Unity;

public class Util : PSUtil
{
	/// <summary>
	/// Cache for GetVersionCode; 0 means not yet computed.
	/// </summary>
	private static int versionCode = 0;
	/// <summary>
	/// Filled lazily from Application.persistentDataPath by the text file helpers before first use.
	/// </summary>
	static string persistentDataPath = "";
	/// <summary>
	/// Each key is replaced by its value in SanitizeStringData and back in UnsanitizeStringData, so
	/// "a:b,c" becomes "a{1}b{2}c" and back again.
	/// </summary>
	public static Dictionary<string, string> sanitizerMap = new Dictionary<string, string>()
	{
		{ ":", "{1}" },
		{ ",", "{2}" }
	};

	/// <summary>
	/// With appendPath true, it tries IntentReceiver.internalPath if set, else the INTERNAL_PATH
	/// preference. If the file is not there, or neither is set, it uses the persistent data path.
	/// With appendPath false the name is used as a full path. A missing file yields an empty
	/// string, not null or an exception.
	/// </summary>
	public static string LoadTextFromFile(string filename, bool appendPath = true)
	{
		Debug.LogWarning("Reading from file = " + filename);
		string result = string.Empty;
		string filePath = string.Empty;
		if (string.IsNullOrEmpty(persistentDataPath))
		{
			SetPersistentDataPath();
		}

		if (appendPath)
		{
			if (!string.IsNullOrEmpty(IntentReceiver.internalPath) || PlayerPrefs.HasKey("INTERNAL_PATH"))
			{
				if (!string.IsNullOrEmpty(IntentReceiver.internalPath))
				{
					filePath = IntentReceiver.internalPath + "/" + filename;
				}
				else
				{
					filePath = PlayerPrefs.GetString("INTERNAL_PATH") + "/" + filename;
				}

				if (!File.Exists(filePath))
				{
					filePath = persistentDataPath + "/"  + filename;
				}
			}
			else
			{
				filePath = persistentDataPath + "/" + filename;
			}
		}
		else
		{
			filePath = filename;
		}

		if (File.Exists (filePath)) {
			result = File.ReadAllText (filePath);
		}
		return result;
	}

	/// <summary>
	/// Tries the INTERNAL_PATH preference, then Application.persistentDataPath, and ignores
	/// IntentReceiver.internalPath. It returns null when the file is missing or zero bytes;
	/// otherwise LoadImage replaces the 250x250 starting size with the image's own size.
	/// </summary>
	public static Texture2D LoadImageFromFile(string filename, bool isScreenShot = false)
	{
		Texture2D texture2D = null;

		string filePath = string.Empty;
		if (PlayerPrefs.HasKey("INTERNAL_PATH"))
		{
			filePath = PlayerPrefs.GetString("INTERNAL_PATH") + "/" + filename;

			if (!File.Exists(filePath))
			{
				filePath = Application.persistentDataPath + "/" + filename;
			}
		}
		else
		{
			filePath = Application.persistentDataPath + "/" + filename;
			Debug.Log("-=-= local file path : " + filePath);
		}

		if (File.Exists(filePath))
		{
			FileInfo fInfo = new FileInfo(filePath);
			if (fInfo.Length > 0)
			{
				byte[] bytes = File.ReadAllBytes(filePath);
				if(!isScreenShot)
					texture2D = new Texture2D(250, 250);
				else
					texture2D = new Texture2D(250, 250);
				texture2D.LoadImage(bytes);
			}
		}

		return texture2D;
	}

	private static void SetPersistentDataPath()
	{
		persistentDataPath = Application.persistentDataPath;
	}

	public static void WriteTextToFile(string filename, string dataString)
	{
		Debug.LogWarning("Writing to file = " + filename);
		if (string.IsNullOrEmpty(persistentDataPath))
		{
			SetPersistentDataPath();
		}
		bool isInternalPathSet = false;
		// Writes go to the INTERNAL_PATH preference when it exists, otherwise to the cached
		// persistent data path; the flag records which so the catch block knows whether a fallback
		// exists.
		string toWritePath = persistentDataPath;
		if (PlayerPrefs.HasKey("INTERNAL_PATH"))
		{
			toWritePath = PlayerPrefs.GetString("INTERNAL_PATH");
			isInternalPathSet = true;
		}
		try
		{
			File.WriteAllText(toWritePath + "/" + filename, dataString);
		}
		catch (Exception e)
		{
			// With no INTERNAL_PATH set there is nowhere else to write, so the failure goes to the
			// caller. The retry below is not guarded, so a second failure also throws to the caller.
			if (isInternalPathSet)
			{
				Debug.LogError("Cannot write to internal storage: " + filename + ". Exception : " + e);
				toWritePath = persistentDataPath;
				File.WriteAllText(toWritePath + "/" + filename, dataString);
			}
			else
			{
				throw;
			}
		}
	}

	/// <summary>
	/// Makes the same directory choice as WriteTextToFile, joined with the file name; it does not
	/// check that the file or directory exists.
	/// </summary>
	public static string GetInternalFilePathForStorage(string fileName)
    {
		StringBuilder stringBuilder = new StringBuilder();
		if (string.IsNullOrEmpty(persistentDataPath))
		{
			SetPersistentDataPath();
		}
		string toWritePath = persistentDataPath;
		if (PlayerPrefs.HasKey("INTERNAL_PATH"))
		{
			toWritePath = PlayerPrefs.GetString("INTERNAL_PATH");
		}
		stringBuilder.Append(toWritePath);
		stringBuilder.Append("/");
		stringBuilder.Append(fileName);
		return stringBuilder.ToString();
	}

	/// <summary>
	/// When the SDK reports no login, a stored access token plus a stored Facebook id still count
	/// as logged in; a token with no id starts FetchFbId and returns false. When the SDK is logged
	/// in, it returns true, first starting FetchFbId if the id is missing. No token and no SDK
	/// login returns false.
	/// </summary>
	public static bool IsFbLoggedIn()
	{
		if (!FB.IsLoggedIn)
        {
			if (!string.IsNullOrEmpty(User.UserInstance.FbAccessToken))
			{
				if (!string.IsNullOrEmpty(User.UserInstance.FbId))
				{
					return true;
				}
				else
				{
					Wrappper.FetchFbId();
					return false;
				}
			}
		}
        else
        {
			if (string.IsNullOrEmpty(User.UserInstance.FbId))
			{
				Wrappper.FetchFbId();
			}
		}

		return FB.IsLoggedIn;
	}


	public static void FireLaunchInstallTracking()
	{
		using (AndroidJavaClass clazz = new AndroidJavaClass("library.InstallReferrer"))
		{
			clazz.CallStatic("sendInstallTimeStampTracking");
		}
	}

    /// <summary>
    /// On Android the native utility supplies the country, and any failure is logged and leaves
    /// "default"; every other platform gets "in".
    /// </summary>
    public static string getCountry()
	{
		string CLASS_NAME = "unityutilities.Util";
		string country = "default";
		if (Application.platform == RuntimePlatform.Android)
		{
			try
			{
				AndroidJavaClass utilClass = new AndroidJavaClass(CLASS_NAME);

				if (utilClass != null)
				{
					country = utilClass.CallStatic<string>("GetCountry");
				}
			}
			catch (Exception ex)
			{
				Debug.LogError(ex.Message);
			}
		}
		else
		{
			country = "in";
		}

		return country;
	}

	/// <summary>
	/// Gets the version code.
	/// </summary>
	/// <returns>The version code.</returns>
	public static int GetVersionCode()
	{
		// A cached non-zero value returns at once. Platforms other than Android and iOS leave it
		// at 0, so they recompute and return 0 on each call.
		if (versionCode != 0)
		{
			return versionCode;
		}
		if (PSUtil.Platform == PSConstants.CLIENT_ANDROID)
		{
			using (AndroidJavaClass clazz = new AndroidJavaClass("unityutilities.Util"))
			{
				versionCode = clazz.CallStatic<int>("GetVersionCode");
			}
		}
		else if (PSUtil.Platform == PSConstants.CLIENT_IOS)
		{
			// iOS takes the second dot-separated part of the app version, so "1.45.2" gives 45; a
			// version with no dot makes the index throw.
			string version = UnityEngine.Application.version;
			string[] versionArr = version.Split('.');
			
			versionCode = (int)Convert.ToDouble(versionArr[1]);
		}
		
		return versionCode;
	}

	public static string GetDeviceId()
	{
		return "";
	}

	/// <summary>
	/// Reads countryConfig.txt from the persistent data path and trims it; a missing file or any
	/// read error gives an empty string.
	/// </summary>
	public static string GetDemoCountry()
	{
		string countryCode = "";
		try
		{
			string filepath = UnityEngine.Application.persistentDataPath + "/countryConfig.txt";

			if (System.IO.File.Exists(filepath))
			{
				countryCode = System.IO.File.ReadAllText(filepath);
				countryCode = countryCode.Trim();
			}
		}
		catch(Exception)
        {
		}

		return countryCode;
	}

	/// <summary>
	/// Null or empty names are invalid. The name is split on single spaces, and each part,
	/// lowercased, is looked up in Constants.SWEAR_WORDS; any hit rejects it, so "Big Bad" is
	/// checked as "big" and "bad". Consecutive spaces produce empty parts, which are looked up too.
	/// </summary>
	public static bool isNameValid(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string[] words = Regex.Split(name, " ");

		if (words.Length > 0)
		{
			for (int i = 0; i < words.Length; i++)
			{
				if (Constants.SWEAR_WORDS.Contains(words[i].ToLower()))
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// True when any character is outside ASCII letters, digits, whitespace, underscore and hyphen:
	/// "ab_c-1" gives false and "a.b" gives true. A null name makes Regex.IsMatch throw.
	/// </summary>
	public static bool hasSpecialCharacters(string name)
	{
		return Regex.IsMatch(name, @"[^A-Za-z0-9\s_-]");
	}

    public static string SanitizeStringData(string data)
    {
		string sanitizedData = data;

		foreach(KeyValuePair<string,string> pair in sanitizerMap)
        {
			sanitizedData = sanitizedData.Replace(pair.Key, pair.Value);
        }
		 
		return sanitizedData;
    }

	/// <summary>
	/// Replaces each value back with its key, undoing SanitizeStringData: "a{1}b{2}c" becomes
	/// "a:b,c".
	/// </summary>
	public static string UnsanitizeStringData(string data)
    {
		string unsanitizedData = data;

		foreach (KeyValuePair<string, string> pair in sanitizerMap)
		{
			unsanitizedData = unsanitizedData.Replace(pair.Value, pair.Key);
		}

		return unsanitizedData;
	}

	public static string GetIpAddress()
	{
		return "";
	}
	
	/// <summary>
	/// Trims, splits on single spaces and returns the first part, so "  Ann Lee " gives "Ann"; a
	/// null name throws.
	/// </summary>
	public static string GetFirstName(string name)
	{
		return Regex.Split(name.Trim(), " ")[0].Trim();
	}

	public static bool IsStringEmptyOrPresentInHashSet(string str, HashSet<string> hashSet)
    {
		if (string.IsNullOrEmpty(str) || hashSet.Contains(str))
			return true;

		return false;
	}

	/// <summary>
	/// A bot is recognised only by the literal marker %BOT% inside the id; a null id throws.
	/// </summary>
	public static bool IsBotRefid(string refid)
    {
		if (refid.Contains("%BOT%"))
			return true;

		return false;
	}

	/// <summary>
	/// Fills the template's %FB_ID% and %ACCESS_TOKEN% placeholders with the given id and the
	/// current user's stored token.
	/// </summary>
	public static string GetFbImageURL(string fbId)
	{
		StringBuilder url = new StringBuilder("https://graph.facebook.com/%FB_ID%/picture?type=large&height=200&width=200&access_token=%ACCESS_TOKEN%");
		url.Replace("%FB_ID%", fbId);
		url.Replace("%ACCESS_TOKEN%", User.UserInstance.FbAccessToken);
		return url.ToString();
	}

	/// <summary>
	/// Joins the base address with RefId, an underscore, ProfilePicId and ".jpg", so RefId r1 with
	/// picture 7 ends in "r1_7.jpg".
	/// </summary>
	public static string GetS3ProfileImageURL(ProfileData pd)
	{
		StringBuilder longUrl = new StringBuilder();
		longUrl.Append("https://profile-images.example/");
		longUrl.Append(pd.RefId);
		longUrl.Append("_");
		longUrl.Append(pd.ProfilePicId);
		longUrl.Append(".jpg");
		return longUrl.ToString();
	}

	/// <summary>
	/// randomObj.Next(Count) picks an index from 0 to Count - 1; an empty list makes the indexing
	/// throw.
	/// </summary>
	public static T RandomFromList<T>(List<T> listOfItems)
	{
		int randInd = randomObj.Next(listOfItems.Count);
		return listOfItems[randInd];
	}

    /// <summary>
    /// returns a random index between 0 and maxRange exluding the numbers in excludedNumbersList
    /// </summary>
    /// <param name="maxRange"></param>
    /// <param name="excludedNumbersList"></param>
    /// <returns></returns>
    public static int RandomIntExcept(int maxRange, List<int> excludedNumbersList)
    {
        int randomNumber;
        // Draws from the number of allowed values, then walks the excluded list, stepping past
        // each excluded number not above the draw. This needs the list sorted ascending, with
        // distinct values below maxRange. Example: maxRange 5 and excluded [1,3] draw from 0..2,
        // and 0 stays 0, 1 becomes 2, 2 becomes 4. With no allowed values it returns -1.
        if (maxRange - excludedNumbersList.Count > 0)
        {
            randomNumber = randomObj.Next(maxRange - excludedNumbersList.Count);
            for (int i = 0; i < excludedNumbersList.Count; i++)
            {
                if (randomNumber < excludedNumbersList[i])
                    return randomNumber;

                randomNumber++;
            }
        }
        else
        {
            randomNumber = -1;
        }

        return randomNumber;
    }

    public static TimeSpan GetTimeSpan(long time)
	{
		// Elapsed seconds from time to GetCurrentTimestamp, cast to int: now 1000 and time 940
		// give a one-minute span, and a future time gives a negative span.
		int timeDiff = (int)(GetCurrentTimestamp() - time);
		return TimeSpan.FromSeconds(timeDiff);
	}

	/// <summary>
	/// Counts letters a to z after lowercasing by subtracting 97, the code of 'a'; other characters
	/// are skipped, so "Bee!" gives b=1 and e=2.
	/// </summary>
	public static int[] FindFrequency(string _wordUnderConsideration)
    {
		_wordUnderConsideration = _wordUnderConsideration.ToLower();
		int[] frequency = new int[26];
		for (int i = 0; i < _wordUnderConsideration.Length; i++)
		{
			int index = _wordUnderConsideration[i] - 97;
			if (index >= 0 && index < 26)
			{
				frequency[index]++;
			}
		}

		return frequency;
	}

	/// <summary>
	/// True when frequency2 needs no letter more often than frequency1 has it, so the second word
	/// can be built from the first word's letters. "tea" against "eat" is true, and "tea" against
	/// "tee" is false because it needs two e.
	/// </summary>
	public static bool MatchFrequency(int[] frequency1, int[] frequency2)
	{
		for (int i = 0; i < 26; i++)
		{
			if (frequency1[i] == 0 && frequency2[i] > 0)
			{
				return false;
			}

			if (frequency1[i] < frequency2[i])
			{
				return false;
			}

		}

		return true;
	}

	/// <summary>
	/// Offline, it logs and returns without sharing. Only Android shares, passing message and url
	/// joined by a space to the native ShareTo together with the target app and file.
	/// </summary>
	public static void ShareTo(string url, string message, string application = "", string file = "")
	{
		if (!UIController.instance.CheckForInternet(false))
		{
			Debug.LogError("Internet is not available");
			return;
		}

		Debug.LogError("The url and message to share is: " + message + " " + url);

		if (PSUtil.Platform == PSConstants.CLIENT_ANDROID)
		{
			string shareText = message + " " + url;

			AndroidJavaClass clazz = new AndroidJavaClass("unityutilities.Util");
			clazz.CallStatic("ShareTo", application, shareText, file);
		}
	}

	public static void FireFirstLaunchTracking(string eventName)
	{
	}

	/// <summary>
	/// Puts the delimiter between every pair of characters, so "abc" gives "a,b,c"; an empty value
	/// gives an empty string.
	/// </summary>
	public static string SegregateStringBasedOnDelimiter(string value, string delimiter = ",")
	{
		StringBuilder result = new StringBuilder();
		for (int i = 0; i < value.Length; i++)
		{
			result.Append(value[i]);
			if (i < value.Length - 1)
			{
				result.Append(delimiter);
			}
		}
		return result.ToString();
	}

	public static void ShowHelpCenter()
    {
		// Setting to false so that notif is not shown next time ans stays turned off.
		CCPAv3.ShowJewelNotifForHelpCenter = false;

		// The second dot-separated part of the app version is sent as "v", so "1.45.2" gives "45".
		string versionCode = UnityEngine.Application.version.Split('.')[1];
		string deviceName = SystemInfo.deviceName + "," + SystemInfo.deviceModel;
		string HcIssueTitle = "Feedback";
		StringBuilder pubParams = new StringBuilder();
		// pubParams reads like "connect_type^<user_state>:coins^<coins>", with ^ between name and
		// value and : between pairs.
		pubParams.Append("connect_type^").Append(PlayerPrefs.GetString("user_state"));
		pubParams.Append(":").Append("coins^").Append(Economy.instance.TotalCoins.ToString());

		//Profile Data
		if (User.UserInstance != null && Game.GameInstance != null)
		{
			string isPayer = Game.GameInstance.IsPayer ? "1" : "0";
			JSONObject finalData = new JSONObject();
			finalData.AddField("route", "helpCenter");
			finalData.AddField("theme", "purple");
			finalData.AddField("r", User.UserInstance.SyncId);
			finalData.AddField("tr", User.UserInstance.TrackingId);
			finalData.AddField("pi", User.UserInstance.PsId);
			finalData.AddField("g", "20");
			finalData.AddField("c", "0");
            finalData.AddField("v", versionCode);
			finalData.AddField("o", SystemInfo.operatingSystem);
			finalData.AddField("a", User.UserInstance.AdvertiserId);
			finalData.AddField("cc", Game.GameInstance.Country);
			finalData.AddField("pnp", isPayer);
			finalData.AddField("m", deviceName);
			finalData.AddField("cn", Game.GameInstance.Name);
			finalData.AddField("ce", Game.GameInstance.Email);
			finalData.AddField("issue", HcIssueTitle);
			finalData.AddField("t", "");
			finalData.AddField("p", pubParams.ToString());
			using (AndroidJavaClass flutterBridge = new AndroidJavaClass("in.obsario.common.flutter.FlutterBridge"))
			{
				flutterBridge.CallStatic("sendDataToFlutterModule", finalData.Print(false), true, true);
			}
		}
	}
}
