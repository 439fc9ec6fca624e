// Stand-in for the Facebook SDK for Unity (Facebook.Unity): init, login, the Graph API calls the
// game makes and token refresh. The signed-in user and their friends come from the settings file
// named by GAME_FACEBOOK:
//   {"id": "...", "name": "...", "email": "...", "friends": [{"id": "...", "name": "..."}, ...]}
// Without the setting, login answers as cancelled; a file with an "error" string answers login with
// that error. As the SDK does, the session is kept on the device (facebook_session.json in the save
// folder) and comes back on the next FB.Init. FB.API answers "/me?fields=..." with the asked fields
// the file has, and "/me/friends" in Graph pages ("data", "paging" with "cursors" and, while more
// remain, "next"; 25 a page unless the query gives a limit; "after" continues from a cursor).
// Callbacks are called on the main thread in the next frame, as the SDK's come back asynchronously.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        /// <summary>
        /// Only GET is defined in this stub; the SDK's HttpMethod also has POST and DELETE.
        /// </summary>
        GET
    }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
    }

    public interface IAccessTokenRefreshResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public class AccessToken
    {
        internal AccessToken(string tokenString, string userId, IEnumerable<string> permissions)
        {
            TokenString = tokenString;
            UserId = userId;
            Permissions = permissions.ToList();
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; }
        public string UserId { get; }
        public IEnumerable<string> Permissions { get; }
    }

    internal sealed class Result : ILoginResult, IGraphResult, IAccessTokenRefreshResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; }
        public AccessToken AccessToken { get; set; }

        internal static Result Failure(string message) => new Result
        {
            Error = message,
            RawResult = new JsonObject { ["error"] = new JsonObject { ["message"] = message, ["type"] = "OAuthException" } }.ToJsonString(FB.Json)
        };
    }

    public static class FB
    {
        const int DefaultPageSize = 25;

        // Graph answers carry text unescaped (names in any script, '&' in links).
        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        static string SessionPath => Path.Combine(Application.persistentDataPath, "facebook_session.json");

        /// <summary>
        /// onHideUnity is never called here, while the SDK calls it when its own views cover and
        /// uncover the game.
        /// </summary>
        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
        {
            FacebookLoop.Later(() =>
            {
                if (File.Exists(SessionPath))
                {
                    var session = JsonNode.Parse(File.ReadAllText(SessionPath));
                    AccessToken.CurrentAccessToken = new AccessToken(
                        (string)session["access_token"], (string)session["user_id"],
                        session["permissions"].AsArray().Select(p => (string)p));
                }
                IsInitialized = true;
                onInitComplete?.Invoke();
            });
        }

        // Records an app launch for Facebook's app analytics, which is not reached from here.
        public static void ActivateApp() { }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            var granted = permissions.ToList();
            FacebookLoop.Later(() =>
            {
                var result = LogIn(granted);
                callback?.Invoke(result);
            });
        }

        static Result LogIn(List<string> permissions)
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_FACEBOOK")))
            {
                return new Result { Cancelled = true, RawResult = "{\"cancelled\":true}" };
            }
            var profile = Profile(out var error);
            if (profile == null) return Result.Failure(error);

            var userId = (string)profile["id"];
            var stamp = RandomNumberGenerator.GetHexString(16, true);
            var token = new AccessToken("fbtoken-" + userId + "-" + stamp, userId, permissions);
            AccessToken.CurrentAccessToken = token;
            var session = new JsonObject
            {
                ["access_token"] = token.TokenString,
                ["user_id"] = token.UserId,
                ["permissions"] = new JsonArray(permissions.Select(p => (JsonNode)p).ToArray())
            };
            File.WriteAllText(SessionPath, session.ToJsonString(FB.Json));
            // Every asked permission is reported as granted and none as declined; the SDK reports
            // what the user actually allowed.
            return new Result
            {
                AccessToken = token,
                RawResult = new JsonObject
                {
                    ["access_token"] = token.TokenString,
                    ["user_id"] = token.UserId,
                    ["granted_permissions"] = new JsonArray(permissions.Select(p => (JsonNode)p).ToArray()),
                    ["declined_permissions"] = new JsonArray()
                }.ToJsonString(FB.Json)
            };
        }

        // The settings file as an object, or null with the reason.
        static JsonObject Profile(out string error)
        {
            error = null;
            var path = Environment.GetEnvironmentVariable("GAME_FACEBOOK");
            if (string.IsNullOrEmpty(path))
            {
                error = "Facebook is not reachable";
                return null;
            }
            JsonObject profile;
            try
            {
                profile = JsonNode.Parse(File.ReadAllText(path)).AsObject();
            }
            catch (Exception e)
            {
                error = "Facebook settings could not be read: " + e.Message;
                return null;
            }
            var fileError = profile["error"];
            if (fileError != null && fileError.GetValueKind() == JsonValueKind.String)
            {
                error = (string)fileError;
                return null;
            }
            return profile;
        }

        /// <summary>
        /// The method argument is ignored, so every query is answered as a read; the SDK sends the
        /// call with the method it is given.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            FacebookLoop.Later(() =>
            {
                var result = Graph(query);
                callback?.Invoke(result);
            });
        }

        static Result Graph(string query)
        {
            if (AccessToken.CurrentAccessToken == null)
            {
                return Result.Failure("An active access token must be used to query information about the current user.");
            }
            var profile = Profile(out var error);
            if (profile == null) return Result.Failure(error);

            var parts = query.Split('?', 2);
            var endpoint = parts[0].TrimEnd('/');
            var parameters = new Dictionary<string, string>();
            if (parts.Length > 1)
            {
                foreach (var pair in parts[1].Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    var kv = pair.Split('=', 2);
                    parameters[kv[0].ToLowerInvariant()] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "";
                }
            }

            if (endpoint == "/me")
            {
                var answer = new JsonObject();
                parameters.TryGetValue("fields", out var fields);
                foreach (var field in (fields ?? "id,name").Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    if (field != "friends" && profile[field] != null) answer[field] = profile[field].DeepClone();
                }
                return new Result { RawResult = answer.ToJsonString(FB.Json) };
            }
            if (endpoint == "/me/friends")
            {
                return new Result { RawResult = FriendsPage(profile, parameters).ToJsonString(FB.Json) };
            }
            // Only /me and /me/friends are answered here, and any other path fails, whereas the
            // Graph API serves many more paths.
            return Result.Failure("Unknown path components: " + endpoint);
        }

        static JsonObject FriendsPage(JsonObject profile, Dictionary<string, string> parameters)
        {
            var friends = profile["friends"] is JsonArray list ? list.ToList() : new List<JsonNode>();
            int size = parameters.TryGetValue("limit", out var limit) && int.TryParse(limit, out var n) && n > 0 ? n : DefaultPageSize;
            int start = 0;
            if (parameters.TryGetValue("after", out var after) && after.Length > 0)
            {
                var afterId = Encoding.UTF8.GetString(Convert.FromHexString(after));
                int at = friends.FindIndex(f => (string)f["id"] == afterId);
                start = at < 0 ? friends.Count : at + 1;
            }
            var page = friends.Skip(start).Take(size).ToList();

            var answer = new JsonObject
            {
                ["data"] = new JsonArray(page.Select(f => (JsonNode)new JsonObject { ["name"] = f["name"]?.DeepClone(), ["id"] = f["id"]?.DeepClone() }).ToArray())
            };
            if (page.Count > 0)
            {
                var paging = new JsonObject
                {
                    ["cursors"] = new JsonObject
                    {
                        ["before"] = Cursor(page[0]),
                        ["after"] = Cursor(page[page.Count - 1])
                    }
                };
                if (start + page.Count < friends.Count)
                {
                    paging["next"] = "https://graph.facebook.com/v3.0/" + profile["id"] + "/friends?access_token=" +
                        WebUtility.UrlEncode(AccessToken.CurrentAccessToken.TokenString) + "&pretty=0&limit=" + size +
                        "&after=" + Cursor(page[page.Count - 1]);
                }
                answer["paging"] = paging;
            }
            return answer;
        }

        static string Cursor(JsonNode friend) => Convert.ToHexString(Encoding.UTF8.GetBytes((string)friend["id"]));

        public static class Mobile
        {
            /// <summary>
            /// The same token comes back unchanged; the SDK instead asks Facebook for a fresh token
            /// with a new expiry.
            /// </summary>
            public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback)
            {
                FacebookLoop.Later(() =>
                {
                    var token = AccessToken.CurrentAccessToken;
                    var result = token == null
                        ? Result.Failure("No current access token to refresh")
                        : new Result
                        {
                            AccessToken = token,
                            RawResult = new JsonObject { ["access_token"] = token.TokenString, ["user_id"] = token.UserId }.ToJsonString(FB.Json)
                        };
                    callback?.Invoke(result);
                });
            }
        }
    }

    // The hidden object that calls the SDK's callbacks on the main thread in the next frame.
    internal sealed class FacebookLoop : MonoBehaviour
    {
        static FacebookLoop instance;
        static readonly Queue<Action> due = new Queue<Action>();

        internal static void Later(Action action)
        {
            due.Enqueue(action);
            if (instance != null) return;
            var go = new GameObject("[Facebook]");
            go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            instance = go.AddComponent<FacebookLoop>();
        }

        void Update()
        {
            for (int count = due.Count; count > 0; count--)
            {
                var action = due.Dequeue();
                Player.Safe(action);
            }
        }
    }
}
