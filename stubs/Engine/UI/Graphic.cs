// Stand-in for the drawable parts of UnityEngine.UI: Graphic and MaskableGraphic (colour and
// raycast target), Image (sprite, fill), and the mesh effects Shadow and Outline with their base
// BaseMeshEffect. Nothing is drawn here: there is no mesh, so marking vertices dirty has nothing
// to rebuild, and whoever needs a colour reads it from its component when it needs it.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }

        /// <summary>Unity rebuilds the mesh on the next canvas update; no mesh exists here.</summary>
        public virtual void SetVerticesDirty() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        Graphic m_Graphic;

        /// <summary>The Graphic on the same object, whose mesh the effect changes.</summary>
        protected Graphic graphic
        {
            get
            {
                if (m_Graphic == null) m_Graphic = GetComponent<Graphic>();
                return m_Graphic;
            }
        }
    }

    public class Shadow : BaseMeshEffect { }

    public class Outline : Shadow { }
}
