/*
 * Keeps two image caches keyed by reference id: base64 image strings, which are saved and restored
 * as JSON through the game manager's content hooks, and sprites held only in memory. AddImage
 * replaces an entry and then requests a save, SaveContent serializes the whole string dictionary,
 * and RestoreContent rebuilds it from indexed content. Sprites come from
 * StoreImageInRefIdSpriteMap or, for ids containing %BOT%, from a bot atlas that is loaded on the
 * first such lookup. Callers should check with the Does methods before using the getters, since
 * the getters index the dictionaries directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine.U2D;
using UnityEngine;

public class ImageDataSet : PSGameManager.IGameData, PSGameManager.IRegistry
{
	/// <summary>
	/// Set by every constructor call, so it points at the most recently constructed instance.
	/// </summary>
	public static ImageDataSet imageDataSet;
	protected List<Dictionary<string, string>> content;
	protected SpriteAtlas botAtlas;
	private readonly string BOT_ATLAS_NAME                   = "BotAtlas";
	private readonly string BOT_NAME_PREFIX                  = "friendly_";
	private readonly string BOT_NAME_SUFFIX                  = "(Clone)";
	protected Dictionary<string, string> imageDataDictionary = new Dictionary<string, string>();
	/// <summary>
	/// Holds both player sprites and the bot atlas sprites, which are keyed by the refId of the
	/// matching bot stat.
	/// </summary>
	protected Dictionary<string, Sprite> refIdSpriteMap      = new Dictionary<string, Sprite>();
	private bool isBotAtlasLoaded                            = false;

	public ImageDataSet()
	{
		imageDataSet = this;
		//initialising the dictionary in the constructor
		imageDataDictionary = new Dictionary<string, string>();
	} //ImageDataSet initializer ends

	private void LoadBotAtlas()
	{
		botAtlas = (SpriteAtlas) WordOnAssetLoader.LoadAsset(botAtlas, PSAssetLoader.AssetTypes.ASSET_TYPE_ATLAS, BOT_ATLAS_NAME, "artbundle");
		Sprite[] sprites = new Sprite[botAtlas.spriteCount];
		botAtlas.GetSprites(sprites);
		// Orders sprites by the number left after stripping the prefix and suffix, so
		// "friendly_12(Clone)" sorts as 12. A name that doesn't parse counts as 0, and null
		// sprites go last.
		Array.Sort(sprites, (Sprite a, Sprite b) =>
		{
			if (a == b)
			{
				return 0;
			}
			if (a == null)
			{
				return 1;
			}
			if (b == null)
			{
				return -1;
			}
			string aBotIdStr = a.name.Replace(BOT_NAME_PREFIX, "").Replace(BOT_NAME_SUFFIX, "");
			int aBotId;
			Int32.TryParse(aBotIdStr, out aBotId);

			string bBotIdStr = b.name.Replace(BOT_NAME_PREFIX, "").Replace(BOT_NAME_SUFFIX, "");
			int bBotId;
			Int32.TryParse(bBotIdStr, out bBotId);

			return aBotId.CompareTo(bBotId);
		});

		// Pairs the i-th sorted sprite with the i-th bot stat, so the stats list needs at least as
		// many entries as the atlas has sprites.
		for (int i = 0; i < sprites.Length; i++)
		{
			Stat botStat = WordOnAssetLoader.instance.BotStatsScriptableObject.stats[i];
			refIdSpriteMap[botStat.refId] = sprites[i];
		}

		isBotAtlasLoaded = true;
	}

	public void RegisterComponent(List<String> fileNames, PSGameUtil.LoadContentActionType type, PSConstants.NetworkController controller = PSConstants.NetworkController.NONE, PSConstants.ActionController actionController = PSConstants.ActionController.NONE)
	{
		if (fileNames == null || fileNames.Count <= 0)
			fileNames = PSGameUtil.BuildFileListPerScript(20, "imageDataSet");
		PSGameUtil.MapComponentToContent(this, fileNames, type, controller, actionController);
	}

	public void AddImage(string refId, string byteData)
	{
		if (string.IsNullOrEmpty(refId) || string.IsNullOrEmpty(byteData))
		{
			PSUtil.ThrowException("Error Caught while adding Image: ImageDataSet");
			return;
		}
		// Replaces any existing entry for the id rather than throwing on a duplicate key.
		if (imageDataDictionary.ContainsKey(refId))
			imageDataDictionary.Remove(refId);
		imageDataDictionary.Add(refId, byteData);
		PSGameUtil.RequestSaveContent(this, true);
	}

	public JSONObject SaveContent(int index)
	{
		JSONObject jobj = new JSONObject();
		try
		{
			jobj = new JSONObject(imageDataDictionary);
		} catch (Exception e)
		{
			PSUtil.ThrowException("Issue while converting image dictionary to string" + e.Message);
		}

		return jobj;
	}

	public void RestoreContent(JSONObject jObj, int index)
	{
		try
		{
			// Index 0 replaces the whole dictionary. Later indexes only add missing keys, so
			// values that are already loaded win over duplicates.
			if (index == 0)
			{
				imageDataDictionary = jObj.ToDictionary();
			}
			else
			{
				Dictionary<string, string> dictionaryToMerge = jObj.ToDictionary();
				foreach (var keyValue in dictionaryToMerge)
				{
					if (!imageDataDictionary.ContainsKey(keyValue.Key))
					{
						imageDataDictionary.Add(keyValue.Key, keyValue.Value);
					}
				}
			}
		} catch (Exception e)
		{
			PSUtil.ThrowException("Issue while converting string to image dictionary" + e.Message);
		}
	}

	public JSONObject ResetContent()
	{
		JSONObject jobj = new JSONObject();
		// Clears only the base64 strings. Sprites in refIdSpriteMap stay cached.
		imageDataDictionary = new Dictionary<string, string>();
		return jobj;
	}

	public void StoreImageInRefIdSpriteMap(string refId, Sprite playerSprite)
	{
		if (string.IsNullOrEmpty(refId) || playerSprite == null)
		{
			return;
		}

		refIdSpriteMap[refId] = playerSprite;
	}

	public bool DoesImageExistsInRefIdSpriteMap(string refId)
	{
		if (string.IsNullOrEmpty(refId))
		{
			return false;
		}

		if(refId.Contains("%BOT%"))
		{
			// The atlas loads at most once, and only when a %BOT% id is queried.
			if(!isBotAtlasLoaded)
			{
				LoadBotAtlas();
			}
		}

		return refIdSpriteMap.ContainsKey(refId);
	}

	public bool DoesImageExistsInImageDictionary(string refId)
	{
		return imageDataDictionary.ContainsKey(refId);
	}

	public Sprite GetSpriteFromRefIdSpriteMap(string refId)
	{
		// Throws KeyNotFoundException for an unknown id.
		return refIdSpriteMap[refId];
	}

	public string GetBase64StringData(string refId)
	{
		return imageDataDictionary[refId];
	}

	/// <summary>
	/// These interface hooks do nothing for this data set.
	/// </summary>
	public void PostLoad()
	{
	}

	public void PreSave()
	{
	}

	public void SyncToServer(bool forceSync = false)
	{
	}

	public void HandleServerResponse(string data)
	{
	}
} //ImageDataSet class ends
