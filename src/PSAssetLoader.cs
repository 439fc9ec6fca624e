/*
 * Holds an asset-type enum and a LoadAsset helper that returns the passed object unchanged (null
 * stays null), ignoring the type, asset name and bundle name.
 */
using UnityEngine;

public abstract class PSAssetLoader : MonoBehaviour
{
    public enum AssetTypes
    {
        ASSET_TYPE_ATLAS,
        ASSET_TYPE_SPRITE,
        ASSET_TYPE_GAMEOBJECT,
        ASSET_TYPE_SCRIPTABLEOBJECT,
        ASSET_TYPE_FONT,
    }

    public static  Object LoadAsset(Object obj, AssetTypes assetType, string assetName, string assetBundleName = null) 
    {
        if(obj == null)
        {
            return null;
        }
        else
        {
            return obj;
        }
    }
}
