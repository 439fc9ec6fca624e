// Stand-in for Unity's asset types: ScriptableObject, AssetBundle (a folder of JSON files under
// StreamingAssets, one file an asset), and the art the game shows — sprites, textures, fonts,
// audio, animation clips — as blank placeholders that keep their name and bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBA = 4 }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        internal byte[] data = Array.Empty<byte>();

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        /// <summary>
        /// Empty here; Unity uploads the pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    /// <summary>Images are kept as the bytes they came from; nothing is decoded.</summary>
    public static class ImageConversion
    {
        /// <summary>
        /// Unlike Unity, width and height stay as constructed, and any non-empty bytes count as
        /// success, even ones Unity could not decode.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            tex.data = data;
            return true;
        }

        /// <summary>
        /// Returns the stored bytes as they came in, not a JPEG of the pixels as Unity does.
        /// </summary>
        public static byte[] EncodeToJPG(this Texture2D tex) => tex.data;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture?.name ?? "" };
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot);
    }

    public class Font : Object { }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying stays true until Stop, whereas Unity clears it when a non-looping clip ends;
        /// PlayOneShot plays nothing here.
        /// </summary>
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip oneShot) { }
        public void PlayOneShot(AudioClip oneShot, float volumeScale) { }
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip { get; set; }
        public bool isPlaying => false;
        public bool Play() => clip != null;
        public bool Play(string animation) => true;
        public void AddClip(AnimationClip c, string newName) { }
        public void Stop() { }
    }

    public class AssetBundle : Object
    {
        static readonly Dictionary<string, AssetBundle> open = new Dictionary<string, AssetBundle>();
        static readonly HashSet<Type> art = new HashSet<Type> { typeof(Sprite), typeof(Texture), typeof(Texture2D), typeof(Font), typeof(AudioClip), typeof(AnimationClip) };

        readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        internal string folder;

        public static AssetBundle LoadFromFile(string path)
        {
            path = Path.GetFullPath(path);
            // A second load of the same path gives back the open bundle, where Unity logs an error
            // and returns null.
            if (open.TryGetValue(path, out var bundle)) return bundle;
            if (!Directory.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            bundle = new AssetBundle { folder = path, name = Path.GetFileName(path) };
            open[path] = bundle;
            return bundle;
        }

        internal static AssetBundle Named(string bundleName) => LoadFromFile(Path.Combine(Application.streamingAssetsPath, bundleName));

        public Object LoadAsset(string assetName) => LoadAsset(assetName, typeof(Object));
        public T LoadAsset<T>(string assetName) where T : Object => LoadAsset(assetName, typeof(T)) as T;

        public Object LoadAsset(string assetName, Type type)
        {
            if (!loaded.TryGetValue(assetName, out var asset) || asset == null)
            {
                var file = Path.Combine(folder, assetName + ".json");
                if (File.Exists(file)) asset = AssetReader.Read(this, assetName, File.ReadAllText(file));
                else if (art.Contains(type)) asset = AssetReader.Placeholder(type, assetName);
                if (asset == null) return null;
                loaded[assetName] = asset;
            }
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return type.IsInstanceOfType(asset) ? asset : null;
        }


        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (var asset in loaded.Values) asset.destroyed = true;
            loaded.Clear();
            open.Remove(folder);
            destroyed = true;
        }
    }
}
