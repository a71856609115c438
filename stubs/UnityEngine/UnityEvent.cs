// Stand-in for UnityEngine.Events (UnityEvent, UnityEvent<T0>, UnityAction): runtime listeners from code, persistent calls (target + method name) from the host's scene wiring; Invoke calls them in order.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    // A call the scene holds: serialized, so Instantiate copies it and remaps its target into the clone.
    [Serializable]
    public class PersistentCall
    {
        [SerializeField] public Object target;
        [SerializeField] public string methodName;
        // Constant argument; null passes the event's own argument (if any).
        public object argument;

        public void Invoke(object eventArgument, bool hasEventArgument)
        {
            if (target == null)
            {
                return;
            }
            object arg = argument ?? (hasEventArgument ? eventArgument : null);
            Type argType = arg?.GetType();
            MethodInfo method = null;
            for (Type type = target.GetType(); type != null && method == null; type = type.BaseType)
            {
                foreach (MethodInfo m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != methodName)
                    {
                        continue;
                    }
                    ParameterInfo[] parameters = m.GetParameters();
                    if (argType != null && parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(argType))
                    {
                        method = m;
                        break;
                    }
                    if (parameters.Length == 0 && method == null)
                    {
                        method = m;
                    }
                }
            }
            if (method == null)
            {
                Debug.LogError("UnityEvent: no method " + methodName + " on " + target);
                return;
            }
            method.Invoke(target, method.GetParameters().Length == 1 ? new[] { arg } : null);
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> persistentCalls;

        private List<PersistentCall> PersistentCalls => persistentCalls ??= new List<PersistentCall>();

        public void AddPersistentListener(Object target, string methodName, object argument = null)
        {
            PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });
        }

        protected void InvokePersistent(object eventArgument, bool hasEventArgument)
        {
            foreach (PersistentCall call in PersistentCalls.ToArray())
            {
                call.Invoke(eventArgument, hasEventArgument);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        // Runtime listeners: not serialized, so a copied event starts without them, as in Unity.
        [NonSerialized] private List<UnityAction> listeners;

        private List<UnityAction> Listeners => listeners ??= new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            Listeners.Add(call);
        }

        public void Invoke()
        {
            InvokePersistent(null, false);
            foreach (UnityAction call in Listeners.ToArray())
            {
                call();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        // Runtime listeners: not serialized, so a copied event starts without them, as in Unity.
        [NonSerialized] private List<UnityAction<T0>> listeners;

        private List<UnityAction<T0>> Listeners => listeners ??= new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            Listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0, true);
            foreach (UnityAction<T0> call in Listeners.ToArray())
            {
                call(arg0);
            }
        }
    }
}
