// Stand-in for the JSONObject class (a small JSON tree that the scripts build requests, replies and
// save files with). Text is parsed with System.Text.Json's reader. A string value keeps its text
// exactly as it stands between the quotes (escape sequences are not decoded), and Print writes it
// back between quotes unchanged. A new JSONObject() is the JSON null value until a field is added.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

public class JSONObject {
    private enum Kind {
        Null,
        Object,
        Array,
        String,
        Number,
        Bool
    }

    private Kind kind = Kind.Null;
    // A number that was read or added as a whole number prints i; any other number prints n.
    private bool isWholeNumber;

    /// <summary>
    /// The text of a string value, as written between the quotes. Null for other values.
    /// </summary>
    public string str;

    /// <summary>
    /// A number's value, truncated to a whole number. 0 for other values.
    /// </summary>
    public long i;

    /// <summary>
    /// A number's value. 0 for other values.
    /// </summary>
    public float n;

    /// <summary>
    /// A bool's value. False for other values.
    /// </summary>
    public bool b;

    /// <summary>
    /// An array's items, or an object's field values in the order of keys. Null for other values.
    /// </summary>
    public List<JSONObject> list;

    /// <summary>
    /// An object's field names in the order they were read or added. Null for other values, so
    /// also for a new JSONObject() that no field has been added to.
    /// </summary>
    public List<string> keys;

    public JSONObject() {
    }

    /// <summary>
    /// Parses JSON text. Empty or invalid text gives the null value.
    /// </summary>
    public JSONObject(string text) {
        if (string.IsNullOrEmpty(text)) {
            return;
        }

        JSONObject parsed;
        try {
            Utf8JsonReader reader = new Utf8JsonReader(Encoding.UTF8.GetBytes(text));
            reader.Read();
            parsed = ReadValue(ref reader);
        }
        catch (JsonException) {
            return;
        }

        this.kind = parsed.kind;
        this.isWholeNumber = parsed.isWholeNumber;
        this.str = parsed.str;
        this.i = parsed.i;
        this.n = parsed.n;
        this.b = parsed.b;
        this.list = parsed.list;
        this.keys = parsed.keys;
    }

    /// <summary>
    /// Same as JSONObject(string); the other arguments are not used.
    /// </summary>
    public JSONObject(string text, int maxDepth, bool storeExcessLevels, bool strict) : this(text) {
    }

    /// <summary>
    /// An object with a string field for each entry (a null value becomes a null field).
    /// </summary>
    public JSONObject(Dictionary<string, string> fields) {
        this.MakeObject();
        foreach (KeyValuePair<string, string> field in fields) {
            this.AddField(field.Key, field.Value);
        }
    }

    /// <summary>
    /// An array of the given items.
    /// </summary>
    public JSONObject(JSONObject[] items) {
        this.kind = Kind.Array;
        this.list = new List<JSONObject>(items);
    }

    /// <summary>
    /// A new null value on each read.
    /// </summary>
    public static JSONObject nullJO {
        get { return new JSONObject(); }
    }

    public bool IsNull {
        get { return this.kind == Kind.Null; }
    }

    /// <summary>
    /// The number of fields of an object or items of an array; 0 for other values.
    /// </summary>
    public int Count {
        get { return this.list == null ? 0 : this.list.Count; }
    }

    public JSONObject this[string key] {
        get { return this.GetField(key); }
    }

    /// <summary>
    /// The AddField overloads append a field, even when the key is already there; a value that is
    /// not an object becomes an empty object first.
    /// </summary>
    public void AddField(string key, JSONObject value) {
        this.MakeObject();
        this.keys.Add(key);
        this.list.Add(value ?? new JSONObject());
    }

    public void AddField(string key, string value) {
        this.AddField(key, StringValue(value));
    }

    public void AddField(string key, int value) {
        this.AddField(key, WholeNumberValue(value));
    }

    public void AddField(string key, long value) {
        this.AddField(key, WholeNumberValue(value));
    }

    public void AddField(string key, float value) {
        JSONObject number = new JSONObject();
        number.kind = Kind.Number;
        number.n = value;
        number.i = (long)value;
        this.AddField(key, number);
    }

    public void AddField(string key, bool value) {
        JSONObject boolean = new JSONObject();
        boolean.kind = Kind.Bool;
        boolean.b = value;
        this.AddField(key, boolean);
    }

    /// <summary>
    /// Replaces the value of the first field with this key, or adds the field when there is none.
    /// </summary>
    public void SetField(string key, JSONObject value) {
        int index = this.IndexOf(key);
        if (index < 0) {
            this.AddField(key, value);
        }
        else {
            this.list[index] = value ?? new JSONObject();
        }
    }

    public void SetField(string key, string value) {
        this.SetField(key, StringValue(value));
    }

    /// <summary>
    /// The value of the first field with this key, or null when there is none (or this is not an
    /// object).
    /// </summary>
    public JSONObject GetField(string key) {
        int index = this.IndexOf(key);
        return index < 0 ? null : this.list[index];
    }

    public bool HasField(string key) {
        return this.IndexOf(key) >= 0;
    }

    /// <summary>
    /// The JSON text. Pretty puts each field and item on its own line, indented with tabs.
    /// </summary>
    public string Print(bool pretty = false) {
        StringBuilder builder = new StringBuilder();
        this.PrintTo(builder, pretty, 0);
        return builder.ToString();
    }

    public override string ToString() {
        return this.Print();
    }

