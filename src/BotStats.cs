/*
 * Bot statistics loaded from an asset, with lookup of a bot's entry by refId.
 */
using System.Collections.Generic;
using UnityEngine;

using System;
[Serializable]
public class Stat
{
    public string name;
    public string refId;
    public int totalGames;
    public int averageGameScore;
    public int winPercentage;
    public int averageWordScore;
    public string tag;
    public string profilePicPath;
    public string gender;
    public string nationality;
    
    static Dictionary<string, int> _refidIndexMap = new Dictionary<string, int> ();
    /// <summary>
    /// Built on first access from the asset's stats list, mapping each refId to its list position.
    /// The map is static, so it is built only once unless it is still empty. A repeated refId makes
    /// Add throw.
    /// </summary>
    static Dictionary<string, int> refidIndexMap
    {
        get
        {
            BotStats botStats = WordOnAssetLoader.instance.BotStatsScriptableObject;
            
            if ( _refidIndexMap.Keys.Count == 0)
            {
                for (int i = 0; i < botStats.stats.Count; ++i)
                {
                    _refidIndexMap.Add (botStats.stats [i].refId, i);
                }
            }

            return _refidIndexMap;
        }
    }

    /// <summary>
    /// Returns null when the refId has no entry.
    /// </summary>
    public static Stat GetMultiBotInfo(string refId)
    {
        BotStats botStats = WordOnAssetLoader.instance.BotStatsScriptableObject;
        return refidIndexMap.ContainsKey(refId)? botStats.stats[refidIndexMap[refId]]: null;
    }
    
}
public class BotStats : ScriptableObject {
    const string BOT_REFID = "%BOT%_";
    [SerializeField]
    public List<Stat> stats;
}
