// Stand-in for the game's servers: the Realtime Database that the client's Firebase stand-in
// talks to. GET /.db/<path> answers the JSON value at that path (null if none); PUT /.db/<path>
// stores its JSON body there, in place of what was there, with every {".sv":"timestamp"} replaced
// by the server's time in milliseconds, and answers the stored value. Paths are '/'-separated
// segments, each URL-escaped. As in Firebase, writing null or an empty object deletes the value,
// and objects left empty are removed. The tree is kept with the rest of the server's state.
// Push messages to a player's install wait under messages/<push id>/<key> (the push id the player's
// game data last sent) until the client's Messaging stand-in reads and deletes them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GameServer
{
    internal sealed class Database
    {
        readonly Store store;

        public Database(Store store)
        {
            this.store = store;
        }

        public async Task<Answer> Handle(string method, string rawPath, Stream body)
        {
            var segments = rawPath.Substring("/.db".Length)
                .Split('/', StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString)
                .ToArray();
            if (method == "GET")
            {
                lock (store.Gate)
                {
                    return Answer.Of(Get(segments)?.DeepClone());
                }
            }
            if (method == "PUT")
            {
                string text;
                using (var reader = new StreamReader(body))
                {
                    text = await reader.ReadToEndAsync();
                }
                var value = Resolve(Json.Parse(text.Length == 0 ? "null" : text), DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                lock (store.Gate)
                {
                    Set(segments, value);
                    store.Save();
                    return Answer.Of(Get(segments)?.DeepClone());
                }
            }
            return Answer.Text(405, "The database answers GET and PUT.");
        }

        // A push message with one data field to the install a player last saved its push id from.
        internal static void Push(State state, string refId, string field, JsonNode value)
        {
            state.GameData.TryGetValue(refId, out var game);
            var pushId = Json.Str(game, "pushid");
            if (pushId.Length == 0) return;
            if (!(state.Database["messages"] is JsonObject messages)) state.Database["messages"] = messages = new JsonObject();
            if (!(messages[pushId] is JsonObject box)) messages[pushId] = box = new JsonObject();
            box[DateTime.UtcNow.Ticks + "_" + box.Count] = new JsonObject { [field] = value };
        }

        JsonNode Get(string[] segments)
        {
            JsonNode node = store.State.Database;
            foreach (var segment in segments)
            {
                if (node is JsonObject obj) node = obj[segment];
                else if (node is JsonArray array && int.TryParse(segment, out var index) && index >= 0 && index < array.Count) node = array[index];
                else return null;
            }
            return node;
        }

        void Set(string[] segments, JsonNode value)
        {
            bool delete = value == null || value is JsonObject empty && empty.Count == 0;
            if (segments.Length == 0)
            {
                store.State.Database = !delete && value is JsonObject root ? root : new JsonObject();
                return;
            }
            var path = new List<JsonObject> { store.State.Database };
            for (int i = 0; i < segments.Length - 1; i++)
            {
                var parent = path[path.Count - 1];
                if (!(parent[segments[i]] is JsonObject child))
                {
                    if (delete) return;
                    child = new JsonObject();
                    parent[segments[i]] = child;
                }
                path.Add(child);
            }
            var last = segments[segments.Length - 1];
            if (!delete)
            {
                path[path.Count - 1][last] = value;
                return;
            }
            path[path.Count - 1].Remove(last);
            for (int i = path.Count - 1; i > 0 && path[i].Count == 0; i--)
            {
                path[i - 1].Remove(segments[i - 1]);
            }
        }

        static JsonNode Resolve(JsonNode node, long now)
        {
            if (node is JsonObject obj)
            {
                if (obj.Count == 1 && obj[".sv"] is JsonValue sv && sv.TryGetValue(out string kind) && kind == "timestamp")
                {
                    return JsonValue.Create(now);
                }
                foreach (var key in obj.Select(p => p.Key).ToList())
                {
                    var child = obj[key];
                    var resolved = Resolve(child, now);
                    if (!ReferenceEquals(resolved, child)) obj[key] = resolved;
                }
            }
            else if (node is JsonArray array)
            {
                for (int i = 0; i < array.Count; i++)
                {
                    var resolved = Resolve(array[i], now);
                    if (!ReferenceEquals(resolved, array[i])) array[i] = resolved;
                }
            }
            return node;
        }
    }
}
