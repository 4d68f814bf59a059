// Stand-in for the engine's player loop: the host (player/ or a test) builds a scene between
// BeginScene and EndScene, then calls Frame. Sends the lifecycle messages (private methods found by
// name), runs coroutines and the main-thread SynchronizationContext. Not the engine.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<Transform> roots = new List<Transform>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();
        static int loading;

        public static readonly MainThreadContext Context = new MainThreadContext();
        public static int frameCount { get; private set; }
        public static bool QuitRequested { get; internal set; }

        /// <summary>The root objects of the scene, in creation order.</summary>
        public static IEnumerable<GameObject> RootObjects => roots.Select(t => t.gameObject).ToArray();

        /// <summary>Forgets the previous scene and its static engine state, and starts building a new one.</summary>
        public static void BeginScene(string dataFolder, string version, string deviceId)
        {
            roots.Clear(); behaviours.Clear(); coroutines.Clear(); pendingDestroy.Clear();
            frameCount = 0; QuitRequested = false; loading = 1;
            Time.Reset();
            Application.Configure(dataFolder, version);
            SystemInfo.deviceUniqueIdentifier = deviceId;
            PlayerPrefs.Load();
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        /// <summary>Gives every serialized field its empty value, then wakes the active objects.</summary>
        public static void EndScene()
        {
            foreach (var root in roots.ToArray())
                foreach (var c in root.GetComponentsInChildren<Component>(true)) Serialization.FillDefaults(c, true);
            loading = 0;
            foreach (var root in roots.ToArray()) Activate(root.gameObject);
        }

        /// <summary>Runs one frame of deltaTime seconds.</summary>
        public static void Frame(float deltaTime)
        {
            frameCount++;
            Time.Advance(deltaTime);
            Context.Pump();
            foreach (var b in behaviours.ToArray())
                if (!b.m_Started && b.m_Awoken && b.isActiveAndEnabled && !b.m_Destroyed)
                {
                    b.m_Started = true;
                    Send(b, "Start");
                }
            // Only Start and Update are sent each frame. FixedUpdate and LateUpdate are never
            // sent, unlike the engine's player loop.
            foreach (var b in behaviours.ToArray())
                if (b.m_Started && b.isActiveAndEnabled && !b.m_Destroyed) Send(b, "Update");
            RunCoroutines(false);
            RunCoroutines(true);
            foreach (var o in pendingDestroy.ToArray()) Destroy(o, true);
            pendingDestroy.Clear();
        }

        /// <summary>Sends an application message (OnApplicationQuit, OnApplicationPause, OnApplicationFocus) to every active script.</summary>
        public static void Broadcast(string message, params object[] args)
        {
            foreach (var b in behaviours.ToArray())
                if (b.isActiveAndEnabled && !b.m_Destroyed) Send(b, message, args);
        }

        internal static MethodInfo FindMessage(Type type, string name, int argCount)
        {
            if (messages.TryGetValue((type, name, argCount), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argCount);
            return messages[(type, name, argCount)] = m;
        }

        internal static void Send(object target, string message, params object[] args)
        {
            var m = FindMessage(target.GetType(), message, args.Length);
            if (m == null) return;
            try { m.Invoke(target, args.Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour b) behaviours.Add(b);
            Serialization.FillDefaults(c, true);
            if (loading > 0) return;
            if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy) Wake(mb);
        }

        static void Wake(MonoBehaviour b)
        {
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                Send(b, "Awake");
            }
            if (b.m_Enabled && !b.m_OnEnableSent && !b.m_Destroyed && b.gameObject.activeInHierarchy)
            {
                b.m_OnEnableSent = true;
                Send(b, "OnEnable");
            }
        }

        static void Sleep(MonoBehaviour b)
        {
            if (!b.m_OnEnableSent) return;
            b.m_OnEnableSent = false;
            Send(b, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (loading > 0 || !(behaviour is MonoBehaviour b) || !b.gameObject.activeInHierarchy) return;
            if (b.m_Enabled) Wake(b); else Sleep(b);
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (loading > 0 || go.activeInHierarchy == wasActive) return;
            if (wasActive) Deactivate(go); else Activate(go);
        }

        static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray()) if (c is MonoBehaviour b) Wake(b);
            foreach (var child in go.transform.children.ToArray()) Activate(child.gameObject);
        }

        static void Deactivate(GameObject go, bool root = true)
        {
            if (!root && !go.m_ActiveSelf) return;
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour b)
                {
                    Sleep(b);
                    StopCoroutines(b);
                }
            foreach (var child in go.transform.children.ToArray()) Deactivate(child.gameObject, false);
        }

        internal static void Destroy(Object obj, bool now)
        {
            if (!obj) return;
            if (!now) { pendingDestroy.Add(obj); return; }
            // A ScriptableObject reaches the last branch and is only marked destroyed, with no
            // OnDisable or OnDestroy, where Unity sends both. A Transform is marked destroyed
            // there too, where Unity refuses to destroy a Transform and logs an error.
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                foreach (var t in go.transform.GetComponentsInChildren<Transform>(true).Reverse())
                {
                    foreach (var c in t.gameObject.components.ToArray()) DestroyComponent(c);
                    t.gameObject.m_Destroyed = true;
                }
                var parent = go.transform.m_Parent;
                if (parent == null) roots.Remove(go.transform); else parent.children.Remove(go.transform);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour b && c.gameObject.activeInHierarchy) Sleep(b);
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.m_Destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b)
            {
                StopCoroutines(b);
                if (b.m_Awoken) Send(b, "OnDestroy");
                behaviours.Remove(b);
            }
            c.m_Destroyed = true;
        }

        internal static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var source = original as GameObject ?? ((Component)(object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            loading++;
            var clone = CloneObject(source, map);
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform)) Serialization.CopyFields(from, pair.Value, map);
            clone.name = source.name + "(Clone)";
            clone.transform.SetParent(parent, false);
            loading--;
            if (loading == 0) Activate(clone);
            return (T)map[original];
        }

        static GameObject CloneObject(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { m_ActiveSelf = source.m_ActiveSelf };
            map[source] = go;
            var from = (RectTransform)source.transform;
            var to = (RectTransform)go.transform;
            map[from] = to;
            to.localPosition = from.localPosition; to.localRotation = from.localRotation; to.localScale = from.localScale;
            to.anchorMin = from.anchorMin; to.anchorMax = from.anchorMax; to.pivot = from.pivot;
            to.sizeDelta = from.sizeDelta; to.anchoredPosition = from.anchoredPosition;
            foreach (var c in source.components)
            {
                if (c is Transform) continue;
                var copy = go.AddComponent(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
                map[c] = copy;
            }
            foreach (var child in source.transform.children) CloneObject(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        // Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co == null) return;
            co.done = true;
            coroutines.Remove(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines.ToArray()) if (co.owner == owner) StopCoroutine(co);
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || co.steppedFrame == frameCount && !(endOfFrame && co.wait is WaitForEndOfFrame)) continue;
                bool ready = co.wait switch
                {
                    WaitForEndOfFrame _ => endOfFrame,
                    WaitForSeconds w => !endOfFrame && Time.time >= co.resumeAt,
                    Coroutine c => !endOfFrame && c.done,
                    AsyncOperation op => !endOfFrame && op.isDone,
                    _ => !endOfFrame
                };
                if (ready) Step(co);
            }
        }

        static void Step(Coroutine co)
        {
            co.steppedFrame = frameCount;
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    moved = false;
                    co.stack.Clear();
                }
                if (co.done) return;
                if (!moved)
                {
                    if (co.stack.Count > 0) co.stack.Pop();
                    if (co.stack.Count > 0) continue;
                    StopCoroutine(co);
                    return;
                }
                co.wait = top.Current;
                if (co.wait is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (co.wait is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
                return;
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float resumeAt;
        internal int steppedFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    /// <summary>Runs async continuations on the main thread, once per frame.</summary>
    public sealed class MainThreadContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
        /// <summary>
        /// Runs the callback at once on whatever thread calls it. Unity's context runs a call made
        /// from another thread on the main thread and waits for it.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state) => d(state);
        public override SynchronizationContext CreateCopy() => this;
        public bool IsIdle => queue.IsEmpty;

        internal void Pump()
        {
            for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
            {
                try { item.Item1(item.Item2); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
