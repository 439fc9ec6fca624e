// Stand-in for the game's servers: the friends controller (psfriends/sync2). The client sends only
// its Facebook access token, so the server cannot read the player's friend list; it answers the
// players it knows to have signed in with Facebook, other than the asking player, as
// "fbId,refId,name" entries joined by ';', and the client keeps those among its own Facebook
// friends. The reply's action is "sync", the one the client's friends manager is registered for.
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    internal sealed class Friends
    {
        readonly Store store;

        public Friends(Store store)
        {
            this.store = store;
        }

        public JsonObject Sync(JsonNode d)
        {
            var state = store.State;
            store.Seen(Json.Str(d, "syncId"));
            var self = Users.FacebookUser(Json.Str(d, "fbAccessToken"));
            var entries = state.FacebookUsers
                .Where(f => f.Key != self && state.Accounts.ContainsKey(f.Value))
                .OrderBy(f => f.Value)
                .Select(f => Field(f.Key) + "," + Field(f.Value) + "," + Field(state.Accounts[f.Value].Name));
            var friends = new JsonObject { ["Friends"] = string.Join(";", entries) };
            return Reply.Make("psfriends", "sync", true, new JsonObject { ["psfriends"] = Json.Embedded(friends) });
        }

        // The entry separators cannot appear inside a field.
        static string Field(string value) => (value ?? "").Replace(',', ' ').Replace(';', ' ');
    }
}
