// Stand-in for Unity's player loop: the host steps frames with a fixed dt; each frame runs Start,
// FixedUpdate, Update, invokes, coroutines, tweens, LateUpdate, end-of-frame coroutines, then the
// deferred destroys. Messages are found by name (private ones too). Also Time and the object registry.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Unlike Unity's read-only Time properties, these are plain fields that Engine.Step and
        /// Engine.Reset write.
        /// </summary>
        public static float time;
        public static float unscaledTime;
        public static float deltaTime;
        public static float unscaledDeltaTime;
        public static float timeScale = 1f;
        public static float maximumDeltaTime = 0.3333333f;
        public static int frameCount;
    }

    public static class Engine
    {
        public class InvokeEntry
        {
            public string methodName;
            public float dueTime;
            public float repeatRate;
        }

        /// <summary>Length of one host frame in seconds.</summary>
        internal static float FrameTime = 1f / 30f;

        /// <summary>Script execution order: lower runs first (Awake at scene load, Update); default 0.</summary>
        public static readonly Dictionary<Type, int> ExecutionOrder = new Dictionary<Type, int>();

        private static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<(Object obj, float time)> pendingDestroys = new List<(Object, float)>();
        private static List<MonoBehaviour> pendingAwake;
        private static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();

        internal static bool IsLoadingScene
        {
            get { return pendingAwake != null; }
        }

        public static void Reset()
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (go != null && go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            gameObjects.Clear();
            behaviours.Clear();
            pendingDestroys.Clear();
            pendingAwake = null;
            Time.time = 0f;
            Time.unscaledTime = 0f;
            Time.deltaTime = 0f;
            Time.unscaledDeltaTime = 0f;
            Time.timeScale = 1f;
            Time.frameCount = 0;
            SceneManagement.SceneManager.ResetScenes();
            Resources.ClearCache();
            Application.ResetState();
            InputSystem.InputState.Reset();
            PrimeTween.TweenRunner.Reset();
            Localization.Settings.LocalizationSettings.SelectedLocale = null;
        }

        public static void Step(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Step();
            }
        }

        /// <summary>Steps frames until at least the given unscaled seconds have passed.</summary>
        public static void Advance(float seconds)
        {
            float end = Time.unscaledTime + seconds - FrameTime * 0.5f;
            while (Time.unscaledTime < end)
            {
                Step();
            }
        }

        public static void Step()
        {
            SceneManagement.SceneManager.ProcessPendingLoad();
            Time.frameCount++;
            // Every frame lasts exactly FrameTime here, so time moves by the same step each frame,
            // unlike Unity's measured frame time.
            Time.unscaledDeltaTime = FrameTime;
            Time.unscaledTime += FrameTime;
            Time.deltaTime = Mathf.Min(FrameTime, Time.maximumDeltaTime) * Time.timeScale;
            Time.time += Time.deltaTime;
            InputSystem.InputState.NextFrame();

            foreach (MonoBehaviour b in Snapshot())
            {
                if (!b.started && IsRunning(b))
                {
                    b.started = true;
                    CallMessage(b, "Start");
                }
            }
            // FixedUpdate runs exactly once per frame here, with the frame's deltaTime; Unity runs
            // it zero or more times per frame on its own fixed timestep.
            RunMessage("FixedUpdate");
            RunMessage("Update");
            foreach (MonoBehaviour b in Snapshot())
            {
                RunInvokes(b);
            }
            foreach (MonoBehaviour b in Snapshot())
            {
                RunCoroutines(b);
            }
            PrimeTween.TweenRunner.Update(Time.deltaTime, Time.unscaledDeltaTime);
            RunMessage("LateUpdate");
            // A coroutine that starts waiting for the frame's end during this pass resumes at the next one.
            foreach (Coroutine c in Snapshot().SelectMany(b => b.coroutines.Where(waiting => waiting.waitEndOfFrame)).ToList())
            {
                if (!c.stopped && !c.owner.isDestroyed)
                {
                    Advance(c);
                }
            }
            ProcessDestroys();
        }

        private static List<MonoBehaviour> Snapshot()
        {
            return behaviours.Where(b => !b.isDestroyed).ToList();
        }

        private static bool IsRunning(MonoBehaviour b)
        {
            return !b.isDestroyed && b.awakened && b.enabled && b.gameObject.activeInHierarchy;
        }

        private static void RunMessage(string message)
        {
            foreach (MonoBehaviour b in Snapshot())
            {
                if (b.started && IsRunning(b))
                {
                    CallMessage(b, message);
                }
            }
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out MethodInfo cached))
            {
                return cached;
            }
            MethodInfo found = null;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 0);
            }
            methodCache[(type, name)] = found;
            return found;
        }

        private static void CallMessage(MonoBehaviour b, string message)
        {
            MethodInfo method = FindMethod(b.GetType(), message);
            if (method == null)
            {
                return;
            }
            object result;
            try
            {
                result = method.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return;
            }
            // Any message that returns an IEnumerator is started as a coroutine here, Awake and
            // Update included; Unity does this only for Start and a few event messages.
            if (result is IEnumerator routine && !b.isDestroyed)
            {
                StartCoroutine(b, routine);
            }
        }

        internal const int PrefabStorageHandle = -2;

        /// <summary>Keeps a (inactive) root object out of scene loads and searches: the host's prefabs live under it.</summary>
        public static void MarkAsPrefabStorage(GameObject root)
        {
            root.sceneHandle = PrefabStorageHandle;
        }

        public static void Register(GameObject go)
        {
            gameObjects.Add(go);
        }

        internal static void OnComponentAdded(Component component)
        {
            if (!(component is MonoBehaviour b))
            {
                return;
            }
            int order = GetOrder(b);
            int index = behaviours.FindLastIndex(x => GetOrder(x) <= order);
            behaviours.Insert(index + 1, b);
            if (pendingAwake != null)
            {
                pendingAwake.Add(b);
            }
            else if (b.gameObject.activeInHierarchy)
            {
                AwakeAndEnable(b);
            }
        }

        private static int GetOrder(MonoBehaviour b)
        {
            for (Type t = b.GetType(); t != null; t = t.BaseType)
            {
                if (ExecutionOrder.TryGetValue(t, out int order))
                {
                    return order;
                }
            }
            return 0;
        }

        internal static void AwakeAndEnable(MonoBehaviour b)
        {
            if (b.isDestroyed || !b.gameObject.activeInHierarchy)
            {
                return;
            }
            if (!b.awakened)
            {
                b.awakened = true;
                CallMessage(b, "Awake");
            }
            if (b.enabled && !b.onEnableCalled && !b.isDestroyed && b.gameObject.activeInHierarchy)
            {
                b.onEnableCalled = true;
                CallMessage(b, "OnEnable");
            }
        }

        private static void Disable(MonoBehaviour b)
        {
            if (b.onEnableCalled)
            {
                b.onEnableCalled = false;
                CallMessage(b, "OnDisable");
            }
        }

        /// <summary>Runs the body with Awake/OnEnable deferred, then runs them in execution order.</summary>
        internal static void BuildDeferred(Action build)
        {
            List<MonoBehaviour> outer = pendingAwake;
            pendingAwake = new List<MonoBehaviour>();
            List<MonoBehaviour> created;
            try
            {
                build();
            }
            finally
            {
                created = pendingAwake;
                pendingAwake = outer;
            }
            if (outer != null)
            {
                outer.AddRange(created);
                return;
            }
            foreach (MonoBehaviour b in created.OrderBy(GetOrder).ToList())
            {
                AwakeAndEnable(b);
            }
        }

        internal static void OnBehaviourEnabledChanged(Behaviour behaviour)
        {
            if (!(behaviour is MonoBehaviour b) || pendingAwake != null && pendingAwake.Contains(b))
            {
                return;
            }
            if (b.enabled)
            {
                AwakeAndEnable(b);
            }
            else
            {
                Disable(b);
            }
        }

        internal static void OnHierarchyActiveChanged(GameObject go, bool wasActive)
        {
            bool isActive = go.activeInHierarchy;
            if (wasActive == isActive)
            {
                return;
            }
            foreach (GameObject g in Descendants(go).ToList())
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (!(c is MonoBehaviour b) || pendingAwake != null && pendingAwake.Contains(b))
                    {
                        continue;
                    }
                    if (isActive)
                    {
                        AwakeAndEnable(b);
                    }
                    else
                    {
                        Disable(b);
                        b.coroutines.Clear();
                    }
                }
            }
        }

        internal static IEnumerable<GameObject> Descendants(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform.children.ToArray())
            {
                foreach (GameObject g in Descendants(child.gameObject))
                {
                    yield return g;
                }
            }
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            bool wantsGameObjects = type.IsAssignableFrom(typeof(GameObject));
            for (int i = 0; i < gameObjects.Count; i++)
            {
                GameObject go = gameObjects[i];
                if (go.isDestroyed)
                {
                    continue;
                }
                if (wantsGameObjects && IsFindable(go, includeInactive))
                {
                    yield return go;
                }
                for (int j = 0; j < go.components.Count; j++)
                {
                    Component c = go.components[j];
                    if (!c.isDestroyed && type.IsInstanceOfType(c) && IsFindable(go, includeInactive))
                    {
                        yield return c;
                    }
                }
            }
        }

        private static bool IsFindable(GameObject go, bool includeInactive)
        {
            return (includeInactive || go.activeInHierarchy) && go.transform.root.gameObject.sceneHandle != PrefabStorageHandle;
        }

        /// <summary>Objects of loaded scenes of the type, inactive ones included (for the host).</summary>
        public static List<Object> FindAll(Type type)
        {
            return FindObjects(type, true).ToList();
        }

        internal static List<GameObject> AllGameObjects()
        {
            return gameObjects.Where(g => !g.isDestroyed).ToList();
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj is null || obj.isDestroyed)
            {
                return;
            }
            pendingDestroys.Add((obj, Time.time + t));
        }

        private static void ProcessDestroys()
        {
            foreach (var entry in pendingDestroys.ToArray())
            {
                if (entry.time <= Time.time + 1e-5f)
                {
                    pendingDestroys.Remove(entry);
                    DestroyNow(entry.obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.isDestroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component c in go.components.ToArray())
                {
                    DestroyComponent(c);
                }
                go.isDestroyed = true;
                Transform parent = go.transform.parentRef;
                if (parent != null)
                {
                    parent.children.Remove(go.transform);
                }
                gameObjects.Remove(go);
            }
            else if (obj is Component component)
            {
                // Destroying a Transform destroys its whole GameObject here; Unity refuses and
                // logs an error instead.
                if (component is Transform)
                {
                    DestroyNow(component.gameObject);
                    return;
                }
                DestroyComponent(component);
                component.gameObject.components.Remove(component);
            }
            else
            {
                // Other objects, such as ScriptableObjects, are only marked destroyed here,
                // without OnDisable or OnDestroy, both of which Unity sends to a ScriptableObject.
                obj.isDestroyed = true;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b)
            {
                Disable(b);
                b.coroutines.Clear();
                b.invokes.Clear();
                if (b.awakened)
                {
                    CallMessage(b, "OnDestroy");
                }
                behaviours.Remove(b);
            }
            c.isDestroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { owner = owner };
            coroutine.stack.Push(routine);
            owner.coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        private static void RunInvokes(MonoBehaviour b)
        {
            foreach (InvokeEntry entry in b.invokes.ToArray())
            {
                if (b.isDestroyed || !b.invokes.Contains(entry) || entry.dueTime > Time.time + 1e-5f)
                {
                    continue;
                }
                if (entry.repeatRate > 0f)
                {
                    entry.dueTime += entry.repeatRate;
                }
                else
                {
                    b.invokes.Remove(entry);
                }
                CallMessage(b, entry.methodName);
            }
        }

        private static void RunCoroutines(MonoBehaviour b)
        {
            foreach (Coroutine c in b.coroutines.ToArray())
            {
                if (c.stopped || c.finished || b.isDestroyed || c.waitEndOfFrame)
                {
                    continue;
                }
                if (c.waitCoroutine != null && !c.waitCoroutine.finished && !c.waitCoroutine.stopped)
                {
                    continue;
                }
                if (c.waitUntilTime >= 0f && (c.waitRealtime ? Time.unscaledTime : Time.time) + 1e-5f < c.waitUntilTime)
                {
                    continue;
                }
                Advance(c);
            }
        }

        private static void Advance(Coroutine c)
        {
            c.waitUntilTime = -1f;
            c.waitEndOfFrame = false;
            c.waitCoroutine = null;
            while (c.stack.Count > 0 && !c.stopped)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    moved = false;
                    c.stack.Clear();
                    break;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    continue;
                }
                object current = top.Current;
                switch (current)
                {
                    case WaitForSeconds w:
                        c.waitUntilTime = Time.time + w.seconds;
                        c.waitRealtime = false;
                        return;
                    case WaitForSecondsRealtime w:
                        c.waitUntilTime = Time.unscaledTime + w.seconds;
                        c.waitRealtime = true;
                        return;
                    case WaitForEndOfFrame _:
                        c.waitEndOfFrame = true;
                        return;
                    case Coroutine other:
                        c.waitCoroutine = other;
                        return;
                    case IEnumerator nested:
                        c.stack.Push(nested);
                        continue;
                    default:
                        return;
                }
            }
            if (c.stack.Count == 0)
            {
                c.finished = true;
                c.owner.coroutines.Remove(c);
            }
        }
    }
}
