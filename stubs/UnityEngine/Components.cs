// Stand-in for the Unity engine: renderers, materials, meshes, audio, animator, particles, lines,
// camera and the other components the scripts use. They keep their values; nothing is drawn or
// heard. Art (Resources.Load, sprites, clips, textures, meshes) is a blank placeholder.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        public Color color = Color.white;
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Material() { }
        public Material(Material source) { color = source.color; name = source.name; }
        public void SetFloat(string prop, float v) => floats[prop] = v;
    }

    public class Texture : Object { public int width = 1, height = 1; }
    public class Texture2D : Texture { public Texture2D(int w, int h) { width = w; height = h; } }
    public class Sprite : Object
    {
        public Texture2D texture;
        /// <summary>
        /// Unlike Unity's Sprite.Create, rect and pivot are ignored; the sprite keeps only the
        /// texture and a fixed name.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, name = "sprite" };
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Color[] colors = new Color[0];
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Unity's mesh getter hands back a per-filter copy of a shared mesh; here it returns
        /// sharedMesh itself, making an empty one only when none is set.
        /// </summary>
        public Mesh mesh { get { return sharedMesh ?? (sharedMesh = new Mesh()); } set { sharedMesh = value; } }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material[] mats = { new Material() };
        bool instanced;
        public Material sharedMaterial { get { return mats.Length > 0 ? mats[0] : null; } set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; } }
        public Material[] sharedMaterials { get { return mats; } set { mats = value; } }
        /// <summary>As in Unity, the first access gives this renderer its own copies.</summary>
        public Material material { get { Instance(); return sharedMaterial; } set { sharedMaterial = value; instanced = true; } }
        public Material[] materials { get { Instance(); return mats; } set { mats = value; instanced = true; } }
        void Instance()
        {
            if (instanced) return;
            instanced = true;
            mats = mats.Select(m => m == null ? null : new Material(m)).ToArray();
        }
        public Bounds bounds => Physics.BoxBounds(transform, Vector3.zero, Vector3.one);
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];
        public int positionCount { get { return points.Length; } set { Array.Resize(ref points, value); } }
        public void SetPosition(int i, Vector3 p) => points[i] = p;
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5;
        public void Clear() { }
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
    }

    /// <summary>Held as given; nothing evaluates it here.</summary>
    public class Gradient { }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, time;
        public bool loop;
        bool playing;
        /// <summary>Every clip this source has played, in order (host-only, for checks).</summary>
        public readonly List<AudioClip> played = new List<AudioClip>();
        /// <summary>
        /// Unity reports false once a non-looping clip has ended; here only Play sets it, and it
        /// stays true until Stop, Pause or destroy.
        /// </summary>
        public bool isPlaying => playing && !destroyed;
        public void Play() { playing = true; played.Add(clip); }
        public void Stop() { playing = false; time = 0; }
        public void Pause() { playing = false; }
        public void PlayOneShot(AudioClip c) => played.Add(c);
        public void PlayOneShot(AudioClip c, float volumeScale) => played.Add(c);
    }

    public class AudioListener : Behaviour { }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        /// <summary>The state last given to Play (host-only, for checks).</summary>
        public string currentState = "";
        public void SetBool(string n, bool v) => parameters[n] = v;
        public bool GetBool(string n) => parameters.TryGetValue(n, out object v) && v is bool b && b;
        public void SetFloat(string n, float v) => parameters[n] = v;
        public void SetInteger(string n, int v) => parameters[n] = v;
        public int GetInteger(string n) => parameters.TryGetValue(n, out object v) && v is int i ? i : 0;
        public void SetLayerWeight(int layer, float w) => layerWeights[layer] = w;
        public float GetLayerWeight(int layer) => layerWeights.TryGetValue(layer, out float w) ? w : (layer == 0 ? 1 : 0);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { name = currentState };
        public void Play(string state) => currentState = state;
        public void Play(string state, int layer) => currentState = state;
        public void Play(string state, int layer, float normalizedTime) => currentState = state;
    }

    public struct AnimatorStateInfo
    {
        internal string name;
        /// <summary>
        /// Unlike Unity, which gives the current clip's length, this is always one second.
        /// </summary>
        public float length => 1f;
        public bool IsName(string n) => name == n;
    }

    public class ParticleSystem : Component
    {
        bool playing;
        /// <summary>
        /// Stays true until Stop, whereas Unity's turns false once a non-looping system has
        /// finished.
        /// </summary>
        public bool isPlaying => playing;
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        internal MinMaxGradient lifetimeColor;
        public void Play() { playing = true; }
        public void Stop() { playing = false; }
        public void Clear() { }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxGradient color { get { return ps.lifetimeColor; } set { ps.lifetimeColor = value; } }
        }
        public struct MinMaxGradient
        {
            public Gradient gradient;
            public MinMaxGradient(Gradient g) { gradient = g; }
            public static implicit operator MinMaxGradient(Gradient g) => new MinMaxGradient(g);
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60, nearClipPlane = 0.3f, farClipPlane = 1000, aspect = 16f / 9f;
        public Color backgroundColor = Color.black;
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));
    }

    public static class RenderSettings
    {
        public static Color ambientLight, fogColor;
    }

    public static class Resources
    {
        /// <summary>Art is not shipped: a blank placeholder of the asked type, named after the path.</summary>
        public static Object Load(string path, Type type)
        {
            // Unity returns null for a path with no asset; this never does, so a wrong path still
            // yields a placeholder.
            Object o = type == typeof(Sprite) ? new Sprite { texture = new Texture2D(1, 1) } : type == typeof(AudioClip) ? new AudioClip() : type == typeof(Material) ? new Material() : new Object();
            o.name = path;
            return o;
        }
    }

    public static class RemoteSettings
    {
        internal static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        /// <summary>Host-only: sets a remote value; unset keys answer the caller's default.</summary>
        public static void HostSet(string key, object value) => values[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out object v) ? Convert.ToInt32(v) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => values.TryGetValue(key, out object v) ? Convert.ToSingle(v) : defaultValue;
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawWireCube(Vector3 c, Vector3 s) { }
        public static void DrawSphere(Vector3 c, float r) { }
        public static void DrawWireMesh(Mesh m, Vector3 p, Quaternion r, Vector3 s) { }
    }

    /// <summary>No network: a download is done at once with a blank texture.</summary>
    public class WWW : CustomYieldInstruction
    {
        public string url;
        public Texture2D texture = new Texture2D(1, 1);
        public WWW(string url) { this.url = url; }
        public void Dispose() { }
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        /// <summary>
        /// Unity's CustomEvent returns an AnalyticsResult and sends the event; this returns nothing
        /// and only logs it.
        /// </summary>
        public static void CustomEvent(string name, IDictionary<string, object> data = null) =>
            Debug.Log("analytics event " + name + (data == null ? "" : ": " + string.Join(", ", data.Select(kv => kv.Key + "=" + kv.Value))));
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        /// <summary>
        /// Always reports success, whereas Unity returns false for a parameter the mixer does not
        /// expose.
        /// </summary>
        public bool SetFloat(string n, float v) { floats[n] = v; return true; }
        public bool GetFloat(string n, out float v) => floats.TryGetValue(n, out v);
    }
    public class AudioMixerGroup : Object { public AudioMixer audioMixer; }
}

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }
    public class PlayableDirector : Behaviour
    {
        public PlayState state { get; private set; }
        public void Play() { state = PlayState.Playing; }
    }
}

namespace UnityEngine.AI
{
    /// <summary>Walks straight to its destination at its speed.</summary>
    public class NavMeshAgent : MonoBehaviour
    {
        public float speed = 3.5f, stoppingDistance;
        Vector3 dest;
        bool hasPath;
        public Vector3 velocity { get; private set; }
        public bool SetDestination(Vector3 d) { dest = d; hasPath = true; return true; }
        public void ResetPath() { hasPath = false; velocity = Vector3.zero; }
        void Update()
        {
            if (!hasPath) { velocity = Vector3.zero; return; }
            Vector3 to = dest - transform.position; to.y = 0;
            if (to.magnitude <= Mathf.Max(stoppingDistance, 0.01f)) { velocity = Vector3.zero; return; }
            Vector3 step = Vector3.MoveTowards(Vector3.zero, to, speed * Time.deltaTime);
            velocity = Time.deltaTime > 0 ? step / Time.deltaTime : Vector3.zero;
            transform.position += step;
            // The agent faces its heading at once, where Unity's agent turns at its angular speed.
            transform.rotation = Quaternion.LookRotation(to);
        }
    }
    public class NavMeshObstacle : Behaviour { }
}
