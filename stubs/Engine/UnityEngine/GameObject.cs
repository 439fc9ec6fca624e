// Stand-in for UnityEngine.GameObject: a node of the scene with components. Every object carries
// a RectTransform (a Transform), so UI and plain objects are handled alike. Objects built from an
// asset bundle are prefab assets: they live outside the scene and run no lifecycle until cloned.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        static readonly List<GameObject> roots = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        internal bool inScene;
        bool activeSelfFlag = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            this.inScene = inScene;
            // Because every object gets a RectTransform, GetComponent<RectTransform>() finds one
            // on every object, whereas in Unity plain objects carry only a Transform.
            var rt = new RectTransform();
            rt.gameObject = this;
            components.Add(rt);
            if (inScene) roots.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted and CompareTag is a plain comparison; Unity throws when a tag
        /// that is not defined is set and logs an error when one is compared.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// No range check; Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => !destroyed && activeSelfFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string t) => tag == t;

        internal static IEnumerable<GameObject> Roots => roots.ToArray();

        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (var r in roots.ToArray())
                foreach (var g in r.SelfAndDescendants())
                    yield return g;
        }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (var child in transform.children.ToArray())
                foreach (var g in child.gameObject.SelfAndDescendants())
                    yield return g;
        }

        internal void SetRoot(bool isRoot)
        {
            roots.Remove(this);
            if (isRoot && inScene) roots.Add(this);
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value || destroyed) return;
            var before = Snapshot();
            activeSelfFlag = value;
            ApplyActivation(before);
        }

        internal void SetActiveSilently(bool value) => activeSelfFlag = value;

        // Wakes a subtree that has just entered the scene: Awake and OnEnable for what is active.
        internal void ActivateTree()
        {
            foreach (var g in SelfAndDescendants().ToArray())
            {
                if (!g.activeInHierarchy) continue;
                foreach (var c in g.components.ToArray())
                    if (c is Behaviour b && !c.destroyed) b.Activate();
            }
        }

        // Records which objects of this subtree are active before a change, so the change can send
        // OnEnable/OnDisable exactly to those whose state flips.
        internal Dictionary<GameObject, bool> Snapshot() => SelfAndDescendants().ToDictionary(g => g, g => g.activeInHierarchy);

        internal void ApplyActivation(Dictionary<GameObject, bool> before)
        {
            if (!inScene) return;
            foreach (var pair in before)
            {
                var g = pair.Key;
                bool now = g.activeInHierarchy;
                if (now == pair.Value) continue;
                foreach (var c in g.components.ToArray())
                {
                    if (c is Behaviour b)
                    {
                        if (now) b.Activate();
                        else b.Deactivate();
                    }
                }
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            // RequireComponent and DisallowMultipleComponent are not honoured here: no required
            // component is added and duplicates are allowed, unlike Unity.
            var c = (Component)Activator.CreateInstance(type, true);
            return Attach(c);
        }

        internal Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (inScene && activeInHierarchy && c is Behaviour b) b.Activate();
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed);
        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type type) => GetComponentsInChildren(type, false).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        internal IEnumerable<Component> GetComponentsInChildren(Type type, bool includeInactive)
        {
            foreach (var g in SelfAndDescendants())
            {
                if (!includeInactive && !g.activeInHierarchy) continue;
                foreach (var c in g.components)
                    if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
            }
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent(typeof(T));
                if (c != null) return (T)(object)c;
            }
            return default(T);
        }

        public T[] GetComponentsInParent<T>()
        {
            var found = new List<T>();
            for (var t = transform; t != null; t = t.parent)
                found.AddRange(t.gameObject.GetComponents<T>());
            return found.ToArray();
        }

        public static GameObject Find(string name)
        {
            foreach (var g in SceneObjects())
                if (g.activeInHierarchy && (g.name == name || g.transform.Path() == name.TrimStart('/'))) return g;
            return null;
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null);
        public void SendMessage(string methodName, object value)
        {
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb) mb.CallMessage(methodName, value);
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            bool wasActive = activeInHierarchy;
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyNow();
            foreach (var c in components.ToArray().Reverse())
            {
                if (c is Behaviour b) b.Teardown(wasActive);
                c.destroyed = true;
            }
            if (transform.parent != null) transform.parent.children.Remove(transform);
            roots.Remove(this);
            destroyed = true;
        }

        internal void RemoveComponent(Component c)
        {
            if (c is Transform) return;
            if (c is Behaviour b) b.Teardown(activeInHierarchy);
            c.destroyed = true;
            components.Remove(c);
        }
    }
}
