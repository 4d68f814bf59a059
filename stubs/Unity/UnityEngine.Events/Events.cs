// Stand-in for the engine's UnityEvent: persistent calls (target object, method, optional fixed
// argument) as a scene stores them, remapped when a prefab is instantiated, then runtime listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal sealed class PersistentCall
        {
            public Object target;
            public MethodInfo method;
            public object[] arguments;
        }

        internal List<PersistentCall> persistentCalls = new List<PersistentCall>();

        public int GetPersistentEventCount() => persistentCalls.Count;

        internal void AddPersistent(Object target, MethodInfo method, params object[] arguments) =>
            persistentCalls.Add(new PersistentCall { target = target, method = method, arguments = arguments });

        /// <summary>Calls every persistent call whose target still exists; dynamic is the event's own argument.</summary>
        protected void InvokePersistent(object[] dynamic)
        {
            foreach (var call in persistentCalls.ToArray())
            {
                if (!call.target) continue;
                var args = call.method.GetParameters().Length == 0 ? null : call.arguments.Length > 0 ? call.arguments : dynamic;
                try { call.method.Invoke(call.target, args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }

        internal UnityEventBase Clone(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var call in persistentCalls)
                copy.persistentCalls.Add(new PersistentCall
                {
                    target = (Object)Serialization.Clone(call.target, map),
                    method = call.method,
                    arguments = call.arguments.Select(a => Serialization.Clone(a, map)).ToArray()
                });
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        event UnityAction runtime;
        public void AddListener(UnityAction call) => runtime += call;
        /// <summary>
        /// Removes only the last added copy of this delegate, by C# event rules; the engine's
        /// RemoveListener removes every runtime listener with the same target and method.
        /// </summary>
        public void RemoveListener(UnityAction call) => runtime -= call;

        public void Invoke()
        {
            InvokePersistent(null);
            runtime?.Invoke();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        event UnityAction<T0> runtime;
        public void AddListener(UnityAction<T0> call) => runtime += call;
        /// <summary>
        /// As in UnityEvent above: one copy goes here, while the engine removes every matching
        /// listener.
        /// </summary>
        public void RemoveListener(UnityAction<T0> call) => runtime -= call;

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            runtime?.Invoke(arg0);
        }
    }
}

namespace UnityEditor.Events
{
    using UnityEngine;
    using UnityEngine.Events;

    /// <summary>How the scene (the host's scene builder) stores persistent calls, as the editor does.</summary>
    public static class UnityEventTools
    {
        static Object Target(Delegate call) => call.Target as Object ?? throw new ArgumentException("A persistent call needs an object target: " + call.Method.Name);

        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) => unityEvent.AddPersistent(Target(call), call.Method);
        public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call) => unityEvent.AddPersistent(Target(call), call.Method);
        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call) => unityEvent.AddPersistent(Target(call), call.Method);
        public static void AddObjectPersistentListener<T>(UnityEventBase unityEvent, UnityAction<T> call, T argument) where T : Object => unityEvent.AddPersistent(Target(call), call.Method, argument);
        public static void AddBoolPersistentListener(UnityEventBase unityEvent, UnityAction<bool> call, bool argument) => unityEvent.AddPersistent(Target(call), call.Method, argument);
        public static void AddFloatPersistentListener(UnityEventBase unityEvent, UnityAction<float> call, float argument) => unityEvent.AddPersistent(Target(call), call.Method, argument);
        public static void AddStringPersistentListener(UnityEventBase unityEvent, UnityAction<string> call, string argument) => unityEvent.AddPersistent(Target(call), call.Method, argument);
    }
}
