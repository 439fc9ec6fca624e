// Stand-in for UnityEngine.Application, PlayerPrefs, SystemInfo, Screen and Debug on a standalone
// player. The save folder (persistentDataPath and PlayerPrefs) comes from the setting
// GAME_SAVE_DIR, and StreamingAssets from GAME_STREAMING_ASSETS or the nearest StreamingAssets
// folder above the program; log lines go to standard error unless GAME_LOG=0.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    public static class Application
    {
        static string saveDir;
        static string streamingDir;

        /// <summary>
        /// Always LinuxPlayer here, whatever the host, and version and identifier are fixed
        /// strings; Unity reports the running platform and the project's own values.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isPlaying => true;
        public static string version => "1.0.0";
        public static string identifier => "com.example.wordgame";

        /// <summary>The last address handed to OpenURL (a browser is not opened here).</summary>
        public static string LastOpenedUrl { get; private set; }

        /// <summary>
        /// Unity picks a per-user folder for each platform; this stub resolves GAME_SAVE_DIR, or a
        /// relative save folder, against the working directory and creates it on first read.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                if (saveDir == null)
                {
                    saveDir = Path.GetFullPath(Environment.GetEnvironmentVariable("GAME_SAVE_DIR") ?? "save");
                    Directory.CreateDirectory(saveDir);
                }
                return saveDir;
            }
        }

        public static string streamingAssetsPath
        {
            get
            {
                if (streamingDir == null)
                {
                    streamingDir = Environment.GetEnvironmentVariable("GAME_STREAMING_ASSETS");
                    for (var dir = new DirectoryInfo(AppContext.BaseDirectory); streamingDir == null && dir != null; dir = dir.Parent)
                        if (Directory.Exists(Path.Combine(dir.FullName, "StreamingAssets"))) streamingDir = Path.Combine(dir.FullName, "StreamingAssets");
                    streamingDir = Path.GetFullPath(streamingDir ?? "StreamingAssets");
                }
                return streamingDir;
            }
        }

        public static void OpenURL(string url)
        {
            LastOpenedUrl = url;
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void Quit() => Player.Quit();
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                }
                return values;
            }
        }

        /// <summary>
        /// Each Set writes the whole file at once, unlike Unity, which holds changes until Save or
        /// quit.
        /// </summary>
        static void Set(string key, object value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var i) ? i : defaultValue;

        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key)) Save();
        }

        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
    }

    public static class SystemInfo
    {
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static string deviceName => Environment.MachineName;
        public static string deviceModel => "Standalone";
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static DeviceType deviceType => DeviceType.Desktop;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed portrait size; Unity reports the real screen.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
    }

    public static class Debug
    {
        static readonly bool enabled = Environment.GetEnvironmentVariable("GAME_LOG") != "0";

        /// <summary>Where log lines go; the host may point it elsewhere.</summary>
        public static TextWriter Output = Console.Error;

        static void Write(string level, object message)
        {
            if (!enabled || Output == null) return;
            lock (Output) Output.WriteLine(level + message);
        }

        public static void Log(object message) => Write("[log] ", message);
        /// <summary>
        /// The context object is dropped here; in Unity it links the log line to that object.
        /// </summary>
        public static void Log(object message, Object context) => Write("[log] ", message);
        public static void LogFormat(string format, params object[] args) => Write("[log] ", string.Format(format, args));
        public static void LogWarning(object message) => Write("[warning] ", message);
        public static void LogWarning(object message, Object context) => Write("[warning] ", message);
        public static void LogError(object message) => Write("[error] ", message);
        public static void LogError(object message, Object context) => Write("[error] ", message);
        public static void LogAssertion(object message) => Write("[assert] ", message);
        public static void LogException(Exception exception) => Write("[exception] ", exception);
        public static void Assert(bool condition, object message = null) { if (!condition) Write("[assert] ", message ?? "Assertion failed"); }
    }
}
