/*
 * Debug panel for random-player data that shows a single fixed text area, but only when the base
 * class's RenderItem is true and RandomPlayersDataManager.instance exists.
 */
using UnityEngine;

public class DebugRandomPlayerManager:PSGenericItem{
    RandomPlayersDataManager _randomPlayersData;
    public void OnGUI() {
        _randomPlayersData = RandomPlayersDataManager.instance;
        if (!RenderItem)
        {
            return;
        }
        CreateLayout();
    }

    public override void CreateLayout()
    {
        base.CreateLayout();
        
        if (_randomPlayersData != null && RenderItem)
        {
            GUILayout.BeginVertical();
            GUILayout.TextArea("Random player data set");
            GUILayout.EndVertical();
        }
    }
}
