// Stand-in for the game's servers: reading the JSON the client sends and writing the JSON it reads.
// The client's JSON reader keeps string values exactly as written between the quotes, so replies
// are written without \u escapes; where the client repeats a key, the first one counts, as in its
// own reader.
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
    internal static class Json
    {
        public static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        public static JsonNode Parse(string text)
        {
            using (var doc = JsonDocument.Parse(text))
            {
                return ToNode(doc.RootElement);
            }
        }

        public static JsonNode ToNode(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var obj = new JsonObject();
                    foreach (var p in e.EnumerateObject())
                    {
                        if (!obj.ContainsKey(p.Name)) obj[p.Name] = ToNode(p.Value);
                    }
                    return obj;
                case JsonValueKind.Array:
                    var array = new JsonArray();
                    foreach (var item in e.EnumerateArray()) array.Add(ToNode(item));
                    return array;
                case JsonValueKind.String:
                    return JsonValue.Create(e.GetString());
                case JsonValueKind.Number:
                    if (e.TryGetInt64(out var whole)) return JsonValue.Create(whole);
                    return JsonValue.Create(e.GetDouble());
                case JsonValueKind.True:
                    return JsonValue.Create(true);
                case JsonValueKind.False:
                    return JsonValue.Create(false);
                default:
                    return null;
            }
        }

        public static string Write(JsonNode node) => node == null ? "null" : node.ToJsonString(Options);

        // A JSON text carried as a string value, which the client un-escapes by dropping every
        // backslash before parsing it.
        public static JsonValue Embedded(JsonNode node) => JsonValue.Create(Write(node));

        // The text of a field: a string as it is, a number or bool as its JSON text, "" when absent
        // or null.
        public static string Str(JsonNode node, string key)
        {
            var value = (node as JsonObject)?[key];
            if (value == null) return "";
            if (value is JsonValue v && v.TryGetValue(out string s)) return s;
            return value.ToJsonString(Options);
        }

        // A whole number held as a JSON number or as its text; 0 when absent or not a number.
        public static long Long(JsonNode node, string key)
        {
            var value = (node as JsonObject)?[key];
            if (value is JsonValue v)
            {
                if (v.TryGetValue(out long l)) return l;
                if (v.TryGetValue(out double d)) return (long)d;
                if (v.TryGetValue(out string s))
                {
                    if (long.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return l;
                    if (double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return (long)d;
                }
            }
            return 0;
        }

        // A bool held as a JSON bool or as the text .NET writes for one ("True"/"False").
        public static bool Bool(JsonNode node, string key)
        {
            var value = (node as JsonObject)?[key];
            if (value is JsonValue v)
            {
                if (v.TryGetValue(out bool b)) return b;
                if (v.TryGetValue(out string s) && bool.TryParse(s.Trim(), out b)) return b;
            }
            return false;
        }

        // A short hex digest of a text, for the opaque hashes the client keeps and sends back.
        public static string Hash(string text)
        {
            var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(text ?? ""));
            return Convert.ToHexString(bytes, 0, 8).ToLowerInvariant();
        }

        public static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}
