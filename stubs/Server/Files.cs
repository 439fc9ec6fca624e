// Stand-in for the game's servers: the file hosts. POST uploads.example:13020/upload (multipart
// fields upload, folder, filename) stores the file under the data folder's uploads/<folder>/; the
// storage host serves those files back at storage.example/<folder>/<filename> (a missing file is
// answered 403, as the storage service does for a key it has not got, which the client takes as
// "no file yet"), and profile-images.example/<file> serves the profile pictures uploaded to
// WordOn/profilepicture_st (404 when absent). configs.example serves the runtime config built
// from runtime.txt beside the program. graph.facebook.com/<id>/picture answers a blank picture for
// a Facebook user who has signed in here (404 for others), and the connectivity probe to
// www.google.com is answered 200.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace GameServer
{
    internal sealed class Files
    {
        const string UploadHost = "uploads.example:13020";
        const string StorageHost = "storage.example";
        const string ProfileImageHost = "profile-images.example";
        const string ProfilePictureFolder = "WordOn/profilepicture_st";
        const string ConfigHost = "configs.example";
        const string ConfigPath = "/misc_web_server/configs/staging/runtimes/app/current/config.json";
        const string FacebookGraphHost = "graph.facebook.com";
        const string ConnectivityProbeHost = "www.google.com";
        // A blank 1x1 PNG, the placeholder for every Facebook profile picture.
        static readonly byte[] BlankPicture = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGP4DwABAQEAsTj2FAAAAABJRU5ErkJggg==");

        readonly Store store;
        readonly string runtimePath;

        public Files(Store store, string programFolder)
        {
            this.store = store;
            runtimePath = Path.Combine(programFolder, "runtime.txt");
        }

        public async Task<Answer> Handle(HttpRequest request, string host, string path)
        {
            bool get = HttpMethods.IsGet(request.Method);
            if (host == UploadHost && path == "/upload" && HttpMethods.IsPost(request.Method))
            {
                return await Upload(request);
            }
            if (host == StorageHost && get)
            {
                return Serve(path.TrimStart('/'), 403, "AccessDenied: no such key.");
            }
            if (host == ProfileImageHost && get)
            {
                return Serve(ProfilePictureFolder + path, 404, "No such picture.");
            }
            if (host == ConfigHost && path == ConfigPath && get)
            {
                return RuntimeConfig();
            }
            if (host == FacebookGraphHost && get)
            {
                var parts = path.Trim('/').Split('/');
                lock (store.Gate)
                {
                    if (parts.Length == 2 && parts[1] == "picture" && store.State.FacebookUsers.ContainsKey(parts[0]))
                    {
                        return new Answer { ContentType = "image/png", Body = BlankPicture };
                    }
                }
                return Answer.Text(404, "No picture.");
            }
            if (host == ConnectivityProbeHost && get)
            {
                return Answer.Text(200, "OK");
            }
            return Answer.Text(404, "Nothing at " + request.Method + " " + host + path + ".");
        }

        async Task<Answer> Upload(HttpRequest request)
        {
            var form = await request.ReadFormAsync();
            var file = form.Files["upload"];
            var key = string.Join("/", new[] { form["folder"].ToString(), form["filename"].ToString() }.Where(p => p.Length > 0));
            var target = Resolve(key);
            if (file == null || form["filename"].ToString().Length == 0 || target == null)
            {
                return Answer.Text(400, "An upload needs the fields upload, folder and filename.");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            using (var output = File.Create(target))
            {
                await file.CopyToAsync(output);
            }
            return Answer.Text(200, "Stored " + key);
        }

        Answer Serve(string key, int missingStatus, string missingText)
        {
            var source = Resolve(key);
            if (source == null || !File.Exists(source))
            {
                return Answer.Text(missingStatus, missingText);
            }
            var type = source.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || source.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase)
                ? "image/jpeg"
                : source.EndsWith(".txt", StringComparison.OrdinalIgnoreCase) ? "text/plain; charset=utf-8" : "application/octet-stream";
            return new Answer { ContentType = type, Body = File.ReadAllBytes(source) };
        }

        // The file a key names inside the uploads folder, or null for a key that leaves it.
        string Resolve(string key)
        {
            if (key.Length == 0) return null;
            var root = Path.GetFullPath(store.Uploads) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(Path.Combine(root, key.Replace('/', Path.DirectorySeparatorChar)));
            return full.StartsWith(root, StringComparison.Ordinal) ? full : null;
        }

        // {"lu": when the settings last changed, "r": "name,value;name,value;..."}.
        Answer RuntimeConfig()
        {
            var pairs = File.ReadAllLines(runtimePath)
                .Select(l => l.Trim())
                .Where(l => l.Length > 0 && !l.StartsWith("#", StringComparison.Ordinal));
            return Answer.Of(new JsonObject
            {
                ["lu"] = new DateTimeOffset(File.GetLastWriteTimeUtc(runtimePath)).ToUnixTimeSeconds(),
                ["r"] = string.Join(";", pairs)
            });
        }
    }
}
