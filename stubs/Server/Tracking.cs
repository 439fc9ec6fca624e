// Stand-in for the game's servers: the tracking server (track/sync on /rest, dau_mapping/sync on
// /pipeline). Tracking batches are appended to track.log in the data folder, one record a line;
// the reply acknowledges the batch by its first event's id ("trackId") with the number of records
// kept ("savedCount"), which the client drops from its queue. The id mapping a client sends is kept
// per ps id.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    internal sealed class Tracking
    {
        readonly Store store;

        public Tracking(Store store)
        {
            this.store = store;
        }

        public JsonObject Track(JsonNode d)
        {
            store.Seen(Json.Str(d, "syncId"));
            var now = Json.Now;
            var trackingId = Json.Str(d, "rid");
            var records = Json.Str(d, "tr").Split('^', StringSplitOptions.RemoveEmptyEntries);
            store.AppendTracking(records.Select(r => now + " " + trackingId + " " + r));
            return Reply.Make("track", "sync", true, new JsonObject
            {
                ["lastSync"] = now,
                ["trackId"] = Json.Str(d, "tid"),
                ["savedCount"] = records.Length.ToString()
            });
        }

        public JsonObject DauMapping(JsonNode d)
        {
            var psId = Json.Str(d, "ps_id");
            store.Seen(Json.Str(d, "sync_id"));
            if (d is JsonObject mapping && psId.Length > 0)
            {
                var kept = (JsonObject)mapping.DeepClone();
                kept["ts"] = Json.Now;
                store.State.DauMappings[psId] = kept;
            }
            return Reply.Make("dau_mapping", "sync", psId.Length > 0, new JsonObject { ["ps_id"] = psId });
        }
    }
}
