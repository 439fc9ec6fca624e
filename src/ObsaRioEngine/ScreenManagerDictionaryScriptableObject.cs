using System.Collections.Generic;
using UnityEngine;

namespace ObsaRioEngine
{
    /// <summary>
    /// Maps each screen class (keys: the type's assembly-qualified name) to its prefab's path in the
    /// screen bundle (values). Keys and values are paired by index.
    /// </summary>
    public class ScreenManagerDictionaryScriptableObject : ScriptableObject
    {
        public List<string> keys = new List<string>();
        public List<string> values = new List<string>();
    }
}
