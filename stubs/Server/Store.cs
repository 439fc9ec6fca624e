// Stand-in for the game's servers: what the servers remember. Everything is kept in the data
// folder (the setting GAME_SERVER_DATA, default ./server-data): state.json holds the accounts,
// saved game data, multiplayer games, experiment assignments and the Realtime Database tree, read
// at start and written after each change; uploads/ holds the uploaded files; track.log the
// tracking records received.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
    internal sealed class Account
    {
        public string RefId { get; set; } = "";
        public string SyncId { get; set; } = "";
        public long Created { get; set; }
        public long LastUpdate { get; set; }
        public long LastDailyPing { get; set; }
        public string Name { get; set; } = "";
        public string Email { get; set; } = "";
        public string Gender { get; set; } = "";
        public string FbId { get; set; } = "";
        public string Fbbid { get; set; } = "";
        public string AppleId { get; set; } = "";
        public string GoogleId { get; set; } = "";
        public string LoginType { get; set; } = "";
        public string XpromoId { get; set; } = "";
        public string GpsId { get; set; } = "";
        public string ChosenCountry { get; set; } = "";
        public string ChosenMinAge { get; set; } = "";
        public string ChosenMaxAge { get; set; } = "";
        public string PrivacyAcceptedVersion { get; set; } = "";
    }

    // The last game save of a player: the install (tracking id) that sent it, the sync time ("ls")
    // its data was based on, the coin balance its increments were applied to, and whether the
    // server's copy was ahead of it.
    internal sealed class SaveMark
    {
        public string Install { get; set; } = "";
        public long BasedOn { get; set; }
        public long Balance { get; set; }
        public bool Ahead { get; set; }
    }

    internal sealed class State
    {
        public long NextUserId { get; set; } = 100001;
        public long NextGameId { get; set; } = 1;
        // Accounts by sync id.
        public Dictionary<string, Account> Accounts { get; set; } = new Dictionary<string, Account>();
        // Facebook user id -> sync id of the account that signed in with it.
        public Dictionary<string, string> FacebookUsers { get; set; } = new Dictionary<string, string>();
        // Sync id -> last time (seconds) a request carried it.
        public Dictionary<string, long> LastSeen { get; set; } = new Dictionary<string, long>();
        // Sync id -> the saved game data (game/save), with numbers and bools typed.
        public Dictionary<string, JsonObject> GameData { get; set; } = new Dictionary<string, JsonObject>();
        public Dictionary<string, SaveMark> GameSaves { get; set; } = new Dictionary<string, SaveMark>();
        // The last sync time given to any save: no two saves, of any accounts, share one.
        public long LastSaveStamp { get; set; }
        // Game id -> multiplayer game.
        public Dictionary<string, JsonObject> MpGames { get; set; } = new Dictionary<string, JsonObject>();
        // Sync id -> experiment name -> "name:version:variant".
        public Dictionary<string, Dictionary<string, string>> Experiments { get; set; } = new Dictionary<string, Dictionary<string, string>>();
        public List<JsonObject> Nudges { get; set; } = new List<JsonObject>();
        // ps id -> the last id mapping the client sent.
        public Dictionary<string, JsonObject> DauMappings { get; set; } = new Dictionary<string, JsonObject>();
        // The Realtime Database tree.
        public JsonObject Database { get; set; } = new JsonObject();
    }

    internal sealed class Store
    {
        static readonly JsonSerializerOptions FileOptions = new JsonSerializerOptions(Json.Options) { WriteIndented = true };

        readonly string statePath;
        readonly string trackPath;

        // Requests are answered one at a time under this lock.
        public readonly object Gate = new object();

        public Store(string folder)
        {
            Folder = Path.GetFullPath(folder);
            Directory.CreateDirectory(Folder);
            Uploads = Path.Combine(Folder, "uploads");
            statePath = Path.Combine(Folder, "state.json");
            trackPath = Path.Combine(Folder, "track.log");
            State = File.Exists(statePath)
                ? JsonSerializer.Deserialize<State>(File.ReadAllText(statePath), FileOptions) ?? new State()
                : new State();
        }

        public string Folder { get; }
        public string Uploads { get; }
        public State State { get; }

        public void Save()
        {
            var temp = statePath + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(State, FileOptions));
            File.Move(temp, statePath, true);
        }

        public void AppendTracking(IEnumerable<string> lines)
        {
            File.AppendAllLines(trackPath, lines);
        }

        public void Seen(string syncId)
        {
            if (!string.IsNullOrEmpty(syncId)) State.LastSeen[syncId] = Json.Now;
        }
    }
}
