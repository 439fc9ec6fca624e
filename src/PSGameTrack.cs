/*
 * Records game events as Tracking records, holds them in a static queue that is saved through
 * SaveContent and restored through RestoreContent, and uploads them to the server in batches.
 * TrackCounter sanitizes the caller's fields, stamps a timestamp, an index and the user's
 * TrackingId, and rejects exact repeats and over-long records before appending to trackingData.
 * SyncToServer sends up to 500 of the oldest queued records per request. Records leave the queue
 * only when HandleServerResponse gets a reply whose trackId matches the head of the queue.
 * Separately, the player's identifiers are sent on pause and 45 seconds after start or resume.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;


/// <summary>
/// Holds one event as twelve string fields plus an integer TrackId, and converts between a JSON
/// object, a ':'-joined compressed string used for saving, and construction from either form.
/// </summary>
public class Tracking
{
    private string rid;
    private string k;
    private string p;
    private string c;
    private string o;
    private string f;
    private string g;
    private string s;
    private string b;
    private string cc;
    private string oid;
    private string co;
    private int trackId;


    public string Rid
    {
        get
        {
            return rid;
        }
        set
        {
            rid = value;
        }
    }

    public string K
    {
        get
        {
            return k;
        }
        set
        {
            k = value;
        }
    }

    public string P
    {
        get
        {
            return p;
        }
        set
        {
            p = value;
        }
    }

    public string C
    {
        get
        {
            return c;
        }
        set
        {
            c = value;
        }
    }

    public string O
    {
        get
        {
            return o;
        }
        set
        {
            o = value;
        }
    }

    public string F
    {
        get
        {
            return f;
        }
        set
        {
            f = value;
        }
    }

    public string G
    {
        get
        {
            return g;
        }
        set
        {
            g = value;
        }
    }

    public string S
    {
        get
        {
            return s;
        }
        set
        {
            s = value;
        }
    }

    public string B
    {
        get
        {
            return b;
        }
        set
        {
            b = value;
        }
    }

    public string Cc
    {
        get
        {
            return cc;
        }
        set
        {
            cc = value;
        }
    }

    public string Oid
    {
        get
        {
            return oid;
        }
        set
        {
            oid = value;
        }
    }

    public string Co
    {
        get
        {
            return co;
        }
        set
        {
            co = value;
        }
    }

    public int TrackId
    {
        get
        {
            return trackId;
        }
        set
        {
            trackId = value;
        }
    }

    public Tracking()
    {

    }

    /// <summary>
    /// Reads only ten fields, so rid and b stay null and trackId stays 0; a record rebuilt from
    /// GetJsonObj output loses them, which is enough for ClearOldScheduledTracking because it only
    /// needs Cc.
    /// </summary>
    public Tracking(JSONObject j)
    {
        this.k = j.GetField("k").str;
        this.p = j.GetField("p").str;
        this.c = j.GetField("c").str;
        this.o = j.GetField("o").str;
        this.f = j.GetField("f").str;
        this.g = j.GetField("g").str;
        this.s = j.GetField("s").str;
        this.co = j.GetField("co").str;
        this.oid = j.GetField("oid").str;
        this.cc = j.GetField("cc").str;
    }

    /// <summary>
    /// Includes b and rid but not TrackId; this printed JSON is the identity used by
    /// CleanupTrackingData and CheckIfTrackingScheduled, so two records that differ only in TrackId
    /// count as equal.
    /// </summary>
    public JSONObject GetJsonObj()
    {
        JSONObject output = new JSONObject();
        output.AddField("k", this.k);
        output.AddField("p", this.p);
        output.AddField("c", this.c);
        output.AddField("o", this.o);
        output.AddField("f", this.f);
        output.AddField("g", this.g);
        output.AddField("s", this.s);
        output.AddField("co", this.co);
        output.AddField("oid", this.oid);
        output.AddField("cc", this.cc);
        output.AddField("b", this.b);
        output.AddField("rid", this.rid);
        return output;
    }

    /// <summary>
    /// Writes all 13 fields in a fixed order ending with trackId; the string constructor below
    /// reads them back by position, so the two orders must change together.
    /// </summary>
    public string GetCompressedString()
    {
        StringBuilder output = new StringBuilder();
        output.Append(rid);
        output.Append(':');
        output.Append(k);
        output.Append(':');
        output.Append(p);
        output.Append(':');
        output.Append(c);
        output.Append(':');
        output.Append(o);
        output.Append(':');
        output.Append(f);
        output.Append(':');
        output.Append(g);
        output.Append(':');
        output.Append(s);
        output.Append(':');
        output.Append(b);
        output.Append(':');
        output.Append(cc);
        output.Append(':');
        output.Append(oid);
        output.Append(':');
        output.Append(co);
        output.Append(':');
        output.Append(trackId);
        return output.ToString();
    }

    /// <summary>
    /// Needs at least 13 ':'-separated parts with a numeric 13th; fewer parts throw
    /// IndexOutOfRangeException and a non-numeric trackId throws FormatException, both caught in
    /// RestoreContent. Extra parts are ignored, but a value containing ':' would shift every later
    /// field, which is why TrackCounter replaces ':' in caller fields.
    /// </summary>
    public Tracking(string compressedString)
    {
        string[] fields = compressedString.Split(Track.TRACK_FIELD_SEPERATOR);
        rid = fields[0];
        k = fields[1];
        p = fields[2];
        c = fields[3];
        o = fields[4];
        f = fields[5];
        g = fields[6];
        s = fields[7];
        b = fields[8];
        cc = fields[9];
        oid = fields[10];
        co = fields[11];
        trackId = System.Convert.ToInt32(fields[12]);
    }

}

/// <summary>
/// Unity component that owns the tracking queue; all queue state is static and shared by the static
/// TrackCounter API and the instance callbacks for timers, app pause and resume, saving and
/// syncing.
/// </summary>
public class Track : MonoBehaviour, PSGameManager.IGameData, PSGameManager.IRegistry
{
    private const string S3_UPLOAD_FILE_PREFIX = "track";
    public static Track instance = null;
    private static int trackClient = -1;
    private static int versionCode = 0;
    /// <summary>
    /// Random value in 1..99998 picked when no saved value exists, then kept across saves and sent
    /// with every batch as ori.
    /// </summary>
    private static int origin = 0;
    /// <summary>
    /// Last index given out by GetNextTrackingIndex; it is saved so numbering carries on after a
    /// restart.
    /// </summary>
    private static int trackingIndex = 0;
    private static long localLastSync = 0;
    private static long lastSync = 0;
    /// <summary>
    /// Time the last batch was sent; it keeps unforced sends at least 10 timestamp units apart.
    /// </summary>
    private static long lastSyncStart = 0;

    /// <summary>
    /// Records waiting for server acknowledgement, oldest first: batches are read from the front
    /// and acknowledgements remove from the front.
    /// </summary>
    private static List<Tracking> trackingData = new List<Tracking>();
    /// <summary>
    /// Printed JSON of recently queued records, used to reject exact repeats;
    /// ClearOldScheduledTracking drops entries older than 120 timestamp units.
    /// </summary>
    private static List<string> scheduledTracking = new List<string>();
    /// <summary>
    /// Holds records queued while trackingData is null; RestoreContent appends them after the
    /// loaded records.
    /// </summary>
    private static List<Tracking> tempTracking = new List<Tracking>();
    private static StringBuilder sendPendingTrackingStringBuilder = new StringBuilder();

    /// <summary>
    /// Exclusive upper bound for the integer Random.Range, so a generated origin is 1..99998.
    /// </summary>
    private const int TRACK_ORIGIN_MAX = 99999;
    private const int TRACK_MOD_VALUE = 10000;
    private const int MAX_TRACKING_LENGTH = 600;
    /// <summary>
    /// Largest number of records in one request.
    /// </summary>
    private const int MAX_TRACKING_ONE_SHOT = 500;
    /// <summary>
    /// Largest number of saved records loaded; older ones beyond it are dropped.
    /// </summary>
    private const int MAX_TRACKING_COUNT_LOAD = 5000;
    public const char TRACK_FIELD_SEPERATOR = ':';
    /// <summary>
    /// Ends each record in a batch; neither separator survives SanitizeTrackingField, so caller
    /// values cannot break the record format.
    /// </summary>
    private const char TRACKING_SEPERATOR = '^';

    /// <summary>
    /// Pausing sends the identity mapping right away and forces a save, while resuming schedules
    /// the mapping 45 seconds later; OnDestroy removes these same three handlers, so any handler
    /// added here must also be removed there.
    /// </summary>
    void Awake()
    {
        instance = this;
        GameEvents.OnApplicationPaused += SendUpdateToDauMapping;
     
        GameEvents.OnApplicationResumed += SendDauMappingRequest;
        GameEvents.OnApplicationPaused += Save;
    }

    void Start()
    {
        // Runs TriggerNormalSync now and then every 10 seconds. Invoke and InvokeRepeating find
        // methods by their string names, so renaming TriggerNormalSync or SendUpdateToDauMapping
        // breaks them with no compile error.
        InvokeRepeating("TriggerNormalSync", 0.0f, 10.0f);
        SendDauMappingRequest();
    }

    private void Save()
    {
        PSEngineEvents.RaiseForceSave(this, true);
    }


    private void SendDauMappingRequest()
    {
       Invoke("SendUpdateToDauMapping", 45.0f);
        
    }

    /// <summary>
    /// Wraps at 10000, so indices run 1..9999 and then 0: 9999 + 1 gives 10000 % 10000 = 0.
    /// </summary>
    public static int GetNextTrackingIndex()
    {
        trackingIndex = trackingIndex + 1;
        trackingIndex = trackingIndex % TRACK_MOD_VALUE;
        return trackingIndex;
    }

    /// <summary>
    /// Builds the save payload: every queued record in compressed form joined with "[*]", plus the
    /// sync times, origin and index counter as strings. RestoreContent reads back the same keys.
    /// </summary>
    public static JSONObject GetTrackingObj()
    {
        Dictionary<string, string> trackingObj = new Dictionary<string, string>();
        List<string> trackDataList = new List<string>();
        foreach (Tracking td in trackingData)
        {
            trackDataList.Add(td.GetCompressedString());
        }
        trackingObj.Add("data", PSUtil.ConvertStringListToString(trackDataList, "[*]"));
        trackingObj.Add("lastSync", lastSync.ToString());
        trackingObj.Add("localLastSync", localLastSync.ToString());
        trackingObj.Add("origin", origin.ToString());
        trackingObj.Add("trackingIndex", trackingIndex.ToString());
        return new JSONObject(trackingObj);
    }

    public void TriggerNormalSync()
    {
        PSEngineEvents.RaiseSyncToServer(this, true);
    }

    /// <summary>
    /// Removes exact duplicates from the queue, keeping the first copy and the original order; with
    /// records A, B, A2, where A2 prints the same JSON as A, the queue becomes A, B.
    /// </summary>
    private static void CleanupTrackingData()
    {
        HashSet<string> existingMsgs = new HashSet<string>();
        List<Tracking> tempTrackingData = new List<Tracking>();
        for (int i = 0; i < trackingData.Count; i++)
        {
            Tracking t = trackingData[i];
            string tStr = t.GetJsonObj().Print(false);
            if (existingMsgs.Contains(tStr))
            {
                continue;
            }
            existingMsgs.Add(tStr);
            tempTrackingData.Add(t);
        }
        trackingData = new List<Tracking>(tempTrackingData);
    }

    /// <summary>
    /// Sends the oldest queued records, at most 500, as one request. Nothing happens until all
    /// entities are read, the user has a TrackingId and a connection exists. Sent records stay
    /// queued until HandleServerResponse removes them, so a batch with no acknowledgement goes out
    /// again on a later call.
    /// </summary>
    public static void SyncPendingTracking(bool fromServerAck = false, bool force = false)
    {
        if ((!PSGameManager.gameManager.AllEntitiesRead) || (User.UserInstance.TrackingId == ""))
        {
            return;
        }

        ConnectionWrapper conn = ConnectionWrapper.Conn;
        if (conn == null) return;
           
        // Runs before each batch is built, so the same event cannot appear twice in one request.
        CleanupTrackingData();

        long curTime = PSUtil.GetCurrentTimestamp();
        bool sync = false;
        // A send is due when either sync time is more than 10 units old, or localLastSync lies in
        // the future, and no send started in the last 10 units. For example, with lastSync 100,
        // lastSyncStart 105 and now 112: 12 > 10 but 7 ≤ 10, so nothing is sent. fromServerAck and
        // force skip this check but not the empty-queue check.
        if ((curTime - lastSync > 10)
            || (curTime - localLastSync > 10)
            || (localLastSync > curTime))
        {
            if (curTime - lastSyncStart > 10)
            {
                sync = true;
            }
        }
        if ((trackingData.Count > 0) && (sync || fromServerAck || force))
        {
            // Set before sending, so calls within the next 10 units do not resend the same batch
            // while the reply is pending.
            lastSyncStart = curTime;
            int trackingListCount = trackingData.Count;
            int oneShotCount;
            sendPendingTrackingStringBuilder.Clear();
            StringBuilder trackSB = new StringBuilder();
            // Each record becomes rid:k:p:c:o:f:g:s:b:cc:oid:co: followed by '^'. Unlike
            // GetCompressedString, it leaves out trackId and ends with a trailing ':'.
            for (oneShotCount = 0; ((oneShotCount < MAX_TRACKING_ONE_SHOT) && (oneShotCount < trackingListCount)); oneShotCount++)
            {
                Tracking td = trackingData[oneShotCount];
                string rid = td.Rid;
                // Records with an empty Rid are sent under the current user's TrackingId.
                if (rid == "")
                {
                    rid = User.UserInstance.TrackingId;
                }
                trackSB.Clear();
                trackSB.Append(rid);
                trackSB.Append(TRACK_FIELD_SEPERATOR);
                trackSB.Append(td.K);
                trackSB.Append(TRACK_FIELD_SEPERATOR);
                trackSB.Append(td.P);
                trackSB.Append(TRACK_FIELD_SEPERATOR);
                trackSB.Append(td.C);
                trackSB.Append(TRACK_FIELD_SEPERATOR);
                trackSB.Append(td.O);
                trackSB.Append(TRACK_FIELD_SEPERATOR);
                trackSB.Append(td.F);
                trackSB.Append(TRACK_FIELD_SEPERATOR);
                trackSB.Append(td.G);
                trackSB.Append(TRACK_FIELD_SEPERATOR);
                trackSB.Append(td.S);
                trackSB.Append(TRACK_FIELD_SEPERATOR);
                trackSB.Append(td.B);
                trackSB.Append(TRACK_FIELD_SEPERATOR);
                trackSB.Append(td.Cc);
                trackSB.Append(TRACK_FIELD_SEPERATOR);
                trackSB.Append(td.Oid);
                trackSB.Append(TRACK_FIELD_SEPERATOR);
                trackSB.Append(td.Co);
                trackSB.Append(TRACK_FIELD_SEPERATOR);
                trackSB.Append(TRACKING_SEPERATOR);
                sendPendingTrackingStringBuilder.Append(trackSB);
            }
            // Replaces every character other than letters, digits, '_', '.', ':' and '^' with '-',
            // so the separators survive while unsanitized values such as Rid are made to match the
            // allowed set.
            string reqStrSanitized = SanitizeTrackingData(sendPendingTrackingStringBuilder.ToString());

            JSONObject reqBody = new JSONObject();
            reqBody.AddField("rid", User.UserInstance.TrackingId);
            reqBody.AddField("gps", User.UserInstance.PsId);
            reqBody.AddField("gid", "20");
            reqBody.AddField("cli", trackClient.ToString());
            reqBody.AddField("ori", origin.ToString());
            // b and tid come only from the head record. HandleServerResponse removes records only
            // when the reply's trackId equals the head's TrackId, the value sent here as tid.
            reqBody.AddField("b", trackingData[0].B);
            reqBody.AddField("tr", reqStrSanitized);
            reqBody.AddField("tid", trackingData[0].TrackId.ToString());


            conn.SendRequest("https://api.example:11000/rest",
                PSConstants.ActionController.sync.ToString(),
                PSConstants.NetworkController.track.ToString(),
                reqBody, false);
        }
    }

    public static string SanitizeTrackingField(string f)
    {
        // For example, "Level 3!" becomes "Level-3-"; spaces, ':', '^' and '[' all become '-'.
        return Regex.Replace(f, "[^a-zA-Z0-9_.]", "-");
    }

    public static string SanitizeTrackingData(string f)
    {
        // Same as SanitizeTrackingField, but keeps ':' and '^' because it runs on a whole batch
        // string.
        return Regex.Replace(f, "[^a-zA-Z0-9_:^.]", "-");
    }

    /// <summary>
    /// Queues one event. Records whose printed JSON is 600 characters or longer are dropped with a
    /// warning, and exact repeats are dropped with an error log.
    /// </summary>
    public static void TrackCounter(string k = "", string p = "", string c = "",
       string o = "", string f = "", string g = "", string s = "", string co = "", string oppId = "")
    {
        if ((trackingData == null) && (instance != null))
        {
            return;
        }

        // The index is taken before any rejection, so indices can skip values.
        int trackId = GetNextTrackingIndex();

        // Reset to 0 on each call, so B is "0" for every new record.
        versionCode = 0;

        Tracking td = new Tracking();
        td.K = SanitizeTrackingField(k);
        td.P = SanitizeTrackingField(p);
        td.C = SanitizeTrackingField(c);
        td.O = SanitizeTrackingField(o);
        td.F = SanitizeTrackingField(f);
        td.G = SanitizeTrackingField(g);
        td.S = SanitizeTrackingField(s);
        td.Co = SanitizeTrackingField(co);
        td.Oid = SanitizeTrackingField(oppId);
        // Cc holds the timestamp, so identical calls within one timestamp unit produce identical
        // JSON and the second one is treated as scheduled.
        td.Cc = PSUtil.GetCurrentTimestamp().ToString();
        td.Rid = User.UserInstance.TrackingId;
        td.B = versionCode.ToString();
        td.TrackId = trackId;
        string msg = td.GetJsonObj().Print(false);
        if (string.IsNullOrEmpty(msg))
        {
            return;
        }
        if (CheckIfTrackingScheduled(td))
        {
            Debug.LogError("not sending duplicate tracking: " + td.GetJsonObj().Print(false));
        }
        else if (msg.Length < MAX_TRACKING_LENGTH)
        {
            // trackingData is filled directly when it exists; the record also goes into
            // scheduledTracking and is written to the crash log.
            if (trackingData != null)
            {
                trackingData.Add(td);
            }
            else
            {
                tempTracking.Add(td);
            }
            scheduledTracking.Add(msg);
            FirebaseCrashlyticsManager.Log( msg);
        }
        else
        {
            Debug.LogWarning("Tracking rejected coz it's too long");
        }
    }

    public static void TrackCounterSampled(string k, string p, string c, string o, string f, string g, string s,
        string co, string oppId)
    {
        // The integer Random.Range(0, 100) returns 0..99, so about 1 call in 100 is recorded.
        int random = UnityEngine.Random.Range(0, 100);
        if (random == 1)
        {
            TrackCounter(k, p, c, o, f, g, s, co, oppId);
        }
    }
    public static void TrackDialog(string o, string f, string g, string s, string co, string oppId)
    {
        // Records a dialog event with k fixed to "dialog" and p and c left empty.
        TrackCounter("dialog", "", "", o, f, g, s, co, oppId);
    }

    /// <summary>
    /// Compares printed JSON, Cc included, so a record counts as scheduled only if an identical one
    /// was queued in the same timestamp unit and has not yet expired.
    /// </summary>
    public static bool CheckIfTrackingScheduled(Tracking t)
    {
        if (scheduledTracking.Contains(t.GetJsonObj().Print(false)))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Drops entries whose Cc is more than 120 units old. At time 1000 the cutoff is 880, so an
    /// entry stamped 879 is removed and one stamped 880 stays. Each entry is parsed back through
    /// the JSON constructor only to read Cc.
    /// </summary>
    public static void ClearOldScheduledTracking()
    {
        long curTime = PSUtil.GetCurrentTimestamp();
        long expiryTime = curTime - 120;
        List<string> toBeDeleted = new List<string>();
        for (int i = 0, count = scheduledTracking.Count; i < count; i++)
        {
            Tracking t = new Tracking(new JSONObject(scheduledTracking[i]));
            long trackedTime = System.Convert.ToInt64(t.Cc);
            if (trackedTime < expiryTime)
            {
                toBeDeleted.Add(scheduledTracking[i]);
            }
        }
        foreach (string s in toBeDeleted)
        {
            scheduledTracking.Remove(s);
        }
    }

    public void SendTracking(string trackData)
    {
        // Maps up to seven "[*]"-separated values onto k..s; missing trailing values stay empty
        // and extra ones are ignored. For example, "shop[*]buy" tracks k "shop" and p "buy".
        string[] fields = trackData.Split(new string[] { "[*]" }, System.StringSplitOptions.None);

        // An empty first value drops the whole message.
        if (string.IsNullOrEmpty(fields[0]))
        {
            return;
        }
        string k = "";
        string p = "";
        string c = "";
        string o = "";
        string f = "";
        string g = "";
        string s = "";

        k = fields[0];
        if (fields.Length > 1)
        {
            p = fields[1];
        }
        if (fields.Length > 2)
        {
            c = fields[2];
        }
        if (fields.Length > 3)
        {
            o = fields[3];
        }
        if (fields.Length > 4)
        {
            f = fields[4];
        }
        if (fields.Length > 5)
        {
            g = fields[5];
        }
        if (fields.Length > 6)
        {
            s = fields[6];
        }

        TrackCounter(k, p, c, o, f, g, s);
    }

    /// <summary>
    /// Sends the player's account, device and advertiser identifiers as one dau_mapping sync
    /// request. Nothing is sent while PsId is empty.
    /// </summary>
    public void SendUpdateToDauMapping()
    {
        if (string.IsNullOrEmpty(User.UserInstance.PsId))
        {
            return;
        }
        int trackingClient = PSUtil.GetTrackingClient();

        JSONObject args = new JSONObject();
        args.AddField("gid", "20");
        args.AddField("cli", PSUtil.GetTrackingClient().ToString());
        args.AddField("ps_id", User.UserInstance.PsId);
        args.AddField("tracking_id", User.UserInstance.TrackingId);
        args.AddField("gpsid", User.UserInstance.Gpsid);
        args.AddField("sync_id", User.UserInstance.SyncId);
        args.AddField("xpromo_id", User.UserInstance.XpromoId);
        args.AddField("adid", User.UserInstance.AdjustDeviceId);
        // The advertiser id goes under adv_id on Android and idfa on iOS, and is left out for any
        // other client.
        if (trackingClient == (int)PSConstants.TrackingClient.ANDROID)
        {
            args.AddField("adv_id", User.UserInstance.AdvertiserId);
        }
        else if (trackingClient == (int)PSConstants.TrackingClient.IOS)
        {
            args.AddField("idfa", User.UserInstance.AdvertiserId);
        }

        args.AddField("device_id", User.UserInstance.DeviceId);
        args.AddField("fbbid", User.UserInstance.Fbbid);
        args.AddField("appleid", User.UserInstance.Appleid);
        args.AddField("googleid", User.UserInstance.Googleid);


        JSONObject reqBody = new JSONObject();
        reqBody.AddField("d", args);
        reqBody.AddField("c", PSConstants.NetworkController.dau_mapping.ToString());
        reqBody.AddField("a", PSConstants.ActionController.sync.ToString());

        ConnectionWrapper conn = ConnectionWrapper.Conn;

        conn.SendRequest("https://api.example:11000/pipeline", reqBody, null);
    }

    public JSONObject SaveContent(int index)
    {
        return GetTrackingObj();
    }

    /// <summary>
    /// Appends the saved records to trackingData without clearing it, so events queued before the
    /// load stay ahead of the restored ones.
    /// </summary>
    public void RestoreContent(JSONObject obj, int index)
    {
        if (!PSUtil.IsJsonObjectNull(obj))
        {
            try
            {
                string serializedTrackingData = obj.GetField("data").str;
                List<string> deserializedTrackingDataList = PSUtil.ConvertStringToStringList(serializedTrackingData, "[*]");
                // Keeps only the newest 5000 records; with 5200 saved, GetRange(200, 5000) drops
                // the first 200.
                if (deserializedTrackingDataList.Count > MAX_TRACKING_COUNT_LOAD)
                {
                    deserializedTrackingDataList = deserializedTrackingDataList.GetRange(deserializedTrackingDataList.Count - MAX_TRACKING_COUNT_LOAD, MAX_TRACKING_COUNT_LOAD);
                }

                foreach (string compressedTracking in deserializedTrackingDataList)
                {
                    trackingData.Add(new Tracking(compressedTracking));
                }
                lastSync = System.Convert.ToInt64(obj.GetField("lastSync").str);
                localLastSync = System.Convert.ToInt64(obj.GetField("localLastSync").str);
                // Saved data without an origin gets a new random one.
                if (obj.HasField("origin"))
                {
                    origin = System.Convert.ToInt32(obj.GetField("origin").str);
                }
                else
                {
                    origin = UnityEngine.Random.Range(1, TRACK_ORIGIN_MAX);
                }
                trackingIndex = System.Convert.ToInt32(obj.GetField("trackingIndex").str);
            }
            catch (System.Exception e)
            {
                // A failure partway through leaves any records and values parsed before it in
                // place. The raw save data and the exception are logged, uploaded under the track
                // prefix, and reported as a track_load_error event.
                StringBuilder exceptionMsg = new StringBuilder();
                exceptionMsg.Append(obj.Print(false));
                exceptionMsg.Append("||");
                exceptionMsg.Append(e.Message);
                exceptionMsg.Append("||");
                exceptionMsg.Append(e.StackTrace);
                exceptionMsg.Append("||");
                FirebaseCrashlyticsManager.LogException(e);
                S3Uploader.UploadUserLocalFileToS3(S3_UPLOAD_FILE_PREFIX, exceptionMsg.ToString());
                FirebaseEvents.FireFirebaseEvent("track_load_error");

                FirebaseCrashlyticsManager.Log("Tracking Load Exception for Rid : " + User.UserInstance.SyncId + " is : " + e.Message + " And Data from local File is: " + obj.Print(false));

            }
        }
        else
        {
            // With no saved data, the queue starts with a fresh random origin.
            origin = UnityEngine.Random.Range(1, TRACK_ORIGIN_MAX);
        }
        // Buffered records go after everything restored, and the buffer is emptied so they are not
        // added twice.
        foreach (Tracking td in tempTracking)
        {
            trackingData.Add(td);
        }
        tempTracking.Clear();
        
    }

    public void SyncToServer(bool forceSync = false)
    {

        // Pruning runs after every sync attempt, whether or not a batch was sent.
        SyncPendingTracking( false, forceSync);
        ClearOldScheduledTracking();
    }

    /// <summary>
    /// Handles only track/sync replies. On success it removes savedCount records from the front;
    /// when s is false it removes one. Either removal happens only if the reply's trackId matches
    /// the head's TrackId. With a queue of 750 whose head id is 42, a reply with trackId 42 and
    /// savedCount 500 leaves the last 250. A stale reply for a batch already removed changes
    /// nothing.
    /// </summary>
    public void HandleServerResponse(string data)
    {
        JSONObject respJson = new JSONObject(data);
        string action = respJson.GetField("a").str;
        string controller = respJson.GetField("c").str;
        bool success = respJson.GetField("s").b;
        if (controller == PSConstants.NetworkController.track.ToString()
            && action == PSConstants.ActionController.sync.ToString())
        {
            JSONObject respData = respJson.GetField("d");
            lastSync = respData.GetField("lastSync").i;

            int savedTrackId = System.Convert.ToInt32(respData.GetField("trackId").str);   //savedTrackId is id of tracking which is saved to server sucessfully.
            int savedTrackCount = 0;
            if(success == false)
            {
                //manual check as if server does not sneds s=true then server hasnt process the tracks.
                savedTrackCount = 1;
            }
            else
            {
                savedTrackCount = System.Convert.ToInt32(respData.GetField("savedCount").str);
            }

            if ((trackingData.Count > 0) && (savedTrackId == trackingData[0].TrackId))
            {
                trackingData.RemoveRange(0, savedTrackCount);
            }
        }
    }

    public void PreSave()
    {
    }

    public void PostLoad()
    {

    }

    public JSONObject ResetContent()
    {
        return new JSONObject();
    }

    public void RegisterComponent(List<string> fileNames, PSGameUtil.LoadContentActionType type, PSConstants.NetworkController controller,
           PSConstants.ActionController action = PSConstants.ActionController.NONE)
    {
        PSGameUtil.MapComponentToContent(this, fileNames, type, controller, action);
    }

    void OnDestroy()
    {
        GameEvents.OnApplicationPaused -= SendUpdateToDauMapping;
        GameEvents.OnApplicationResumed -= SendDauMappingRequest;
        GameEvents.OnApplicationPaused -= Save;
    }
}
