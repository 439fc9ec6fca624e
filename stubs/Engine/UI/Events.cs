// Stand-in for UnityEngine.Events: the UnityAction delegates and UnityEvent with Unity's two kinds
// of listener. Persistent calls belong to the event's serialized data (what a prefab wires in the
// editor: a target, a method name and where the argument comes from), so Instantiate copies them;
// listeners added at run time with AddListener are not serialized and stay with their event.
// Invoke runs the persistent calls, then the runtime listeners, from the list as it stood when
// Invoke began.
//
// Asset format of an event: {"m_PersistentCalls": {"m_Calls": [{"m_Target": ..., "m_MethodName":
// "Name", "m_Mode": "Void", "m_Arguments": {"m_StringArgument": "..."}}]}}. A target given as an
// object of the prefab ({"$path": ...}) is that GameObject: the method is looked up on the
// GameObject first (SetActive, ...), then on its components in order.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public enum PersistentListenerMode { EventDefined = 0, Void = 1, Object = 2, Int = 3, Float = 4, String = 5, Bool = 6 }

    // The fields of ArgumentCache and PersistentCall are set from asset data.
#pragma warning disable CS0649
    [Serializable]
    internal class ArgumentCache
    {
        [SerializeField] internal Object m_ObjectArgument;
        [SerializeField] internal int m_IntArgument;
        [SerializeField] internal float m_FloatArgument;
        [SerializeField] internal string m_StringArgument = "";
        [SerializeField] internal bool m_BoolArgument;
    }

    [Serializable]
    internal class PersistentCall
    {
        [SerializeField] internal Object m_Target;
        [SerializeField] internal string m_MethodName = "";
        [SerializeField] internal PersistentListenerMode m_Mode = PersistentListenerMode.EventDefined;
        [SerializeField] internal ArgumentCache m_Arguments = new ArgumentCache();

        internal void Invoke(object[] eventArgs, Type[] eventTypes)
        {
            if (m_Target == null || string.IsNullOrEmpty(m_MethodName)) return;
            object[] args;
            Type[] types;
            switch (m_Mode)
            {
                case PersistentListenerMode.Void:
                    args = Array.Empty<object>();
                    types = Type.EmptyTypes;
                    break;
                case PersistentListenerMode.Object:
                    args = new object[] { m_Arguments.m_ObjectArgument };
                    types = new[] { m_Arguments.m_ObjectArgument == null ? typeof(Object) : m_Arguments.m_ObjectArgument.GetType() };
                    break;
                case PersistentListenerMode.Int:
                    args = new object[] { m_Arguments.m_IntArgument };
                    types = new[] { typeof(int) };
                    break;
                case PersistentListenerMode.Float:
                    args = new object[] { m_Arguments.m_FloatArgument };
                    types = new[] { typeof(float) };
                    break;
                case PersistentListenerMode.String:
                    args = new object[] { m_Arguments.m_StringArgument };
                    types = new[] { typeof(string) };
                    break;
                case PersistentListenerMode.Bool:
                    args = new object[] { m_Arguments.m_BoolArgument };
                    types = new[] { typeof(bool) };
                    break;
                default:
                    args = eventArgs;
                    types = eventTypes;
                    break;
            }

            var targets = new List<object> { m_Target };
            if (m_Target is GameObject go) targets.AddRange(go.GetComponents<Component>());
            foreach (var target in targets)
            {
                var method = FindMethod(target.GetType(), types);
                if (method == null) continue;
                try
                {
                    method.Invoke(target, args);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
                return;
            }
            Debug.LogError("Persistent call " + m_MethodName + " not found on " + m_Target.name);
        }

        MethodInfo FindMethod(Type type, Type[] types)
        {
            foreach (var m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (m.Name != m_MethodName || m.IsGenericMethodDefinition) continue;
                var ps = m.GetParameters();
                if (ps.Length != types.Length) continue;
                bool fits = true;
                for (int i = 0; i < ps.Length && fits; i++) fits = ps[i].ParameterType.IsAssignableFrom(types[i]);
                if (fits) return m;
            }
            return null;
        }
    }

#pragma warning restore CS0649

    [Serializable]
    internal class PersistentCallGroup
    {
        [SerializeField] internal List<PersistentCall> m_Calls = new List<PersistentCall>();
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] PersistentCallGroup m_PersistentCalls = new PersistentCallGroup();
        readonly List<Delegate> runtimeListeners = new List<Delegate>();

        internal void AddRuntime(Delegate call) => runtimeListeners.Add(call);

        internal void RemoveRuntime(Delegate call) => runtimeListeners.RemoveAll(d => d.Equals(call));

        /// <summary>Removes the listeners added from code; the persistent calls stay, as in Unity.</summary>
        public void RemoveAllListeners() => runtimeListeners.Clear();

        internal Delegate[] Invoke(object[] eventArgs, Type[] eventTypes)
        {
            var runtime = runtimeListeners.ToArray();
            foreach (var call in m_PersistentCalls.m_Calls.ToArray()) call.Invoke(eventArgs, eventTypes);
            return runtime;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddRuntime(call);
        public void RemoveListener(UnityAction call) => RemoveRuntime(call);

        public void Invoke()
        {
            foreach (var listener in Invoke(Array.Empty<object>(), Type.EmptyTypes)) ((UnityAction)listener)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddRuntime(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveRuntime(call);

        public void Invoke(T0 arg0)
        {
            foreach (var listener in Invoke(new object[] { arg0 }, new[] { typeof(T0) })) ((UnityAction<T0>)listener)(arg0);
        }
    }
}
