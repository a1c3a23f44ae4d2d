// Stand-in for the Unity engine: scenes. The host registers each scene's name, build index and a
// function that creates its contents; loads run Single (destroying what is not kept) or Additive.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handle;
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        class Entry { public string name; public int index; public Action build; }
        static readonly List<Entry> registered = new List<Entry>();
        internal static readonly List<Scene> loaded = new List<Scene>();
        static readonly List<(Entry entry, LoadSceneMode mode, AsyncOperation op)> pending = new List<(Entry, LoadSceneMode, AsyncOperation)>();
        static Scene active;
        static int nextHandle = 1;
        internal static bool building;
        internal static Scene sceneForNewObjects => active;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static int sceneCount => loaded.Count;

        /// <summary>Host-only: registers a scene and the function that creates its contents.</summary>
        public static void RegisterScene(string name, int buildIndex, Action build)
        {
            registered.RemoveAll(e => e.name == name);
            registered.Add(new Entry { name = name, index = buildIndex, build = build });
        }

        internal static void Reset()
        {
            registered.Clear(); loaded.Clear(); pending.Clear(); sceneLoaded = null;
            active = default; building = false;
        }

        public static Scene GetActiveScene() => active;
        public static Scene GetSceneAt(int i) => loaded[i];

        /// <summary>
        /// An unregistered name throws ArgumentException here, so the load call itself fails; Unity
        /// instead logs this message as an error, and its LoadSceneAsync returns null.
        /// </summary>
        static Entry Find(string name) => registered.FirstOrDefault(e => e.name == name) ?? throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");

        /// <summary>Loads at the end of this frame's updates, as Unity does.</summary>
        public static void LoadScene(string name, LoadSceneMode mode = LoadSceneMode.Single) => pending.Add((Find(name), mode, null));
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            pending.Add((Find(name), mode, op));
            return op;
        }

        /// <summary>Host-only: loads a scene at once (the start and tests use it).</summary>
        public static void LoadNow(string name, LoadSceneMode mode = LoadSceneMode.Single) => DoLoad(Find(name), mode);

        internal static void ProcessLoads()
        {
            foreach (var p in pending.ToArray())
            {
                if (p.op != null)
                {
                    // In this stub the first pass only sets progress to 0.9 and loads nothing;
                    // Unity raises progress gradually while loading.
                    if (p.op.progress < 0.9f) { p.op.progress = 0.9f; continue; }
                    if (!p.op.allowSceneActivation) continue;
                }
                pending.Remove(p);
                DoLoad(p.entry, p.mode);
                if (p.op != null) { p.op.progress = 1f; p.op.isDone = true; }
            }
        }

        static void DoLoad(Entry e, LoadSceneMode mode)
        {
            var scene = new Scene { handle = nextHandle++, name = e.name, buildIndex = e.index };
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in GameObject.all.ToArray())
                    if (!go.destroyed && go.transform.parent == null && !go.keep) EngineHost.DestroyNow(go);
                loaded.Clear();
                foreach (GameObject go in GameObject.all) if (go.transform.parent == null) go.ownerScene = scene;
            }
            loaded.Add(scene);
            Scene previous = active;
            active = scene;
            var before = new HashSet<GameObject>(GameObject.all);
            building = true;
            try { e.build(); }
            catch (Exception ex) { Debug.LogException(ex); }
            finally { building = false; }
            if (mode == LoadSceneMode.Additive) { active = previous; foreach (GameObject go in GameObject.all) if (!before.Contains(go) && go.transform.parent == null) go.ownerScene = scene; }
            foreach (GameObject go in GameObject.all.ToArray())
                if (!before.Contains(go) && go.transform.parent == null) EngineHost.Activate(go);
            if (sceneLoaded != null)
                foreach (Action<Scene, LoadSceneMode> h in sceneLoaded.GetInvocationList()) EngineHost.Guard(() => h(scene, mode));
        }
    }
}

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool allowSceneActivation = true;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }
}
