/*
 * Plain data for one coin pack, filled by IAPManager from config.
 */
using UnityEngine;

[System.Serializable]
public class IAPPackage
{
    public string productId;
    public string price; 
    public string dollarPrice; 

    public int grantValue;
    public string description;
}
