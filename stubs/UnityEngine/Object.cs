// Stand-in for the Unity engine: objects, game objects, components, transforms and behaviours,
// with Unity's lifetime rules (destroyed objects equal null, Destroy at the end of the frame,
// Instantiate copies a hierarchy and re-points references inside it to the copies).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        static int nextId = 1;
        internal int id = nextId++;
        internal bool destroyed;
        string objName = "";
        public virtual string name { get { return objName; } set { objName = value; } }
        public int GetInstanceID() => id;
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object o) => o is Object u ? this == u : (o == null && destroyed);
        public override int GetHashCode() => id;

        public static void Destroy(Object obj, float t = 0f) { if (!ReferenceEquals(obj, null)) EngineHost.QueueDestroy(obj, t); }
        /// <summary>
        /// Non-root objects are kept by marking their root, so the whole hierarchy survives a scene
        /// load. Unity accepts only root objects, or components on them, and logs a warning for any
        /// other.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keep = true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object FindObjectOfType(Type t) => FindObjectsOfType(t).FirstOrDefault();
        public static Object[] FindObjectsOfType(Type t)
        {
            var found = new List<Object>();
            foreach (GameObject go in GameObject.all.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (t.IsAssignableFrom(typeof(GameObject))) found.Add(go);
                foreach (Component c in go.components)
                    if (t.IsInstanceOfType(c) && !c.destroyed && (!(c is Behaviour b) || b.enabled)) found.Add(c);
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => (T)CloneObject(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)CloneObject(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)CloneObject(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)CloneObject(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)CloneObject(original, parent, true, position, rotation);

        static Object CloneObject(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component))
            {
                Object o = (Object)Cloner.ShallowCopy(original);
                o.id = nextId++;
                o.name = original.name + "(Clone)";
                return o;
            }
            GameObject src = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            EngineHost.holdAwake++;
            GameObject copy;
            try
            {
                copy = Cloner.CopyHierarchy(src, map);
                copy.name = src.name + "(Clone)";
                // a template stands for a prefab asset: its copies are live
                if (src.template) copy.selfActive = true;
                Cloner.RemapAll(map);
                if (parent != null) copy.transform.SetParent(parent, false);
                if (pos.HasValue) { copy.transform.position = pos.Value; copy.transform.rotation = rot.Value; }
                else if (parent != null && worldStays) { copy.transform.position = src.transform.position; copy.transform.rotation = src.transform.rotation; }
            }
            finally { EngineHost.holdAwake--; }
            EngineHost.Activate(copy);
            return original is GameObject ? copy : (Object)map[original];
        }
    }

    /// <summary>Copies hierarchies for Instantiate and re-points references inside them.</summary>
    internal static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Fields(Type t)
        {
            if (fieldCache.TryGetValue(t, out var f)) return f;
            var list = new List<FieldInfo>();
            for (Type x = t; x != null && x != typeof(Object) && x != typeof(object); x = x.BaseType)
            {
                if (x == typeof(Component) || x == typeof(Behaviour) || x == typeof(MonoBehaviour) || x == typeof(Transform)) continue;
                list.AddRange(x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            }
            return fieldCache[t] = list.ToArray();
        }

        internal static object ShallowCopy(object o)
        {
            Type t = o.GetType();
            object c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            // Every instance field is copied, public or private, serialized or not, so an
            // Instantiate copy keeps runtime state. Unity copies only serialized fields and leaves
            // the rest at their defaults.
            foreach (FieldInfo fi in Fields(o.GetType())) fi.SetValue(c, fi.GetValue(o));
            return c;
        }

        internal static GameObject CopyHierarchy(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name);
            go.tag = src.tag; go.layer = src.layer; go.selfActive = src.selfActive;
            map[src] = go; map[src.transform] = go.transform;
            Transform t = go.transform, st = src.transform;
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component n = (Component)ShallowCopy(c);
                n.id = GameObject.NextId();
                n.gameObject = go;
                n.started = false; n.awoken = false; n.enabledRan = false;
                if (c is Behaviour b) ((Behaviour)n).enabledFlag = b.enabledFlag;
                go.components.Add(n);
                map[c] = n;
            }
            foreach (Transform child in st.children.ToArray())
            {
                if (child.gameObject.destroyed) continue;
                GameObject cc = CopyHierarchy(child.gameObject, map);
                cc.transform.SetParent(t, false);
            }
            return go;
        }

        internal static void RemapAll(Dictionary<object, object> map)
        {
            foreach (var kv in map.ToArray())
            {
                if (!(kv.Value is Component c) || c is Transform) continue;
                Remap(c, map, new HashSet<object>(ReferenceEqualityComparer.Instance));
            }
        }

        static void Remap(object target, Dictionary<object, object> map, HashSet<object> seen)
        {
            if (!seen.Add(target)) return;
            foreach (FieldInfo fi in Fields(target.GetType()))
            {
                if (fi.IsInitOnly && fi.FieldType.IsValueType) continue;
                object v = fi.GetValue(target);
                object nv = Map(v, map, seen);
                if (!ReferenceEquals(v, nv)) fi.SetValue(target, nv);
            }
        }

        static object Map(object v, Dictionary<object, object> map, HashSet<object> seen)
        {
            if (v == null) return null;
            if (map.TryGetValue(v, out object m)) return m;
            Type t = v.GetType();
            if (v is Object || v is string || t.IsPrimitive || t.IsEnum || v is Delegate) return v;
            if (v is Array arr)
            {
                Type et = t.GetElementType();
                if (et.IsPrimitive || et.IsEnum || et == typeof(string) || et.IsValueType && et.Namespace == "UnityEngine") return arr.Clone();
                Array na = Array.CreateInstance(et, arr.Length);
                for (int i = 0; i < arr.Length; i++) na.SetValue(Map(arr.GetValue(i), map, seen), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (object o in (IList)v) nl.Add(Map(o, map, seen));
                return nl;
            }
            // serializable plain classes are copied, as Unity serialises them by value
            if (!t.IsValueType && (t.Attributes & TypeAttributes.Serializable) != 0 && t.Assembly != typeof(object).Assembly && !t.FullName.StartsWith("Newtonsoft"))
            {
                object copy = ShallowCopy(v);
                map[v] = copy;
                Remap(copy, map, seen);
                return copy;
            }
            return v;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal static int NextId() => new Object().GetInstanceID();
        internal readonly List<Component> components = new List<Component>();
        internal bool selfActive = true, keep, template;
        internal Scene ownerScene;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            ownerScene = SceneManager.sceneForNewObjects;
            components.Add(new Transform { gameObject = this });
            all.Add(this);
            foreach (Type t in types) AddComponent(t);
        }

        public GameObject gameObject => this;
        public Transform transform => (Transform)components[0];
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => !destroyed && selfActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Scene scene => transform.root.gameObject.ownerScene;
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            if (value) { selfActive = true; EngineHost.Activate(this); }
            else { EngineHost.Deactivate(this); selfActive = false; }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            var c = (Component)Activator.CreateInstance(t, true);
            c.gameObject = this;
            components.Add(c);
            if (c is Collider col) col.AttachDefaults();
            if (activeInHierarchy) EngineHost.Activate(this);
            return c;
        }

        public T GetComponent<T>() => transform.GetComponent<T>();
        public Component GetComponent(Type t) => transform.GetComponent(t);
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponents<T>() => transform.GetComponents<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();

        /// <summary>
        /// Only an exact name match is found here. Unity's Find also accepts a slash-separated path
        /// of parent and child names.
        /// </summary>
        public static GameObject Find(string name) => all.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.name == name);
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// A tag that was never defined simply finds nothing here, whereas Unity throws an
        /// exception for an undefined tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => all.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => all.Where(g => !g.destroyed && g.activeInHierarchy && g.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        internal bool awoken, started, enabledRan;
        public Transform transform => gameObject.transform;
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public bool CompareTag(string t) => gameObject.tag == t;

        bool Usable(Component c) => !c.destroyed;
        public T GetComponent<T>() { foreach (Component c in gameObject.components) if (c is T t && Usable(c)) return t; return default; }
        public Component GetComponent(Type type) { foreach (Component c in gameObject.components) if (type.IsInstanceOfType(c) && Usable(c)) return c; return null; }
        public T[] GetComponents<T>() => gameObject.components.Where(Usable).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(transform, list, includeInactive);
            return list.ToArray();
        }
        static void Collect<T>(Transform t, List<T> list, bool inactive)
        {
            if (!inactive && !t.gameObject.activeInHierarchy) return;
            foreach (Component c in t.gameObject.components) if (c is T x && !c.destroyed) list.Add(x);
            foreach (Transform ch in t.children.ToArray()) Collect(ch, list, inactive);
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy) { T c = t.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (gameObject.activeInHierarchy)
                {
                    if (value) EngineHost.Activate(gameObject);
                    else if (this is MonoBehaviour mb && enabledRan) { enabledRan = false; EngineHost.Send(mb, "OnDisable"); }
                }
            }
        }
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            EngineHost.coroutines.Add(co);
            co.Step();
            return co;
        }
        public void StopCoroutine(Coroutine co) { if (co != null) co.Stop(); }
        public void StopCoroutine(IEnumerator routine) { foreach (Coroutine co in coroutines.ToArray()) if (co.Holds(routine)) co.Stop(); }
        public void StopAllCoroutines() { foreach (Coroutine co in coroutines.ToArray()) co.Stop(); }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return parentT; } set { SetParent(value, true); } }
        public Transform root { get { Transform t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int i) => children[i];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(ps.x == 0 ? 0 : ws.x / ps.x, ps.y == 0 ? 0 : ws.y / ps.y, ps.z == 0 ? 0 : ws.z / ps.z);
            }
            bool nowActive = gameObject.activeInHierarchy;
            if (EngineHost.holdAwake > 0) return;
            if (wasActive && !nowActive) EngineHost.Deactivate(gameObject, true);
            else if (!wasActive && nowActive) EngineHost.Activate(gameObject);
        }

        public Vector3 position
        {
            get { return parentT == null ? localPosition : parentT.TransformPoint(localPosition); }
            set { localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentT == null ? localRotation : parentT.rotation * localRotation; }
            set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }
        public Vector3 lossyScale => parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale);
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        /// <summary>
        /// These setters build the rotation with LookRotation around world up, so any roll is
        /// reset. Unity sets right and up with FromToRotation from the local axis to the given
        /// value.
        /// </summary>
        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.LookRotation(Vector3.Cross(value, Vector3.up), Vector3.up); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.LookRotation(Vector3.Cross(Vector3.right, value), value); } }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
            return new Vector3(s.x == 0 ? 0 : l.x / s.x, s.y == 0 ? 0 : l.y / s.y, s.z == 0 ? 0 : l.z / s.z);
        }
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public void Translate(Vector3 v, Space space) { position += space == Space.Self ? TransformDirection(v) : v; }
        public void Rotate(Vector3 euler) => Rotate(euler, Space.Self);
        public void Rotate(Vector3 euler, Space space)
        {
            Quaternion q = Quaternion.Euler(euler);
            if (space == Space.Self) localRotation = localRotation * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void LookAt(Transform target) => LookAt(target.position);
        public void LookAt(Vector3 target) { Vector3 d = target - position; if (d.sqrMagnitude > 0) rotation = Quaternion.LookRotation(d); }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => !c.gameObject.destroyed && c.name == part);
                if (t == null) return null;
            }
            return t;
        }
    }

    public enum Space { World, Self }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    /// <summary>
    /// The header text is discarded here, whereas Unity's attribute keeps it in a header field for
    /// the Inspector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
}
