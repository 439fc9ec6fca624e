/*
 * Holds A/B experiment definitions and picks a variant for the current player. A Variant is a
 * numeric name with a probability, and an Experiment owns a list of them plus a version, two
 * platform switches and the chosen variant. Experiments load from server JSON through initWithExp
 * and convert back through toJson. They also round-trip through a string form, where each
 * Variant's "name|prob" text is nested inside one of the Experiment's ';'-separated fields.
 * allocateVariant draws a weighted random variant, stores it and tracks it, and getChosenVariant
 * applies the same platform gate.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class Variant {

    /// <summary>
    /// Contains neither '|' nor ';', so it does not collide with the separators of either Encode
    /// format.
    /// </summary>
    public const string DELIMITER_FOR_VARIANTS = "[@]";
    private int name;
    private float prob;

    public int Name {
        get { return this.name; }
    }

    public float Prob {
        get { return this.prob; }
    }

    public void init(JSONObject obj) {
        this.name = (int)obj.GetField("name").i;
        this.prob = obj.GetField("prob").n;
    }

    public JSONObject toJson() {
        JSONObject obj = new JSONObject();
        obj.AddField("name", this.name);
        obj.AddField("prob", this.prob);
        return obj;
    }

    /// <summary>
    /// Produces "name|prob"; for example, name 2 with prob 0.25 gives "2|0.25". prob is written in
    /// the current culture's number format, so Decode must run under the same culture to read it
    /// back.
    /// </summary>
    public string Encode() {
        StringBuilder encoded = new StringBuilder();
        encoded.Append(this.name.ToString());
        encoded.Append("|");
        encoded.Append(this.prob.ToString());
        return encoded.ToString();
    }

    /// <summary>
    /// An unparseable part leaves 0, and text with no '|' throws when the second field is indexed.
    /// </summary>
    public static Variant Decode(string data) {
        string[] variantFields = data.Split('|');
        Variant variant = new Variant();
        int.TryParse(variantFields[0], out variant.name);
        float.TryParse(variantFields[1], out variant.prob);
        return variant;
    }

    public static List<string> Serialise(List<Variant> variants) {
        List<string> variantsSerialised = new List<string>();
        foreach (Variant variant in variants) {
            variantsSerialised.Add(variant.Encode());
        }
        return variantsSerialised;
    }

    public static List<Variant> Deserialise(List<string> variantList) {
        List<Variant> variants = new List<Variant>();
        foreach (string encodedVariant in variantList) {
            variants.Add(Variant.Decode(encodedVariant));
        }
        return variants;
    }
}

public class Experiment {

    private string expName = "";
    private int version = 0;
    private List<Variant> variants = new List<Variant>();
    private int gaDim = -1;
    private int chosenVariant = 0;
    private int iosSwitch = 1;
    private int androidSwitch = 1;

    public string ExpName {
        get { return this.expName; }
        set { this.expName = value; }
    }

    public int Version {
        get { return this.version; }
        set { this.version = value; }
    }

    public int GaDim {
        get { return this.gaDim; }
        set { this.gaDim = value; }
    }

    public int IosSwitch {
        get { return this.iosSwitch; }
        set { this.iosSwitch = value; }
    }

    public int AndroidSwitch {
        get { return this.androidSwitch; }
        set { this.androidSwitch = value; }
    }

    public int ChosenVariant {
        get { return this.chosenVariant; }
        set { this.chosenVariant = value; }
    }

    public bool isAvailable() {
        return this.checkAllowed();
    }

    /// <summary>
    /// A negative version skips the switches and always allows. Otherwise, on Android or iOS the
    /// matching switch must equal 1, and every other platform, including the editor, is allowed.
    /// For example, Android with androidSwitch 0 is refused.
    /// </summary>
    private bool checkAllowed() {
        bool isAllowed = true;
        if (this.version < 0) {
            return true;
        }
        if (Application.platform == RuntimePlatform.Android && this.androidSwitch != 1) {
            isAllowed = false;
        }
        if (Application.platform == RuntimePlatform.IPhonePlayer && this.iosSwitch != 1) {
            isAllowed = false;
        }
        return isAllowed;
    }

    /// <summary>
    /// The variant list is rebuilt, so earlier variants are dropped. A missing chosenVariant falls
    /// back to control and missing switches fall back to 1, while expName, version, variant and
    /// gaDim are read without a presence check.
    /// </summary>
    public void initWithExp (JSONObject experimentJson) {
        this.expName = experimentJson.GetField("expName").str;
        this.version = (int)experimentJson.GetField("version").i;
        this.variants = new List<Variant>();
        List<JSONObject> variantList = experimentJson.GetField("variant").list;
        for (int i = 0; i < variantList.Count; i++) {
            Variant variant = new Variant();
            variant.init(variantList[i]);
            this.variants.Add(variant);
        }
        this.chosenVariant = PSConstants.EXP_VAR_CONTROL;
        if (experimentJson.HasField("chosenVariant")) {
            chosenVariant = (int)experimentJson.GetField("chosenVariant").i;
        }
        this.gaDim = (int)experimentJson.GetField("gaDim").i;
        if (experimentJson.HasField("androidSwitch")) {
            this.androidSwitch = (int)experimentJson.GetField("androidSwitch").i;
        }
        else {
            this.androidSwitch = 1;
        }
        if (experimentJson.HasField("iosSwitch")) {
            this.iosSwitch = (int)experimentJson.GetField("iosSwitch").i;
        }
        else {
            this.iosSwitch = 1;
        }
    }

    public int getChosenVariant() {
        if (!this.checkAllowed()) {
            return PSConstants.EXP_VAR_CONTROL;
        }
        if (this.chosenVariant == PSConstants.EXP_VAR_CONTROL) {
            return PSConstants.EXP_VAR_CONTROL;
        }
        return this.chosenVariant;
    }

    public JSONObject toJson() {
        JSONObject expObj = new JSONObject();
        JSONObject variantJson;
        expObj.AddField("expName", expName);
        expObj.AddField("version", version);
        JSONObject[] variantsJson = new JSONObject[variants.Count];
        for (int i = 0; i < variants.Count; i++) {
            variantsJson[i] = variants[i].toJson();
        }
        variantJson = new JSONObject(variantsJson);
        expObj.AddField("variant", variantJson);
        expObj.AddField("chosenVariant", chosenVariant);
        expObj.AddField("gaDim", gaDim);
        expObj.AddField("androidSwitch", androidSwitch);
        expObj.AddField("iosSwitch", iosSwitch);
        return expObj;
    }

    /// <summary>
    /// The field order is name;version;variants;chosenVariant;gaDim;androidSwitch;iosSwitch. Decode
    /// reads the same seven positions, so the two methods must change together.
    /// </summary>
    public string Encode() {
        StringBuilder encoded = new StringBuilder();
        encoded.Append(this.expName);
        encoded.Append(";");
        encoded.Append(this.version.ToString());
        encoded.Append(";");
        string encodedVariants = PSUtil.ConvertStringListToString(Variant.Serialise(variants), Variant.DELIMITER_FOR_VARIANTS);
        encoded.Append(encodedVariants);
        encoded.Append(";");
        encoded.Append(this.chosenVariant.ToString());
        encoded.Append(";");
        encoded.Append(this.gaDim.ToString());
        encoded.Append(";");
        encoded.Append(this.androidSwitch.ToString());
        encoded.Append(";");
        encoded.Append(this.iosSwitch.ToString());
        return encoded.ToString();
    }

    /// <summary>
    /// Fields that fail to parse become 0 rather than the field defaults, and input with fewer than
    /// seven fields throws on indexing.
    /// </summary>
    public static Experiment Decode(string data) {
        string[] fields = data.Split(';');
        Experiment experiment = new Experiment();
        experiment.expName = fields[0];
        int.TryParse(fields[1], out experiment.version);
        experiment.variants = Variant.Deserialise(PSUtil.ConvertStringToStringList(fields[2], Variant.DELIMITER_FOR_VARIANTS));
        int.TryParse(fields[3], out experiment.chosenVariant);
        int.TryParse(fields[4], out experiment.gaDim);
        int.TryParse(fields[5], out experiment.androidSwitch);
        int.TryParse(fields[6], out experiment.iosSwitch);

        return experiment;
    }

    /// <summary>
    /// Roulette-wheel pick: the first variant whose running probability sum exceeds a uniform draw
    /// in [0,1) wins. For example, with 0.3 and 0.5, a draw of 0.2 picks the first variant, 0.6
    /// picks the second, and 0.9 passes the 0.8 total and falls back to control. When the platform
    /// gate refuses, control is returned without storing or tracking anything.
    /// </summary>
    public int allocateVariant() {
        if (!this.checkAllowed()) {
            return PSConstants.EXP_VAR_CONTROL;
        }
        float cumulativeProb = 0;
        int i;
        float rand = (float)PSUtil.randomObj.NextDouble();
        for (i = 0; i < variants.Count; i++) {
            cumulativeProb += variants[i].Prob;
            if (rand < cumulativeProb) {
                break;
            }
        }
        if (i == variants.Count) {
            this.chosenVariant = PSConstants.EXP_VAR_CONTROL;
        }
        else {
            this.chosenVariant = variants[i].Name;
        }

        // Values outside the known constants are tracked as "default".
        string variantName;
        switch (this.chosenVariant) {
            case PSConstants.EXP_VAR_CONTROL:
                variantName = "control";
                break;
            case PSConstants.EXP_VAR_1:
                variantName = "var1";
                break;
            case PSConstants.EXP_VAR_2:
                variantName = "var2";
                break;
            case PSConstants.EXP_VAR_3:
                variantName = "var3";
                break;
            case PSConstants.EXP_VAR_4:
                variantName = "var4";
                break;
            case PSConstants.EXP_VAR_5:
                variantName = "var5";
                break;
            case PSConstants.EXP_VAR_6:
                variantName = "var6";
                break;
            case PSConstants.EXP_VAR_7:
                variantName = "var7";
                break;
            case PSConstants.EXP_VAR_8:
                variantName = "var8";
                break;
            default:
                variantName = "default";
                break;
        }
        Track.TrackCounter("experiment", this.expName, this.version.ToString(), variantName);
        return this.chosenVariant;
    }
    /// <summary>
    /// Stores the value as given, without the gate or the tracking that allocateVariant applies.
    /// </summary>
    public int assignVariant(int variant) {
        this.chosenVariant = variant;
        return variant;
    }
}
