// Stand-in for UnityEngine.Networking (UnityWebRequest and its handlers) and the older WWW/WWWForm.
// Requests are real HTTP, but every host the game names is sent to the game's server stand-in at
// the address the setting GAME_SERVER gives (e.g. http://127.0.0.1:5080); the original host is
// kept in the X-Original-Host header and the path and query are unchanged. Without the setting a
// request fails as if the phone were offline. A request completes when it is sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;

namespace UnityEngine.Networking
{
    internal static class Transport
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        internal sealed class Result
        {
            public long Code;
            public byte[] Body = Array.Empty<byte>();
            public string Error;
        }

        internal static Result Send(string url, string method, HttpContent content, Dictionary<string, string> headers)
        {
            var result = new Result();
            var server = Environment.GetEnvironmentVariable("GAME_SERVER");
            if (string.IsNullOrEmpty(server) || !Uri.TryCreate(url, UriKind.Absolute, out var original))
            {
                result.Error = "Cannot resolve destination host";
                return result;
            }
            try
            {
                var target = server.TrimEnd('/') + original.PathAndQuery;
                using (var message = new HttpRequestMessage(new HttpMethod(method), target))
                {
                    message.Headers.TryAddWithoutValidation("X-Original-Host", original.Authority);
                    message.Content = content;
                    foreach (var h in headers)
                    {
                        if (!h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                            message.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        else if (content != null)
                        {
                            content.Headers.Remove("Content-Type");
                            content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                    using (var response = client.SendAsync(message).GetAwaiter().GetResult())
                    {
                        result.Code = (long)response.StatusCode;
                        result.Body = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                        if (result.Code >= 400) result.Error = "HTTP/1.1 " + result.Code + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                result.Error = "Cannot connect to destination host: " + e.Message;
            }
            return result;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        /// <summary>
        /// The timeout is stored but never used: every request here runs under the shared client's
        /// fixed 30-second limit, where Unity aborts after this many seconds and treats 0 as no
        /// limit.
        /// </summary>
        public int timeout { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError => isDone && responseCode == 0 && error != null;
        public bool isHttpError => responseCode >= 400;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            var content = uploadHandler == null ? null : new ByteArrayContent(uploadHandler.data);
            var result = Transport.Send(url, method, content, headers);
            responseCode = result.Code;
            error = result.Error;
            downloadHandler?.Receive(result.Body);
            isDone = true;
            op.Complete();
            return op;
        }

        public AsyncOperation Send() => SendWebRequest();

        /// <summary>
        /// Dispose does nothing in this stub; Unity's also disposes the request's upload and
        /// download handlers.
        /// </summary>
        public void Dispose() { }
    }

    public class UploadHandler
    {
        public byte[] data { get; protected set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler
    {
        public byte[] data { get; protected set; } = Array.Empty<byte>();
        public string text => Encoding.UTF8.GetString(data);
        internal virtual void Receive(byte[] body) => data = body;
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        public DownloadHandlerFile(string path) { this.path = path; }
        internal override void Receive(byte[] body)
        {
            base.Receive(body);
            File.WriteAllBytes(path, body);
        }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        /// <summary>
        /// The readable flag is ignored. Each read of texture decodes data into a new Texture2D,
        /// whereas Unity hands back the same texture on every read.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { }
        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                t.LoadImage(data);
                return t;
            }
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.Networking;

    public sealed class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        internal readonly List<KeyValuePair<string, byte[]>> files = new List<KeyValuePair<string, byte[]>>();

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public void AddBinaryData(string fieldName, byte[] contents) => files.Add(new KeyValuePair<string, byte[]>(fieldName, contents));

        internal HttpContent ToContent()
        {
            var content = new MultipartFormDataContent();
            foreach (var f in fields) content.Add(new StringContent(f.Value ?? ""), f.Key);
            foreach (var f in files) content.Add(new ByteArrayContent(f.Value ?? Array.Empty<byte>()), f.Key, f.Key + ".dat");
            return content;
        }
    }

    public sealed class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Transport.Result result;

        public WWW(string url) { result = Transport.Send(url, "GET", null, new Dictionary<string, string>()); }
        public WWW(string url, WWWForm form) { result = Transport.Send(url, "POST", form.ToContent(), new Dictionary<string, string>()); }

        public bool isDone => true;
        public float uploadProgress => 1f;
        public string error => result.Error;
        public byte[] bytes => result.Body;
        public string text => Encoding.UTF8.GetString(result.Body);
        public override bool keepWaiting => false;

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

        public void Dispose() { }
    }
}
