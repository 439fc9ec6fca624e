using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// Shared static helpers of the game engine: time, random numbers, the delimited-string formats
/// the save files use, JSON helpers and platform queries. Util extends it with the game's own.
/// </summary>
public class PSUtil
{
	/// <summary>
	/// Separates the fields of the data part of an invite link, for example
	/// "925eo:1000000000000000:Player".
	/// </summary>
	public const string DynamicLinkParameterDelimiter = ":";

	/// <summary>
	/// One generator for the whole game, so values drawn in quick succession are not repeated
	/// the way separately seeded generators would repeat them.
	/// </summary>
	public static System.Random randomObj = new System.Random();

	private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	private static string advertiserId = "";
	private static bool limitAdTracking = false;
	private static bool advertisingInfoQueried = false;

	// ===================================================================================
	//
	// Time and sync
	//
	// ===================================================================================

	/// <summary>
	/// Seconds since 1970-01-01 UTC.
	/// </summary>
	public static long GetCurrentTimestamp()
	{
		return (long) (DateTime.UtcNow - UnixEpoch).TotalSeconds;
	}

	/// <summary>
	/// True when more than interval seconds have passed since lastSync, or when lastSync lies in
	/// the future because the device clock was moved back. A lastSync of 0 always passes.
	/// </summary>
	public static bool passesBasicSyncChecks(long lastSync, long interval)
	{
		long curTime = GetCurrentTimestamp();
		return (curTime - lastSync > interval) || (lastSync > curTime);
	}

	/// <summary>
	/// The local calendar date of a timestamp in seconds, for example "05 Mar 2021".
	/// </summary>
	public static string ConvertTimestampToDateString(long timestamp)
	{
		DateTime date = UnixEpoch.AddSeconds(timestamp).ToLocalTime();
		return date.ToString("dd MMM yyyy", CultureInfo.InvariantCulture);
	}

	// ===================================================================================
	//
	// Random
	//
	// ===================================================================================

	/// <summary>
	/// A random int from min up to but not including max; min when max equals min.
	/// </summary>
	public static int getRandomIntInRange(int min, int max)
	{
		return randomObj.Next(min, max);
	}

	/// <summary>
	/// A random double from 0 up to but not including 1.
	/// </summary>
	public static double GetRandomDouble()
	{
		return randomObj.NextDouble();
	}

	/// <summary>
	/// Shuffles the list in place (Fisher-Yates), every order being equally likely.
	/// </summary>
	public static void Shuffle<T>(List<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = randomObj.Next(i + 1);
			T temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
	}

	// ===================================================================================
	//
	// Conversion
	//
	// ===================================================================================

	/// <summary>
	/// Joins the items with the delimiter. ConvertStringToStringList reverses it.
	/// </summary>
	public static string ConvertStringListToString(List<string> list, string delimiter)
	{
		return string.Join(delimiter, list);
	}

	/// <summary>
	/// Splits on the delimiter. An empty or null string gives an empty list, so an empty list
	/// written by ConvertStringListToString comes back empty.
	/// </summary>
	public static List<string> ConvertStringToStringList(string data, string delimiter)
	{
		if (string.IsNullOrEmpty(data))
		{
			return new List<string>();
		}
		return new List<string>(data.Split(new string[] {delimiter}, StringSplitOptions.None));
	}

