// Stand-in for Firebase.Messaging (Cloud Messaging). The device token is derived from the save
// folder, so each client has its own; it is handed to TokenReceived once, on the main thread in
// the next frame, after a handler is attached. Push messages come from the host through
// FirebaseMessaging.Deliver and are raised as MessageReceived on the main thread; as the SDK does,
// messages that arrive before any handler is attached wait for one. While a handler is attached,
// the messages the game's server stand-in keeps for this install (messages/<token> of the
// database stand-in's tree) are read about once a second of game time, delivered and deleted.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace Firebase.Messaging
{
    public sealed class FirebaseMessage
    {
        internal FirebaseMessage(IDictionary<string, string> data) { Data = data; }

        public IDictionary<string, string> Data { get; }
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
        internal MessageReceivedEventArgs(FirebaseMessage message) { Message = message; }

        public FirebaseMessage Message { get; }
    }

    public sealed class TokenReceivedEventArgs : EventArgs
    {
        internal TokenReceivedEventArgs(string token) { Token = token; }

        public string Token { get; }
    }

    public static class FirebaseMessaging
    {
        static readonly Queue<IDictionary<string, string>> pending = new Queue<IDictionary<string, string>>();
        static EventHandler<MessageReceivedEventArgs> messageReceived;
        static EventHandler<TokenReceivedEventArgs> tokenReceived;
        static bool tokenDue;
        static float nextRead;

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived
        {
            add
            {
                messageReceived += value;
                FirebaseLoop.Ensure();
            }
            remove => messageReceived -= value;
        }

        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add
            {
                tokenReceived += value;
                tokenDue = true;
                FirebaseLoop.Ensure();
            }
            remove => tokenReceived -= value;
        }

        /// <summary>Host side: hands this client a push message with the given data payload.</summary>
        public static void Deliver(IDictionary<string, string> data)
        {
            lock (pending) pending.Enqueue(new Dictionary<string, string>(data));
            FirebaseLoop.Ensure();
        }

        static string Token()
        {
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(Application.persistentDataPath));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        internal static void Flush()
        {
            var onToken = tokenReceived;
            if (tokenDue && onToken != null)
            {
                tokenDue = false;
                var args = new TokenReceivedEventArgs(Token());
                Player.Safe(() => onToken(null, args));
            }
            if (messageReceived != null && Time.unscaledTime >= nextRead)
            {
                nextRead = Time.unscaledTime + 1f;
                var box = Database.FirebaseDatabase.DefaultInstance.Get("messages/" + Token());
                if (box.HasValue && box.Value.ValueKind == JsonValueKind.Object)
                    foreach (var message in box.Value.EnumerateObject())
                    {
                        Deliver(message.Value.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.GetString()));
                        Database.FirebaseDatabase.DefaultInstance.Put("messages/" + Token() + "/" + message.Name, null);
                    }
            }
            while (messageReceived != null)
            {
                IDictionary<string, string> data;
                lock (pending)
                {
                    if (pending.Count == 0) return;
                    data = pending.Dequeue();
                }
                var onMessage = messageReceived;
                var args = new MessageReceivedEventArgs(new FirebaseMessage(data));
                Player.Safe(() => onMessage(null, args));
            }
        }
    }
}
