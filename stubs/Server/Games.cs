// Stand-in for the game's servers: the game controller (save, nudge, getSingleOnlineStatus,
// getOnlineStatus, RandomPlayers). The client sends its saved game data with every value as text;
// the server keeps it per sync id with numbers and bools typed, as the client reads them back. A
// save from a client whose last sync time ("ls") is not the one the server last gave out is
// older than the server's copy (saved from another install meanwhile): that copy is answered
// ("syncAhead") instead of being overwritten; an install's saves sent before the answer to its
// previous one are taken as that one was.
// Coins are kept as a balance that the client's increments and decrements are applied to.
// Profiles of other players are built from their saved game data and accounts; a player counts as
// online from the last time a request carried their sync id. A nudge is kept and sent to the
// nudged player as a push message ("nudgeData").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    internal sealed class Games
    {
        // Saved game fields the client reads as numbers (Game.SetGameData, Economy).
        static readonly HashSet<string> NumberFields = new HashSet<string>
        {
            "ttc", "ls", "c", "nopg", "pl", "tpg", "tgc", "tl", "tw", "ttu", "ags", "aws", "hs", "tgs", "tws",
            "itw", "itl", "pp", "bgames", "hwm", "bw", "bws", "lwi", "lws", "bwstk", "cwstk", "cwstkl",
            "liappts", "csh", "cshi", "cshd"
        };

        // Saved game fields the client reads as bools.
        static readonly HashSet<string> BoolFields = new HashSet<string> { "fbcrc", "isPayer" };

        // Profile fields the client reads as numbers (ProfileData.SetProfileData).
        static readonly string[] ProfileNumbers = { "nopg", "pl", "tl", "tw", "ttu", "ags", "aws", "hs", "pp", "ttc" };

        const int MaxRandomPlayers = 30;

        readonly Store store;

        public Games(Store store)
        {
            this.store = store;
        }

        State State => store.State;

        public JsonObject Save(JsonNode d)
        {
            var syncId = Json.Str(d, "syncId");
            if (syncId.Length == 0)
            {
                return Reply.Make("game", "sync", false, null);
            }
            store.Seen(syncId);
            State.Accounts.TryGetValue(syncId, out var account);
            var name = Json.Str(d, "name");
            if (account != null && name.Length > 0) account.Name = name;

            State.GameData.TryGetValue(syncId, out var stored);
            State.GameSaves.TryGetValue(syncId, out var last);
            var sent = Typed(d as JsonObject);
            long basedOn = Json.Long(sent, "ls");
            var install = Json.Str(d, "trackingRefId");
            bool ahead;
            long balance;
            if (stored != null && basedOn != Json.Long(stored, "ls") && last != null && install.Length > 0
                && last.Install == install && last.BasedOn == basedOn)
            {
                // The same install saving again before the answer to its last save arrived: its
                // data is as new as that save's, and its coin changes still include that save's.
                ahead = last.Ahead;
                balance = last.Balance;
            }
            else
            {
                ahead = stored != null && basedOn != Json.Long(stored, "ls");
                balance = stored != null ? Json.Long(stored, "csh") : Json.Long(sent, "csh");
            }
            JsonObject record;
            if (ahead)
            {
                record = stored;
            }
            else
            {
                record = sent;
                record["c"] = stored != null ? Json.Long(stored, "c") : account != null ? account.Created : Json.Now;
            }
            record["csh"] = balance + Json.Long(sent, "cshi") - Json.Long(sent, "cshd");
            record["cshi"] = 0;
            record["cshd"] = 0;
            // Each save gets a later sync time than the last of any account, so no two saves share
            // one, and another account's install is never taken as up to date with this one.
            record["ls"] = State.LastSaveStamp = Math.Max(Json.Now, Math.Max(State.LastSaveStamp, stored != null ? Json.Long(stored, "ls") : 0) + 1);
            State.GameData[syncId] = record;
            State.GameSaves[syncId] = new SaveMark { Install = install, BasedOn = basedOn, Balance = balance, Ahead = ahead };

            return Reply.Make("game", "sync", true, new JsonObject
            {
                ["game"] = Json.Embedded(record),
                ["syncAhead"] = ahead ? "true" : "false"
            });
        }

        static JsonObject Typed(JsonObject sent)
        {
            var record = new JsonObject();
            if (sent == null) return record;
            foreach (var field in sent)
            {
                if (NumberFields.Contains(field.Key)) record[field.Key] = Json.Long(sent, field.Key);
                else if (BoolFields.Contains(field.Key)) record[field.Key] = Json.Bool(sent, field.Key);
                else record[field.Key] = field.Value?.DeepClone();
            }
            return record;
        }

        public JsonObject Nudge(JsonNode d)
        {
            var nudge = Json.Parse(Json.Str(d, "nudgeData")) as JsonObject ?? new JsonObject();
            nudge["ts"] = Json.Now;
            State.Nudges.Add(nudge);
            Database.Push(State, Json.Str(nudge, "receiverRefId"), "nudgeData", Json.Str(d, "nudgeData"));
            store.Seen(Json.Str(nudge, "senderRefId"));
            return Reply.Make("game", "nudge", true, new JsonObject
            {
                ["gameId"] = Json.Str(nudge, "gameId"),
                ["receiverRefId"] = Json.Str(nudge, "receiverRefId")
            });
        }

        // Profile replies go to the client's profile manager, registered for "profiledata".
        public JsonObject SingleOnlineStatus(JsonNode d)
        {
            var profile = Profile(Json.Str(d, "rid"));
            return Reply.Make("profiledata", "getSingleOnlineStatus", true, new JsonObject
            {
                ["game"] = profile == null ? "" : Json.Write(profile)
            });
        }

        public JsonObject OnlineStatus(JsonNode d)
        {
            var profiles = Json.Str(d, "rids").Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(rid => Profile(rid.Trim()))
                .Where(p => p != null)
                .Select(p => Json.Write(p));
            return Reply.Make("profiledata", "getOnlineStatus", true, new JsonObject
            {
                ["games"] = string.Join(";", profiles)
            });
        }

        // Other players who signed in, same country first, then nearest in average word score.
        public JsonObject RandomPlayers(JsonNode d)
        {
            var syncId = Json.Str(d, "syncId");
            store.Seen(syncId);
            var country = Json.Str(d, "co");
            long wordScore = Json.Long(d, "aws");
            var players = State.Accounts.Values
                .Where(a => a.SyncId != syncId && a.Name.Length > 0)
                .Select(a => Profile(a.SyncId))
                .OrderBy(p => Json.Str(p, "co") == country ? 0 : 1)
                .ThenBy(p => Math.Abs(Json.Long(p, "aws") - wordScore))
                .ThenByDescending(p => Json.Long(p, "ls"))
                .Take(MaxRandomPlayers)
                .Select(p => Json.Write(p))
                .ToList();
            // The client has no form for an empty list: with none, the search is answered as
            // unsuccessful, which it takes as "no players from the server".
            if (players.Count == 0)
            {
                return Reply.Make("game", "RandomPlayers", false, null);
            }
            return Reply.Make("game", "RandomPlayers", true, new JsonObject
            {
                ["plArr"] = string.Join(";", players)
            });
        }

        // A player's profile in the form ProfileData.SetProfileData reads from the server.
        JsonObject Profile(string syncId)
        {
            if (string.IsNullOrEmpty(syncId)) return null;
            State.GameData.TryGetValue(syncId, out var game);
            State.Accounts.TryGetValue(syncId, out var account);
            if (game == null && account == null) return null;
            State.LastSeen.TryGetValue(syncId, out var lastSeen);
            var fbId = Json.Str(game, "fbid");
            var name = account != null && account.Name.Length > 0 ? account.Name : Json.Str(game, "name");
            var profile = new JsonObject
            {
                ["refId"] = syncId,
                ["pushid"] = Json.Str(game, "pushid"),
                ["fbid"] = fbId.Length > 0 ? fbId : account?.FbId ?? "",
                ["details"] = Json.Str(game, "details"),
                ["co"] = Json.Str(game, "co"),
                ["un"] = Json.Str(game, "un"),
                ["nm"] = name,
                ["ls"] = lastSeen,
                ["c"] = account != null ? account.Created : Json.Long(game, "c")
            };
            foreach (var key in ProfileNumbers)
            {
                profile[key] = game != null ? Json.Long(game, key) : key == "pl" ? 1 : 0;
            }
            return profile;
        }
    }
}
