// Stand-in for the game's servers. The client's engine stand-in sends every URL the game names
// here, keeping path and query and putting the original host (host:port) in the X-Original-Host
// header, so requests are routed by that host and the path. REST posts carry one form field,
// data = {"d": {...}, "c": controller, "a": action}, and are answered by controller and action in
// the shape the client's handler for that reply parses; the client routes a reply by the "c" and
// "a" it finds in it. Run: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
// Settings: --urls (the listening address), GAME_SERVER_DATA (the data folder, default
// ./server-data). One line a request is logged to standard output: method, original host, path
// and controller/action.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Logging;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            var store = new Store(builder.Configuration["GAME_SERVER_DATA"] ?? "server-data");
            var routes = new Routes(store, AppContext.BaseDirectory);
            app.Lifetime.ApplicationStarted.Register(() =>
                Console.WriteLine("Game server stand-in on " + string.Join(", ", app.Urls) + ", data in " + store.Folder));
            app.Run(routes.Handle);
            app.Run();
        }
    }

    // A reply: status, content type and body.
    internal sealed class Answer
    {
        public int Status = 200;
        public string ContentType = "application/json; charset=utf-8";
        public byte[] Body = Array.Empty<byte>();

        public static Answer Of(JsonNode json) => new Answer { Body = Encoding.UTF8.GetBytes(Json.Write(json)) };

        public static Answer Text(int status, string text) =>
            new Answer { Status = status, ContentType = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes(text) };
    }

    internal static class Reply
    {
        // The envelope every REST reply has: the controller and action the client routes it by,
        // the success flag, and the data.
        public static JsonObject Make(string c, string a, bool s, JsonNode d) =>
            new JsonObject { ["c"] = c, ["a"] = a, ["s"] = s, ["d"] = d };
    }

    internal sealed class Routes
    {
        const string LoginServer = "login.example:9007";
        const string GameServer = "game-server.example:13020";
        const string GameApi = "game-api.example:13020";
        const string WordGameApi = "wordgame-api.example:13020";
        const string FriendsApi = "api.example:9001";
        const string TrackingApi = "api.example:11000";

        readonly Store store;
        readonly Files files;
        readonly Database database;
        // "host path controller/action" -> handler of the request's d.
        readonly Dictionary<string, Func<JsonNode, JsonObject>> actions = new Dictionary<string, Func<JsonNode, JsonObject>>();
        readonly HashSet<string> restEndpoints = new HashSet<string>();

        public Routes(Store store, string programFolder)
        {
            this.store = store;
            files = new Files(store, programFolder);
            database = new Database(store);
            var users = new Users(store);
            var games = new Games(store);
            var mpGames = new MpGames(store);
            var friends = new Friends(store);
            var experiments = new Experiments(store, programFolder);
            var tracking = new Tracking(store);

            Add(LoginServer, "/login", "user", "login2", users.Login);
            Add(LoginServer, "/login", "user", "updateSyncId", users.UpdateSyncId);
            Add(LoginServer, "/login", "user", "dailyPing2", users.DailyPing);
            Add(LoginServer, "/login", "user", "privacy", users.Privacy);
            Add(GameServer, "/rest", "game", "save", games.Save);
            Add(GameServer, "/rest", "game", "nudge", games.Nudge);
            Add(GameServer, "/rest", "exp", "fetch", experiments.Fetch);
            Add(GameServer, "/rest", "exp", "update", experiments.Update);
            Add(GameApi, "/rest", "game", "getSingleOnlineStatus", games.SingleOnlineStatus);
            Add(GameApi, "/rest", "game", "getOnlineStatus", games.OnlineStatus);
            Add(GameApi, "/rest", "game", "RandomPlayers", games.RandomPlayers);
            Add(GameApi, "/rest", "mpGame", "fetchGame", mpGames.FetchGame);
            Add(GameApi, "/rest", "mpGame", "getGame", mpGames.GetGame);
            Add(GameApi, "/rest", "mpGame", "openGames", mpGames.OpenGames);
            Add(GameApi, "/rest", "mpGame", "completedGames", mpGames.CompletedGames);
            Add(WordGameApi, "/rest", "mpGame", "start", mpGames.Start);
            Add(WordGameApi, "/rest", "mpGame", "updateGame", mpGames.UpdateGame);
            Add(WordGameApi, "/rest", "mpGame", "completeGame", mpGames.CompleteGame);
            Add(FriendsApi, "/rest", "psfriends", "sync2", friends.Sync);
            Add(TrackingApi, "/rest", "track", "sync", tracking.Track);
            Add(TrackingApi, "/pipeline", "dau_mapping", "sync", tracking.DauMapping);
        }

        void Add(string host, string path, string c, string a, Func<JsonNode, JsonObject> handler)
        {
            restEndpoints.Add(host + " " + path);
            actions[host + " " + path + " " + c + "/" + a] = handler;
        }

        public async Task Handle(HttpContext context)
        {
            var request = context.Request;
            var host = request.Headers["X-Original-Host"].ToString();
            var path = request.Path.Value ?? "/";
            string action = "-";
            Answer answer;
            try
            {
                if (path == "/.db" || path.StartsWith("/.db/", StringComparison.Ordinal))
                {
                    // The raw target keeps each escaped path segment as the client escaped it.
                    var raw = context.Features.Get<IHttpRequestFeature>().RawTarget;
                    int query = raw.IndexOf('?');
                    answer = await database.Handle(request.Method, query < 0 ? raw : raw.Substring(0, query), request.Body);
                }
                else if (restEndpoints.Contains(host + " " + path) && HttpMethods.IsPost(request.Method))
                {
                    var form = await request.ReadFormAsync();
                    var body = Json.Parse(form["data"].ToString()) as JsonObject;
                    if (body == null)
                    {
                        answer = Answer.Text(400, "The form field data must hold a JSON object.");
                    }
                    else
                    {
                        var c = Json.Str(body, "c");
                        var a = Json.Str(body, "a");
                        action = c + "/" + a;
                        if (actions.TryGetValue(host + " " + path + " " + action, out var handler))
                        {
                            lock (store.Gate)
                            {
                                answer = Answer.Of(handler(body["d"]));
                                store.Save();
                            }
                        }
                        else
                        {
                            answer = Answer.Text(404, "Unknown controller/action " + action + " at " + host + path + ".");
                        }
                    }
                }
                else
                {
                    answer = await files.Handle(request, host, path);
                }
            }
            catch (JsonException e)
            {
                answer = Answer.Text(400, "Bad JSON: " + e.Message);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                answer = Answer.Text(500, e.Message);
            }
            Console.WriteLine(request.Method + " " + (host.Length == 0 ? "-" : host) + " " + path + " " + action);
            context.Response.StatusCode = answer.Status;
            context.Response.ContentType = answer.ContentType;
            await context.Response.Body.WriteAsync(answer.Body);
        }
    }
}
