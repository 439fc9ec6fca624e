// Stand-in for UnityEngine.U2D's SpriteAtlas and SpriteAtlasManager. The art is blank: an atlas
// asset lists the names of the sprites packed in it ({"$type": "UnityEngine.U2D.SpriteAtlas",
// "m_PackedSpriteNames": ["a", "b"]}), and, as in Unity, what it hands out are clones, named
// "<name>(Clone)". GetSprite answers every name with a blank sprite, since the packed art that
// would say otherwise is not here. The atlas derives from ScriptableObject (Unity's derives from
// Object) so that its asset file's fields are read. No sprite here is bound to an atlas late, so
// atlasRequested is never raised.
using System;

namespace UnityEngine.U2D
{
    public class SpriteAtlas : ScriptableObject
    {
        [SerializeField] string[] m_PackedSpriteNames = new string[0];

        public int spriteCount => m_PackedSpriteNames.Length;

        public Sprite GetSprite(string name) => new Sprite { name = name + "(Clone)" };

        public int GetSprites(Sprite[] sprites)
        {
            int count = Math.Min(sprites.Length, m_PackedSpriteNames.Length);
            for (int i = 0; i < count; i++) sprites[i] = GetSprite(m_PackedSpriteNames[i]);
            return count;
        }
    }

    public static class SpriteAtlasManager
    {
#pragma warning disable CS0067
        public static event Action<string, Action<SpriteAtlas>> atlasRequested;
#pragma warning restore CS0067
    }
}
