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
        public Texture mainTexture;
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Material() { }
        public Material(Material source) { color = source.color; name = source.name; mainTexture = source.mainTexture; }
        public void SetColor(string prop, Color c) { if (prop == "_Color") color = c; else colors[prop] = c; }
        public Color GetColor(string prop) => prop == "_Color" ? color : colors.TryGetValue(prop, out Color c) ? c : Color.white;
        public void SetFloat(string prop, float v) => floats[prop] = v;
        public float GetFloat(string prop) => floats.TryGetValue(prop, out float v) ? v : 0;
    }

    public class Texture : Object { public int width = 1, height = 1; }
    public class Texture2D : Texture { public Texture2D(int w, int h) { width = w; height = h; } }
    public class Sprite : Object
    {
        public Texture2D texture;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, name = "sprite" };
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Color[] colors = new Color[0];
        public int[] triangles = new int[0];
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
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
        public bool isVisible => enabled && gameObject.activeInHierarchy;
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh; }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX, flipY;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];
        public bool useWorldSpace = true;
        public Color startColor = Color.white, endColor = Color.white;
        public float startWidth = 1, endWidth = 1, widthMultiplier = 1;
        public int positionCount { get { return points.Length; } set { Array.Resize(ref points, value); } }
        public void SetPosition(int i, Vector3 p) => points[i] = p;
        public Vector3 GetPosition(int i) => points[i];
        public void SetPositions(Vector3[] ps) { points = (Vector3[])ps.Clone(); }
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5;
        public bool emitting = true;
        public Color startColor = Color.white, endColor = Color.white;
        public void Clear() { }
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public int fontSize;
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        public Color Evaluate(float t)
        {
            if (colorKeys.Length == 0) return Color.white;
            if (t <= colorKeys[0].time) return colorKeys[0].color;
            for (int i = 1; i < colorKeys.Length; i++)
                if (t <= colorKeys[i].time)
                    return Color.Lerp(colorKeys[i - 1].color, colorKeys[i].color, (t - colorKeys[i - 1].time) / Mathf.Max(1e-6f, colorKeys[i].time - colorKeys[i - 1].time));
            return colorKeys[colorKeys.Length - 1].color;
        }
    }
    public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color c, float t) { color = c; time = t; } }

    public class AudioClip : Object { public float length = 1f; }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1, time;
        public bool loop, playOnAwake = true, mute;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        bool playing;
        /// <summary>Every clip this source has played, in order (host-only, for checks).</summary>
        public readonly List<AudioClip> played = new List<AudioClip>();
        public bool isPlaying => playing && !destroyed;
        public void Play() { playing = true; played.Add(clip); }
        public void Play(ulong delay) => Play();
        public void Stop() { playing = false; time = 0; }
        public void Pause() { playing = false; }
        public void UnPause() { playing = true; }
        public void PlayOneShot(AudioClip c) => played.Add(c);
        public void PlayOneShot(AudioClip c, float volumeScale) => played.Add(c);
    }

    public class AudioListener : Behaviour { public static float volume = 1; }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        public float speed = 1;
        /// <summary>The state last given to Play (host-only, for checks).</summary>
        public string currentState = "";
        public void SetBool(string n, bool v) => parameters[n] = v;
        public bool GetBool(string n) => parameters.TryGetValue(n, out object v) && v is bool b && b;
        public void SetFloat(string n, float v) => parameters[n] = v;
        public float GetFloat(string n) => parameters.TryGetValue(n, out object v) && v is float f ? f : 0;
        public void SetInteger(string n, int v) => parameters[n] = v;
        public int GetInteger(string n) => parameters.TryGetValue(n, out object v) && v is int i ? i : 0;
        public void SetTrigger(string n) => parameters[n] = true;
        public void ResetTrigger(string n) => parameters.Remove(n);
        public void SetLayerWeight(int layer, float w) => layerWeights[layer] = w;
        public float GetLayerWeight(int layer) => layerWeights.TryGetValue(layer, out float w) ? w : (layer == 0 ? 1 : 0);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { name = currentState };
        public void Play(string state) => currentState = state;
        public void Play(string state, int layer) => currentState = state;
        public void Play(string state, int layer, float normalizedTime) => currentState = state;
        public void Rebind() { parameters.Clear(); }
    }

    public struct AnimatorStateInfo
    {
        internal string name;
        public float length => 1f;
        public float normalizedTime => 0f;
        public bool IsName(string n) => name == n;
    }

    public class ParticleSystem : Component
    {
        bool playing;
        public bool isPlaying => playing;
        public bool isStopped => !playing;
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        internal Color startColorValue = Color.white;
        internal MinMaxGradient lifetimeColor;
        internal bool emissionEnabled = true;
        public int emitted;
        public void Play() { playing = true; }
        public void Play(bool withChildren) { playing = true; }
        public void Stop() { playing = false; }
        public void Stop(bool withChildren) { playing = false; }
        public void Pause() { playing = false; }
        public void Clear() { }
        public void Emit(int count) { emitted += count; }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxGradient startColor { get { return ps.startColorValue; } set { ps.startColorValue = value.color; } }
        }
        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxGradient color { get { return ps.lifetimeColor; } set { ps.lifetimeColor = value; } }
        }
        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get { return ps.emissionEnabled; } set { ps.emissionEnabled = value; } }
        }
        public struct MinMaxGradient
        {
            public Color color;
            public Gradient gradient;
            public MinMaxGradient(Color c) { color = c; gradient = null; }
            public MinMaxGradient(Gradient g) { color = Color.white; gradient = g; }
            public static implicit operator MinMaxGradient(Gradient g) => new MinMaxGradient(g);
            public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient(c);
            public static implicit operator Color(MinMaxGradient g) => g.color;
        }
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60, nearClipPlane = 0.3f, farClipPlane = 1000, aspect = 16f / 9f, orthographicSize = 5;
        public bool orthographic;
        public Color backgroundColor = Color.black;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 l = transform.InverseTransformPoint(p);
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * Mathf.Max(l.z, 1e-4f);
            return new Vector3(0.5f + l.x / (h * aspect) * 0.5f, 0.5f + l.y / h * 0.5f, l.z);
        }
    }

    public class Light : Behaviour { public Color color = Color.white; public float intensity = 1; }

    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

    public static class RenderSettings
    {
        public static Color ambientLight, fogColor;
        public static bool fog;
        public static float fogDensity, fogStartDistance, fogEndDistance;
        public static FogMode fogMode;
    }

    public static class Resources
    {
        /// <summary>Art is not shipped: a blank placeholder of the asked type, named after the path.</summary>
        public static Object Load(string path, Type type)
        {
            Object o = type == typeof(Sprite) ? new Sprite { texture = new Texture2D(1, 1) } : type == typeof(AudioClip) ? new AudioClip() : type == typeof(Material) ? new Material() : new Object();
            o.name = path;
            return o;
        }
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
    }

    public static class RemoteSettings
    {
        internal static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        /// <summary>Host-only: sets a remote value; unset keys answer the caller's default.</summary>
        public static void HostSet(string key, object value) => values[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out object v) ? Convert.ToInt32(v) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => values.TryGetValue(key, out object v) ? Convert.ToSingle(v) : defaultValue;
    }

    public static class Application
    {
        public static bool isPlaying = true, isEditor;
        public static string version = "1.0";
        public static int targetFrameRate = -1;
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawWireCube(Vector3 c, Vector3 s) { }
        public static void DrawSphere(Vector3 c, float r) { }
        public static void DrawWireSphere(Vector3 c, float r) { }
        public static void DrawWireMesh(Mesh m, Vector3 p, Quaternion r, Vector3 s) { }
        public static void DrawLine(Vector3 a, Vector3 b) { }
    }

    /// <summary>No network: a download is done at once with a blank texture.</summary>
    public class WWW : CustomYieldInstruction
    {
        public string url, error;
        public Texture2D texture = new Texture2D(1, 1);
        public bool isDone => true;
        public WWW(string url) { this.url = url; }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }
    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string name, IDictionary<string, object> data = null)
        {
            Debug.Log("analytics event " + name + (data == null ? "" : ": " + string.Join(", ", data.Select(kv => kv.Key + "=" + kv.Value))));
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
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
        public double time, duration = 10;
        public void Play() { state = PlayState.Playing; }
        public void Stop() { state = PlayState.Paused; time = 0; }
        public void Pause() { state = PlayState.Paused; }
    }
}

