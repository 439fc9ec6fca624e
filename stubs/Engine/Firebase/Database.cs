// Stand-in for Firebase.Database (the Realtime Database client). The tree is held by the game's
// server stand-in, so two clients see each other's writes:
//   GET {GAME_SERVER}/.db/<path>  answers the JSON value at that path (null if none);
//   PUT {GAME_SERVER}/.db/<path>  stores the JSON body there (the server puts its time in ms in
//                                 place of {".sv":"timestamp"}) and answers the stored value.
// Requests go through the same transport as UnityWebRequest (GAME_SERVER; the database address is
// kept as the original host). A write is sent when it is made and its task completes or faults.
// While a ChildAdded/ChildChanged handler is attached to a reference or query, its path is read
// about once a second of game time; the query's OrderByChild/StartAt filter is applied, and
// ChildAdded is raised for a child not seen before (for every matching child after the handler is
// attached, as Firebase does) and ChildChanged for a child whose value changed, on the main thread.
// Without GAME_SERVER the database is unreachable: writes fault and listeners see nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Firebase.Database
{
    public sealed class FirebaseDatabase
    {
        const float PollInterval = 1f;

        static FirebaseDatabase defaultInstance;
        static readonly List<Watch> watches = new List<Watch>();

        readonly FirebaseApp app;

        FirebaseDatabase(FirebaseApp app) { this.app = app; }

        public static FirebaseDatabase DefaultInstance => defaultInstance ??= new FirebaseDatabase(FirebaseApp.DefaultInstance);

        public DatabaseReference RootReference => new DatabaseReference(this, "");

        public DatabaseReference GetReference(string path) => new DatabaseReference(this, Normalize(path));

        internal static string Normalize(string path) =>
            string.Join("/", (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries));

        string Url(string path) =>
            new Uri(new Uri(app.databaseUrl), ".db/" + string.Join("/", path.Split('/').Select(Uri.EscapeDataString))).AbsoluteUri;

        internal Task Put(string path, string json)
        {
            var content = new StringContent(json ?? "null", Encoding.UTF8, "application/json");
            var result = Transport.Send(Url(path), "PUT", content, new Dictionary<string, string>());
            if (result.Error != null) return Task.FromException(new Exception("Firebase Database write to /" + path + " failed: " + result.Error));
            return Task.CompletedTask;
        }

        // The value at a path, or null when the server cannot be reached.
        internal JsonElement? Get(string path)
        {
            var result = Transport.Send(Url(path), "GET", null, new Dictionary<string, string>());
            if (result.Error != null) return null;
            using (var doc = JsonDocument.Parse(result.Body.Length == 0 ? Encoding.UTF8.GetBytes("null") : result.Body))
                return doc.RootElement.Clone();
        }

        internal static void Attach(Watch watch)
        {
            watch.Reset();
            if (!watches.Contains(watch)) watches.Add(watch);
            FirebaseLoop.Ensure();
        }

        internal static void Detach(Watch watch) => watches.Remove(watch);

        internal static void Poll()
        {
            var now = Time.unscaledTime;
            var values = new Dictionary<string, JsonElement?>();
            foreach (var watch in watches.ToArray())
            {
                if (!watches.Contains(watch) || watch.Due > now) continue;
                watch.Due = now + PollInterval;
                var query = watch.Query;
                var key = query.database.Url(query.path);
                if (!values.TryGetValue(key, out var value)) values[key] = value = query.database.Get(query.path);
                if (value.HasValue) watch.Apply(query.Matching(value.Value));
            }
        }
    }

    public class Query
    {
        internal readonly FirebaseDatabase database;
        internal readonly string path;
        readonly string orderByChild;
        readonly double? startAt;
        readonly Watch added;
        readonly Watch changed;

        internal Query(FirebaseDatabase database, string path, string orderByChild, double? startAt)
        {
            this.database = database;
            this.path = path;
            this.orderByChild = orderByChild;
            this.startAt = startAt;
            added = new Watch(this, true);
            changed = new Watch(this, false);
        }

        public event EventHandler<ChildChangedEventArgs> ChildAdded
        {
            add => added.Add(value);
            remove => added.Remove(value);
        }

        public event EventHandler<ChildChangedEventArgs> ChildChanged
        {
            add => changed.Add(value);
            remove => changed.Remove(value);
        }

        public void KeepSynced(bool keepSynced) { }

        public Query OrderByChild(string path) => new Query(database, this.path, FirebaseDatabase.Normalize(path), startAt);

        public Query StartAt(double value) => new Query(database, path, orderByChild, value);

        // The children of the value that pass the query's filter, in the query's order.
        internal List<KeyValuePair<string, JsonElement>> Matching(JsonElement value)
        {
            var children = new List<KeyValuePair<string, JsonElement>>();
            if (value.ValueKind == JsonValueKind.Object)
            {
                foreach (var p in value.EnumerateObject()) children.Add(new KeyValuePair<string, JsonElement>(p.Name, p.Value));
            }
            else if (value.ValueKind == JsonValueKind.Array)
            {
                int i = 0;
                foreach (var e in value.EnumerateArray())
                {
                    if (e.ValueKind != JsonValueKind.Null) children.Add(new KeyValuePair<string, JsonElement>(i.ToString(), e));
                    i++;
                }
            }
            if (orderByChild == null) return children.OrderBy(c => c.Key, StringComparer.Ordinal).ToList();
            var matching = children.Where(c => startAt == null || Compare(OrderValue(c.Value), startAt.Value) >= 0);
            return matching.OrderBy(c => c, Comparer<KeyValuePair<string, JsonElement>>.Create((a, b) =>
            {
                int order = CompareValues(OrderValue(a.Value), OrderValue(b.Value));
                return order != 0 ? order : string.CompareOrdinal(a.Key, b.Key);
            })).ToList();
        }

        JsonElement? OrderValue(JsonElement child)
        {
            foreach (var part in orderByChild.Split('/'))
            {
                if (child.ValueKind != JsonValueKind.Object || !child.TryGetProperty(part, out child)) return null;
            }
            return child;
        }

        // Firebase's order of values: null, false, true, numbers, strings, objects.
        static int Rank(JsonElement? v)
        {
            if (v == null) return 0;
            switch (v.Value.ValueKind)
            {
                case JsonValueKind.Null: return 0;
                case JsonValueKind.False: return 1;
                case JsonValueKind.True: return 2;
                case JsonValueKind.Number: return 3;
                case JsonValueKind.String: return 4;
                default: return 5;
            }
        }

        static int Compare(JsonElement? v, double number)
        {
            int rank = Rank(v);
            return rank != 3 ? rank.CompareTo(3) : v.Value.GetDouble().CompareTo(number);
        }

        static int CompareValues(JsonElement? a, JsonElement? b)
        {
            int ra = Rank(a), rb = Rank(b);
            if (ra != rb) return ra.CompareTo(rb);
            if (ra == 3) return a.Value.GetDouble().CompareTo(b.Value.GetDouble());
            if (ra == 4) return string.CompareOrdinal(a.Value.GetString(), b.Value.GetString());
            return 0;
        }
    }

    public sealed class DatabaseReference : Query
    {
        internal DatabaseReference(FirebaseDatabase database, string path) : base(database, path, null, null) { }

        public DatabaseReference Child(string pathString)
        {
            var child = FirebaseDatabase.Normalize(pathString);
            return new DatabaseReference(database, path.Length == 0 ? child : path + "/" + child);
        }

        public Task SetRawJsonValueAsync(string jsonValue) => database.Put(path, jsonValue);
    }

    // The handlers of one event of one query, and the children they have been told of.
    internal sealed class Watch
    {
        readonly bool childAdded;
        EventHandler<ChildChangedEventArgs> handlers;
        Dictionary<string, string> known;

        internal Watch(Query query, bool childAdded)
        {
            Query = query;
            this.childAdded = childAdded;
        }

        internal Query Query { get; }
        internal float Due { get; set; }

        internal void Add(EventHandler<ChildChangedEventArgs> handler)
        {
            if (handler == null) return;
            bool first = handlers == null;
            handlers += handler;
            if (first) FirebaseDatabase.Attach(this);
        }

        internal void Remove(EventHandler<ChildChangedEventArgs> handler)
        {
            handlers -= handler;
            if (handlers == null) FirebaseDatabase.Detach(this);
        }

        internal void Reset()
        {
            known = null;
            Due = 0f;
        }

        internal void Apply(List<KeyValuePair<string, JsonElement>> children)
        {
            var previous = known;
            known = children.ToDictionary(c => c.Key, c => c.Value.GetRawText());
            foreach (var child in children)
            {
                string before = null;
                bool seen = previous != null && previous.TryGetValue(child.Key, out before);
                bool raise = childAdded ? !seen : seen && before != known[child.Key];
                if (!raise) continue;
                var args = new ChildChangedEventArgs(new DataSnapshot(child.Value));
                var h = handlers;
                if (h == null) return;
                Player.Safe(() => h(Query, args));
            }
        }
    }

    public sealed class ChildChangedEventArgs : EventArgs
    {
        internal ChildChangedEventArgs(DataSnapshot snapshot) { Snapshot = snapshot; }

        public DataSnapshot Snapshot { get; }
        public DatabaseError DatabaseError => null;
    }

    public sealed class DatabaseError
    {
        public string Message { get; }
    }

    public sealed class DataSnapshot
    {
        readonly JsonElement value;

        internal DataSnapshot(JsonElement value) { this.value = value; }

        // As Firebase gives it: objects as Dictionary<string, object>, arrays as List<object>,
        // whole numbers as long, other numbers as double, strings, booleans, or null.
        public object Value => Convert(value);

        static object Convert(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var p in e.EnumerateObject()) dict[p.Name] = Convert(p.Value);
                    return dict;
                case JsonValueKind.Array:
                    return e.EnumerateArray().Select(Convert).ToList();
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    return e.TryGetInt64(out var l) ? l : (object)e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