	/// <summary>
	/// Writes each pair as key, keyValueDelimiter, value, with pairDelimiter between pairs, in the
	/// dictionary's order: {a:1, b:2} with "[:]" and "[*]" gives "a[:]1[*]b[:]2".
	/// </summary>
	public static string ConvertAnyDictToString<K, V>(Dictionary<K, V> dict, string keyValueDelimiter, string pairDelimiter)
	{
		StringBuilder result = new StringBuilder();
		bool first = true;
		foreach (KeyValuePair<K, V> pair in dict)
		{
			if (!first)
			{
				result.Append(pairDelimiter);
			}
			first = false;
			result.Append(Convert.ToString(pair.Key, CultureInfo.InvariantCulture));
			result.Append(keyValueDelimiter);
			result.Append(Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
		}

		return result.ToString();
	}

	/// <summary>
	/// Reverses ConvertAnyDictToString for string keys and values. Later duplicates of a key win.
	/// </summary>
	public static Dictionary<string, string> ConvertStringToStringDictionary(string data, string keyValueDelimiter, string pairDelimiter)
	{
		Dictionary<string, string> result = new Dictionary<string, string>();
		foreach (KeyValuePair<string, string> pair in SplitPairs(data, keyValueDelimiter, pairDelimiter))
		{
			result[pair.Key] = pair.Value;
		}
		return result;
	}

	/// <summary>
	/// Reverses ConvertAnyDictToString for int keys and string values.
	/// </summary>
	public static Dictionary<int, string> ConvertStringToIntStringDictionary(string data, string keyValueDelimiter, string pairDelimiter)
	{
		Dictionary<int, string> result = new Dictionary<int, string>();
		foreach (KeyValuePair<string, string> pair in SplitPairs(data, keyValueDelimiter, pairDelimiter))
		{
			result[int.Parse(pair.Key, CultureInfo.InvariantCulture)] = pair.Value;
		}
		return result;
	}

	/// <summary>
	/// Reverses ConvertAnyDictToString for int keys and int values.
	/// </summary>
	public static Dictionary<int, int> ConvertStringToIntIntDictionary(string data, string keyValueDelimiter, string pairDelimiter)
	{
		Dictionary<int, int> result = new Dictionary<int, int>();
		foreach (KeyValuePair<string, string> pair in SplitPairs(data, keyValueDelimiter, pairDelimiter))
		{
			result[int.Parse(pair.Key, CultureInfo.InvariantCulture)] = int.Parse(pair.Value, CultureInfo.InvariantCulture);
		}
		return result;
	}

	/// <summary>
	/// Reverses ConvertAnyDictToString for string keys and long values.
	/// </summary>
	public static Dictionary<string, long> ConvertStringToLongValDictionary(string data, string keyValueDelimiter, string pairDelimiter)
	{
		Dictionary<string, long> result = new Dictionary<string, long>();
		foreach (KeyValuePair<string, string> pair in SplitPairs(data, keyValueDelimiter, pairDelimiter))
		{
			result[pair.Key] = long.Parse(pair.Value, CultureInfo.InvariantCulture);
		}
		return result;
	}

	/// <summary>
	/// Splits "k1[:]v1[*]k2[:]v2" into its pairs. Each pair is cut at its first key-value
	/// delimiter, so a value may itself hold that delimiter; an empty string has no pairs.
	/// </summary>
	private static List<KeyValuePair<string, string>> SplitPairs(string data, string keyValueDelimiter, string pairDelimiter)
	{
		List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
		if (string.IsNullOrEmpty(data))
		{
			return pairs;
		}

		string[] items = data.Split(new string[] {pairDelimiter}, StringSplitOptions.None);
		for (int i = 0; i < items.Length; i++)
		{
			int split = items[i].IndexOf(keyValueDelimiter, StringComparison.Ordinal);
			if (split < 0)
			{
				pairs.Add(new KeyValuePair<string, string>(items[i], string.Empty));
			}
			else
			{
				pairs.Add(new KeyValuePair<string, string>(items[i].Substring(0, split),
					items[i].Substring(split + keyValueDelimiter.Length)));
			}
		}

		return pairs;
	}

	// ===================================================================================
	//
	// JSON
	//
	// ===================================================================================

	/// <summary>
	/// Prints the object with its double quotes escaped, so it can be stored as a string value
	/// of another JSON object, whose Print writes string values between quotes as they are.
	/// DestringifyInnerJsonString reverses it.
	/// </summary>
	public static string StringifyInnerJson(JSONObject obj)
	{
		return obj.Print().Replace("\"", "\\\"");
	}

	/// <summary>
	/// Unescapes the double quotes of a string made by StringifyInnerJson, giving JSON text that
	/// parses back into the object.
	/// </summary>
	public static string DestringifyInnerJsonString(string data)
	{
		return data.Replace("\\\"", "\"");
	}

	/// <summary>
	/// True for a missing object and for the JSON null, which is also what an object with no
	/// fields added prints as.
	/// </summary>
	public static bool IsJsonObjectNull(JSONObject obj)
	{
		return obj == null || obj.IsNull;
	}

	// ===================================================================================
	//
	// Platform and device
	//
	// ===================================================================================

	/// <summary>
	/// The client type of this device: PSConstants.CLIENT_ANDROID (0), CLIENT_IOS (1), or
	/// CLIENT_UNKNOWN for any other player.
	/// </summary>
	public static int Platform
	{
		get
		{
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					return PSConstants.CLIENT_ANDROID;
				case RuntimePlatform.IPhonePlayer:
					return PSConstants.CLIENT_IOS;
				default:
					return PSConstants.CLIENT_UNKNOWN;
			}
		}
	}

	public static int GetPlatform()
	{
		return Platform;
	}

	/// <summary>
	/// The client id sent with tracking and user data; its values match PSConstants.TrackingClient.
	/// </summary>
	public static int GetTrackingClient()
	{
		return Platform;
	}

	/// <summary>
	/// The device's advertising id, or "" where the device has none to give. The device is asked
	/// once; later calls return its answer.
	/// </summary>
	public static string getAdvertiserId()
	{
		QueryAdvertisingInfo();
		return advertiserId;
	}

	/// <summary>
	/// True when the player has asked the device to limit ad tracking.
	/// </summary>
	public static bool IsLimitTracking()
	{
		QueryAdvertisingInfo();
		return limitAdTracking;
	}

	/// <summary>
	/// Reads the advertising id and the limit-tracking setting from the device's advertising id
	/// service. Only Android has one reachable here; elsewhere the id stays "" and tracking is
	/// not limited. A failing query is logged and leaves the same defaults.
	/// </summary>
	private static void QueryAdvertisingInfo()
	{
		if (advertisingInfoQueried)
		{
			return;
		}
		advertisingInfoQueried = true;

		if (Platform != PSConstants.CLIENT_ANDROID)
		{
			return;
		}

		try
		{
			using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			using (AndroidJavaClass client = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient"))
			{
				AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
				AndroidJavaObject adInfo = client.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", activity);
				advertiserId = adInfo.Call<string>("getId") ?? "";
				limitAdTracking = adInfo.Call<bool>("isLimitAdTrackingEnabled");
			}
		}
		catch (Exception ex)
		{
			Debug.LogError(ex.Message);
		}
	}

	// ===================================================================================
	//
	// Other
	//
	// ===================================================================================

	public static void ThrowException(string message)
	{
		throw new Exception(message);
	}

	/// <summary>
	/// The point at t (0 to 1) on the quadratic Bezier curve from p0 to p2 pulled towards p1.
	/// </summary>
	public static Vector2 Bezier(float t, Vector2 p0, Vector2 p1, Vector2 p2)
	{
		float u = 1f - t;
		return (u * u) * p0 + (2f * u * t) * p1 + (t * t) * p2;
	}

	/// <summary>
	/// Debug message for a developer build: the tag and the message go to the log as an error.
	/// </summary>
	public static void SPH(string tag, string message)
	{
		Debug.LogError(tag + " : " + message);
	}
}
