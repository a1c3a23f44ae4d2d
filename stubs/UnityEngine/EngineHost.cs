// Stand-in for the Unity engine: the player loop in simulated time (host-only API), Time,
// coroutines and their waits, messages found by name, Debug (writes to standard error).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Host-only: drives frames as fast as it can in simulated time.</summary>
    public static class EngineHost
    {
        public const float frameTime = 0.02f;
        internal static int holdAwake;
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        static float fixedAccumulator;
        /// <summary>Runs once a frame after LateUpdate (tweens and fades hook in here).</summary>
        public static event Action onFrameEnd;
        /// <summary>The stand-ins' own per-frame work (fades); kept across Reset.</summary>
        internal static event Action tick;
        internal static readonly List<Action> frameTasks = new List<Action>();

        /// <summary>Runs frames until the given simulated (unscaled) seconds have passed.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / frameTime));
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Runs frames until the condition holds or the (unscaled) time is up; true if it held.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            for (float t = 0; t < maxSeconds; t += frameTime) { if (condition()) return true; Frame(); }
            return condition();
        }

        /// <summary>Keeps the object inactive as a prefab stand-in: Instantiate gives live copies.</summary>
        public static void MarkTemplate(GameObject go) { go.SetActive(false); go.template = true; }

        /// <summary>Forgets every object, scene and time, for a fresh start.</summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObject.all.ToArray()) go.destroyed = true;
            GameObject.all.Clear();
            coroutines.Clear(); destroyQueue.Clear(); frameTasks.Clear(); onFrameEnd = null;
            Time.Reset(); fixedAccumulator = 0;
            SceneManager.Reset();
            Physics.Reset();
            RemoteSettings.values.Clear();
        }

        public static void Frame()
        {
            Time.BeginFrame();
            RunStarts();
            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixed = true;
                foreach (MonoBehaviour b in Live()) Send(b, "FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
                Time.inFixed = false;
                ResumeCoroutines(Wait.FixedUpdate);
            }
            RunStarts();
            foreach (MonoBehaviour b in Live()) Send(b, "Update");
            ResumeCoroutines(Wait.Frame);
            SceneManager.ProcessLoads();
            foreach (MonoBehaviour b in Live()) Send(b, "LateUpdate");
            foreach (Action a in frameTasks.ToArray()) Guard(a);
            tick?.Invoke();
            onFrameEnd?.Invoke();
            ResumeCoroutines(Wait.EndOfFrame);
            ProcessDestroys();
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour b in Live().Where(b => !b.started))
            {
                if (b.started || !b.isActiveAndEnabled || b.destroyed) continue;
                b.started = true;
                Send(b, "Start");
            }
        }

        static IEnumerable<MonoBehaviour> Live()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in GameObject.all.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour b && b.enabledFlag && !b.destroyed && b.awoken) list.Add(b);
            }
            return list.Where(b => b.isActiveAndEnabled && !b.destroyed);
        }

        internal static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e); }
        }

        internal static MethodInfo FindMessage(Type t, string name)
        {
            if (messageCache.TryGetValue((t, name), out MethodInfo m)) return m;
            for (Type x = t; x != null && m == null; x = x.BaseType)
                m = x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .Where(mi => mi.Name == name).OrderBy(mi => mi.GetParameters().Length).FirstOrDefault();
            return messageCache[(t, name)] = m;
        }

        /// <summary>Calls a message by name if the behaviour has it; an exception is logged.</summary>
        public static void Send(MonoBehaviour b, string message, object arg = null)
        {
            MethodInfo m = FindMessage(b.GetType(), message);
            if (m == null) return;
            Guard(() =>
            {
                object r = m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (r is IEnumerator e && b.gameObject.activeInHierarchy) b.StartCoroutine(e);
            });
        }

        /// <summary>Sends a message to every active, enabled behaviour on the object.</summary>
        public static void SendToObject(GameObject go, string message, object arg)
        {
            if (go == null || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour b && b.isActiveAndEnabled && !b.destroyed) Send(b, message, arg);
        }

        /// <summary>Awake and OnEnable for everything newly active in the hierarchy.</summary>
        internal static void Activate(GameObject go)
        {
            if (holdAwake > 0 || SceneManager.building || !go.activeInHierarchy) return;
            var list = new List<MonoBehaviour>();
            Gather(go.transform, list);
            foreach (MonoBehaviour b in list)
                if (!b.awoken && !b.destroyed) { b.awoken = true; Send(b, "Awake"); if (b.enabledFlag && b.gameObject.activeInHierarchy && !b.enabledRan) { b.enabledRan = true; Send(b, "OnEnable"); } }
            foreach (MonoBehaviour b in list)
                if (b.awoken && b.enabledFlag && !b.enabledRan && !b.destroyed && b.gameObject.activeInHierarchy) { b.enabledRan = true; Send(b, "OnEnable"); }
        }

        static void Gather(Transform t, List<MonoBehaviour> list)
        {
            if (!t.gameObject.activeInHierarchy) return;
            foreach (Component c in t.gameObject.components.ToArray()) if (c is MonoBehaviour b) list.Add(b);
            foreach (Transform ch in t.children.ToArray()) Gather(ch, list);
        }

        /// <summary>OnDisable and coroutine stop for everything that leaves the active hierarchy.</summary>
        internal static void Deactivate(GameObject go, bool alreadyMoved = false)
        {
            if (!alreadyMoved && !go.activeInHierarchy) return;
            var list = new List<MonoBehaviour>();
            GatherAll(go.transform, list);
            foreach (MonoBehaviour b in list)
            {
                if (!b.gameObject.activeSelf && b.gameObject != go) continue;
                b.StopAllCoroutines();
                if (b.enabledRan) { b.enabledRan = false; Send(b, "OnDisable"); }
            }
        }

        static void GatherAll(Transform t, List<MonoBehaviour> list)
        {
            foreach (Component c in t.gameObject.components.ToArray()) if (c is MonoBehaviour b) list.Add(b);
            foreach (Transform ch in t.children.ToArray()) if (ch.gameObject.activeSelf) GatherAll(ch, list);
        }

        internal static void QueueDestroy(Object obj, float t) => destroyQueue.Add((obj, Time.time + t));

        static void ProcessDestroys()
        {
            foreach (var d in destroyQueue.ToArray())
                if (d.at <= Time.time) { destroyQueue.Remove(d); DestroyNow(d.obj); }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                DestroyTree(go);
                go.transform.parentT?.children.Remove(go.transform);
                go.transform.parentT = null;
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour b)
                {
                    b.StopAllCoroutines();
                    if (b.enabledRan) { b.enabledRan = false; Send(b, "OnDisable"); }
                    if (b.awoken) Send(b, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform ch in go.transform.children.ToArray()) DestroyTree(ch.gameObject);
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour b) { b.StopAllCoroutines(); if (b.awoken) Send(b, "OnDestroy"); }
                c.destroyed = true;
            }
            go.destroyed = true;
            GameObject.all.Remove(go);
        }

        internal enum Wait { Frame, FixedUpdate, EndOfFrame }

        static void ResumeCoroutines(Wait phase)
        {
            foreach (Coroutine co in coroutines.ToArray())
                if (!co.done && co.WaitsFor(phase)) co.Step();
            coroutines.RemoveAll(c => c.done);
        }
    }

    public static class Time
    {
        /// <summary>
        /// Unity returns the fixed-step time when this is read inside FixedUpdate; here FixedUpdate
        /// sees the time already advanced for the whole frame.
        /// </summary>
        public static float time { get; private set; }
        public static float deltaTime => inFixed ? fixedDeltaTime : frameDelta;
        public static float fixedDeltaTime = 0.02f;
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime => EngineHost.frameTime;
        /// <summary>
        /// Simulated seconds, not wall-clock time as in Unity, so it advances only when a frame
        /// runs.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeScale = 1f;
        internal static bool inFixed;
        static float frameDelta;

        internal static void BeginFrame()
        {
            unscaledTime += EngineHost.frameTime;
            frameDelta = EngineHost.frameTime * timeScale;
            time += frameDelta;
        }
        internal static void Reset() { time = 0; unscaledTime = 0; timeScale = 1; frameDelta = 0; }
    }

    public class YieldInstruction { }
    public class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public class WaitForSecondsRealtime : YieldInstruction { internal float seconds; public WaitForSecondsRealtime(float time) { seconds = time; } }
    public class WaitForFixedUpdate : YieldInstruction { }
    public class WaitForEndOfFrame : YieldInstruction { }
    /// <summary>
    /// Unity's CustomYieldInstruction is abstract and makes subclasses supply keepWaiting; here the
    /// base answers false, so a subclass that does not override it is done as soon as it is
    /// checked.
    /// </summary>
    public class CustomYieldInstruction : YieldInstruction { public virtual bool keepWaiting => false; }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingOn;
        float resumeAt;
        bool realtime;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
        internal bool Holds(IEnumerator r) => stack.Contains(r);
        internal void Stop() { done = true; owner.coroutines.Remove(this); }

        internal bool WaitsFor(EngineHost.Wait phase)
        {
            switch (waitingOn)
            {
                case WaitForFixedUpdate _: return phase == EngineHost.Wait.FixedUpdate;
                case WaitForEndOfFrame _: return phase == EngineHost.Wait.EndOfFrame;
                default:
                    if (phase != EngineHost.Wait.Frame) return false;
                    if (waitingOn is WaitForSeconds || waitingOn is WaitForSecondsRealtime) return (realtime ? Time.unscaledTime : Time.time) >= resumeAt - 1e-5f;
                    if (waitingOn is Coroutine c) return c.done;
                    if (waitingOn is AsyncOperation op) return op.isDone;
                    if (waitingOn is CustomYieldInstruction cy) return !cy.keepWaiting;
                    return true;
            }
        }

        internal void Step()
        {
            if (owner == null || !owner.gameObject.activeInHierarchy) { Stop(); return; }
            waitingOn = null;
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (done) return;
                if (!more) { stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                waitingOn = y ?? new object();
                if (y is WaitForSeconds ws) { resumeAt = Time.time + ws.seconds; realtime = false; }
                else if (y is WaitForSecondsRealtime wr) { resumeAt = Time.unscaledTime + wr.seconds; realtime = true; }
                return;
            }
            Stop();
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine("[log] " + message);
        /// <summary>
        /// The context object is dropped; only the message is written.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("[warning] " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.Error.WriteLine("[error] " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception e)
        {
            exceptionCount++;
            Console.Error.WriteLine("[exception] " + e);
        }
        /// <summary>How many exceptions were logged (host-only, for checks).</summary>
        public static int exceptionCount;
        /// <summary>
        /// Unity draws these lines in the Scene view; here they do nothing.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0, bool depthTest = true) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0) { }
    }
}