namespace UnityEngine.AI
{
    /// <summary>Walks straight to its destination at its speed.</summary>
    public class NavMeshAgent : MonoBehaviour
    {
        public float speed = 3.5f, angularSpeed = 120, acceleration = 8, stoppingDistance, radius = 0.5f;
        public bool isStopped, updateRotation = true;
        Vector3 dest;
        bool hasPath;
        public Vector3 velocity { get; private set; }
        public Vector3 destination { get { return dest; } set { SetDestination(value); } }
        public bool hasPathFlag => hasPath;
        public float remainingDistance => hasPath ? Vector3.Distance(transform.position, dest) : 0;
        public bool isOnNavMesh => true;
        public bool SetDestination(Vector3 d) { dest = d; hasPath = true; return true; }
        public void ResetPath() { hasPath = false; velocity = Vector3.zero; }
        public bool Warp(Vector3 p) { transform.position = p; return true; }
        void Update()
        {
            if (!hasPath || isStopped) { velocity = Vector3.zero; return; }
            Vector3 to = dest - transform.position; to.y = 0;
            if (to.magnitude <= Mathf.Max(stoppingDistance, 0.01f)) { velocity = Vector3.zero; return; }
            Vector3 step = Vector3.MoveTowards(Vector3.zero, to, speed * Time.deltaTime);
            velocity = Time.deltaTime > 0 ? step / Time.deltaTime : Vector3.zero;
            transform.position += step;
            if (updateRotation) transform.rotation = Quaternion.LookRotation(to);
        }
    }
    public class NavMeshObstacle : Behaviour { public bool carving; }
}
