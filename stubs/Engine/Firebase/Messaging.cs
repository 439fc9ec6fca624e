// Stand-in for Firebase.Messaging (Cloud Messaging). The device token is derived from the save
// folder, so each client has its own; it is handed to TokenReceived once, on the main thread in
// the next frame, after a handler is attached. Push messages come from the host through
// FirebaseMessaging.Deliver and are raised as MessageReceived on the main thread; as the SDK does,
// messages that arrive before any handler is attached wait for one.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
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
