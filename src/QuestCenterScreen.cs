/*
 * TweenedScreen subclass whose Start and Update bodies do nothing.
 */
using ObsaRioEngine;
using UnityEngine;

public class QuestCenterScreen : TweenedScreen
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
