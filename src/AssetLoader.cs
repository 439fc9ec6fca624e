/*
 * Loads assets from AssetBundles: LoadAssetBundle opens a bundle file by name under
 * StreamingAssets, and LoadAssetInternal pulls a named asset from a bundle, typed as Sprite when
 * asked, replacing the passed-in obj.
 */
using UnityEngine;
using System.IO;


public class AssetLoader : PSAssetLoader
{
	public static void Init()
	{
	}

	public static Object LoadAssetInternal( Object obj, AssetTypes assetType, string assetName, AssetBundle assetBundle )
	{
		if(assetType == AssetTypes.ASSET_TYPE_SPRITE)
		{

			obj = assetBundle.LoadAsset<Sprite>(assetName);
		}
		else{
			obj = assetBundle.LoadAsset(assetName);
		}
		return obj;
	}

	public static AssetBundle		LoadAssetBundle( string assetBundleName )
    {		
        AssetBundle assetBundle = AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, assetBundleName));
		Debug.Log("Loading Asset Bundle on Demand is: " + assetBundleName);
		return assetBundle;
    }
}
