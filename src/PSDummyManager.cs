/*
 * Persists one integer as a string under the key "dint": SaveContent writes it, RestoreContent
 * reads it back, and TriggerDummyManagerSave queues this manager for the next periodic local save.
 */
using UnityEngine;

public class PSDummyManager : MonoBehaviour, PSGameManager.IGameData
{
    private int _dummyInteger; 
    
    private void Awake()
    {

    }

    public void RestoreContent(JSONObject jObj, int index)
    {
        // An unparseable string leaves the value at 0, because TryParse writes 0 to its out
        // argument on failure.
        int.TryParse(jObj.GetField("dint").str, out this._dummyInteger);
    }

    public JSONObject ResetContent()
    {
        return new JSONObject();
    }

    public void SyncToServer(bool forceSync = false)
    {
    }

    public virtual void PreSave()
    {
    }

    public virtual void PostLoad()
    {
    }

    public JSONObject SaveContent(int index)
    {
        var jObj = new JSONObject();
        jObj.AddField("dint", _dummyInteger.ToString());
        return jObj;
    }

    public void HandleServerResponse(string data)
    {
    }
        
    private void TriggerDummyManagerSave()
    {
        PSGameUtil.RequestSaveContent(this);
    }
        
}
