/*
 * Keeps the shared table of A/B experiments, keyed by name, and decides which variant this user
 * gets in each. Experiments come from two sources: a built-in encoded list that
 * PerformHardCodedAllocations allocates locally, and the server's "sync" reply, where
 * HandleServerResponse merges the server's allocations with local ones. GetExperiment and
 * GetChosenVariant read the table but answer nothing until expLoaded is set by RestoreContent or a
 * sync reply. Allocations go back to the server through UpdateUserObject, are counted through
 * Track, and are persisted by SaveContent/RestoreContent as a string blob plus sync timestamps.
 * The state is static, so every instance shares it.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class ExperimentWrapper : PSGameManager.IRegistry, PSGameManager.IGameData
{
    /// <summary>
    /// Interval handed to PSUtil.passesBasicSyncChecks for both throttles: the fetch in
    /// SyncToServer and the upload in UpdateUserObject.
    /// </summary>
    private const int ExperimentSyncInterval = 300;
    private const string Filename = "expinfoV2.dat";
    private const string ExperimentServer = "https://game-server.example:13020/rest";
    /// <summary>
    /// Maps experiment name to Experiment. RestoreContent replaces the whole map, and allocations
    /// overwrite single entries.
    /// </summary>
    private static Dictionary<string, Experiment> _experimentsMap = new Dictionary<string, Experiment>();

    /// <summary>
    /// _lastUpdate holds the lastUpdate value from the last accepted server reply and is echoed
    /// back on each fetch. _userExpUpdate is the local time that reply was handled.
    /// </summary>
    private static long _lastUpdate = 0;
    private static long _userExpUpdate = 0;
    private static long _lastUserExperimentsSync = 0;
    /// <summary>
    /// SyncId of the user whose reply was last applied. HandleServerResponse compares the reply's
    /// RefId with it to decide whether allocations must be re-sent.
    /// </summary>
    private static string _lastSyncedUser = "";
    private static long _lastSyncStart = 0;
    /// <summary>
    /// Allocation records appended by SaveExpAllocationForTracking; the code here only adds to this
    /// list.
    /// </summary>
    private static List<JSONObject> _expAllocations = new List<JSONObject>();
    /// <summary>
    /// Set when a fetch is sent and cleared by any reply. Together with _lastSyncStart it drops a
    /// second unforced fetch sent within 20 timestamp units.
    /// </summary>
    private static bool _syncInProgress = false;

    public static bool ExpLoaded { get { return expLoaded; } }

    private static bool expLoaded = false;

    private static JSONObject GetUserInfoObject()
    {
        var userObj = new JSONObject();
        User.UserInstance.GetUserInfo(userObj);        //fetch email adds devicename/version etc.
        return userObj;
    }

    /*
     * Hardcoded experiments.
     */
    //-1=>server allocates as soon as user request it from server
    //-2=>Allocated before gamestart
    private static string hardCodedExps = "content_experiment:-2:1:1:1:[0.5,0.5];layout_experiment:-2:2:1:1:[0,0.01,0.99];pricing_experiment:-1:3:1:1:[0.5,0.5]";
    /// <summary>
    /// Same format as hardCodedExps and chosen instead on the iPhone player. DecodeGameExpData
    /// reads each ';'-separated entry as
    /// name:version:gaDim:androidSwitch:iosSwitch:[probabilities]. For example, the first entry
    /// gives version -2, gaDim 1, both switches 1, and variants 0 and 1 at 0.5 each.
    /// </summary>
    private static string hardCodedExpsIos = "content_experiment:-2:1:1:1:[0.5,0.5];layout_experiment:-2:2:1:1:[0,0.01,0.99];pricing_experiment:-1:3:1:1:[0.5,0.5]";

    /// <summary>
    /// Makes PerformHardCodedAllocations run at most once per process; Reset does not clear it.
    /// </summary>
    private static bool _hardCodedAllocationsDone = false;

    /// <summary>
    /// Allocates a variant for each built-in experiment that the table lacks or holds at another
    /// version, records it for tracking, then sends counters and asks for a save. Because
    /// GetExperiment returns null before expLoaded, calling this before saved data is restored
    /// reallocates every built-in experiment.
    /// </summary>
    private static void PerformHardCodedAllocations()
    {
        if (_hardCodedAllocationsDone) {
            return;
        }
        _hardCodedAllocationsDone = true;
        string hardCodedExpsOnDevice = hardCodedExps;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            hardCodedExpsOnDevice = hardCodedExpsIos;
        }
        var hardCodedExpList = DecodeGameExpData(hardCodedExpsOnDevice);
        var namesArr = new List<string>();
        for (var i = 0; i < hardCodedExpList.Count; i++) {
            var expJson = hardCodedExpList[i];
            Experiment exp = new Experiment();
            exp.initWithExp(expJson);
            var name = exp.ExpName;
            var version = exp.Version;
            var gaDim = exp.GaDim;
            namesArr.Add(name);
            var existingExpObj = GetExperiment(name);
            if (existingExpObj == null || existingExpObj.Version != version) {
                var variant = exp.allocateVariant();
                _experimentsMap[name] = exp;
                SaveExpAllocationForTracking(name, version, variant, gaDim);
            }
        }
        // Sends a counter for every experiment in the table, not only the ones just allocated.
        TrackExpAllocation();
        PSGameUtil.RequestSaveContent(instance, false);
    }

    /// <summary>
    /// Uploads the user's current name:version:variant list, at most once per sync interval unless
    /// forced. Does nothing without a SyncId.
    /// </summary>
    public static void UpdateUserObject(bool forceUpdate)
    {
        if ((User.UserInstance.SyncId == "") || (User.UserInstance.SyncId == null))
            return;

        var passedThreshold = PSUtil.passesBasicSyncChecks(_lastUserExperimentsSync,
            ExperimentSyncInterval);

        if (forceUpdate || passedThreshold) {
            var data = GetUserInfoObject();
            // EncodeUserExpData returns null rather than an empty string when the table is empty.
            data.AddField("userExp", EncodeUserExpData(_experimentsMap));
            var obj = new JSONObject();
            obj.AddField("d", data);
            obj.AddField("a", "update");
            obj.AddField("c", "exp");
            // The timestamp is taken when the request is sent; the server's "update" reply
            // refreshes it again.
            _lastUserExperimentsSync = PSUtil.GetCurrentTimestamp();
            var conn = ConnectionWrapper.Conn;
            conn.SendRequest(ExperimentServer, obj);
        }
    }

    /// <summary>
    /// Clears only the timestamps and the loaded flag. The table and _lastSyncedUser stay, but
    /// GetExperiment returns null until RestoreContent or a sync reply sets expLoaded again.
    /// </summary>
    public static void Reset()
    {
        _lastUpdate = 0;
        _userExpUpdate = 0;
        _lastUserExperimentsSync = 0;
        _lastSyncStart = 0;

        expLoaded = false;
    }

    /// <summary>
    /// Encodes each Experiment to its own string with Experiment.Encode, ready for
    /// PSUtil.ConvertAnyDictToString in SaveContent.
    /// </summary>
    private static Dictionary<string, string> Serialise(Dictionary<string, Experiment> experimentsMap)
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        foreach (KeyValuePair<string, Experiment> entry in experimentsMap) {
            dict.Add(entry.Key, entry.Value.Encode());
        }
        return dict;
    }

    /// <summary>
    /// Inverse of Serialise: rebuilds each entry with Experiment.Decode under the same key.
    /// </summary>
    private static Dictionary<string, Experiment> Deserialise(Dictionary<string, string> dict)
    {
        Dictionary<string, Experiment> experimentsMap = new Dictionary<string, Experiment>();
        foreach (KeyValuePair<string, string> entry in dict) {
            Experiment exp = Experiment.Decode(entry.Value);
            experimentsMap.Add(entry.Key, exp);
        }
        return experimentsMap;
    }

    /// <summary>
    /// Returns null before load, for an unknown name, or when the stored experiment reports
    /// isAvailable() as false.
    /// </summary>
    public static Experiment GetExperiment(string expName)
    {
        if (!expLoaded) {
            return null;
        }
        if (_experimentsMap.ContainsKey(expName)) {
            Experiment exp = _experimentsMap[expName];
            if (exp.isAvailable()) {
                return exp;
            }
        }
        return null;
    }

    public static void SaveExpAllocationForTracking(string expName, int version, int chosenVariant, int gaDim)
    {
        JSONObject obj = new JSONObject();
        obj.AddField("name", expName);
        obj.AddField("version", version);
        obj.AddField("variant", chosenVariant);
        obj.AddField("gaDim", gaDim);
        _expAllocations.Add(obj);
    }

    /// <summary>
    /// Sends one "experiment" counter per table entry with its name, version and a variant label.
    /// Values 0 to 8 map to control and var1 through var8; any other value maps to "default".
    /// </summary>
    public static void TrackExpAllocation()
    {
        foreach (KeyValuePair<string, Experiment> entry in _experimentsMap)
        {
            string name = entry.Key;
            Experiment exp = entry.Value;
            if (exp == null) continue;
            int chosenVariant = exp.getChosenVariant();
            int version = exp.Version;
            string expVariant = "control";
            switch (chosenVariant)
            {
                case PSConstants.EXP_VAR_CONTROL:
                    expVariant = "control";
                    break;
                case PSConstants.EXP_VAR_1:
                    expVariant = "var1";
                    break;
                case PSConstants.EXP_VAR_2:
                    expVariant = "var2";
                    break;
                case PSConstants.EXP_VAR_3:
                    expVariant = "var3";
                    break;
                case PSConstants.EXP_VAR_4:
                    expVariant = "var4";
                    break;
                case PSConstants.EXP_VAR_5:
                    expVariant = "var5";
                    break;
                case PSConstants.EXP_VAR_6:
                    expVariant = "var6";
                    break;
                case PSConstants.EXP_VAR_7:
                    expVariant = "var7";
                    break;
                case PSConstants.EXP_VAR_8:
                    expVariant = "var8";
                    break;
                default:
                    expVariant = "default";
                    break;
            }
            Track.TrackCounter("experiment", name, version.ToString(), expVariant, "", "", "", "", "");
        }
    }

    /// <summary>
    /// Returns the experiment variant for the given experiment name.
    /// The experiment can be found using the <see cref="GetExperiment(string expName)"/>
    /// function.
    /// 
    /// </summary>
    /// <param name="expName">Experiment Name.</param>        
    /// <returns>The variant.
    /// </returns>
    public static int GetChosenVariant(string expName)
    {
        Experiment exp = GetExperiment(expName);
        // Falls back to control (0) whenever GetExperiment gives null, including before load.
        int chosenVariant = PSConstants.EXP_VAR_CONTROL;
        if (exp != null) {
            chosenVariant = exp.getChosenVariant();
        }
        return chosenVariant;
    }

    /// <summary>
    /// Parses comma-separated name:version:variant triples. For example, "pricing_experiment:3:1"
    /// gives expName pricing_experiment, version "3" and chosenVariant "1", all kept as strings.
    /// Empty entries are skipped; an entry with fewer than three parts throws on indexing.
    /// </summary>
    private static List<JSONObject> DecodeUserExpData(string encodedStr)
    {
        List<JSONObject> list = new List<JSONObject>();
        if (encodedStr == "" || encodedStr == null) return list;
        var encodedExps = encodedStr.Split(',');
        foreach (var encodedExp in encodedExps) {
            if (encodedExp.Equals(""))
                continue;
            var expElem = encodedExp.Split(':');
            JSONObject obj = new JSONObject();
            obj.AddField("expName", expElem[0]);
            obj.AddField("version", expElem[1]);
            obj.AddField("chosenVariant", expElem[2]);
            list.Add(obj);
        }
        return list;
    }

    /// <summary>
    /// Builds the triple format that DecodeUserExpData reads, joined by commas, one triple per
    /// table entry.
    /// </summary>
    private static string EncodeUserExpData(Dictionary<string, Experiment> experimentsMap)
    {
        string expEncNames = null;
        foreach (var entry in experimentsMap) {
            var expObj = entry.Value;
            var expElem = expObj.ExpName + ":" + System.Convert.ToString(expObj.Version) + ":" +
                          System.Convert.ToString(expObj.getChosenVariant());
            if (expEncNames == null) {
                expEncNames = expElem;
            } else {
                expEncNames = expEncNames + "," + expElem;
            }
        }
        return expEncNames;
    }

    /// <summary>
    /// Parses experiment definitions in the format of the built-in strings. Numeric fields go
    /// through Convert.ToInt32, so a non-numeric field throws.
    /// </summary>
    private static List<JSONObject> DecodeGameExpData(string encoding)
    {
        var list = new List<JSONObject>();
        var encodedExps = encoding.Split(';');
        foreach (var encodedExp in encodedExps) {
            if (encodedExp == "") continue;
            var expElem = encodedExp.Split(':');
            JSONObject obj = new JSONObject();

            obj.AddField("expName", expElem[0]);
            obj.AddField("version", System.Convert.ToInt32(expElem[1]));
            obj.AddField("gaDim", System.Convert.ToInt32(expElem[2]));
            obj.AddField("androidSwitch", System.Convert.ToInt32(expElem[3]));
            obj.AddField("iosSwitch", System.Convert.ToInt32(expElem[4]));

            // Drops the first and last characters (the brackets) before splitting. So
            // "[0,0.01,0.99]" yields three variants named 0, 1 and 2 with those probabilities.
            var variantProbs = expElem[5].Substring(1, expElem[5].Length - 2).Split(',');
            var varArr = new JSONObject[variantProbs.Length];
            for (var j = 0; j < variantProbs.Length; j++) {
                JSONObject variantObj = new JSONObject();
                variantObj.AddField("name", j);
                // Invariant culture makes "0.5" parse the same on devices whose locale uses a
                // comma as the decimal separator.
                variantObj.AddField("prob", (float)System.Convert.ToDouble(variantProbs[j], System.Globalization.CultureInfo.InvariantCulture));
                varArr[j] = variantObj;
            }
            obj.AddField("variant", new JSONObject(varArr));
            list.Add(obj);
        }

        return list;
    }

    /// <summary>
    /// PreSave runs first so a subclass can adjust state before it is captured.
    /// </summary>
    public JSONObject SaveContent(int index)
    {
        PreSave();
        var obj = new JSONObject();
        // These separator strings must match the ones passed to ConvertStringToStringDictionary in
        // RestoreContent.
        obj.AddField("arr", PSUtil.ConvertAnyDictToString<string, string>(Serialise(_experimentsMap), "[:]", "[*]"));
        obj.AddField("lastUpdate", _lastUpdate.ToString());
        obj.AddField("userExpUpdate", _userExpUpdate.ToString());
        obj.AddField("lastSyncedUser", _lastSyncedUser);
        obj.AddField("lastUserExperimentsSync", _lastUserExperimentsSync.ToString());
        return obj;
    }

    public void RestoreContent(JSONObject obj, int index)
    {
        // Expects every field that SaveContent writes. A timestamp that fails to parse becomes 0
        // through TryParse.
        var str = obj.GetField("arr").str;
        _experimentsMap = ExperimentWrapper.Deserialise(PSUtil.ConvertStringToStringDictionary(str, "[:]", "[*]"));
        long.TryParse(obj.GetField("lastUserExperimentsSync").str, out _lastUserExperimentsSync);
        _lastSyncedUser = obj.GetField("lastSyncedUser").str;
        long.TryParse(obj.GetField("lastUpdate").str, out _lastUpdate);
        long.TryParse(obj.GetField("userExpUpdate").str, out _userExpUpdate);
        // Setting this lets GetExperiment start answering from the restored table.
        expLoaded = true;
        PostLoad();
    }

    public JSONObject ResetContent()
    {
        var obj = new JSONObject();
        // The reset content handed back is an empty object; only the sync state is cleared.
        Reset();
        return obj;
    }

    /// <summary>
    /// Sends a "fetch" request carrying the user info, the server's last lastUpdate and the local
    /// reply time. It is throttled by the sync interval unless forced.
    /// </summary>
    public void SyncToServer(bool forceSync = false)
    {
        if (User.UserInstance.SyncId == "") {
            Debug.LogError("Cannot sync to server with empty refid");
            return;
        }
        var passedBasicCheck = PSUtil.passesBasicSyncChecks(_lastSyncStart, ExperimentSyncInterval);

        if (passedBasicCheck || forceSync) {
            var currSyncStart = PSUtil.GetCurrentTimestamp();
            // An unforced call is dropped while an earlier fetch is still pending and was sent
            // less than 20 PSUtil.GetCurrentTimestamp units ago.
            if (!forceSync && _syncInProgress && (PSUtil.GetCurrentTimestamp() - _lastSyncStart) < 20)
            {
                return;
            }
            var data = GetUserInfoObject();
            data.AddField("lastUpdate", "" + _lastUpdate);
            data.AddField("userExpUpdate", "" + _userExpUpdate);
            var obj = new JSONObject();
            obj.AddField("d", data);
            obj.AddField("c", "exp");
            var conn = ConnectionWrapper.Conn;
            // The scheduled fetch passes false as a third SendRequest argument; the forced fetch
            // uses SendRequest's default.
            if (passedBasicCheck) {
                _lastSyncStart = currSyncStart;
                _syncInProgress = true;
                obj.AddField("a", "fetch");
                conn.SendRequest(ExperimentServer, obj, false);
            } else if (forceSync) {
                _lastSyncStart = currSyncStart;
                _syncInProgress = true;
                obj.AddField("a", "fetch");
                conn.SendRequest(ExperimentServer, obj);
            }
        } else
        {
            Debug.Log("Not syncing experiment, synced recently and not foce sync");
        }
    }

    public void HandleServerResponse(string data)
    {
        var obj = new JSONObject(data, -2, false, false);
        var action = obj.GetField("a").str;
        var status = obj.GetField("s").b;
        // Cleared for every reply, including failed or unknown actions, so a new fetch is no
        // longer held back.
        _syncInProgress = false;
        if (action == "sync") {
            if (!status) {
                return;
            }
            var responseData = obj.GetField("d");
            // Drops a reply whose refid no longer matches the current SyncId, for example after
            // the user changed.
            if (responseData.GetField("refid").str != User.UserInstance.SyncId) {
                Debug.Log("Response received for an old request, rejecting");
                return;
            }
            _lastUpdate = System.Convert.ToInt32(responseData.GetField("lastUpdate").str);
            _userExpUpdate = PSUtil.GetCurrentTimestamp();
            // userExp arrives as an escaped JSON string, so backslashes are removed before it is
            // parsed.
            var userExp = responseData.GetField("userExp").str.Replace("\\", "");
            var userExpObj = new JSONObject(userExp, -2, false, false);
            var refid = userExpObj.GetField("RefId").str;
            JSONObject allocatedExps = new JSONObject();
            var userExpList = DecodeUserExpData(userExpObj.GetField("Experiment").str);


            for (var i = 0; i < userExpList.Count; i++) {
                var userAllocation = userExpList[i];
                if (!userAllocation.HasField("expName") || !userAllocation.HasField("version"))
                    continue;
                // The key is name_version; for example, layout_experiment at version 2 gives
                // "layout_experiment_2". An allocation for an older version therefore never
                // matches.
                var userAllocationKey = userAllocation.GetField("expName").str + "_" + userAllocation.GetField("version").str;
                allocatedExps.AddField(userAllocationKey, System.Convert.ToInt32(userAllocation.GetField("chosenVariant").str));
            }

            var gameExpList = DecodeGameExpData(responseData.GetField("exp").str);
            var allocNeeded = false;
            var namesArr = new List<string>();
            for (var i = 0; i < gameExpList.Count; i++) {
                var gameExpObj = gameExpList[i];
                Experiment exp = new Experiment();
                exp.initWithExp(gameExpObj);
                var name = exp.ExpName;
                var version = exp.Version;
                var gaDim = exp.GaDim;
                namesArr.Add(name);
                var trackAllocation = false;
                var expKey = name + "_" + System.Convert.ToString(version);
                var existingExpObj = ExperimentWrapper.GetExperiment(name);
                int variant;
                // The variant is chosen in this order. First, the server's allocation for this
                // exact version. Else the local variant if the stored version matches, which is
                // re-tracked. Else, if the stored experiment has a negative built-in version, the
                // stored object is kept as it is. Otherwise a fresh allocation is made.
                if (allocatedExps.HasField(expKey)) {
                    variant = exp.assignVariant((int)allocatedExps.GetField(expKey).i);
                } else if (existingExpObj != null && existingExpObj.Version == version) {
                    variant = exp.assignVariant(existingExpObj.getChosenVariant());
                    trackAllocation = true;
                } else if (existingExpObj != null && existingExpObj.Version < 0) {
                    variant = existingExpObj.getChosenVariant();
                    exp = existingExpObj;
                } else {
                    variant = exp.allocateVariant();
                    trackAllocation = true;
                }
                if (trackAllocation) {
                    SaveExpAllocationForTracking(name, version, variant, gaDim);
                }

                // Allocations are re-sent unless the same user was synced before, the table
                // already held this version, and the server already has it under this key.
                var userKeyAltered = true;
                if (refid == _lastSyncedUser) {
                    if (_experimentsMap.ContainsKey(name)) {
                        var prevVersion = _experimentsMap[name].Version;
                        if (prevVersion == version)
                            userKeyAltered = false;
                        if (!allocatedExps.HasField(expKey)) {
                            Debug.Log("not found key " + expKey);
                            userKeyAltered = true;
                        }
                    }
                }
                allocNeeded = allocNeeded || userKeyAltered;
                _experimentsMap[name] = exp;
            }
            var keptNames = new List<string>();
            var heldNames = new List<string>();
            foreach (KeyValuePair<string, Experiment> entry in _experimentsMap) {
                keptNames.Add(entry.Key);
                heldNames.Add(entry.Key);
            }
            foreach (var item in heldNames) {
                if (!namesArr.Contains(item)) {
                    keptNames.Remove(item);
                }
            }

            // Pushes the merged allocations back at once, bypassing the upload interval.
            if (allocNeeded) {
                ExperimentWrapper.UpdateUserObject(true);
            }

            // The loaded event fires on the first successful sync or whenever allocations changed.
            if (allocNeeded || expLoaded == false) {
                GameEvents.RaiseOnExperimentsLoaded();
            }
            // Recorded before saving so the next reply can compare its RefId against this user.
            _lastSyncedUser = User.UserInstance.SyncId;
            PSGameUtil.RequestSaveContent(this, false);
            expLoaded = true;
            // IsSynced's setter raises the job manager's completion event on the change from false
            // to true.
            IsSynced = true;

        } else if (action == "update") {
            // The server confirmed an upload, so the upload timestamp is refreshed and persisted.
            _lastUserExperimentsSync = PSUtil.GetCurrentTimestamp();
            PSGameUtil.RequestSaveContent(this, false);
        } else if (action == "no_update") {
            return;
        }
    }

    // registry  begin

    public void RegisterComponent(List<string> fileNames, PSGameUtil.LoadContentActionType type, PSConstants.NetworkController controller, PSConstants.ActionController actionController = PSConstants.ActionController.NONE)
    {
        // Hands this wrapper to PSGameUtil along with the given content files, load type and
        // controllers.
        PSGameUtil.MapComponentToContent(this, fileNames, type, controller, actionController);
    }
    // registry end

    // event subscriber begin
    private void RequestServerSync(PSGameManager.IGameData manager, bool forceSync = false)
    {
        // Reacts only to non-forced sync events aimed at this manager; PSGameUtil then schedules
        // the sync.
        if (manager == this && !forceSync)
        {
            PSGameUtil.RequestedSyncToServer(this);
        }
    }
    // event subscriber end

    public virtual void PreSave()
    {

    }

    public virtual void PostLoad()
    {

    }
}
