// Stand-in for the game's servers: the multiplayer game controller (start, updateGame,
// completeGame, fetchGame, getGame, openGames, completedGames). Games are kept by id and belong to
// both players: "pid" (who started it) and "oid". A client sends a game with every value as text
// and the two player records ("pm", "opm") as JSON text; the server keeps them as the client reads
// a game from the server (MultiPlayerGame.RestoreContent): numbers, bools and nested objects. A
// start gives the game its id and keeps the client's temporary id as "tempid"; "gc" (created) and
// "lu" (last updated) are the server's times in seconds. Replies carry a game, or a list of games,
// as JSON text. The other player is sent a push message with the game: "startGameData" for a new
// game, "moveData" for an update, "gameOverData" when it is completed.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    internal sealed class MpGames
    {
        static readonly string[] TextFields = { "pid", "oid", "lpb", "gt", "bgt", "gd" };
        static readonly string[] NumberFields = { "lp", "rn" };
        static readonly string[] BoolFields = { "bot", "go" };
        static readonly string[] PlayerFields = { "pm", "opm" };
        // Player record fields the client reads as numbers; the rest are text.
        static readonly HashSet<string> PlayerNumbers = new HashSet<string> { "prn", "toc", "lwrp", "nosu" };

        readonly Store store;

        public MpGames(Store store)
        {
            this.store = store;
        }

        State State => store.State;

        public JsonObject Start(JsonNode d)
        {
            var syncId = Json.Str(d, "syncId");
            store.Seen(syncId);
            var tempId = Json.Str(d, "id");
            var game = State.MpGames.Values.FirstOrDefault(g => tempId.Length > 0 && Json.Str(g, "tempid") == tempId);
            if (game == null)
            {
                var id = "mp" + State.NextGameId++;
                game = new JsonObject
                {
                    ["id"] = id,
                    ["tempid"] = tempId,
                    ["pid"] = "",
                    ["oid"] = "",
                    ["pm"] = new JsonObject(),
                    ["opm"] = new JsonObject(),
                    ["lp"] = 0,
                    ["lpb"] = "",
                    ["gc"] = Json.Now,
                    ["gt"] = "",
                    ["bgt"] = "",
                    ["lu"] = Json.Now,
                    ["rn"] = 0,
                    ["gd"] = "",
                    ["bot"] = false,
                    ["go"] = false
                };
                Apply(game, d);
                if (!IsPlayer(game, syncId))
                {
                    return Reply.Make("mpGame", "start", false, null);
                }
                State.MpGames[id] = game;
            }
            else if (!Change(game, d, syncId))
            {
                return Reply.Make("mpGame", "start", false, null);
            }
            Tell(game, syncId, "startGameData");
            return One("start", game);
        }

        public JsonObject UpdateGame(JsonNode d) => Update("updateGame", d);

        public JsonObject CompleteGame(JsonNode d) => Update("completeGame", d);

        JsonObject Update(string action, JsonNode d)
        {
            var syncId = Json.Str(d, "syncId");
            store.Seen(syncId);
            if (!State.MpGames.TryGetValue(Json.Str(d, "id"), out var game) || !Change(game, d, syncId))
            {
                return Reply.Make("mpGame", action, false, null);
            }
            if (action == "completeGame") game["go"] = true;
            Tell(game, syncId, action == "completeGame" ? "gameOverData" : "moveData");
            return One(action, game);
        }

        public JsonObject FetchGame(JsonNode d)
        {
            var syncId = Json.Str(d, "syncId");
            store.Seen(syncId);
            if (!State.MpGames.TryGetValue(Json.Str(d, "gameid"), out var game) || !IsPlayer(game, syncId))
            {
                return Reply.Make("mpGame", "fetchGame", false, null);
            }
            return One("fetchGame", game);
        }

        // The client asks for a game it already holds when the other player has moved. Its reply
        // handler applies a server copy to a game it holds only for the actions that change a game,
        // so the copy is answered as the game's latest update.
        public JsonObject GetGame(JsonNode d)
        {
            var syncId = Json.Str(d, "syncId");
            store.Seen(syncId);
            if (!State.MpGames.TryGetValue(Json.Str(d, "id"), out var game) || !IsPlayer(game, syncId))
            {
                return Reply.Make("mpGame", "updateGame", false, null);
            }
            return One("updateGame", game);
        }

        public JsonObject OpenGames(JsonNode d) => List("openGames", d, false, int.MaxValue);

        public JsonObject CompletedGames(JsonNode d)
        {
            long count = Json.Long(d, "gc");
            return List("completedGames", d, true, count > 0 ? (int)count : 10);
        }

        JsonObject List(string action, JsonNode d, bool over, int count)
        {
            var rid = Json.Str(d, "rid");
            store.Seen(Json.Str(d, "syncId"));
            var games = State.MpGames.Values
                .Where(g => IsPlayer(g, rid) && Json.Bool(g, "go") == over)
                .OrderByDescending(g => Json.Long(g, "lu"))
                .Take(count)
                .Select(g => g.DeepClone())
                .ToArray();
            // The client reads the text "null" as no games.
            return Reply.Make("mpGame", action, true, new JsonObject
            {
                ["mpGames"] = games.Length == 0 ? "null" : Json.Write(new JsonArray(games))
            });
        }

        void Tell(JsonObject game, string syncId, string field) =>
            Database.Push(State, Json.Str(game, Json.Str(game, "pid") == syncId ? "oid" : "pid"), field, Json.Embedded(game));

        static JsonObject One(string action, JsonObject game) =>
            Reply.Make("mpGame", action, true, new JsonObject { ["mpGame"] = Json.Embedded(game) });

        static bool IsPlayer(JsonObject game, string syncId) =>
            syncId.Length > 0 && (Json.Str(game, "pid") == syncId || Json.Str(game, "oid") == syncId);

        // Applies a player's update; only the game's two players may change it, and not whom it is
        // between.
        static bool Change(JsonObject game, JsonNode d, string syncId)
        {
            if (!IsPlayer(game, syncId)) return false;
            var pid = Json.Str(game, "pid");
            var oid = Json.Str(game, "oid");
            Apply(game, d);
            game["pid"] = pid;
            game["oid"] = oid;
            return true;
        }

        static void Apply(JsonObject game, JsonNode d)
        {
            var sent = d as JsonObject;
            if (sent == null) return;
            var players = new Dictionary<string, JsonObject>();
            foreach (var key in PlayerFields)
            {
                var text = Json.Str(sent, key);
                if (text.Length > 0 && Json.Parse(text) is JsonObject sentPlayer) players[key] = sentPlayer;
            }
            foreach (var key in TextFields)
            {
                if (sent.ContainsKey(key)) game[key] = Json.Str(sent, key);
            }
            foreach (var key in NumberFields)
            {
                if (sent.ContainsKey(key)) game[key] = Json.Long(sent, key);
            }
            foreach (var key in BoolFields)
            {
                if (sent.ContainsKey(key)) game[key] = Json.Bool(sent, key);
            }
            foreach (var sentPlayer in players)
            {
                var player = game[sentPlayer.Key] as JsonObject;
                if (player == null)
                {
                    player = new JsonObject();
                    game[sentPlayer.Key] = player;
                }
                foreach (var field in sentPlayer.Value)
                {
                    player[field.Key] = PlayerNumbers.Contains(field.Key)
                        ? Json.Long(sentPlayer.Value, field.Key)
                        : (JsonNode)Json.Str(sentPlayer.Value, field.Key);
                }
            }
            game["lu"] = Json.Now;
        }
    }
}
