// Scene-building helpers for the start: objects with blank placeholder art, built in code.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;

public static class Build
{
    public static GameObject Obj(string name, Transform parent = null, Vector3 position = default, string tag = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        if (tag != null) go.tag = tag;
        return go;
    }

    /// <summary>Adds a component; its serialized engine fields still unset get blank placeholders.</summary>
    public static T Add<T>(GameObject go, Action<T> set = null) where T : Component
    {
        T c = go.AddComponent<T>();
        set?.Invoke(c);
        Fill(c);
        return c;
    }

    public static T Set<T>(T c, Action<T> set) where T : Component
    {
        set(c);
        Fill(c);
        return c;
    }

    public static T Child<T>(Transform parent, string name, Vector3 position = default, Action<T> set = null) where T : Component =>
        Add(Obj(name, parent, position), set);

    /// <summary>The one mixer every placeholder group plays into; new with each start.</summary>
    public static AudioMixer mixer;

    /// <summary>
    /// Gives every serialized field of an engine type that is still null a placeholder: art is a
    /// blank asset, a component or object is a child named after the field. Game scripts,
    /// colliders, bodies, prefabs and arrays are left to the scene builder.
    /// </summary>
    public static void Fill(Component c)
    {
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (f.DeclaringType.Assembly == typeof(GameObject).Assembly) continue;
            bool serialized = f.IsPublic ? !f.IsDefined(typeof(HideInInspector)) : f.IsDefined(typeof(SerializeField));
            if (!serialized || f.IsInitOnly || f.GetValue(c) is object v && !(v is UnityEngine.Object o && o == null)) continue;
            object value = Placeholder(f.FieldType, f.Name, c.transform);
            if (value != null) f.SetValue(c, value);
        }
    }

    static object Placeholder(Type t, string name, Transform parent)
    {
        if (t == typeof(AudioMixerGroup)) return new AudioMixerGroup { name = name, audioMixer = mixer };
        if (t == typeof(AudioClip) || t == typeof(Material) || t == typeof(Sprite) || t == typeof(Mesh) || t == typeof(Texture2D) || t == typeof(Texture))
        {
            var a = (UnityEngine.Object)Activator.CreateInstance(t, t == typeof(Texture2D) ? new object[] { 1, 1 } : new object[0]);
            a.name = name;
            return a;
        }
        if (t == typeof(AudioClip[]) || t == typeof(Sprite[]))
        {
            var arr = Array.CreateInstance(t.GetElementType(), 3);
            for (int i = 0; i < 3; i++) arr.SetValue(Placeholder(t.GetElementType(), name + i, parent), i);
            return arr;
        }
        if (t == typeof(Transform)) return Obj(name, parent).transform;
        if (t == typeof(RectTransform)) return Add<Image>(Obj(name, parent)).rectTransform;
        if (t == typeof(AudioSource)) { var s = Obj(name, parent).AddComponent<AudioSource>(); s.clip = new AudioClip { name = name }; return s; }
        if (t == typeof(Image)) return Add<Image>(Obj(name, parent), i => i.sprite = new Sprite { name = name });
        if (t == typeof(GameObject) && !name.ToLower().Contains("prefab")) return Obj(name, parent);
        if (!typeof(Component).IsAssignableFrom(t) || t.Assembly != typeof(GameObject).Assembly || t.IsAbstract) return null;
        if (typeof(Collider).IsAssignableFrom(t) || t == typeof(Rigidbody)) return null;
        return Obj(name, parent).AddComponent(t);
    }
}
