// Stand-in for UnityEngine.Transform and RectTransform: the hierarchy (parent, children, sibling
// order) and plain 2D layout values. World position is the parent's position plus the local
// position scaled by the parent's scale; rotation does not move children.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        [SerializeField] internal Vector3 m_LocalPosition;
        [SerializeField] internal Vector3 m_LocalScale = Vector3.one;
        [SerializeField] internal Vector3 m_LocalEulerAngles;

        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public Transform root => parentTransform == null ? this : parentTransform.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Quaternion localRotation { get => Quaternion.Euler(m_LocalEulerAngles); set => m_LocalEulerAngles = value.eulerAngles; }
        public Vector3 eulerAngles { get => parentTransform == null ? m_LocalEulerAngles : parentTransform.eulerAngles + m_LocalEulerAngles; set => m_LocalEulerAngles = parentTransform == null ? value : value - parentTransform.eulerAngles; }
        public Quaternion rotation { get => Quaternion.Euler(eulerAngles); set => eulerAngles = value.eulerAngles; }
        public Vector3 lossyScale => parentTransform == null ? m_LocalScale : Vector3.Scale(parentTransform.lossyScale, m_LocalScale);

        public Vector3 position
        {
            get => parentTransform == null ? m_LocalPosition : parentTransform.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        /// <summary>
        /// These are fixed world axes whatever the rotation; Unity's axes turn with the transform's
        /// rotation.
        /// </summary>
        public Vector3 right => Vector3.right;
        public Vector3 up => Vector3.up;
        public Vector3 forward => Vector3.forward;

        public Vector3 TransformPoint(Vector3 p) => position + Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale;
            var d = p - position;
            return new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
        }

        public void Rotate(Vector3 eulers) => m_LocalEulerAngles += eulers;

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentTransform) return;
            var go = gameObject;
            var before = go.Snapshot();
            var world = position;
            var worldScale = lossyScale;
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = p;
            if (p != null)
            {
                p.children.Add(this);
                if (p.gameObject.inScene && !go.inScene) foreach (var g in go.SelfAndDescendants()) g.inScene = true;
            }
            go.SetRoot(p == null);
            // Only position and scale are kept; the local Euler angles stay as they were, so the
            // world rotation follows the new parent's, while Unity keeps it.
            if (worldPositionStays)
            {
                position = world;
                var ps = p == null ? Vector3.one : p.lossyScale;
                m_LocalScale = new Vector3(ps.x == 0 ? 0 : worldScale.x / ps.x, ps.y == 0 ? 0 : worldScale.y / ps.y, ps.z == 0 ? 0 : worldScale.z / ps.z);
            }
            go.ApplyActivation(before);
        }

        internal void SetParentSilently(Transform p)
        {
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = p;
            if (p != null) p.children.Add(this);
            gameObject.SetRoot(p == null);
        }

        /// <summary>
        /// A root always reports 0, and SetSiblingIndex leaves a root in place; Unity orders root
        /// objects among the scene's roots.
        /// </summary>
        public int GetSiblingIndex() => parentTransform == null ? 0 : parentTransform.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null) return;
            var list = parentTransform.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        // Finds a descendant by a name or a path of names separated by '/'.
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children)
                    if (c.gameObject.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        internal string Path() => parentTransform == null ? gameObject.name : parentTransform.Path() + "/" + gameObject.name;
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        [SerializeField] Vector2 m_SizeDelta = new Vector2(100, 100);
        [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// This is the plain local x and y, and rect below uses sizeDelta alone; in Unity both
        /// depend on the anchors, which nothing in this file reads.
        /// </summary>
        public Vector2 anchoredPosition { get => new Vector2(m_LocalPosition.x, m_LocalPosition.y); set => m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z); }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }
        public Rect rect => new Rect(-m_Pivot.x * m_SizeDelta.x, -m_Pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                var offset = value - offsetMin;
                m_SizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                var offset = value - offsetMax;
                m_SizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, m_Pivot);
            }
        }

        /// <summary>
        /// Sets sizeDelta to the size outright; Unity subtracts the span that the anchors give
        /// within the parent.
        /// </summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal) m_SizeDelta.x = size;
            else m_SizeDelta.y = size;
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            var s = lossyScale;
            var p = position;
            corners[0] = p + new Vector3(r.xMin * s.x, r.yMin * s.y, 0);
            corners[1] = p + new Vector3(r.xMin * s.x, r.yMax * s.y, 0);
            corners[2] = p + new Vector3(r.xMax * s.x, r.yMax * s.y, 0);
            corners[3] = p + new Vector3(r.xMax * s.x, r.yMin * s.y, 0);
        }

    }
}
