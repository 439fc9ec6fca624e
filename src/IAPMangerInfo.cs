/*
 * Unity asset holding in-app purchase bundle ids, coin pack entries, a special package, a coin cap
 * and a currency setting.
 */
using UnityEngine;

public class IAPMangerInfo : ScriptableObject
{
    [SerializeField] public string[] bundleIds = null;
    [SerializeField] public string[] coinPacks = null;
    [SerializeField] public string specialIapPackageBundleId = null;
    [SerializeField] public string specialIapPackage = null;
    [SerializeField] public int COIN_MAX_VALUE = 0;
    [SerializeField] public string CURRENCY;
}
