// Stand-in for the game's servers: the login server's user controller (login2, updateSyncId,
// dailyPing2, privacy). An account has one id, used as both its ref id and its sync id; a new user
// gets the next number. The client reads the account as one '^'-separated record (UserWrapper's
// LoadServerObj): refId^created^lastUpdate^^syncId^platformId^loginType^email^^name^^gender, with
// created and lastUpdate in seconds, equal only for an account created by this login.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    internal sealed class Users
    {
        const string LoginTypeFacebook = "1";
        const string LoginTypeApple = "3";
        const string LoginTypeGoogle = "4";
        const string FacebookTokenPrefix = "fbtoken-";
        // The privacy policy version in force.
        const int PolicyVersion = 1;

        // Countries whose players fall under the GDPR (the EU, the rest of the EEA and the UK).
        static readonly HashSet<string> GdprCountries = new HashSet<string>
        {
            "at", "be", "bg", "hr", "cy", "cz", "dk", "ee", "fi", "fr", "de", "gr", "hu", "ie", "it", "lv",
            "lt", "lu", "mt", "nl", "pl", "pt", "ro", "sk", "si", "es", "se", "is", "li", "no", "gb", "uk"
        };

        readonly Store store;

        public Users(Store store)
        {
            this.store = store;
        }

        State State => store.State;

        // The Facebook user an access token of the Facebook stand-in was issued to
        // ("fbtoken-<fbUserId>-<hex>"), or null.
        public static string FacebookUser(string token)
        {
            if (string.IsNullOrEmpty(token) || !token.StartsWith(FacebookTokenPrefix, StringComparison.Ordinal)) return null;
            int end = token.LastIndexOf('-');
            if (end <= FacebookTokenPrefix.Length) return null;
            return token.Substring(FacebookTokenPrefix.Length, end - FacebookTokenPrefix.Length);
        }

        public JsonObject Login(JsonNode d)
        {
            var loginType = Json.Str(d, "lt");
            var facebookUser = loginType == LoginTypeFacebook ? FacebookUser(Json.Str(d, "fbAccessToken")) : null;

            Account account = null;
            if (facebookUser != null && State.FacebookUsers.TryGetValue(facebookUser, out var boundId))
            {
                State.Accounts.TryGetValue(boundId, out account);
            }
            account ??= Find(Json.Str(d, "syncId"), Json.Str(d, "refId"));
            bool created = account == null;
            if (created)
            {
                account = Create(d);
            }
            if (facebookUser != null)
            {
                State.FacebookUsers[facebookUser] = account.SyncId;
                account.FbId = facebookUser;
            }
            account.LoginType = loginType;
            Update(account, d);
            account.LastUpdate = created ? account.Created : Json.Now;
            store.Seen(account.SyncId);

            var data = Identity(account);
            data["xid"] = account.XpromoId;
            data["gpsid"] = account.GpsId;
            data["infoHash"] = Json.Hash(Record(account));
            data["additionalInfoHash"] = "";
            // The client takes an action "save" reply to a login as the account to load.
            return Reply.Make("user", "save", true, data);
        }

        public JsonObject UpdateSyncId(JsonNode d)
        {
            var oldSyncId = Json.Str(d, "oldSyncId");
            var newSyncId = Json.Str(d, "newSyncId");
            var data = new JsonObject { ["oldSyncId"] = oldSyncId, ["newSyncId"] = newSyncId };
            if (!State.Accounts.TryGetValue(newSyncId, out var account))
            {
                return Reply.Make("user", "updateSyncId", false, data);
            }
            // The platform ids the user signed in with now lead to the new account.
            var facebookUser = FacebookUser(Json.Str(d, "fbAccessToken"));
            if (facebookUser != null)
            {
                State.FacebookUsers[facebookUser] = account.SyncId;
                account.FbId = facebookUser;
            }
            Update(account, d);
            store.Seen(account.SyncId);
            data["user"] = Record(account);
            return Reply.Make("user", "updateSyncId", true, data);
        }

        public JsonObject DailyPing(JsonNode d)
        {
            var account = Find(Json.Str(d, "syncId"), Json.Str(d, "refId"));
            if (account == null)
            {
                return Reply.Make("user", "dailyPing2", false, null);
            }
            Update(account, d);
            account.LastDailyPing = Json.Now;
            store.Seen(account.SyncId);
            return Reply.Make("user", "dailyPing2", true, Identity(account));
        }

        public JsonObject Privacy(JsonNode d)
        {
            var account = Find(Json.Str(d, "syncId"), Json.Str(d, "refId"));
            if (account != null)
            {
                Update(account, d);
                store.Seen(account.SyncId);
            }
            var country = Json.Str(d, "chosenCountry");
            if (country.Length == 0 && account != null && State.GameData.TryGetValue(account.SyncId, out var game))
            {
                country = Json.Str(game, "co");
            }
            return Reply.Make("user", "privacy", true, new JsonObject
            {
                ["v"] = PolicyVersion.ToString(),
                ["p"] = Law(country.ToLowerInvariant())
            });
        }

        static string Law(string country)
        {
            if (GdprCountries.Contains(country)) return "gdpr";
            if (country == "us") return "ccpa";
            return "";
        }

        Account Find(string syncId, string refId)
        {
            if (syncId.Length > 0 && State.Accounts.TryGetValue(syncId, out var account)) return account;
            if (refId.Length > 0) return State.Accounts.Values.FirstOrDefault(a => a.RefId == refId);
            return null;
        }

        Account Create(JsonNode d)
        {
            var id = (State.NextUserId++).ToString();
            var gpsId = Json.Str(d, "gpsid");
            var account = new Account
            {
                RefId = id,
                SyncId = id,
                Created = Json.Now,
                XpromoId = id,
                GpsId = gpsId.Length > 0 ? gpsId : id
            };
            State.Accounts[id] = account;
            return account;
        }

        // What the client sends about its user overwrites the account where it is given.
        static void Update(Account account, JsonNode d)
        {
            Set(d, "name", v => account.Name = v);
            Set(d, "email", v => account.Email = v);
            Set(d, "gender", v => account.Gender = v);
            Set(d, "fbbid", v => account.Fbbid = v);
            Set(d, "appleid", v => account.AppleId = v);
            Set(d, "googleid", v => account.GoogleId = v);
            Set(d, "chosenCountry", v => account.ChosenCountry = v);
            Set(d, "chosenMinAge", v => account.ChosenMinAge = v);
            Set(d, "chosenMaxAge", v => account.ChosenMaxAge = v);
            Set(d, "ppav", v => account.PrivacyAcceptedVersion = v);
        }

        static void Set(JsonNode d, string key, Action<string> set)
        {
            var value = Json.Str(d, key);
            if (value.Length > 0) set(value);
        }

        // The account record with its hashes, as a login and a daily ping answer it.
        JsonObject Identity(Account account)
        {
            return new JsonObject
            {
                ["user"] = Record(account),
                ["gi"] = Json.Hash("20|" + account.SyncId + "|" + account.Name),
                ["xh"] = Json.Hash(account.XpromoId)
            };
        }

        public static string Record(Account a)
        {
            string platformId = a.LoginType == LoginTypeFacebook ? a.Fbbid
                : a.LoginType == LoginTypeApple ? a.AppleId
                : a.LoginType == LoginTypeGoogle ? a.GoogleId
                : "";
            return string.Join("^", new[]
            {
                a.RefId, a.Created.ToString(), a.LastUpdate.ToString(), "", a.SyncId, platformId, a.LoginType,
                a.Email, "", a.Name, "", a.Gender
            }.Select(f => (f ?? "").Replace('^', ' ')));
        }
    }
}
