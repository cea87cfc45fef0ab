// Stand-in for the player loop that Unity runs: the objects of the loaded scene, the messages in Unity's order
// (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy), coroutines, Invoke, Destroy and scene loading.
// The host (the player, the tests) registers the scenes, loads the first one and runs frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Runs the scene for the host in static state, so Reset must come between independent runs.
    /// ComponentAdded wakes a component at once, or defers it to pendingAwake while a Loading call
    /// is open, and a Lifecycle record per component keeps Awake, OnEnable and Start from being
    /// sent twice. Each Frame advances time, sends Start once and then Update, advances Animations,
    /// runs due Invokes and resumes coroutines. It then sends LateUpdate, resumes end-of-frame
    /// waits, destroys queued objects and last loads any requested scene. A coroutine is a stack of
    /// nested enumerators, which Step drives until one yields something to wait on.
    /// </summary>
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal float resumeTime;
        internal int resumeFrame;
        internal bool done;
        internal bool stopped;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting { get { return !predicate(); } }
    }

    public static class PlayerLoop
    {
        sealed class Invocation
        {
            public MonoBehaviour Target;
            public string Method;
            public float Due;
        }

        sealed class Lifecycle
        {
            public bool Awoken;
            public bool Enabled;
            public bool Started;
        }

        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly HashSet<GameObject> kept = new HashSet<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static readonly Dictionary<Component, Lifecycle> lifecycle = new Dictionary<Component, Lifecycle>();
        static readonly List<Component> pendingAwake = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invocations = new List<Invocation>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static int loadingDepth;
        static string pendingScene;

        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        public static string ActiveScene { get; private set; }
        /// <summary>
        /// Time advances by this fixed step each frame, whatever the real elapsed time, while Unity
        /// measures deltaTime from the clock.
        /// </summary>
        public static float FrameTime = 1f / 30f;

        // Forgets every object, scene, coroutine and setting: a new start.
        public static void Reset()
        {
            foreach (Component c in components)
            {
                c.destroyed = true;
                c.gameObject.destroyed = true;
            }
            roots.Clear();
            kept.Clear();
            components.Clear();
            lifecycle.Clear();
            pendingAwake.Clear();
            coroutines.Clear();
            invocations.Clear();
            toDestroy.Clear();
            Scenes.Clear();
            Errors.Clear();
            loadingDepth = 0;
            pendingScene = null;
            ActiveScene = null;
            Time.Reset();
            Input.Reset();
            Screen.Reset();
        }

        internal static void Register(GameObject go)
        {
            roots.Add(go);
        }

        internal static void AddRoot(GameObject go)
        {
            if (!roots.Contains(go))
            {
                roots.Add(go);
            }
        }

        internal static void RemoveRoot(GameObject go)
        {
            roots.Remove(go);
        }

        internal static void KeepOnLoad(GameObject go)
        {
            kept.Add(go);
        }

        static IEnumerable<GameObject> Walk(GameObject go, bool includeInactive)
        {
            if (go.destroyed || !includeInactive && !go.activeInHierarchy)
            {
                yield break;
            }
            yield return go;
            foreach (Transform child in go.transform)
            {
                foreach (GameObject g in Walk(child.gameObject, includeInactive))
                {
                    yield return g;
                }
            }
        }

        public static IEnumerable<GameObject> AllObjects(bool includeInactive)
        {
            return roots.ToList().SelectMany(r => Walk(r, includeInactive));
        }

        public static IEnumerable<Component> AllComponents(bool includeInactive)
        {
            return AllObjects(includeInactive).SelectMany(g => g.components.Where(c => !c.destroyed));
        }

        static Lifecycle Of(Component c)
        {
            return lifecycle[c];
        }

        public static void Send(Component c, string message)
        {
            Type type = c.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[(type, message)] = method;
            }
            if (method != null)
            {
                try
                {
                    object result = method.Invoke(c, null);
                    if (result is IEnumerator routine && c is MonoBehaviour mb)
                    {
                        StartCoroutine(mb, routine);
                    }
                }
                catch (TargetInvocationException e)
                {
                    Fail(e.InnerException);
                }
            }
        }

        internal static void ComponentAdded(Component c)
        {
            components.Add(c);
            lifecycle[c] = new Lifecycle();
            if (loadingDepth > 0)
            {
                pendingAwake.Add(c);
            }
            else if (c.gameObject.activeInHierarchy)
            {
                Wake(c);
            }
        }

        static void Wake(Component c)
        {
            Lifecycle l = Of(c);
            if (!l.Awoken)
            {
                l.Awoken = true;
                Send(c, "Awake");
            }
            if (c is Behaviour b && b.enabled && !l.Enabled && !c.destroyed && c.gameObject.activeInHierarchy)
            {
                l.Enabled = true;
                Send(c, "OnEnable");
            }
        }

        static void Sleep(Component c)
        {
            Lifecycle l = Of(c);
            if (l.Enabled)
            {
                l.Enabled = false;
                Send(c, "OnDisable");
            }
        }

        // Builds objects the way a scene is loaded: every field is set before Awake and OnEnable run.
        public static void Loading(Action build)
        {
            loadingDepth++;
            try
            {
                build();
            }
            finally
            {
                loadingDepth--;
            }
            if (loadingDepth == 0)
            {
                Canvas.LayoutAll();
                List<Component> woken = pendingAwake.ToList();
                pendingAwake.Clear();
                foreach (Component c in woken)
                {
                    if (!c.destroyed && c.gameObject.activeInHierarchy)
                    {
                        Wake(c);
                    }
                }
            }
        }

        internal static void HierarchyActivationChanged(GameObject go, bool wasActive)
        {
            bool active = go.activeInHierarchy;
            if (loadingDepth > 0 || wasActive == active)
            {
                return;
            }
            foreach (GameObject g in Walk(go, true).ToList())
            {
                if (!g.activeSelf)
                {
                    continue;
                }
                foreach (Component c in g.components.ToList())
                {
                    if (active && g.activeInHierarchy)
                    {
                        Wake(c);
                    }
                    else if (!active)
                    {
                        Sleep(c);
                        coroutines.ForEach(r => r.stopped |= r.owner == c);
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (loadingDepth > 0 || !b.gameObject.activeInHierarchy)
            {
                return;
            }
            if (b.enabled)
            {
                Wake(b);
            }
            else
            {
                Sleep(b);
            }
        }

        internal static void DestroyAtEndOfFrame(Object obj)
        {
            if (obj != null && !toDestroy.Contains(obj))
            {
                toDestroy.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform)
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component c in go.components.ToList())
                {
                    DestroyComponent(c);
                }
                if (go.transform.parentTransform != null)
                {
                    go.transform.parentTransform.children.Remove(go.transform);
                }
                roots.Remove(go);
                kept.Remove(go);
                go.destroyed = true;
            }
            else if (obj is Transform t)
            {
                DestroyNow(t.gameObject);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            Sleep(c);
            if (Of(c).Awoken)
            {
                Send(c, "OnDestroy");
            }
            c.destroyed = true;
            components.Remove(c);
            lifecycle.Remove(c);
            coroutines.ForEach(r => r.stopped |= r.owner == c);
            invocations.RemoveAll(i => i.Target == c);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in coroutines)
            {
                if (c.owner == owner && (routine == null || c.root == routine))
                {
                    c.stopped = true;
                }
            }
        }

        // As in Unity, an exception in a script is logged and the frame goes on; the host can read them here.
        public static readonly List<Exception> Errors = new List<Exception>();

        static void Fail(Exception e)
        {
            Errors.Add(e);
            Debug.LogException(e);
        }

        static void Step(Coroutine c)
        {
            while (!c.stopped && !c.owner.destroyed)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Fail(e);
                    break;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        break;
                    }
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.waitingFor = yielded;
                c.resumeFrame = Time.frameCount + 1;
                if (yielded is WaitForSeconds wait)
                {
                    c.resumeTime = Time.time + wait.seconds;
                }
                return;
            }
            c.done = true;
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            switch (c.waitingFor)
            {
                case WaitForEndOfFrame _:
                    return endOfFrame;
                case WaitForSeconds _:
                    return !endOfFrame && Time.time >= c.resumeTime;
                case Coroutine other:
                    return !endOfFrame && (other.done || other.stopped);
                case AsyncOperation operation:
                    return !endOfFrame && operation.isDone;
                default:
                    return !endOfFrame && Time.frameCount >= c.resumeFrame;
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (!c.done && !c.stopped && !c.owner.destroyed && Ready(c, endOfFrame))
                {
                    Step(c);
                }
            }
            coroutines.RemoveAll(c => c.done || c.stopped || c.owner.destroyed);
        }

        internal static void Invoke(MonoBehaviour target, string method, float time)
        {
            invocations.Add(new Invocation { Target = target, Method = method, Due = Time.time + time });
        }

        static void RunInvocations()
        {
            foreach (Invocation i in invocations.ToList())
            {
                if (Time.time >= i.Due && invocations.Contains(i))
                {
                    invocations.Remove(i);
                    Send(i.Target, i.Method);
                }
            }
        }

        static void SendToActive(string message, Func<Lifecycle, bool> filter)
        {
            foreach (Component c in components.ToList())
            {
                if (c is MonoBehaviour mb && !c.destroyed && mb.isActiveAndEnabled && filter(Of(c)))
                {
                    Send(c, message);
                }
            }
        }

        // One frame, in Unity's order.
        public static void Frame()
        {
            // Only Start, Update and LateUpdate are sent by this loop, so FixedUpdate and other
            // messages that Unity sends each frame never reach scripts here.
            Time.Advance(FrameTime);
            Canvas.LayoutAll();
            foreach (Component c in components.ToList())
            {
                if (c is MonoBehaviour mb && !c.destroyed && mb.isActiveAndEnabled && !Of(c).Started)
                {
                    Of(c).Started = true;
                    Send(c, "Start");
                }
            }
            SendToActive("Update", l => l.Started);
            foreach (Animation animation in components.OfType<Animation>().Where(a => a.isActiveAndEnabled).ToList())
            {
                animation.Advance(Time.deltaTime);
            }
            RunInvocations();
            ResumeCoroutines(false);
            SendToActive("LateUpdate", l => l.Started);
            ResumeCoroutines(true);
            foreach (Object obj in toDestroy.ToList())
            {
                DestroyNow(obj);
            }
            toDestroy.Clear();
            Input.EndFrame();
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                LoadSceneNow(scene);
            }
        }

        public static void Run(float seconds)
        {
            float end = Time.time + seconds - FrameTime / 2f;
            do
            {
                Frame();
            }
            while (Time.time < end);
        }

        internal static void RequestScene(string name)
        {
            if (!Scenes.ContainsKey(name))
            {
                // Unity logs this message as an error and goes on, while this stub throws an
                // ArgumentException to the caller.
                throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
            }
            pendingScene = name;
        }

        public static void LoadSceneNow(string name)
        {
            foreach (GameObject root in roots.ToList())
            {
                if (!kept.Contains(root))
                {
                    DestroyNow(root);
                }
            }
            ActiveScene = name;
            Loading(Scenes[name]);
        }
    }
}