    /// <summary>
    /// An object's fields with their string values: a string gives its str, a null gives null and
    /// any other value its JSON text. For a repeated key the first field counts. Empty when this is
    /// not an object.
    /// </summary>
    public Dictionary<string, string> ToDictionary() {
        Dictionary<string, string> result = new Dictionary<string, string>();
        if (this.keys == null) {
            return result;
        }
        for (int index = 0; index < this.keys.Count; index++) {
            if (result.ContainsKey(this.keys[index])) {
                continue;
            }
            JSONObject value = this.list[index];
            if (value.kind == Kind.String) {
                result.Add(this.keys[index], value.str);
            }
            else if (value.kind == Kind.Null) {
                result.Add(this.keys[index], null);
            }
            else {
                result.Add(this.keys[index], value.Print());
            }
        }
        return result;
    }

    /// <summary>
    /// An object's fields. For a repeated key the first field counts. Empty when this is not an
    /// object.
    /// </summary>
    public Dictionary<string, JSONObject> ToDictionaryJson() {
        Dictionary<string, JSONObject> result = new Dictionary<string, JSONObject>();
        if (this.keys == null) {
            return result;
        }
        for (int index = 0; index < this.keys.Count; index++) {
            if (!result.ContainsKey(this.keys[index])) {
                result.Add(this.keys[index], this.list[index]);
            }
        }
        return result;
    }

    private void MakeObject() {
        if (this.kind == Kind.Object) {
            return;
        }
        this.kind = Kind.Object;
        this.keys = new List<string>();
        this.list = new List<JSONObject>();
        this.str = null;
        this.i = 0;
        this.n = 0;
        this.b = false;
    }

    private int IndexOf(string key) {
        return this.keys == null ? -1 : this.keys.IndexOf(key);
    }

    private static JSONObject StringValue(string text) {
        JSONObject value = new JSONObject();
        if (text != null) {
            value.kind = Kind.String;
            value.str = text;
        }
        return value;
    }

    private static JSONObject WholeNumberValue(long number) {
        JSONObject value = new JSONObject();
        value.kind = Kind.Number;
        value.isWholeNumber = true;
        value.i = number;
        value.n = number;
        return value;
    }

    /// <summary>
    /// Reads the value at the reader's current token, leaving the reader on the value's last token.
    /// </summary>
    private static JSONObject ReadValue(ref Utf8JsonReader reader) {
        JSONObject value = new JSONObject();
        switch (reader.TokenType) {
            case JsonTokenType.StartObject:
                value.MakeObject();
                while (reader.Read() && reader.TokenType != JsonTokenType.EndObject) {
                    string key = RawText(ref reader);
                    reader.Read();
                    value.keys.Add(key);
                    value.list.Add(ReadValue(ref reader));
                }
                break;
            case JsonTokenType.StartArray:
                value.kind = Kind.Array;
                value.list = new List<JSONObject>();
                while (reader.Read() && reader.TokenType != JsonTokenType.EndArray) {
                    value.list.Add(ReadValue(ref reader));
                }
                break;
            case JsonTokenType.String:
                value.kind = Kind.String;
                value.str = RawText(ref reader);
                break;
            case JsonTokenType.Number:
                long wholeNumber;
                if (reader.TryGetInt64(out wholeNumber)) {
                    value = WholeNumberValue(wholeNumber);
                }
                else {
                    double number = double.Parse(RawText(ref reader), NumberStyles.Float, CultureInfo.InvariantCulture);
                    value.kind = Kind.Number;
                    value.n = (float)number;
                    value.i = (long)number;
                }
                break;
            case JsonTokenType.True:
            case JsonTokenType.False:
                value.kind = Kind.Bool;
                value.b = reader.TokenType == JsonTokenType.True;
                break;
        }
        return value;
    }

    /// <summary>
    /// The token's text as it stands in the input: for strings and names without the quotes and
    /// with escape sequences left as they are.
    /// </summary>
    private static string RawText(ref Utf8JsonReader reader) {
        return Encoding.UTF8.GetString(reader.ValueSpan);
    }

    private void PrintTo(StringBuilder builder, bool pretty, int depth) {
        switch (this.kind) {
            case Kind.Object:
                builder.Append('{');
                for (int index = 0; index < this.list.Count; index++) {
                    if (index > 0) {
                        builder.Append(',');
                    }
                    NewLine(builder, pretty, depth + 1);
                    builder.Append('"').Append(this.keys[index]).Append(pretty ? "\": " : "\":");
                    this.list[index].PrintTo(builder, pretty, depth + 1);
                }
                if (this.list.Count > 0) {
                    NewLine(builder, pretty, depth);
                }
                builder.Append('}');
                break;
            case Kind.Array:
                builder.Append('[');
                for (int index = 0; index < this.list.Count; index++) {
                    if (index > 0) {
                        builder.Append(',');
                    }
                    NewLine(builder, pretty, depth + 1);
                    this.list[index].PrintTo(builder, pretty, depth + 1);
                }
                if (this.list.Count > 0) {
                    NewLine(builder, pretty, depth);
                }
                builder.Append(']');
                break;
            case Kind.String:
                builder.Append('"').Append(this.str).Append('"');
                break;
            case Kind.Number:
                if (this.isWholeNumber) {
                    builder.Append(this.i.ToString(CultureInfo.InvariantCulture));
                }
                else {
                    builder.Append(this.n.ToString(CultureInfo.InvariantCulture));
                }
                break;
            case Kind.Bool:
                builder.Append(this.b ? "true" : "false");
                break;
            default:
                builder.Append("null");
                break;
        }
    }

    private static void NewLine(StringBuilder builder, bool pretty, int depth) {
        if (pretty) {
            builder.Append('\n').Append('\t', depth);
        }
    }
}
