// Stand-in for Firebase.DynamicLinks. GetShortLinkAsync makes the short link
// "<domain prefix>/<code>", the code a hash of the deep link (4 characters for a short path, 17
// otherwise), and stores which deep link it stands for with the link service, which here is the
// game's server stand-in, under dynamicLinks/<code> of the database stand-in's tree (so another
// client can open it); without the server the request faults as it would offline. The host opens
// a link in the app with DynamicLinks.Receive: a short link is resolved to its deep link, any
// other link is taken as the deep link itself, and DynamicLinkReceived is raised on the main
// thread, waiting, as in the SDK, until a handler is attached.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Firebase.Database;
using UnityEngine;

namespace Firebase.DynamicLinks
{
    public sealed class IOSParameters
    {
        public IOSParameters(string bundleId) { }
    }

    public sealed class AndroidParameters
    {
        public AndroidParameters(string packageName) { }
    }

    public sealed class DynamicLinkComponents
    {
        internal readonly Uri link;
        internal readonly string domainUriPrefix;

        public DynamicLinkComponents(Uri link, string domainUriPrefix)
        {
            this.link = link;
            this.domainUriPrefix = domainUriPrefix;
        }

        public IOSParameters IOSParameters { get; set; }
        public AndroidParameters AndroidParameters { get; set; }
    }

    public enum DynamicLinkPathLength
    {
        Default,
        Short
    }

    public sealed class DynamicLinkOptions
    {
        public DynamicLinkPathLength PathLength { get; set; }
    }

    public sealed class ShortDynamicLink
    {
        internal ShortDynamicLink(Uri url) { Url = url; }

        public Uri Url { get; }
        public IEnumerable<string> Warnings => Array.Empty<string>();
    }

    public sealed class ReceivedDynamicLink
    {
        internal ReceivedDynamicLink(Uri url) { Url = url; }

        public Uri Url { get; }
    }

    public sealed class ReceivedDynamicLinkEventArgs : EventArgs
    {
        internal ReceivedDynamicLinkEventArgs(ReceivedDynamicLink link) { ReceivedDynamicLink = link; }

        public ReceivedDynamicLink ReceivedDynamicLink { get; }
    }

    public static class DynamicLinks
    {
        const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        static readonly Dictionary<string, string> deepLinks = new Dictionary<string, string>();
        static readonly Queue<string> received = new Queue<string>();
        static EventHandler<ReceivedDynamicLinkEventArgs> linkReceived;

        public static event EventHandler<ReceivedDynamicLinkEventArgs> DynamicLinkReceived
        {
            add
            {
                linkReceived += value;
                FirebaseLoop.Ensure();
            }
            remove => linkReceived -= value;
        }

        public static Task<ShortDynamicLink> GetShortLinkAsync(DynamicLinkComponents components, DynamicLinkOptions options)
        {
            var deepLink = components.link.OriginalString;
            var length = options != null && options.PathLength == DynamicLinkPathLength.Short ? 4 : 17;
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(components.domainUriPrefix + " " + deepLink));
            var code = new StringBuilder();
            for (int i = 0; i < length; i++) code.Append(Alphabet[hash[i] % Alphabet.Length]);

            var stored = FirebaseDatabase.DefaultInstance.Put("dynamicLinks/" + code, JsonSerializer.Serialize(deepLink));
            if (stored.IsFaulted) return Task.FromException<ShortDynamicLink>(stored.Exception.InnerException);
            var shortLink = components.domainUriPrefix.TrimEnd('/') + "/" + code;
            lock (deepLinks) deepLinks[shortLink] = deepLink;
            return Task.FromResult(new ShortDynamicLink(new Uri(shortLink)));
        }

        /// <summary>Host side: opens the app with a link, as tapping it on the phone would.</summary>
        public static void Receive(string url)
        {
            string deepLink;
            lock (deepLinks) deepLinks.TryGetValue(url, out deepLink);
            if (deepLink == null && Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                var code = uri.AbsolutePath.Trim('/');
                var stored = code.Length == 0 || code.Contains('/') ? null : FirebaseDatabase.DefaultInstance.Get("dynamicLinks/" + code);
                if (stored.HasValue && stored.Value.ValueKind == JsonValueKind.String) deepLink = stored.Value.GetString();
            }
            lock (received) received.Enqueue(deepLink ?? url);
            FirebaseLoop.Ensure();
        }

        internal static void Flush()
        {
            while (linkReceived != null)
            {
                string url;
                lock (received)
                {
                    if (received.Count == 0) return;
                    url = received.Dequeue();
                }
                var handlers = linkReceived;
                var args = new ReceivedDynamicLinkEventArgs(new ReceivedDynamicLink(new Uri(url)));
                Player.Safe(() => handlers(null, args));
            }
        }
    }
}
