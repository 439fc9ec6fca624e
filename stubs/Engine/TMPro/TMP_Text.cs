// Stand-in for TextMesh Pro's UI text (TMPro): TMP_Text and TextMeshProUGUI hold the text, its
// size and (as a Graphic) its colour; nothing is drawn. TMP_Text is concrete here, unlike TMP's
// abstract base, so that a prefab's unset TMP_Text field can be filled with a blank text object.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected float m_fontSize = 36f;

        public virtual string text { get => m_text; set => m_text = value; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
