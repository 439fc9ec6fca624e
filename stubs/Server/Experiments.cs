// Stand-in for the game's servers: the experiments controller (exp/fetch, exp/update). The
// experiments the server runs are in experiments.txt beside the program, one a line in the form
// the client decodes (ExperimentWrapper.DecodeGameExpData); "lastUpdate" is that file's time. A
// player without a variant of a running experiment is assigned one on fetch, drawn by the
// experiment's probabilities from a hash of the player's sync id, so the same player always gets
// the same variant; the client uses a server assignment and reports what it uses with exp/update,
// which the server keeps. Replies are action "sync" (fetch) and "update", with the player's
// assignments as "name:version:variant" entries.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
    internal sealed class Experiments
    {
        sealed class Definition
        {
            public string Line;
            public string Name;
            public int Version;
            public double[] Probabilities;
        }

        readonly Store store;
        readonly string definitionsPath;

        public Experiments(Store store, string programFolder)
        {
            this.store = store;
            definitionsPath = Path.Combine(programFolder, "experiments.txt");
        }

        public JsonObject Fetch(JsonNode d)
        {
            var syncId = Json.Str(d, "syncId");
            if (syncId.Length == 0)
            {
                return Reply.Make("exp", "sync", false, null);
            }
            store.Seen(syncId);
            var definitions = Definitions();
            var assigned = Assigned(syncId);
            foreach (var definition in definitions)
            {
                var prefix = definition.Name + ":" + definition.Version + ":";
                if (assigned.TryGetValue(definition.Name, out var entry) && entry.StartsWith(prefix, StringComparison.Ordinal)) continue;
                assigned[definition.Name] = prefix + Draw(syncId, definition);
            }
            var userExp = new JsonObject { ["RefId"] = syncId, ["Experiment"] = string.Join(",", assigned.Values) };
            return Reply.Make("exp", "sync", true, new JsonObject
            {
                ["refid"] = syncId,
                ["lastUpdate"] = new DateTimeOffset(File.GetLastWriteTimeUtc(definitionsPath)).ToUnixTimeSeconds().ToString(),
                ["userExp"] = Json.Embedded(userExp),
                ["exp"] = string.Join(";", definitions.Select(x => x.Line))
            });
        }

        public JsonObject Update(JsonNode d)
        {
            var syncId = Json.Str(d, "syncId");
            if (syncId.Length == 0)
            {
                return Reply.Make("exp", "update", false, null);
            }
            store.Seen(syncId);
            var assigned = Assigned(syncId);
            foreach (var entry in Json.Str(d, "userExp").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = entry.Split(':');
                if (parts.Length >= 3) assigned[parts[0]] = parts[0] + ":" + parts[1] + ":" + parts[2];
            }
            return Reply.Make("exp", "update", true, new JsonObject
            {
                ["refid"] = syncId,
                ["userExp"] = string.Join(",", assigned.Values)
            });
        }

        Dictionary<string, string> Assigned(string syncId)
        {
            if (!store.State.Experiments.TryGetValue(syncId, out var assigned))
            {
                assigned = new Dictionary<string, string>();
                store.State.Experiments[syncId] = assigned;
            }
            return assigned;
        }

        // A variant by cumulative probability, as the client draws one, from a number in [0, 1)
        // taken from the player and the experiment; the rest of the range is variant 0.
        static int Draw(string syncId, Definition definition)
        {
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(syncId + ":" + definition.Name + ":" + definition.Version));
            double point = BitConverter.ToUInt64(hash, 0) / (ulong.MaxValue + 1.0);
            double total = 0;
            for (int i = 0; i < definition.Probabilities.Length; i++)
            {
                total += definition.Probabilities[i];
                if (point < total) return i;
            }
            return 0;
        }

        List<Definition> Definitions()
        {
            var definitions = new List<Definition>();
            foreach (var raw in File.ReadAllLines(definitionsPath))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) continue;
                var parts = line.Split(':');
                var probabilities = parts[5].Trim('[', ']').Split(',')
                    .Select(p => double.Parse(p, CultureInfo.InvariantCulture))
                    .ToArray();
                definitions.Add(new Definition
                {
                    Line = line,
                    Name = parts[0],
                    Version = int.Parse(parts[1], CultureInfo.InvariantCulture),
                    Probabilities = probabilities
                });
            }
            return definitions;
        }
    }
}
