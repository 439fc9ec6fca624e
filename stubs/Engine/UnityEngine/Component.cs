// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour. Unity's messages (Awake,
// OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationPause, ...) are found by
// name on the most derived class, public or not, and called by the player loop (Player) as Unity
// calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject attachedTo;

        public GameObject gameObject { get => attachedTo; internal set => attachedTo = value; }
        public Transform transform => attachedTo?.transform;
        public override string name { get => attachedTo != null ? attachedTo.name : base.name; set { if (attachedTo != null) attachedTo.name = value; else base.name = value; } }
        public string tag { get => attachedTo.tag; set => attachedTo.tag = value; }

        public bool CompareTag(string t) => attachedTo.CompareTag(t);
        public T GetComponent<T>() => attachedTo.GetComponent<T>();
        public Component GetComponent(Type type) => attachedTo.GetComponent(type);
        public T[] GetComponents<T>() => attachedTo.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => attachedTo.TryGetComponent(out component);
        public T GetComponentInChildren<T>() => attachedTo.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => attachedTo.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => attachedTo.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => attachedTo.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => attachedTo.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>() => attachedTo.GetComponentsInParent<T>();
        public void SendMessage(string methodName) => attachedTo.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => attachedTo.SendMessage(methodName, value);

        internal override void DestroyNow()
        {
            if (attachedTo != null) attachedTo.RemoveComponent(this);
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        internal bool awoken;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (!awoken || attachedTo == null || !attachedTo.activeInHierarchy) return;
                if (value) Message("OnEnable");
                else Message("OnDisable");
            }
        }

        public bool isActiveAndEnabled => m_Enabled && attachedTo != null && attachedTo.activeInHierarchy && !destroyed;

        internal virtual void Message(string name) { }

        internal void Activate()
        {
            if (!awoken)
            {
                awoken = true;
                Player.Register(this);
                Message("Awake");
            }
            if (m_Enabled && !destroyed) Message("OnEnable");
        }

        internal virtual void Deactivate()
        {
            if (awoken && m_Enabled) Message("OnDisable");
        }

        internal virtual void Teardown(bool wasActive)
        {
            if (!awoken) return;
            if (wasActive && m_Enabled) Message("OnDisable");
            Message("OnDestroy");
            Player.Unregister(this);
        }
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();


        // The most derived method of that name wins; one taking no argument is preferred unless an
        // argument is sent.
        internal static MethodInfo FindMessage(Type type, string name, bool withArgument = false)
        {
            lock (messageCache)
            {
                var key = (type, withArgument ? name + "/1" : name);
                if (messageCache.TryGetValue(key, out var cached)) return cached;
                MethodInfo found = null;
                for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                {
                    MethodInfo other = null;
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name != name || m.IsGenericMethodDefinition || m.GetParameters().Length > 1) continue;
                        if ((m.GetParameters().Length == 1) == withArgument) { found = m; break; }
                        other = m;
                    }
                    if (found == null) found = other;
                }
                messageCache[key] = found;
                return found;
            }
        }

        internal bool HasMessage(string name) => FindMessage(GetType(), name) != null;

        internal override void Message(string name) => CallMessage(name, null);

        internal object CallMessage(string name, object arg)
        {
            var m = FindMessage(GetType(), name, arg != null);
            if (m == null) return null;
            object result = null;
            Player.Safe(() =>
            {
                var args = m.GetParameters().Length == 1 ? new[] { arg } : null;
                result = m.Invoke(this, args);
            });
            // Unity runs only a Start that returns IEnumerator as a coroutine; this stub also
            // starts one returned by Awake or OnEnable.
            if (result is IEnumerator routine && (name == "Start" || name == "Awake" || name == "OnEnable")) StartCoroutine(routine);
            return result;
        }

        internal override void Deactivate()
        {
            base.Deactivate();
            StopAllCoroutines();
        }

        internal override void Teardown(bool wasActive)
        {
            base.Teardown(wasActive);
            StopAllCoroutines();
            CancelInvoke();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (attachedTo == null || !attachedTo.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Player.StartCoroutine(this, routine);
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(CallMessage(methodName, null) as IEnumerator);
        public Coroutine StartCoroutine(string methodName, object value) => StartCoroutine(CallMessage(methodName, value) as IEnumerator);

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Stop();
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in coroutines.ToArray())
                if (c.Root == routine) c.Stop();
        }

        /// <summary>
        /// Stops every coroutine whose routine came from a method of this name, whether it was
        /// started by name or by enumerator; Unity's string overload reaches only coroutines
        /// started with the string overload.
        /// </summary>
        public void StopCoroutine(string methodName)
        {
            foreach (var c in coroutines.ToArray())
                if (c.MethodName == methodName) c.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (var c in coroutines.ToArray()) c.Stop();
        }

        public void Invoke(string methodName, float time) => Player.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Player.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => Player.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => Player.CancelInvoke(this, methodName);
        public bool IsInvoking() => Player.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => Player.IsInvoking(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }
}
