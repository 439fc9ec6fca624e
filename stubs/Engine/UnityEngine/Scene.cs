// Stand-in for the scene-side engine types the scripts use: Camera (screen and world space are
// the same plane here), Canvas, CanvasGroup, RectTransformUtility.
namespace UnityEngine
{

    public class Camera : Behaviour
    {
        public static Camera main => FindObjectOfType<Camera>();
        /// <summary>
        /// Returns the point unchanged; Unity projects it through the camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public sealed class Canvas : Behaviour
    {
        [SerializeField] int m_SortingOrder;
        [SerializeField] bool m_OverrideSorting;

        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public bool overrideSorting { get => m_OverrideSorting; set => m_OverrideSorting = value; }
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public Canvas rootCanvas
        {
            get
            {
                var root = this;
                for (var t = transform.parent; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() is Canvas c) root = c;
                return root;
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] bool m_BlocksRaycasts = true;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // Ignores cam and always returns true; Unity returns false when the camera's ray
            // misses the rectangle's plane.
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }
}
