// Stand-in for part of the Unity engine: the player loop (frames, lifecycle messages, destroys) and Time.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Time
    {
        public const float FrameLength = 1f / 60f;

        internal static double timeValue;
        internal static double unscaledTimeValue;
        internal static float currentDelta;

        public static float timeScale = 1f;

        public static float time
        {
            get { return (float)timeValue; }
        }

        public static float unscaledTime
        {
            get { return (float)unscaledTimeValue; }
        }

        public static float deltaTime
        {
            get { return currentDelta; }
        }

        public static float unscaledDeltaTime
        {
            // Always one fixed sixtieth of a second in this stub, whatever the wall clock does;
            // Unity measures the real length of the last frame.
            get { return FrameLength; }
        }

        public static float smoothDeltaTime
        {
            // Equal to deltaTime in this stub, unlike Unity, which reports a smoothed average of
            // recent frame times.
            get { return currentDelta; }
        }

        public static float fixedDeltaTime
        {
            // Always 0.02 in this stub, and the setter drops the value it is given; in Unity a
            // script can assign a new fixed step length.
            get { return 0.02f; }
            set { }
        }

        public static float fixedTime
        {
            // Same as time in this stub; in Unity fixedTime advances in fixedDeltaTime steps and
            // gives the time at which the latest FixedUpdate began.
            get { return (float)timeValue; }
        }

        // Game time too: a frame is always 1/60 s here.
        public static float realtimeSinceStartup
        {
            get { return (float)unscaledTimeValue; }
        }

        public static float timeSinceLevelLoad
        {
            get { return (float)(timeValue - EngineLoop.levelLoadTime); }
        }

        public static int frameCount { get; internal set; }

        internal static void Advance()
        {
            frameCount++;
            currentDelta = FrameLength * timeScale;
            timeValue += currentDelta;
            unscaledTimeValue += FrameLength;
        }

        internal static void Reset()
        {
            timeValue = 0.0;
            unscaledTimeValue = 0.0;
            currentDelta = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    // Finds lifecycle messages (Awake, Update...) by name, private or public, anywhere in the class chain.
    internal static class LifecycleMethods
    {
        private static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name)
        {
            MethodInfo found;
            if (cache.TryGetValue((type, name), out found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == 0)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
                // Invoke and StartCoroutine by name may name a method with one parameter.
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == 1 && name != "Awake")
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            cache[(type, name)] = found;
            return found;
        }

        // Calls a message if the class has it; exceptions are logged and the loop goes on, as in Unity.
        internal static object Call(Object target, string name)
        {
            MethodInfo m = FindMethod(target.GetType(), name);
            if (m == null || m.GetParameters().Length != 0)
            {
                return null;
            }
            try
            {
                return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                EngineLoop.ReportException(e, target);
                return null;
            }
        }

        internal static bool Has(Type type, string name)
        {
            MethodInfo m = FindMethod(type, name);
            return m != null && m.GetParameters().Length == 0;
        }
    }

    /// <summary>
    /// Stand-in only: the player loop. The game's start code and the test runner drive frames with it.
    /// </summary>
    public static class EngineLoop
    {
        private struct PendingDestroy
        {
            public Object Target;
            public double Time;
        }

        private static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly List<PendingDestroy> delayedDestroys = new List<PendingDestroy>();
        private static bool behavioursDirty;
        internal static double levelLoadTime;
        internal static bool inFrame;

        // Exceptions thrown by game code the loop called (lifecycle messages, coroutines, invokes).
        internal static readonly List<Exception> UnhandledExceptions = new List<Exception>();

        /// <summary>Raised at the start of every frame, before Starts and Updates (e.g. to inject input).</summary>
        public static event Action BeforeFrame;

        /// <summary>Runs exactly one frame.</summary>
        public static void Step()
        {
            inFrame = true;
            try
            {
                Action before = BeforeFrame;
                if (before != null)
                {
                    try
                    {
                        before();
                    }
                    catch (Exception e)
                    {
                        ReportException(e, null);
                    }
                }
                Time.Advance();
                Input.NewFrame();

                RunStarts();
                foreach (MonoBehaviour mb in Snapshot())
                {
                    if (IsRunnable(mb) && mb.started)
                    {
                        LifecycleMethods.Call(mb, "Update");
                    }
                }
                // This stub sends behaviours no FixedUpdate message at all, unlike Unity, which
                // calls FixedUpdate zero or more times a frame, once per fixedDeltaTime of game
                // time.
                MEC.Timing.RunSegment(MEC.Segment.Update);
                MEC.Timing.RunSegment(MEC.Segment.FixedUpdate);
                MEC.Timing.RunSegment(MEC.Segment.SlowUpdate);
                CoroutineRunner.RunFrame();
                Invoker.RunFrame();
                foreach (MonoBehaviour mb in Snapshot())
                {
                    if (IsRunnable(mb) && mb.started)
                    {
                        LifecycleMethods.Call(mb, "LateUpdate");
                    }
                }
                MEC.Timing.RunSegment(MEC.Segment.LateUpdate);
                CoroutineRunner.RunEndOfFrame();
                MEC.Timing.RunSegment(MEC.Segment.EndOfFrame);
                ProcessDestroys();
            }
            finally
            {
                inFrame = false;
            }
        }

        /// <summary>
        /// Steps frames until Application.Quit() was called or stop() answers true; with realTime it sleeps
        /// to keep 60 frames per second of wall clock.
        /// </summary>
        public static void Run(Func<bool> stop = null, bool realTime = true)
        {
            Stopwatch clock = Stopwatch.StartNew();
            long frames = 0;
            while (!Application.quitRequested && (stop == null || !stop()))
            {
                Step();
                frames++;
                if (realTime)
                {
                    double due = frames * 1000.0 / 60.0;
                    double now = clock.Elapsed.TotalMilliseconds;
                    if (due > now)
                    {
                        Thread.Sleep((int)(due - now));
                    }
                    else if (now - due > 1000.0)
                    {
                        // Far behind (e.g. a debugger pause): do not try to catch up.
                        frames = (long)(now * 60.0 / 1000.0);
                    }
                }
            }
            if (Application.quitRequested)
            {
                Application.SendQuitMessages();
            }
        }

        /// <summary>Destroys every object and clears coroutines, MEC, invokes, scene and input state and Time.</summary>
        public static void Reset()
        {
            foreach (GameObject go in new List<GameObject>(gameObjects))
            {
                if (!go.isDestroyed && ReferenceEquals(go.transform.parent, null))
                {
                    DestroyNow(go);
                }
            }
            foreach (GameObject go in new List<GameObject>(gameObjects))
            {
                DestroyNow(go);
            }
            gameObjects.Clear();
            behaviours.Clear();
            pendingStarts.Clear();
            destroyQueue.Clear();
            delayedDestroys.Clear();
            CoroutineRunner.Clear();
            Invoker.Clear();
            MEC.Timing.ResetAll();
            SceneManagement.SceneManager.ResetState();
            Input.Reset();
            Application.ResetState();
            UnhandledExceptions.Clear();
            Time.Reset();
            levelLoadTime = 0.0;
        }

        internal static void ReportException(Exception e, Object context)
        {
            if (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            // Kept for the test runner (which clears it); bounded so a long game run does not grow it.
            if (UnhandledExceptions.Count < 100)
            {
                UnhandledExceptions.Add(e);
            }
            Debug.LogException(e, context);
        }

        // ---- registry ----

        internal static void Register(GameObject go)
        {
            gameObjects.Add(go);
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (!go.isDestroyed)
                {
                    yield return go;
                }
            }
        }

        internal static List<GameObject> RootObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in gameObjects)
            {
                if (!go.isDestroyed && ReferenceEquals(go.transform.parent, null))
                {
                    roots.Add(go);
                }
            }
            return roots;
        }

        internal static IEnumerable<Object> FindLive(Type type, bool includeInactive)
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (go.isDestroyed || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                    continue;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (!c.isDestroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        // ---- lifecycle ----

        private static bool IsRunnable(MonoBehaviour mb)
        {
            return !mb.isDestroyed && mb.enabledFlag && !ReferenceEquals(mb.owner, null) && mb.owner.activeInHierarchy;
        }

        private static List<MonoBehaviour> Snapshot()
        {
            if (behavioursDirty)
            {
                behaviours.RemoveAll(b => b.isDestroyed);
                behavioursDirty = false;
            }
            return new List<MonoBehaviour>(behaviours);
        }

        private static void RunStarts()
        {
            while (pendingStarts.Count > 0)
            {
                List<MonoBehaviour> batch = new List<MonoBehaviour>(pendingStarts);
                pendingStarts.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    CallStart(mb);
                }
            }
        }

        private static void CallStart(MonoBehaviour mb)
        {
            if (mb.started || !IsRunnable(mb))
            {
                return;
            }
            mb.started = true;
            object result = LifecycleMethods.Call(mb, "Start");
            if (result is System.Collections.IEnumerator routine && IsRunnable(mb))
            {
                mb.StartCoroutine(routine);
            }
        }

        internal static void OnComponentAdded(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && c.owner.activeInHierarchy)
            {
                Activate(mb);
            }
        }

        // Awake (once) and OnEnable when a component is alive on an active object.
        private static void Activate(MonoBehaviour mb)
        {
            if (mb.isDestroyed)
            {
                return;
            }
            if (!mb.awoken)
            {
                mb.awoken = true;
                behaviours.Add(mb);
                LifecycleMethods.Call(mb, "Awake");
            }
            if (mb.enabledFlag && !mb.onEnableCalled && IsRunnable(mb))
            {
                mb.onEnableCalled = true;
                LifecycleMethods.Call(mb, "OnEnable");
                if (!mb.started && !pendingStarts.Contains(mb))
                {
                    pendingStarts.Add(mb);
                }
            }
        }

        private static void Deactivate(MonoBehaviour mb, bool stopCoroutines)
        {
            if (mb.onEnableCalled)
            {
                mb.onEnableCalled = false;
                LifecycleMethods.Call(mb, "OnDisable");
            }
            if (stopCoroutines)
            {
                CoroutineRunner.StopAll(mb);
            }
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || mb.isDestroyed || ReferenceEquals(mb.owner, null) || !mb.owner.activeInHierarchy)
            {
                return;
            }
            if (mb.enabledFlag)
            {
                Activate(mb);
            }
            else
            {
                Deactivate(mb, false);
            }
        }

        private static void CollectSubtree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.transform.children.ToArray())
            {
                CollectSubtree(child.gameObject, into);
            }
        }

        internal static void OnHierarchyActiveChanged(GameObject root, bool nowActive)
        {
            List<GameObject> subtree = new List<GameObject>();
            CollectSubtree(root, subtree);
            foreach (GameObject go in subtree)
            {
                if (go.isDestroyed)
                {
                    continue;
                }
                if (nowActive)
                {
                    if (!go.activeInHierarchy)
                    {
                        continue;
                    }
                    foreach (Component c in go.components.ToArray())
                    {
                        if (c is MonoBehaviour mb && go.activeInHierarchy)
                        {
                            Activate(mb);
                        }
                    }
                }
                else
                {
                    foreach (Component c in go.components.ToArray())
                    {
                        if (c is MonoBehaviour mb)
                        {
                            Deactivate(mb, true);
                        }
                    }
                }
            }
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (delay > 0f)
            {
                delayedDestroys.Add(new PendingDestroy { Target = obj, Time = Time.timeValue + delay });
            }
            else if (!destroyQueue.Contains(obj))
            {
                destroyQueue.Add(obj);
            }
        }

        private static void ProcessDestroys()
        {
            for (int i = 0; i < delayedDestroys.Count; i++)
            {
                if (delayedDestroys[i].Time <= Time.timeValue)
                {
                    QueueDestroy(delayedDestroys[i].Target, 0f);
                    delayedDestroys.RemoveAt(i);
                    i--;
                }
            }
            while (destroyQueue.Count > 0)
            {
                Object[] batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in batch)
                {
                    DestroyNow(o);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.isDestroyed)
            {
                return;
            }
            GameObject go = obj as GameObject;
            if (!ReferenceEquals(go, null))
            {
                DestroyGameObject(go);
                return;
            }
            Component c = obj as Component;
            if (!ReferenceEquals(c, null))
            {
                if (c is Transform && !ReferenceEquals(c.owner, null))
                {
                    Debug.LogError("Destroying the transform component is not allowed; destroy the game object instead.");
                    return;
                }
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                {
                    Deactivate(mb, true);
                    FinishBehaviour(mb);
                }
                c.isDestroyed = true;
                if (!ReferenceEquals(c.owner, null))
                {
                    c.owner.components.Remove(c);
                }
                behavioursDirty = true;
                return;
            }
            obj.isDestroyed = true;
        }

        private static void FinishBehaviour(MonoBehaviour mb)
        {
            if (mb.awoken && !mb.destroyCalled)
            {
                mb.destroyCalled = true;
                LifecycleMethods.Call(mb, "OnDestroy");
            }
            CoroutineRunner.StopAll(mb);
            Invoker.Cancel(mb, null);
        }

        private static void DestroyGameObject(GameObject root)
        {
            List<GameObject> subtree = new List<GameObject>();
            CollectSubtree(root, subtree);
            foreach (GameObject go in subtree)
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb)
                    {
                        Deactivate(mb, true);
                    }
                }
            }
            foreach (GameObject go in subtree)
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb)
                    {
                        FinishBehaviour(mb);
                    }
                }
            }
            Transform parent = root.transform.parentTransform;
            if (!ReferenceEquals(parent, null))
            {
                parent.children.Remove(root.transform);
            }
            foreach (GameObject go in subtree)
            {
                go.isDestroyed = true;
                foreach (Component c in go.components)
                {
                    c.isDestroyed = true;
                }
                gameObjects.Remove(go);
            }
            behavioursDirty = true;
        }

        internal static void SendToAll(string message)
        {
            foreach (MonoBehaviour mb in Snapshot())
            {
                if (!mb.isDestroyed && LifecycleMethods.Has(mb.GetType(), message))
                {
                    LifecycleMethods.Call(mb, message);
                }
            }
        }
    }
}
