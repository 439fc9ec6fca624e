/*
 * Loads profile images onto ProfileImage objects, running at most two loader coroutines at once
 * through ImageQueue. A loader first looks for a cached sprite, then for a base64 image it can
 * decode, and only then downloads. Downloaded textures are cached both as base64 JPG and as a
 * sprite keyed by RefId. On login, the user's local profile picture is cached the same way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class ImageDownloader : MonoBehaviour
{
    public static ImageDownloader instance;

    private ImageQueue imageQueue;

    /// <summary>
    /// The third and later concurrent requests wait in the queue until a running loader finishes.
    /// </summary>
    private const int MAX_ACTIVE_COROUTINE_ALLOWED = 2;

    public void Awake()
    {
        instance = this;
        imageQueue = new ImageQueue(MAX_ACTIVE_COROUTINE_ALLOWED);
        User.onSuccessfullLoginResponse += SaveUserProfileImageInSpriteMap;
    }

    public void LoadLocalImage(ProfileImage profileImage, ProfileData pd)
    {
        if (pd == null || profileImage == null)
        {
            return;
        }

        ImageRunner(LoadImageOnObject(profileImage, pd));
    }

    private IEnumerator LoadImageOnObject(ProfileImage profileImage, ProfileData pd)
    {
        if (profileImage == null || pd == null)
        {
            yield break;
        }
        Sprite playerSprite = GetImageDataFromMap(pd.RefId);

        if (playerSprite == null)
        {
            // Yielding the started coroutine makes this loader, and its slot in the runner, last
            // until the download ends.
            yield return StartCoroutine(DownloadAndLoadImage(profileImage, pd));
            yield break;
        }

        ImageDataSet.imageDataSet.StoreImageInRefIdSpriteMap(pd.RefId, playerSprite);
        profileImage.SetPlayerProfileObj(playerSprite);
    }

    /// <summary>
    /// Sprite map first, then the base64 dictionary. A decoded image is put into the sprite map, so
    /// the next lookup skips decoding.
    /// </summary>
    private Sprite GetImageDataFromMap(string refId)
    {
        Sprite playerSprite = null;
        if (ImageDataSet.imageDataSet.DoesImageExistsInRefIdSpriteMap(refId))
        {
            playerSprite = ImageDataSet.imageDataSet.GetSpriteFromRefIdSpriteMap(refId);
        }
        else if (ImageDataSet.imageDataSet.DoesImageExistsInImageDictionary(refId))
        {

            playerSprite = GetSpriteFromBase64String(ImageDataSet.imageDataSet.GetBase64StringData(refId));
            ImageDataSet.imageDataSet.StoreImageInRefIdSpriteMap(refId, playerSprite);
        }

        return playerSprite;
    }

    private Sprite GetSpriteFromBase64String(string base64String)
    {
        byte[] imageByteData = Convert.FromBase64String(base64String);

        // The 128x128 size is only a starting value. LoadImage resizes the texture to the decoded
        // image.
        Texture2D texture = new Texture2D(128, 128, TextureFormat.RGBA32, false);
        texture.LoadImage(imageByteData);
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }
    /// <summary>
    /// An uploaded picture (ProfilePicId &gt; 0) wins over FbId. With neither, the empty URL means
    /// nothing is downloaded.
    /// </summary>
    public string GetURLForImage(ProfileData pd)
    {
        string urlString = string.Empty;
        if (pd.ProfilePicId > 0)
        {
            urlString = Util.GetS3ProfileImageURL(pd);
        }
        else if (!string.IsNullOrEmpty(pd.FbId))
        {
            urlString = Util.GetFbImageURL(pd.FbId);
        }

        return urlString;
    }

    private IEnumerator DownloadAndLoadImage(ProfileImage profileImage, ProfileData pd)
    {
        if (profileImage == null || pd == null)
        {
            yield break;
        }

        string url = GetURLForImage(pd);
        if (string.IsNullOrEmpty(url))
        {
            yield break;
        }

        using (UnityWebRequest www = new UnityWebRequest(url))
        {
            DownloadHandlerTexture downloadHandler = new DownloadHandlerTexture(true);
            www.downloadHandler = downloadHandler;
            yield return www.SendWebRequest();
            Sprite playerSprite = null;
            // On failure the sprite stays null, nothing is cached, and the null sprite is still
            // passed to the profile image below.
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.LogError("Error while downloading the image");
            }
            else
            {
                Texture2D texture = downloadHandler.texture;
                playerSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                SaveImageLocally(pd.RefId, texture, playerSprite);
            }

            // A destroyed Unity object compares equal to null, so this skips updating an image
            // whose object is gone.
            if (profileImage == null)
            {
                yield break;
            }

            profileImage.SetPlayerProfileObj(playerSprite);
        }
    }

    /// <summary>
    /// Stores both forms: base64 JPG in the image dictionary and the sprite in the RefId map.
    /// </summary>
    private void SaveImageLocally(string refId, Texture2D texture, Sprite playerSprite)
    {
        byte[] data = texture.EncodeToJPG();
        string base64Data = Convert.ToBase64String(data);
        ImageDataSet.imageDataSet.AddImage(refId, base64Data);
        ImageDataSet.imageDataSet.StoreImageInRefIdSpriteMap(refId, playerSprite);
    }

    /// <summary>
    /// Runs on login response. It does nothing if there is no SyncId, if the image is already in
    /// either store, or if the local file fails to load.
    /// </summary>
    private void SaveUserProfileImageInSpriteMap(params object[] args)
    {
        if (!string.IsNullOrEmpty(User.UserInstance.SyncId) && !ImageDataSet.imageDataSet.DoesImageExistsInImageDictionary(User.UserInstance.SyncId))
        {
            if (ImageDataSet.imageDataSet.DoesImageExistsInRefIdSpriteMap(User.UserInstance.SyncId))
            {
                return;
            }

            Texture2D texture = Util.LoadImageFromFile(Game.LocalProfilePicPath, false);
            if (texture == null)
            {
                return;
            }

            Sprite userSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            SaveImageLocally(User.UserInstance.SyncId, texture, userSprite);

            TopProfileHeader.RaiseOnSuccessfulProfileLoaded();
        }
    }

    /// <summary>
    /// Starts the coroutine at once while a slot is free. Otherwise it waits in FIFO order.
    /// </summary>
    private void ImageRunner(IEnumerator coroutine)
    {
        if (coroutine == null)
        {
            return;
        }
        if (imageQueue.currActive < imageQueue.maxActive)
        {
            StartCoroutine(RunCoroutine(coroutine));
        }
        else
        {
            imageQueue.queue.Enqueue(coroutine);
        }
    }


    /// <summary>
    /// Steps the inner enumerator by hand, so the active count covers all of its work, nested
    /// yields included. When it finishes, one queued item is passed back through ImageRunner, which
    /// now sees the freed slot.
    /// </summary>
    private IEnumerator RunCoroutine(IEnumerator coroutine)
    {
        imageQueue.currActive++;

        while (coroutine.MoveNext())
        {
            yield return coroutine.Current;
        }
        imageQueue.currActive--;

        if (imageQueue.queue.Count > 0)
        {
            IEnumerator nextCoroutine = imageQueue.queue.Dequeue();
            if (nextCoroutine != null)
            {
                ImageRunner(nextCoroutine);
            }
        }
    }

    private void OnDestroy()
    {
        User.onSuccessfullLoginResponse -= SaveUserProfileImageInSpriteMap;
    }

}

/// <summary>
/// Shared counters for ImageDownloader. maxActive is fixed at construction, and currActive changes
/// only in RunCoroutine.
/// </summary>
public class ImageQueue
{
    public Queue<IEnumerator> queue;
    public int maxActive = 0;
    public int currActive = 0;

    public ImageQueue(int maxActive)
    {
        this.maxActive = maxActive;
        queue = new Queue<IEnumerator>();
    }
}
