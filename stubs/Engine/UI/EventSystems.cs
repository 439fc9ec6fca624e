// Stand-in for UnityEngine.EventSystems: UIBehaviour (the base of the UI components, with Unity's
// overridable messages), the event data, the pointer and drag handler interfaces, and EventSystem.
// EventSystem.current is the first enabled EventSystem, as in Unity. RaycastAll does the graphic
// raycaster's job from the RectTransforms: every enabled Graphic that is a raycast target, sits
// under a Canvas, is not under a CanvasGroup that blocks raycasts and whose world rectangle holds
// the pointer's position (screen and world space are the same plane here); front-most first, that
// is, higher canvas sorting order first, then drawn later first.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnRectTransformDimensionsChange() { }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class BaseEventData
    {
        protected readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public bool dragging { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public interface IEventSystemHandler { }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        public static EventSystem current => enabledSystems.Count > 0 ? enabledSystems[0] : null;

        protected override void OnEnable()
        {
            base.OnEnable();
            enabledSystems.Add(this);
        }

        protected override void OnDisable()
        {
            enabledSystems.Remove(this);
            base.OnDisable();
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<(GameObject gameObject, int sortingOrder, int drawOrder)>();
            var corners = new Vector3[4];
            var graphics = FindObjectsOfType<Graphic>();
            for (int i = 0; i < graphics.Length; i++)
            {
                var graphic = graphics[i];
                if (!graphic.raycastTarget || !graphic.isActiveAndEnabled) continue;
                if (graphic.GetComponentInParent<Canvas>() == null || !RaycastsReach(graphic.transform)) continue;
                ((RectTransform)graphic.transform).GetWorldCorners(corners);
                var p = eventData.position;
                if (p.x < corners[0].x || p.x > corners[2].x || p.y < corners[0].y || p.y > corners[2].y) continue;
                hits.Add((graphic.gameObject, SortingOrder(graphic.transform), i));
            }
            hits.Sort((a, b) => a.sortingOrder != b.sortingOrder ? b.sortingOrder.CompareTo(a.sortingOrder) : b.drawOrder.CompareTo(a.drawOrder));
            foreach (var hit in hits) raycastResults.Add(new RaycastResult { gameObject = hit.gameObject });
        }

        static bool RaycastsReach(Transform t)
        {
            for (; t != null; t = t.parent)
                foreach (var group in t.GetComponents<CanvasGroup>())
                    if (group.enabled && !group.blocksRaycasts) return false;
            return true;
        }

        // The sorting order of the canvas that draws the object: the nearest one that overrides
        // sorting, or the root canvas.
        static int SortingOrder(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                var canvas = t.GetComponent<Canvas>();
                if (canvas != null && (canvas.overrideSorting || canvas.isRootCanvas)) return canvas.sortingOrder;
            }
            return 0;
        }
    }
}
