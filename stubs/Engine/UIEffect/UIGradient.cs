// Stand-in for UIEffect's gradient (Coffee.UIExtensions.UIGradient): a mesh effect that holds the
// four corner colours of a gradient. The colour properties are virtual here so that a subclass can
// take them from elsewhere; setting one marks the graphic's vertices dirty, as the effect does.
using UnityEngine;
using UnityEngine.UI;

namespace Coffee.UIExtensions
{
    public class UIGradient : BaseMeshEffect
    {
        [SerializeField] Color m_Color1 = Color.white;
        [SerializeField] Color m_Color2 = Color.white;
        [SerializeField] Color m_Color3 = Color.white;
        [SerializeField] Color m_Color4 = Color.white;

        public virtual Color color1 { get => m_Color1; set => SetColor(ref m_Color1, value); }
        public virtual Color color2 { get => m_Color2; set => SetColor(ref m_Color2, value); }
        public virtual Color color3 { get => m_Color3; set => SetColor(ref m_Color3, value); }
        public virtual Color color4 { get => m_Color4; set => SetColor(ref m_Color4, value); }

        void SetColor(ref Color field, Color value)
        {
            if (field == value) return;
            field = value;
            if (graphic != null) graphic.SetVerticesDirty();
        }
    }
}
